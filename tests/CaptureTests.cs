/*
 * Tests the SoftPlugNetIf capture layer on a real link. A Python raw-socket script runs in the far
 * end's network namespace and either prints, as hex, the first frame of one EtherType it captures,
 * or sends the frames it is given. Before each test the constructor resets the MIB, points the LAN
 * interface at the near end and initialises the capture layer. The "net" collection keeps these
 * tests from running in parallel with the other tests that share that network.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using SoftPlugMib;
using SoftPlugNetIf;
using Xunit;

namespace Tests
{
    [Collection("net")]
    public class CaptureTests
    {
        // Far end of the test network: a raw socket that prints the frames of one type it gets,
        // or sends the frames given as hex arguments.
        static readonly string FarEnd =
            "import socket,sys,binascii\n" +
            "s=socket.socket(socket.AF_PACKET,socket.SOCK_RAW,socket.htons(3))\n" +
            "s.bind(('" + TestNetwork.There + "',0))\n" +
            "if sys.argv[1]=='recv':\n" +
            "  s.settimeout(10);print('ready',flush=True)\n" +
            "  while True:\n" +
            "    f=s.recv(2000)\n" +
            "    if f[12:14]==bytes.fromhex(sys.argv[2]): print(binascii.hexlify(f).decode(),flush=True);break\n" +
            "else:\n" +
            "  [s.send(bytes.fromhex(h)) for h in sys.argv[2:]]\n";

        /// <summary>
        /// The script is passed inline with -c. socket.htons(3) is ETH_P_ALL, so frames of every
        /// EtherType reach it. The 10 s timeout ends a receiving run with an exception instead of
        /// letting it hang. "ready" is printed only after binding.
        /// </summary>
        static Process StartFarEnd(string _args)
        {
            return TestNetwork.StartThere("python3", "-c \"" + FarEnd + "\" " + _args);
        }

        static string FarEndMac()
        {
            return TestNetwork.Sh("ip netns exec " + TestNetwork.Ns + " cat /sys/class/net/" + TestNetwork.There + "/address").Trim().Replace(":", "").ToUpper();
        }

        public CaptureTests()
        {
            Mib.Reset();
            SoftPlug.Config.LanIf = TestNetwork.Here;
            NetIf.InitNetIf();
        }

        [Fact]
        public void OnlyTheNamedDeviceIsUsed()
        {
            Assert.Equal(1, NetIf.UsedDeviceCount);
            Assert.True(NetIf.DeviceCount > 1);
            Assert.Contains(IPAddress.Parse(TestNetwork.HereIp), SoftPlug.SoftPlugIPAddresses);
        }

        [Fact]
        public void FramesGoOutWithTheDeviceAddress()
        {
            // The frame is sent only after the script reports that it is ready, so it cannot be
            // missed.
            Process far = StartFarEnd("recv 887b");
            Assert.Equal("ready", far.StandardOutput.ReadLine());
            byte[] packet = new byte[60];
            packet[14] = 0x42;
            packet[59] = 0x24;
            byte[] dst = PhysicalAddress.Parse(FarEndMac()).GetAddressBytes();
            // The 60-byte buffer includes room for the 14-byte header. The 0x42 at index 14 must
            // arrive as the first byte after the EtherType and the 0x24 at index 59 as the last
            // byte. So the hex line has 120 digits, and its first 30 are destination, source, 887b
            // and 42.
            NetIf.NetIfSendPacket(dst, new byte[] { 0x88, 0x7B }, packet, packet.Length);

            string seen = far.StandardOutput.ReadLine();
            far.WaitForExit();
            string here = NetworkInterface.GetAllNetworkInterfaces().First(n => n.Name == TestNetwork.Here).GetPhysicalAddress().ToString();
            Assert.NotNull(seen);
            Assert.Equal(120, seen.Length);
            Assert.Equal((FarEndMac() + here).ToLower() + "887b42", seen.Substring(0, 30));
            Assert.EndsWith("24", seen);
        }

        [Fact]
        public void OnlyHomePlugAndArpFramesAreReturned()
        {
            string far = FarEndMac();
            string bcast = "ffffffffffff";
            // Four broadcast frames of 14 header bytes plus 92 hex digits (46 bytes) of filler, 60
            // bytes each: IPv4, HomePlug, HomePlug AV and ARP.
            StartFarEnd("send " + bcast + far + "0800" + new string('1', 92) + " "
                                + bcast + far + "887b" + new string('2', 92) + " "
                                + bcast + far + "88e1" + new string('3', 92) + " "
                                + bcast + far + "0806" + new string('4', 92)).WaitForExit();

            List<NetPacket> got = new List<NetPacket>();
            Stopwatch sw = Stopwatch.StartNew();
            // Polls for 3 s and keeps only frames from the far end's MAC. The IPv4 frame must be
            // absent, and the other three must come in the order they were sent.
            while (sw.ElapsedMilliseconds < 3000)
            {
                NetPacket p = NetIf.NetIfGetNextPacket();
                if (p != null && p.SrcMacAddr.SequenceEqual(PhysicalAddress.Parse(far).GetAddressBytes()))
                    got.Add(p);
            }
            Assert.Equal(new[] { 0x887B, 0x88E1, 0x806 }, got.Select(p => p.EthernetProtocol));
            NetPacket hp = got[0];
            Assert.Equal(new byte[] { 255, 255, 255, 255, 255, 255 }, hp.DstMacAddr);
            Assert.Equal(46, hp.EthernetData.Length);
            Assert.True(hp.EthernetData.All(b => b == 0x22));
            Assert.Equal(60, hp.EthernetLength);
        }
    }
}
