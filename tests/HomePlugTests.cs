/*
 * Runs the program (ProgramRun) against adapters described to PlugSimRunner, and checks HomePlug
 * discovery, segment assignment, station tracking and key pushes. Each adapter is one Adapter(...)
 * string, so concatenating strings plays several at once, and sim.Start replaces the whole set
 * mid-test. Tests read state back through Plug and Sta. Any assertion that depends on discovery
 * first waits for the state it needs with Until. Key pushes are checked both by the return of the
 * HomePlugPacket calls and by lines the runner logs as "<mac> nek <hex key>".
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using SoftPlugMib;
using SoftPlugScrut;
using TeldeRel;
using Xunit;
using static Tests.PlugSimRunner;
using static Tests.ProgramRun;

namespace Tests
{
    /// <summary>
    /// xUnit never runs tests of the same collection in parallel, and these tests share the
    /// program's static inventory (SoftPlug.*) and the adapters on the network.
    /// </summary>
    [Collection("net")]
    public class HomePlugTests
    {
        /// <summary>
        /// Firmware string of the 85M adapters; discovery must report it back verbatim and map it
        /// to HomePlugFirmwareVersion.V1_8.
        /// </summary>
        const string Fw85M = "INT5500-MAC-3-1-3134-01-1010-20060803-FINAL-B";
        /// <summary>
        /// Keys are hex strings (KeyxToString) made from passphrases, the form Adapter takes. All
        /// three adapters share Nek so they land in one segment; Dek2 and Dek3 belong to the two
        /// remotes.
        /// </summary>
        static readonly string Nek = Hex("MaisonCle", HomePlugKeyType.HomePlug14M85M_NEK);
        static readonly string Dek2 = Hex("Distante2", HomePlugKeyType.HomePlug14M85M_DEK);
        static readonly string Dek3 = Hex("Distante3", HomePlugKeyType.HomePlug14M85M_DEK);

        static string Hex(string _pass, HomePlugKeyType _type)
        {
            return new HomePlugKey(_pass, _type).KeyxToString;
        }

        /// <summary>
        /// Adapter arguments as used here are the MAC, the kind, whether it is the local (root)
        /// adapter, the firmware, the DEK hex (empty for the local one), the NEK hex and the
        /// stations behind it. Station's number becomes the station's last IP octet, as the check
        /// on TestNetwork.Net + 21 shows.
        /// </summary>
        static readonly string Local85 = Adapter("00B052000001", "85M", true, Fw85M, "", Nek, Station("0016D3000011", 11));
        static readonly string Remote85 = Adapter("00B052000002", "85M", false, Fw85M, Dek2, Nek, Station("0016D3000021", 21));
        static readonly string Remote14 = Adapter("00B052000003", "14M", false, "INT51X1", Dek3, Nek, Station("0016D3000031", 31));

        /// <summary>
        /// True once every listed MAC is present and sits in a real segment rather than NoSegment,
        /// which is the point where segment checks can be made. False if that takes longer than the
        /// 15000 budget.
        /// </summary>
        static bool Seen(params string[] _macs)
        {
            return Until(() => _macs.All(m => Plug(m).NetPlugPresent && Plug(m).NetPlugIsSegment != SoftPlug.Segments.NoSegment), 15000);
        }

        [Fact]
        public void DiscoveryFindsPlugsSegmentAndStations()
        {
            using (PlugSimRunner sim = new PlugSimRunner(Local85 + Remote85 + Remote14))
            using (new ProgramRun())
            {
                Assert.True(Seen("00B052000001", "00B052000002", "00B052000003"));
                // Rates, the remote 14M's station and the local firmware arrive after presence, so
                // they get their own wait before anything reads them.
                Assert.True(Until(() => Plug("00B052000002").NetPlugRateTx > 0 && Plug("00B052000002").NetPlugRateRx > 0
                                     && Plug("00B052000003").NetPlugRateTx > 0 && Sta("0016D3000031") != null
                                     && Plug("00B052000001").NetPlugFirmwareVersion != null, 10000));
                NetPlug local = Plug("00B052000001"), remote = Plug("00B052000002"), plug14 = Plug("00B052000003");

                // the NEK matches no segment of the config: a new one
                Segment seg = local.NetPlugIsSegment;
                Assert.Equal(Nek, seg.SegNEK.KeyxToString);
                // These are reference checks: the plugs must share one Segment object, and it must
                // be distinct from the built-in HomePlugSegment.
                Assert.NotSame(SoftPlug.Segments.HomePlugSegment, seg);
                Assert.Same(seg, remote.NetPlugIsSegment);
                Assert.Same(seg, plug14.NetPlugIsSegment);

                Assert.True(local.NetPlugIsRoot);
                Assert.Equal(HomePlugProtocol.HomePlug85M, local.NetPlugProtocol);
                Assert.Equal(NetPlugType.CPL85M, local.NetPlugCfgType);
                Assert.Equal(Fw85M, local.NetPlugFirmwareVersion);
                Assert.Equal(HomePlugFirmwareVersion.V1_8, local.NetPlugVersion);
                Assert.False(remote.NetPlugIsRoot);
                Assert.Equal(HomePlugProtocol.HomePlug85M, remote.NetPlugProtocol);
                Assert.InRange(remote.NetPlugRateRx, 60, 66);
                Assert.False(plug14.NetPlugIsRoot);
                Assert.Equal(HomePlugProtocol.HomePlug14M, plug14.NetPlugProtocol);
                Assert.InRange(plug14.NetPlugRateRx, 9, 12);

                // stations behind their NetPlug (the local adapter's on the PC side), IP by ARP
                Assert.True(Until(() => Sta("0016D3000011").StaIpAddrDyn != null && Sta("0016D3000021").StaIpAddrDyn != null
                                     && Sta("0016D3000031").StaIpAddrDyn != null, 5000));
                // The local adapter's own station is attributed to PseudoNetPlugLocale, not to the
                // local NetPlug object.
                Assert.Same(SoftPlug.NetPlugs.PseudoNetPlugLocale, Sta("0016D3000011").StaIsNetPlug);
                Assert.Same(remote, Sta("0016D3000021").StaIsNetPlug);
                Assert.Same(plug14, Sta("0016D3000031").StaIsNetPlug);
                // Worked example: Station("0016D3000021", 21) is behind Remote85, so its learned
                // address is TestNetwork.Net followed by 21.
                Assert.Equal(IPAddress.Parse(TestNetwork.Net + 21), Sta("0016D3000021").StaIpAddrDyn);

                // the remote 85M is no longer played: absent after 10 s, the others stay
                sim.Start(Local85 + Remote14);
                // The wait budget is larger than the absence delay, so the timeout cannot race it.
                // The other two plugs must still be present at the moment this returns.
                Assert.True(Until(() => !remote.NetPlugPresent, 15000));
                Assert.True(local.NetPlugPresent && plug14.NetPlugPresent);
            }
        }

        [Fact]
        public void LocalHomePlug14MAnd85MV1_5HaveTheirOwnDiscovery()
        {
            // A second NEK, so the V1.5 85M local and its remote form a segment apart from the 14M
            // pair on Nek.
            string nek2 = Hex("AutreCle", HomePlugKeyType.HomePlug14M85M_NEK);
            using (new PlugSimRunner(
                Adapter("00B052000004", "14M", true, "INT51X1", "", Nek, "")
                + Remote14
                + Adapter("00B052000005", "85M", true, "INT5500-MAC-1-1-0101-00-0100-20040101-FINAL-A", "", nek2, "")
                + Adapter("00B052000006", "85M", false, Fw85M, "", nek2, Station("0016D3000061", 61))))
            using (new ProgramRun())
            {
                Assert.True(Seen("00B052000004", "00B052000003", "00B052000005", "00B052000006"));
                Assert.True(Until(() => Plug("00B052000003").NetPlugRateTx > 0 && Sta("0016D3000031") != null && Sta("0016D3000061") != null, 10000));

                // 14M local: its EPROM NEK gives the segment, network statistics its remote's rate,
                // bridging characteristics the stations behind that remote
                NetPlug local14 = Plug("00B052000004");
                Assert.True(local14.NetPlugIsRoot);
                Assert.Equal(HomePlugProtocol.HomePlug14M, local14.NetPlugProtocol);
                Assert.Equal(Nek, local14.NetPlugIsSegment.SegNEK.KeyxToString);
                Assert.True(local14.NetPlugActive);
                Assert.Same(local14.NetPlugIsSegment, Plug("00B052000003").NetPlugIsSegment);
                // The test waits only for the 14M remote's transmit rate; read through a 14M
                // local, its receive rate is expected to stay at -1.
                Assert.Equal(-1, Plug("00B052000003").NetPlugRateRx);
                Assert.Same(Plug("00B052000003"), Sta("0016D3000031").StaIsNetPlug);

                // 85M local in version 1.5: NEK read in memory, V1.5 bridge tables
                NetPlug local15 = Plug("00B052000005");
                // The older firmware string must map to V1_5, and the segment and station checks
                // that follow must hold on that path too.
                Assert.Equal(HomePlugFirmwareVersion.V1_5, local15.NetPlugVersion);
                Assert.Equal(nek2, local15.NetPlugIsSegment.SegNEK.KeyxToString);
                Assert.Same(local15.NetPlugIsSegment, Plug("00B052000006").NetPlugIsSegment);
                Assert.Same(Plug("00B052000006"), Sta("0016D3000061").StaIsNetPlug);
            }
        }

        [Fact]
        public void KeyPushTakesTheSegmentNek()
        {
            using (PlugSimRunner sim = new PlugSimRunner(Local85 + Remote85))
            using (new ProgramRun())
            {
                Assert.True(Seen("00B052000001", "00B052000002"));
                NetPlug local = Plug("00B052000001"), remote = Plug("00B052000002");
                Segment seg = local.NetPlugIsSegment;
                // Replacing SegNEK changes the key that later pushes use. The remote also needs
                // its DEK, since KeyPushToARemoteNeedsItsDekAndARoot shows the push is refused
                // without one.
                seg.SegNEK = new HomePlugKey("NouvelleCle", HomePlugKeyType.HomePlug14M85M_NEK);
                string nek = seg.SegNEK.KeyxToString;
                remote.NetPlugDEK = new HomePlugKey("Distante2", HomePlugKeyType.HomePlug14M85M_DEK);

                // The remote goes first, while the local adapter still holds the old key the two
                // share. The log line proves the remote received exactly the new key.
                Assert.True(HomePlugPacket.SetNetworkEncryptionKey(remote));
                Assert.True(sim.Logged("00B052000002 nek " + nek));
                Assert.True(Until(() => remote.NetPlugActive, 5000));
                Assert.True(HomePlugPacket.SetNetworkEncryptionKey(local));
                Assert.True(sim.Logged("00B052000001 nek " + nek));
                Assert.True(Until(() => local.NetPlugActive, 5000));

                // both still found in the segment, now by its new key
                Assert.True(Until(() => remote.NetPlugPresent && local.NetPlugIsSegment == seg && remote.NetPlugIsSegment == seg, 10000));
            }
        }

        [Fact]
        public void ActiverSegmentPushesToEveryPlugOfTheSegment()
        {
            using (PlugSimRunner sim = new PlugSimRunner(Local85 + Remote85 + Remote14))
            using (new ProgramRun())
            {
                Assert.True(Seen("00B052000001", "00B052000002", "00B052000003"));
                Segment seg = Plug("00B052000001").NetPlugIsSegment;
                seg.SegNEK = new HomePlugKey("NouvelleCle", HomePlugKeyType.HomePlug14M85M_NEK);
                Plug("00B052000002").NetPlugDEK = new HomePlugKey("Distante2", HomePlugKeyType.HomePlug14M85M_DEK);
                Plug("00B052000003").NetPlugDEK = new HomePlugKey("Distante3", HomePlugKeyType.HomePlug14M85M_DEK);

                // ActiverSegment covers the local root as well. Each MAC must then show a matching
                // nek log line and become active; the MAC is the assertion message, so a failure
                // names the plug.
                Assert.True(HomePlugPacket.ActiverSegment(seg));
                foreach (string mac in new[] { "00B052000001", "00B052000002", "00B052000003" })
                {
                    Assert.True(sim.Logged(mac + " nek " + seg.SegNEK.KeyxToString));
                    Assert.True(Until(() => Plug(mac).NetPlugActive, 5000), mac);
                }
            }
        }

        [Fact]
        public void KeyPushToARemoteNeedsItsDekAndARoot()
        {
            // No ProgramRun and no adapters here: the inventory is built by hand after Mib.Reset,
            // so the plug has no discovered root.
            Mib.Reset();
            SoftPlug.Segments.InitNoSegment();
            Segment seg = new Segment("Maison", SegmentType.HomePlug14M85M, "MaisonCle");
            SoftPlug.Segments.Add(seg);
            NetPlug remote = new NetPlug("00B052000002", "Salon", null, NetPlugType.CPL85M, seg, true);
            SoftPlug.NetPlugs.Add(remote);

            // The first refusal is for the missing DEK. The second comes with the DEK set but no
            // root to send through, and ActiverSegment fails for the same segment.
            Assert.False(HomePlugPacket.SetNetworkEncryptionKey(remote));
            remote.NetPlugDEK = new HomePlugKey("Distante2", HomePlugKeyType.HomePlug14M85M_DEK);
            Assert.False(HomePlugPacket.SetNetworkEncryptionKey(remote));
            Assert.False(HomePlugPacket.ActiverSegment(seg));
        }

        [Fact]
        public void StationsGetTheirIpAndHostName()
        {
            string line = TestNetwork.Net + "21 lorrotest-station-21";
            // Maps the station's address (TestNetwork.Net + 21) to a name, so the program's lookup
            // finds lorrotest-station-21. This needs write access to /etc/hosts.
            File.AppendAllText("/etc/hosts", line + "\n");
            try
            {
                using (new PlugSimRunner(Local85 + Remote85))
                using (new ProgramRun())
                {
                    Assert.True(Until(() => Sta("0016D3000021").StaHostname != null, 15000));
                    Assert.Equal(IPAddress.Parse(TestNetwork.Net + 21), Sta("0016D3000021").StaIpAddrDyn);
                    Assert.Equal("lorrotest-station-21", Sta("0016D3000021").StaHostname);
                }
            }
            finally
            {
                // Runs even when an assertion fails, and removes only the appended line.
                File.WriteAllLines("/etc/hosts", File.ReadAllLines("/etc/hosts").Where(l => l != line));
            }
        }
    }
}
