using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using SoftPlugMib;
using SoftPlugNetIf;
using System.Xml;
using Tamir.IPLib.Packets;
using TeldeRelAV;
using Xunit;

namespace Tests
{
    /// <summary>
    /// HomePlug AV against the adapters' stand-in playing tests/HomePlugAV.xml on the far end of
    /// the tests' network.
    /// </summary>
    [Collection("net")]
    public class HomePlugAVTests : IDisposable
    {
        internal const string LocalMac = "00B052AA0001", RemoteMac = "00B052AA0002";
        /// <summary>
        /// Four directories up from the test assembly's folder; tests/HomePlugAV.xml is read from
        /// there.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(HomePlugAVTests).Assembly.CodeBase).LocalPath), "../../../.."));
        readonly PlugSimRunner sim;
        readonly ProgramRun run;

        public HomePlugAVTests()
        {
            XmlDocument settings = new XmlDocument();
            settings.Load(Root + "/tests/HomePlugAV.xml");
            sim = new PlugSimRunner(settings.DocumentElement.InnerXml);
            run = new ProgramRun();
        }

        public void Dispose()
        {
            run.Dispose();
            sim.Dispose();
        }

        List<string> SimLog()
        {
            return sim.Lines;
        }

        /// <summary>Polls _cond every 200 ms (the MIB changes under the reception thread).</summary>
        static bool Until(Func<bool> _cond, int _seconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < _seconds)
            {
                Thread.Sleep(200);
                // A condition that throws InvalidOperationException counts as not yet met and is
                // retried at the next poll; enumerating a List that another thread changes throws
                // this. The first try comes after 200 ms, and false is returned once _seconds pass
                // without a true.
                try
                {
                    if (_cond())
                        return true;
                }
                catch (InvalidOperationException)
                {
                }
            }
            return false;
        }

        internal static NetPlug Plug(string _mac)
        {
            // Null while the program knows no NetPlug with that MAC, which is why the conditions
            // test for null before reading members.
            return SoftPlug.NetPlugs.GetNetPlugByMacAddr(PhysicalAddress.Parse(_mac).GetAddressBytes());
        }

        internal static Station Sta(string _mac)
        {
            return SoftPlug.Stations.GetStationByMacAddr(PhysicalAddress.Parse(_mac).GetAddressBytes());
        }

        /// <summary>The program's discovery until both adapters are in a segment from the local NMK.</summary>
        static void Discover()
        {
            // Waits up to 10 s for four things: the local adapter is found with its NMK read, the
            // remote one is found, both sit in the same detected segment, and the remote's receive
            // rate is nonzero.
            Assert.True(Until(() => Plug(LocalMac) != null && Plug(LocalMac).NekLue && Plug(RemoteMac) != null
                                    && Plug(RemoteMac).NetPlugIsSegment == Plug(LocalMac).NetPlugIsSegment && Plug(RemoteMac).NetPlugRateRx > 0,
                              10));
        }

        /// <summary>A configured AV segment holding both adapters, the remote one with its DAK.</summary>
        static Segment Bureau(string _dak)
        {
            Segment bureau = new Segment("Bureau", SegmentType.HomePlugAV, "Bureau-AV-secret");
            SoftPlug.Segments.Add(bureau);
            foreach (string mac in new[] { LocalMac, RemoteMac })
            {
                Plug(mac).NetPlugConfig = true;
                Plug(mac).NetPlugCfgSegment = bureau;
            }
            // With _dak null the remote adapter keeps whatever DEK it already had; the refusal
            // test expects it to have none.
            if (_dak != null)
                Plug(RemoteMac).NetPlugDEK = new HomePlugKey(_dak, HomePlugKeyType.HomePlugAV_DAK);
            return bureau;
        }

        [Fact]
        public void DiscoveryFindsBothAdaptersInTheSegmentOfTheirNmk()
        {
            // Stations 0016D30A0022 and 0016D30A0011 and the remote's rate are awaited first;
            // Discover then adds the NMK and segment conditions.
            Assert.True(Until(() => Sta("0016D30A0022") != null && Sta("0016D30A0011") != null && Plug(RemoteMac) != null && Plug(RemoteMac).NetPlugRateRx > 0,
                              10));
            Discover();
            NetPlug local = Plug(LocalMac), remote = Plug(RemoteMac);

            foreach (NetPlug np in new[] { local, remote })
            {
                Assert.Equal(NetPlugType.CPL200M, np.NetPlugCfgType);
                Assert.Equal(HomePlugProtocol.HomePlugAV, np.NetPlugProtocol);
                Assert.Equal("INT6000-MAC-3-3-3357-00-3134-20080825-FINAL-B", np.NetPlugFirmwareVersion);
                Assert.Equal(0x303, np.NetPlugVersion);
                Assert.True(np.NetPlugPresent);
            }
            Assert.True(local.NetPlugIsRoot);
            Assert.False(remote.NetPlugIsRoot);

            // a new AV segment, the NMK matching none
            Segment seg = local.NetPlugIsSegment;
            Assert.Equal(SegmentType.HomePlugAV, seg.SegType);
            Assert.Equal(new HomePlugKey("Secret-AV-1", HomePlugKeyType.HomePlugAV_NMK).Keyx, seg.SegNEK.Keyx);
            Assert.Same(seg, remote.NetPlugSegment);
            Assert.Equal("NetAV-1", seg.SegName);

            Assert.Equal(98, remote.NetPlugRateRx);
            Assert.Equal(87, remote.NetPlugRateTx);
            Assert.Equal(NetPlugStatus.Bon, remote.GetNetPlugStatus());
            Assert.Equal(NetPlugStatus.LocaleOK, local.GetNetPlugStatus());

            // The remote adapter's stations hang on its NetPlug. The station behind the local
            // adapter is put on the pseudo local NetPlug instead.
            Assert.Same(remote, Sta("0016D30A0021").StaIsNetPlug);
            Assert.Same(remote, Sta("0016D30A0022").StaIsNetPlug);
            Assert.Same(SoftPlug.NetPlugs.PseudoNetPlugLocale, Sta("0016D30A0011").StaIsNetPlug);
        }

        [Fact]
        public void KeyPushSetsTheSegmentNmkOnTheRemoteThenTheLocalAdapter()
        {
            Discover();
            Segment bureau = Bureau("DistanteAV-0002");
            string nmk = BitConverter.ToString(bureau.SegNEK.Keyx).Replace("-", "").ToLower();

            Assert.True(HomePlugAVPacket.SendEncryptionKeyRequest(Plug(RemoteMac)));
            Assert.True(Until(() => Plug(RemoteMac).NetPlugActive, 5));
            Assert.Contains("adapter " + RemoteMac + " nmk " + nmk, SimLog());

            Assert.True(HomePlugAVPacket.SendEncryptionKeyRequest(Plug(LocalMac), true));
            Assert.True(Until(() => Plug(LocalMac).NetPlugActive, 5));
            Assert.Contains("adapter " + LocalMac + " nmk " + nmk, SimLog());

            // both now report the new key: they are found again in the configured segment
            Assert.True(Until(() => Plug(LocalMac).NetPlugIsSegment == bureau && Plug(RemoteMac).NetPlugIsSegment == bureau,
                              10));
        }

        [Fact]
        public void ActiverSegmentPushesToTheRemoteAdapterBeforeTheRoot()
        {
            Discover();
            Segment bureau = Bureau("DistanteAV-0002");

            HomePlugAVPacket.ActiverSegment(bureau);

            Assert.True(Until(() => Plug(LocalMac).NetPlugActive && Plug(RemoteMac).NetPlugActive, 5));
            List<string> keys = SimLog().Where(l => l.Contains(" nmk ")).ToList();
            Assert.Equal(2, keys.Count);
            Assert.StartsWith("adapter " + RemoteMac, keys[0]);
            Assert.StartsWith("adapter " + LocalMac, keys[1]);
        }

        [Fact]
        public void KeyPushToARemoteWithoutItsDakIsRefused()
        {
            Discover();
            Bureau(null);
            NetPlug remote = Plug(RemoteMac);
            // The flag is set here, so the check below can pass only if the request or the
            // adapter's refusal clears it.
            remote.NetPlugActive = true;

            // without DAK nothing is sent
            Assert.False(HomePlugAVPacket.SendEncryptionKeyRequest(remote));
            // with another adapter's DAK the adapter refuses it: the NetPlug is not active
            remote.NetPlugDEK = new HomePlugKey("LocaleAV-0001", HomePlugKeyType.HomePlugAV_DAK);
            Assert.True(HomePlugAVPacket.SendEncryptionKeyRequest(remote));
            Assert.False(Until(() => remote.NetPlugActive, 3));
            Assert.DoesNotContain(SimLog(), l => l.Contains(" nmk "));
        }

        [Fact]
        public void UpgradeWritesTheImageAndTheAdapterReportsTheNewVersion()
        {
            Discover();
            FirmwareAV.FirmwareAV firmware = new FirmwareAV.FirmwareAV();
            List<KeyValuePair<string, int>> progress = new List<KeyValuePair<string, int>>();
            FirmwareAV.FirmwareAV.AddDelegateIhmShowProgress((s, p) => progress.Add(new KeyValuePair<string, int>(s, p)));
            NetPlug local = Plug(LocalMac);
            // '<' means the local adapter's firmware is older than the image this FirmwareAV
            // carries, so an upgrade is due.
            Assert.Equal('<', firmware.CompareVersions(local.NetPlugFirmwareVersion));

            firmware.Upgrader(local);

            Assert.Contains("adapter " + LocalMac + " nvm 65536 bytes", SimLog());
            Assert.Contains("adapter " + LocalMac + " firmware " + firmware.FirmwareVersionStr, SimLog());
            Assert.Equal(firmware.FirmwareVersionStr, local.NetPlugFirmwareVersion);
            Assert.Equal(0x401, local.NetPlugVersion);
            Assert.Equal(100, progress.Last().Value);
            // Percentages never go back and end at 100. The distinct keys must appear in this
            // order, and each must have a text in the window's strings.
            for (int i = 1; i < progress.Count; i++)
                Assert.True(progress[i].Value >= progress[i - 1].Value);
            Assert.Equal(new[] { "NetPlug.Upgrader.AV.Nvm", "NetPlug.Upgrader.AV.Ecriture", "NetPlug.Upgrader.AV.Enregistrement",
                                 "NetPlug.Upgrader.AV.Redemarrage", "NetPlug.Upgrader.AV.Termine" },
                         progress.Select(p => p.Key).Distinct());
            Assert.All(progress, p => Assert.NotNull(Window.Strings.GetString(p.Key)));
        }

        [Fact]
        public void UpgradeOfAnAdapterThatDoesNotAnswerThrows()
        {
            FirmwareAV.FirmwareAV firmware = new FirmwareAV.FirmwareAV();
            // A NetPlug made here rather than discovered, so no confirmation comes back; the
            // exception's message names GetNvmParameters, the step that gave up.
            Exception e = Assert.ThrowsAny<Exception>(() => firmware.Upgrader(new NetPlug("00B052AA00FF")));
            Assert.Contains("GetNvmParameters", e.Message);
        }
    }

    /// <summary>Confirmations built here and handed to the decoder.</summary>
    public class HomePlugAVFrameTests
    {
        public HomePlugAVFrameTests()
        {
            // The MIB is static state, reset here and given its no-segment and default segments,
            // so no NetPlug is known before the first frame.
            Mib.Reset();
            SoftPlug.Segments.InitNoSegment();
            SoftPlug.Segments.InitDefaultSegment(null, null);
        }

        /// <summary>A frame from _src with the AV header of _mmtype and _payload.</summary>
        static HomePlugAVPacket Frame(string _src, int _mmtype, byte[] _oui, params byte[] _payload)
        {
            // Destination 00:16:D3:00:00:01, then the source, EtherType 88E1, a zero byte and
            // MMTYPE with the low byte first, so 0xA001 is written 01 A0. The frame is not padded
            // to 60 bytes.
            List<byte> f = new List<byte>(new byte[] { 0x00, 0x16, 0xD3, 0, 0, 1 });
            f.AddRange(PhysicalAddress.Parse(_src).GetAddressBytes());
            f.AddRange(new byte[] { 0x88, 0xE1, 0, (byte)_mmtype, (byte)(_mmtype >> 8) });
            f.AddRange(_oui);
            f.AddRange(_payload);
            return new HomePlugAVPacket(new EthernetPacket(f.ToArray(), new PcapHeader(DateTime.Now, f.Count)));
        }

        [Fact]
        public void ShortOrForeignConfirmationsChangeNothing()
        {
            byte[] oui = { 0x00, 0xB0, 0x52 };
            // another vendor's OUI
            Assert.False(Frame(HomePlugAVTests.LocalMac, 0xA001, new byte[] { 0, 4, 0x87 }, 0, 1, 4, 0x41, 0x42, 0x43, 0x44).DecodePacket());
            // a version confirmation with an error status
            Assert.True(Frame(HomePlugAVTests.LocalMac, 0xA001, oui, 1, 1, 4, 0x41, 0x42, 0x43, 0x44).DecodePacket());
            // The error status makes the decoder accept the frame yet create no NetPlug.
            Assert.Null(HomePlugAVTests.Plug(HomePlugAVTests.LocalMac));

            // Status 0 followed by 1, the length 4 and ASCII "ABCD" sets that firmware string. The
            // remote adapter is made the same way, so the network information below has a NetPlug
            // to update.
            Assert.True(Frame(HomePlugAVTests.LocalMac, 0xA001, oui, 0, 1, 4, 0x41, 0x42, 0x43, 0x44).DecodePacket());
            Assert.Equal("ABCD", HomePlugAVTests.Plug(HomePlugAVTests.LocalMac).NetPlugFirmwareVersion);
            Assert.True(Frame(HomePlugAVTests.RemoteMac, 0xA001, oui, 0, 1, 4, 0x41, 0x42, 0x43, 0x44).DecodePacket());
            // network information announcing two stations but holding one
            byte[] nwInfo = new byte[1 + 18 + 15];
            // Only one 15-byte entry follows, at bytes 19 to 33: the remote MAC at 19 and the rate
            // 80 at 32.
            nwInfo[0] = 1;
            nwInfo[18] = 2;
            Array.Copy(PhysicalAddress.Parse(HomePlugAVTests.RemoteMac).GetAddressBytes(), 0, nwInfo, 19, 6);
            nwInfo[32] = 80;
            HomePlugAVPacket p = Frame(HomePlugAVTests.LocalMac, 0xA039, oui, nwInfo);
            Assert.True(p.DecodePacket());
            // The short frame is flagged as an error, yet the whole entry before the gap has
            // already set the remote's receive rate.
            Assert.True(p.Erreur);
            Assert.Equal(80, HomePlugAVTests.Plug(HomePlugAVTests.RemoteMac).NetPlugRateRx);
            // a bridging table announcing more addresses than it holds
            p = Frame(HomePlugAVTests.RemoteMac, 0x6021, new byte[0], 1, 1, 3, 0x00, 0x16, 0xD3, 0x0A, 0x00, 0x21);
            Assert.True(p.DecodePacket());
            Assert.True(p.Erreur);
            // This MMTYPE takes no vendor OUI. Unlike the network information, nothing of it is
            // kept: the one MAC it holds yields no station.
            Assert.Null(HomePlugAVTests.Sta("0016D30A0021"));
            // an NMK read refused
            byte[] nmkRead = new byte[16 + 16];
            nmkRead[0] = 0x10;
            nmkRead[4] = 2;
            nmkRead[6] = 16;
            nmkRead[8] = 0x64;
            p = Frame(HomePlugAVTests.LocalMac, 0xA025, oui, nmkRead);
            Assert.True(p.DecodePacket());
            // The refused read leaves the NMK unread and the adapter in the AV no-segment.
            Assert.False(HomePlugAVTests.Plug(HomePlugAVTests.LocalMac).NekLue);
            Assert.Same(SoftPlug.Segments.NoAVSegment, HomePlugAVTests.Plug(HomePlugAVTests.LocalMac).NetPlugIsSegment);
        }
    }

    public class FirmwareAVTests
    {
        [Fact]
        public void CompareVersionsOrdersTheFourNumbersAfterMac()
        {
            FirmwareAV.FirmwareAV firmware = new FirmwareAV.FirmwareAV();
            Assert.Equal("INT6000-MAC-4-1-4102-00-3679-20090724-FINAL-B", firmware.FirmwareVersionStr);
            // The result tells how the given string stands against the image's 4-1-4102-00. 4-0
            // and 4-1-4101-99 are older, since the numbers decide from left to right. 4-1-4102-01
            // is newer despite its older date, as only four numbers count. 10-0 beats 4-1 because
            // the parts are compared as numbers, not text. Another chip, a string without the
            // numbers, or null gives 'x'.
            Assert.Equal('=', firmware.CompareVersions("INT6000-MAC-4-1-4102-00-3679-20090724-FINAL-B"));
            Assert.Equal('<', firmware.CompareVersions("INT6000-MAC-4-0-4102-00-3679-20090724-FINAL-B"));
            Assert.Equal('<', firmware.CompareVersions("INT6000-MAC-4-1-4101-99-3679-20090724-FINAL-B"));
            Assert.Equal('>', firmware.CompareVersions("INT6000-MAC-4-1-4102-01-3000-20080101-FINAL-B"));
            Assert.Equal('>', firmware.CompareVersions("INT6000-MAC-10-0-0000-00"));
            Assert.Equal('x', firmware.CompareVersions("INT5500-MAC-3-1-3134-01-1010-20060803-FINAL-B"));
            Assert.Equal('x', firmware.CompareVersions("INT6000-BOOTLOADER"));
            Assert.Equal('x', firmware.CompareVersions(null));
        }
    }
}
