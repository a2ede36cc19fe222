/*
 * Exercises the inventory model (Segments, NetPlugs, Stations, Config) without adapters. It covers
 * building it by hand, its lookup and uniqueness rules, the XML round trip through MibXml, and
 * what stays unchanged when an edit, a read or a write fails. Every test starts from Mib.Reset in
 * the constructor and writes to its own temp file, which Dispose removes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using SoftPlugMib;
using Xunit;

namespace Tests
{
    public class InventoryTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance: xUnit builds one instance per test, so no two tests share a
        /// file.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), "lorroto-inventory-" + Guid.NewGuid() + ".xml");

        public InventoryTests()
        {
            Mib.Reset();
        }

        public void Dispose()
        {
            // File.Delete does not throw on a missing file, so this also covers tests that never
            // wrote one; the ".old" name beside it is removed too.
            File.Delete(file);
            File.Delete(file + ".old");
        }

        [Fact]
        public void InventoryIsSavedAndReadBack()
        {
            SoftPlug.Segments.InitNoSegment();
            SoftPlug.Segments.InitDefaultSegment(null, null);
            // The expected names join the prefixes Mib.Reset sets with a dash: "Net" and "Public"
            // give Net-Public, and "NetAV" and "Public" give NetAV-Public.
            Assert.Equal("Net-Public", SoftPlug.Segments.HomePlugSegment.SegName);
            Assert.Equal("NetAV-Public", SoftPlug.Segments.HomePlugAVSegment.SegName);

            Segment maison = new Segment("Maison", SegmentType.HomePlug14M85M, "MaisonSecret");
            SoftPlug.Segments.Add(maison);
            // With no name given, the AV segment is named from the NetAV prefix and a number, here
            // NetAV-1. Its NEK is 16 raw bytes with no passphrase, so after the round trip it is
            // compared by Keyx.
            Segment bureau = new Segment(null, SegmentType.HomePlugAV, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
            bureau.SegConfig = true;
            SoftPlug.Segments.Add(bureau);
            Assert.Equal("NetAV-1", bureau.SegName);
            // A second segment with the same NEK passphrase is refused in the constructor itself,
            // as is the NetPlug below that reuses SalonDek1.
            Assert.Throws<ArgumentException>(() => new Segment("Autre", SegmentType.HomePlug14M85M, "MaisonSecret"));

            NetPlug salon = new NetPlug("00B052000001", "Salon", "SalonDek1", NetPlugType.CPL85M, maison, true);
            SoftPlug.NetPlugs.Add(salon);
            // Cave is a CPL200M in an AV segment, and its DEK passphrase is expected back with key
            // type HomePlugAV_DAK.
            NetPlug cave = new NetPlug("00B052000002", "Cave", "CaveDak01", NetPlugType.CPL200M, bureau, true);
            SoftPlug.NetPlugs.Add(cave);
            Assert.Throws<ArgumentException>(() => new NetPlug("00B052000003", "Autre", "SalonDek1", NetPlugType.CPL85M, maison, true));

            Station pc = new Station("0016D3000001", "Portable", StationType.PC, null, salon, true);
            SoftPlug.Stations.Add(pc);
            StationIpWifi borne = new StationIpWifi("0016D3000002", "Borne", StationType.LEAWIFI1, null, salon, true, false,
                IPAddress.Parse("192.168.1.20"), IPAddress.Parse("255.255.255.0"), IPAddress.Parse("192.168.1.1"));
            borne.StaWifiCfgSsid = "maison";
            borne.StaWifiCfgWep = "cle-wep";
            borne.StaWifiCfgRemoteMac = PhysicalAddress.Parse("0016D3000009");
            SoftPlug.Stations.Add(borne);
            StationIpVideo camera = new StationIpVideo("0016D3000003", "Camera", StationType.LEAVIDEO1, null, cave, true, true);
            camera.StaVideoCfgName = "Entree";
            camera.StaVideoCfgResolution = StationIpVideoResolution._640X480;
            camera.StaVideoCfgRefresh = StationIpVideoRefresh._60HZ;
            camera.StaIpCfgMngtPasswd = "admin";
            SoftPlug.Stations.Add(camera);

            SoftPlug.Config.LanIf = "veth7";
            SoftPlug.Config.Language = SoftPlugLanguage.English;
            SoftPlug.Config.NekAuto = true;

            Assert.Same(salon, SoftPlug.NetPlugs.GetNetPlugByDEK(new HomePlugKey("SalonDek1", HomePlugKeyType.HomePlug14M85M_DEK)));
            Assert.Same(maison, SoftPlug.Segments.GetSegmentByNEK(new HomePlugKey("MaisonSecret", HomePlugKeyType.HomePlug14M85M_NEK)));
            Assert.Same(borne, SoftPlug.Stations.GetStationByMacAddr(new byte[] { 0x00, 0x16, 0xD3, 0, 0, 2 }));
            // The expected order puts borne ahead of pc, although pc was added first.
            Assert.Equal(new[] { borne, pc }, SoftPlug.Stations.GetStationsByNetPlug(salon));

            // Write, wipe the in-memory inventory, then read, so every assertion below checks the
            // reloaded objects and not the ones built above.
            Assert.True(new MibXml(file).WriteConfig());
            Mib.Reset();
            Assert.True(new MibXml(file).ReadConfig());

            Assert.Equal("veth7", SoftPlug.Config.LanIf);
            Assert.Equal(SoftPlugLanguage.English, SoftPlug.Config.Language);
            Assert.True(SoftPlug.Config.NekAuto);

            Segment m = SoftPlug.Segments.GetSegmentByName("Maison");
            // A segment made from a passphrase keeps it: Key returns the text, not only the bytes.
            Assert.Equal("MaisonSecret", m.SegNEK.Key);
            Segment b = SoftPlug.Segments.GetSegmentByName("NetAV-1");
            Assert.Equal(SegmentType.HomePlugAV, b.SegType);
            Assert.Equal(bureau.SegNEK.Keyx, b.SegNEK.Keyx);
            Assert.NotNull(SoftPlug.Segments.GetSegmentByName("Net-Public"));

            NetPlug s = SoftPlug.NetPlugs.GetNetPlugByName("Salon");
            Assert.Same(m, s.NetPlugCfgSegment);
            Assert.Equal(NetPlugType.CPL85M, s.NetPlugCfgType);
            Assert.Equal(salon.NetPlugDEK.Keyx, s.NetPlugDEK.Keyx);
            NetPlug c = SoftPlug.NetPlugs.GetNetPlugByMacAddr(new byte[] { 0x00, 0xB0, 0x52, 0, 0, 2 });
            Assert.Equal("Cave", c.NetPlugName);
            Assert.Equal(HomePlugKeyType.HomePlugAV_DAK, c.NetPlugDEK.KeyType);

            Assert.Equal(StationType.PC, SoftPlug.Stations.GetStationByName("Portable").StaType);
            StationIpWifi w = (StationIpWifi)SoftPlug.Stations.GetStationByName("Borne");
            // Station-to-NetPlug links come back as references to the reloaded objects (s and c),
            // not as mere equal names.
            Assert.Same(s, w.StaCfgNetPlug);
            Assert.False(w.StaIpCfgDhcp);
            Assert.Equal(IPAddress.Parse("192.168.1.20"), w.StaIpCfgAddr);
            Assert.Equal(IPAddress.Parse("192.168.1.1"), w.StaIpCfgDefaultGW);
            Assert.Equal("maison", w.StaWifiCfgSsid);
            Assert.Equal("cle-wep", w.StaWifiCfgWep);
            Assert.False(w.StaWifiCfgApMode);
            Assert.Equal(PhysicalAddress.Parse("0016D3000009"), w.StaWifiCfgRemoteMac);
            StationIpVideo v = (StationIpVideo)SoftPlug.Stations.GetStationByName("Camera");
            Assert.Same(c, v.StaCfgNetPlug);
            Assert.True(v.StaIpCfgDhcp);
            Assert.Equal("Entree", v.StaVideoCfgName);
            Assert.Equal(StationIpVideoResolution._640X480, v.StaVideoCfgResolution);
            Assert.Equal(StationIpVideoRefresh._60HZ, v.StaVideoCfgRefresh);
            Assert.Equal("admin", v.StaIpCfgMngtPasswd);
        }

        [Fact]
        public void AChangeThatFailsLosesNothing()
        {
            SoftPlug.Segments.InitNoSegment();
            Segment maison = new Segment("Maison", SegmentType.HomePlug14M85M, "MaisonSecret");
            SoftPlug.Segments.Add(maison);
            // Each failing change must leave the object reachable under its old name or MAC. The
            // cases are a bad segment name, a MAC already used by salon, and a PC-to-PC migration
            // that returns null.
            Assert.ThrowsAny<ArgumentException>(() => maison.SegName = "Net_???");
            Assert.Same(maison, SoftPlug.Segments.GetSegmentByName("Maison"));

            NetPlug salon = new NetPlug("00B052000001", "Salon", null, NetPlugType.CPL85M, maison, true);
            SoftPlug.NetPlugs.Add(salon);
            NetPlug cave = new NetPlug("00B052000002", "Cave", null, NetPlugType.CPL85M, maison, true);
            SoftPlug.NetPlugs.Add(cave);
            Assert.ThrowsAny<Exception>(() => cave.NetPlugMacAddress = salon.NetPlugMacAddress);
            Assert.Same(cave, SoftPlug.NetPlugs.GetNetPlugByName("Cave"));
            Assert.Same(cave, SoftPlug.NetPlugs.GetNetPlugByMacAddr(new byte[] { 0x00, 0xB0, 0x52, 0, 0, 2 }));

            Station pc = new Station("0016D3000001", "Portable", StationType.PC, null, salon, true);
            SoftPlug.Stations.Add(pc);
            Assert.Null(SoftPlug.Stations.Migrate2StationIp(pc, StationType.PC, null));
            Assert.Same(pc, SoftPlug.Stations.GetStationByName("Portable"));

            SoftPlug.ConfigModif = true;
            // The ".d" directory is never created, so the write fails. ConfigModif must stay true
            // so that unsaved changes are not reported as saved.
            Assert.False(new MibXml(Path.Combine(file + ".d", "SoftPlug.xml")).WriteConfig());
            Assert.True(SoftPlug.ConfigModif);
        }

        /// <summary>
        /// Each body has one bad value: a non-boolean Advanced, a three-letter NEK passphrase, the
        /// unknown NetPlug type CPL999, and an IP octet above 255. ReadConfig must return false for
        /// each.
        /// </summary>
        [Theory]
        [InlineData("<Global><Advanced>yes</Advanced></Global>")]
        [InlineData("<Segments><Segment><Name>S</Name><Type>HomePlug14M85M</Type><NEKa>abc</NEKa></Segment></Segments>")]
        [InlineData("<Segments><Segment><Name>S</Name><Type>HomePlug14M85M</Type><NEKa>SecretS1</NEKa><NetPlugs><NetPlug><Mac>00B052000001</Mac><Type>CPL999</Type></NetPlug></NetPlugs></Segment></Segments>")]
        [InlineData("<Segments><Segment><Name>S</Name><Type>HomePlug14M85M</Type><NEKa>SecretS1</NEKa><NetPlugs><NetPlug><Mac>00B052000001</Mac><Type>CPL85M</Type><Stations><Station><Mac>0016D3000001</Mac><Type>LEAWIFI1</Type><IpAddr>300.1.1.1</IpAddr></Station></Stations></NetPlug></NetPlugs></Segment></Segments>")]
        public void ConfigWithABadValueIsRefused(string _body)
        {
            File.WriteAllText(file, "<SoftPlug>" + _body + "</SoftPlug>");
            Assert.False(new MibXml(file).ReadConfig());
        }

        [Fact]
        public void MissingOrForeignFileKeepsTheInventory()
        {
            SoftPlug.Segments.InitNoSegment();
            // The file does not exist yet, and the three segments InitNoSegment put in must still
            // be there afterwards. A root element other than SoftPlug is refused as well.
            Assert.False(new MibXml(file).ReadConfig());
            Assert.Equal(3, SoftPlug.Segments.Count);
            File.WriteAllText(file, "<Other/>");
            Assert.False(new MibXml(file).ReadConfig());
        }
    }
}
