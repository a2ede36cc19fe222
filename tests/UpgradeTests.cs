/*
 * Tests the firmware upgrade, the version comparison and the update check. The upgrade tests run
 * the program against simulated adapters on the test network and judge the outcome by the
 * simulator's log lines and by the version the program reads back afterwards. The update-check
 * tests write an XML file to the temp folder and point Upgrade.UpdateInfoUrl at it. They reset
 * Upgrade's static fields before and after each check. The static switches these tests set (locks,
 * progress delegate, netPlugUpgraded) are put back inside each test, so later tests start clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SoftPlugMib;
using SoftPlugScrut;
using TeldeRel;
using Xunit;
using static Tests.PlugSimRunner;
using static Tests.ProgramRun;
using Upgrade = SoftPlugUpgrade.SoftPlugUpgrade;

namespace Tests
{
    /// <summary>
    /// The "net" collection shares the one TestNetwork fixture, and with test parallelization
    /// disabled these tests never overlap on the static state they change.
    /// </summary>
    [Collection("net")]
    public class UpgradeTests
    {
        const string Embedded = "INT5500-MAC-3-2-3300-00-1200-20070601-FINAL-B";

        [Fact]
        public void UpgraderWritesTheEmbeddedFirmware()
        {
            string nek = new HomePlugKey("MaisonCle", HomePlugKeyType.HomePlug14M85M_NEK).KeyxToString;
            // The simulated adapter starts on a version older than Embedded, so CompareVersions
            // gives '<' and an upgrade is due.
            using (PlugSimRunner sim = new PlugSimRunner(Adapter("00B052000001", "85M", true, "INT5500-MAC-3-1-3134-01-1010-20060803-FINAL-B", "", nek, "")))
            using (new ProgramRun())
            {
                // Until the program has read the adapter's version it is null, and
                // CompareVersions(null) gives 'x', as the comparison test shows.
                Assert.True(Until(() => Plug("00B052000001").NetPlugFirmwareVersion != null, 15000));
                NetPlug np = Plug("00B052000001");
                FirmwareTurbo.FirmwareTurbo firmware = new FirmwareTurbo.FirmwareTurbo();
                Assert.Equal('<', firmware.CompareVersions(np.NetPlugFirmwareVersion));
                List<Tuple<string, int>> progress = new List<Tuple<string, int>>();
                // Records each (string key, percent) pair the upgrade reports; the delegate is set
                // back to null after the upgrade so later runs do not add to this list.
                HomePlugPacket.AddDelegateIhmShowProgress((s, p) => progress.Add(Tuple.Create(s, p)));

                // as the NetPlug panel's upgrade thread does
                ScrutSend.Locked = true;
                ScrutRecvIp.Locked = true;
                firmware.Upgrader(np);
                ScrutSend.Locked = false;
                ScrutRecvIp.Locked = false;
                // Clearing the version makes the wait below pass only once the program has read
                // the version again from the upgraded adapter, not the old one.
                np.NetPlugFirmwareVersion = null;
                HomePlugPacket.AddDelegateIhmShowProgress(null);

                // The simulator logs the modules it committed, then the firmware string it now
                // holds.
                Assert.True(sim.Logged("00B052000001 modules committed 10 20 80 100"));
                Assert.True(sim.Logged("00B052000001 firmware " + Embedded));
                Assert.True(Until(() => np.NetPlugFirmwareVersion != null, 10000));
                Assert.Equal(Embedded, np.NetPlugFirmwareVersion);
                Assert.Equal('=', firmware.CompareVersions(np.NetPlugFirmwareVersion));
                // Percents must come exactly in this order, each with a key found in the string
                // table and none reported twice.
                Assert.Equal(new[] { 0, 10, 20, 30, 60, 100 }, progress.Select(p => p.Item2));
                Assert.All(progress, p => Assert.NotNull(Window.Strings.GetString(p.Item1)));
                Assert.Equal(progress.Count, progress.Select(p => p.Item1).Distinct().Count());
            }
        }

        [Fact]
        public void ARemoteAVNetPlugUpgradedFromThePanelTakesItsSegmentKeyThroughItsDAK()
        {
            // The local adapter is expected to become root; the remote one is the far adapter the
            // panel upgrades.
            const string local = "00B0520000A1", remote = "00B0520000A2";
            using (PlugSimRunner sim = new PlugSimRunner(NetPlugTests.Adapters()))
            using (Window w = new Window(NetPlugTests.Config()))
            {
                Assert.True(Until(() => Plug(local).NetPlugIsRoot && Plug(remote).NetPlugPresent, 15000));
                NetPlugTests.Act(w, "Chambre 2", "Upgrader");
                Assert.Equal(NetPlugTests.Told(w, "NetPlug.Upgrader.Err003", Plug(remote)), LorroTo.Message.Last);
                Assert.True(sim.Logged("adapter " + remote + " firmware " + new FirmwareAV.FirmwareAV().FirmwareVersionStr));
                // The remote adapter receives the key of the segment shown as "Etage", while the
                // next assertion checks that the local adapter is given no key.
                Assert.True(sim.Logged("adapter " + remote + " nmk " + ((Segment)w.Node("Etage").Tag).SegNEK.KeyxToString));
                Assert.DoesNotContain(sim.Lines, l => l.StartsWith("adapter " + local + " nmk "));
            }
        }

        [Fact]
        public void CompareVersionsOrdersAgainstTheEmbeddedFirmware()
        {
            FirmwareTurbo.FirmwareTurbo firmware = new FirmwareTurbo.FirmwareTurbo();
            // The ordering covers older (3-1), equal, a higher build (3301 against 3300), a higher
            // major (4) and, last, an unparsable string and null, both 'x'.
            Assert.Equal('<', firmware.CompareVersions("INT5500-MAC-3-1-3134-01-1010-20060803-FINAL-B"));
            Assert.Equal('=', firmware.CompareVersions(Embedded));
            Assert.Equal('>', firmware.CompareVersions("INT5500-MAC-3-2-3301-00-1200-20080101-FINAL-B"));
            Assert.Equal('>', firmware.CompareVersions("INT5500-MAC-4-0-0-0"));
            Assert.Equal('x', firmware.CompareVersions("INT51X1"));
            Assert.Equal('x', firmware.CompareVersions(null));
        }

        [Fact]
        public void UpgradeStopsAtTheStepWithoutAnswer()
        {
            using (new ProgramRun())
            {
                // No simulated adapter answers for this MAC, so the first loader request gets no
                // reply and the upgrade stops there.
                NetPlug np = new NetPlug("00B0520000EE", "Muette", null, NetPlugType.CPL85M, null, true);
                SoftPlug.NetPlugs.Add(np);
                Exception e = Assert.ThrowsAny<Exception>(() => new FirmwareTurbo.FirmwareTurbo().Upgrader(np));
                Assert.Contains(HomePlugPacket.UpgradeError.SendLoaderGetDeviceVersionResult.ToString(), e.Message);
                // After the failure netPlugUpgraded is back to null, so a later upgrade is not
                // refused as still running.
                Assert.Null(HomePlugPacket.netPlugUpgraded);

                // a second upgrade while one runs is refused
                HomePlugPacket.netPlugUpgraded = np;
                Assert.Equal(HomePlugPacket.UpgradeError.UpgradeEnCours, HomePlugPacket.UpgradeFirmware(np, null, 0, null, 0, null, 0, false));
                // Reset so the following tests are not refused with UpgradeEnCours.
                HomePlugPacket.netPlugUpgraded = null;
            }
        }

        /// <summary>
        /// Each call writes a new file under a GUID name with the given root. The French (1036)
        /// program entry carries _programVersion, the English (1033) entry is fixed at major 9, and
        /// the firmware entry carries _firmware.
        /// </summary>
        static string UpdateFile(string _root, string _programVersion, string _firmware)
        {
            string file = Path.Combine(Path.GetTempPath(), "lorroto-update-" + Guid.NewGuid() + ".xml");
            File.WriteAllText(file,
                "<" + _root + ">" +
                "<software name=\"SoftPlug\" language=\"1036\" os=\"Windows\" company=\"MILATEC\">" + _programVersion +
                "<url>http://updates.example/programme</url><msg>Nouvelle version</msg></software>" +
                "<software name=\"SoftPlug\" language=\"1033\" os=\"Windows\" company=\"MILATEC\"><version maj=\"9\"/>" +
                "<url>http://updates.example/program</url><msg>New version</msg></software>" +
                "<software name=\"Firmware85M\" language=\"1036\"><num>" + _firmware + "</num>" +
                "<url>http://updates.example/firmware</url><msg>Nouveau firmware</msg></software>" +
                "</" + _root + ">");
            return file;
        }

        static void ResetUpgrade(string _url)
        {
            // French is set so the check reads the 1036 entries; the English major 9 never shows
            // up in the results.
            SoftPlug.Config.Language = SoftPlugLanguage.Francais;
            new FirmwareTurbo.FirmwareTurbo();
            Upgrade.UpdateInfoUrl = _url;
            // 1.0.0 is the version the file's entries are compared with: 1.1.2 counts as newer,
            // 1.0.0 does not.
            Upgrade.SoftPlugVersion = new Version(1, 0, 0);
            Upgrade.SoftPlugNewVersion = null;
            Upgrade.SoftPlugUrl = null;
            Upgrade.Firmware85MNewVersion = null;
            Upgrade.Firmware85MUrl = null;
        }

        [Fact]
        public void UpdateCheckFindsANewerProgramAndFirmwareAndTheWindowTellsIt()
        {
            string file = UpdateFile("updateinfo", "<version maj=\"1\" min=\"1\" build=\"2\"/>", "MAC-3-3-3400-00-1300-20080101-FINAL-B");
            try
            {
                using (Window w = new Window(Window.Config()))
                {
                    // a run points the check at a file of this machine; ScrutMajWeb calls it each hour
                    ResetUpgrade(file);
                    new Upgrade().CheckUpgrade();
                    Assert.Equal(new Version(1, 1, 2), Upgrade.SoftPlugNewVersion);
                    Assert.Equal("http://updates.example/programme", Upgrade.SoftPlugUrl);
                    Assert.Equal("MAC-3-3-3400-00-1300-20080101-FINAL-B", Upgrade.Firmware85MNewVersion);
                    Assert.Equal("http://updates.example/firmware", Upgrade.Firmware85MUrl);

                    // The window's timer must run before it tells the user. The firmware notice is
                    // the last message shown, while the program notice is found in the log.
                    w.Wait(1500);
                    Assert.Equal("Nouveau firmware (MAC-3-3-3400-00-1300-20080101-FINAL-B)\nhttp://updates.example/firmware", LorroTo.Message.Last);
                    string log = File.ReadAllText(Path.Combine(w.Dir, "softPlug.log"));
                    Assert.Contains("Nouvelle version (1.1.2)\nhttp://updates.example/programme", log);
                    // told once
                    LorroTo.Message.Last = null;
                    w.Wait(1500);
                    Assert.Null(LorroTo.Message.Last);
                }
            }
            finally
            {
                // Cleared in finally so a failed assertion does not leave the url and results for
                // later tests.
                ResetUpgrade(null);
                File.Delete(file);
            }
        }

        [Fact]
        public void UpdateCheckRefusesAnotherRootAndKeepsWhatIsCurrent()
        {
            string other = UpdateFile("updates", "<version maj=\"2\"/>", "MAC-3-3-3400-00-1300-20080101-FINAL-B");
            string current = UpdateFile("updateinfo", "<version maj=\"1\" min=\"0\" build=\"0\"/>", "MAC-3-2-3300-00-1200-20070601-FINAL-B");
            try
            {
                ResetUpgrade(other);
                // A file whose root is not "updateinfo" throws FormatException and leaves
                // SoftPlugNewVersion null.
                Assert.Throws<FormatException>(() => new Upgrade().CheckUpgrade());
                Assert.Null(Upgrade.SoftPlugNewVersion);

                ResetUpgrade(current);
                // Same program version (1.0.0) and the embedded firmware: nothing is newer, so
                // both results stay null.
                new Upgrade().CheckUpgrade();
                Assert.Null(Upgrade.SoftPlugNewVersion);
                Assert.Null(Upgrade.Firmware85MNewVersion);
            }
            finally
            {
                ResetUpgrade(null);
                File.Delete(other);
                File.Delete(current);
            }
        }
    }
}
