/*
 * Drives the station dialogs through the window's context menus on the config from
 * Window.Config(): showing a station, renaming, changing MAC and type, adding, deleting, cut and
 * paste, ping, advanced IP, video and Wi-Fi settings, and the links to a station's pages. Each
 * test checks the tree, the inventory in SoftPlug.Stations and, for refusals, Message.Last. Where
 * a real keystroke or click matters, reflection calls the control's non-public WinForms methods.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LorroTo;
using SoftPlugMib;
using Xunit;
using Message = LorroTo.Message;

namespace Tests
{
    /// <summary>
    /// Shares the "net" collection with the start tests, so none of them run in parallel over the
    /// shared network and static inventory.
    /// </summary>
    [Collection("net")]
    public class StationTests
    {
        /// <summary>
        /// After a deletion the tests expect null from this lookup.
        /// </summary>
        static Station Sta(string _name) { return SoftPlug.Stations.GetStationByName(_name); }

        static void SelectType(Window _w, StationType _type)
        {
            ListBox types = _w.Find<ListBox>("IhmStationTypeListBox");
            // Selects the item whose Value equals the type; First throws, failing the test, if the
            // list offers no such type.
            types.SelectedItem = types.Items.Cast<StationForm.StationTypeItem>().First(i => i.Value == _type);
        }

        [Fact]
        public void AStationIsShown()
        {
            using (Window w = new Window(Window.Config()))
            {
                w.Tree.SelectedNode = w.Node("Camera");
                Assert.Equal(w.Text("Station.Show.Titre") + "Camera", w.Find<Label>("IhmRightPanelTitle").Text);
                Assert.Equal("Bureau", w.Find<Label>("IhmStationNetPlugName").Text);
                Assert.Equal("0016D3000021", w.Find<Label>("IhmStationMac").Text);
                Assert.Equal(w.Text("Station.Type.LEAVIDEO1"), w.Find<Label>("IhmStationType").Text);
                Assert.Equal(w.Text("Station.Label.IpAvecDhcp"), w.Find<Label>("IhmStationVideoDhcp").Text);
                Assert.True(w.Find<Label>("IhmStationVideoResolution").Visible);
            }
        }

        [Fact]
        public void RenamingRefusesAnEmptyOrTakenName()
        {
            using (Window w = new Window(Window.Config()))
            {
                w.Menu("PC salon", "Renommer");
                w.Type("IhmStationNameTextBox", "");
                w.Ok();
                // The dialog stays open after a refusal, which is why the next Type and Ok act on
                // the same text box.
                Assert.Equal(w.Text("Station.Renommer.Err001"), Message.Last);
                w.Type("IhmStationNameTextBox", "Borne");
                w.Ok();
                Assert.Equal(w.Text("Station.Renommer.Err002"), Message.Last);
                // Nothing is renamed until a name is accepted.
                Assert.NotNull(w.Node("PC salon"));
                w.Type("IhmStationNameTextBox", "Portable");
                w.Ok();
                Assert.Null(w.Node("PC salon"));
                // The renamed node's Tag must be the very Station now found under the new name.
                Assert.Same(Sta("Portable"), w.Node("Portable").Tag);
            }
        }

        [Fact]
        public void MacAndTypeAreChangedAndAWrongMacRefused()
        {
            using (Window w = new Window(Window.Config()))
            {
                Station pc = Sta("PC salon");
                w.Menu("PC salon", "Modifier");
                // G is not a hex digit, so this MAC is refused; the lower-case one below is
                // accepted and stored in upper case.
                w.Type("IhmStationMacTextBox", "0016D30000G1");
                w.Ok();
                Assert.Equal(w.Text("Station.Modifier.Err001"), Message.Last);
                w.Type("IhmStationMacTextBox", "0016d30000a1");
                SelectType(w, StationType.PRINTER);
                w.Ok();
                // StaMacAddr prints as twelve upper-case hex digits without separators.
                Assert.Equal("0016D30000A1", pc.StaMacAddr.ToString());
                Assert.Equal(StationType.PRINTER, pc.StaType);
                Assert.Equal(w.Text("Station.Type.PRINTER"), w.Find<Label>("IhmStationType").Text);
            }
        }

        [Fact]
        public void AStationIsAddedBehindANetPlug()
        {
            using (Window w = new Window(Window.Config()))
            {
                w.Menu("Bureau", "Nouvelle");
                w.Type("IhmStationNameTextBox", "Imprimante");
                w.Type("IhmStationMacTextBox", "0016D3000022");
                SelectType(w, StationType.PRINTER);
                w.Ok();
                Assert.Same(w.Node("Bureau"), w.Node("Imprimante").Parent);
                Assert.Equal(StationType.PRINTER, Sta("Imprimante").StaType);
                // Adding leaves an unsaved change flagged.
                Assert.True(SoftPlug.ConfigModif);
            }
        }

        [Fact]
        public void AStationIsDeleted()
        {
            using (Window w = new Window(Window.Config()))
            {
                w.Menu("PC salon", "Supprimer");
                w.Ok();
                Assert.Null(w.Node("PC salon"));
                Assert.Null(Sta("PC salon"));
                // The station form must be hidden once the station it showed is gone.
                Assert.False(w.Find<StationForm>("StationForm").Visible);
            }
        }

        [Fact]
        public void AStationIsCutAndPastedOntoAnotherNetPlug()
        {
            using (Window w = new Window(Window.Config()))
            {
                w.Menu("PC salon", "Couper");
                w.Menu("Bureau", "Coller");
                Assert.Same(w.Node("Bureau"), w.Node("PC salon").Parent);
                // Pasting moves both the tree node and the station's configured net plug.
                Assert.Equal("Bureau", Sta("PC salon").StaCfgNetPlug.NetPlugName);
            }
        }

        [Fact]
        public void PingNeedsAnIpAndTheStationAnswers()
        {
            using (Window w = new Window(Window.Config()))
            {
                w.Menu("PC salon", "Tester");
                w.Ok();
                // Without a dynamic IP the test is refused; with the address of the far end of the
                // tests' network the station answers.
                Assert.Equal(w.Text("Station.Tester.Err001"), Message.Last);
                Sta("PC salon").StaIpAddrDyn = IPAddress.Parse(TestNetwork.ThereIp);
                w.Menu("PC salon", "Tester");
                w.Ok();
                Assert.Equal(w.Text("Station.Tester.OK"), Message.Last);
            }
        }

        [Fact]
        public void AdvancedSettingsRefuseAWrongIpAndKeepAndSaveGoodValues()
        {
            using (Window w = new Window(Window.Config()))
            {
                w.Menu("Camera", "Avance");
                w.Find<RadioButton>("IhmStationVideoSansDhcp").Checked = true;
                // 300 exceeds 255 in the last octet, so Ip.Err004 is raised and DHCP stays on.
                w.Type("IhmStationVideoIpFixeTextBox", "192.0.2.300");
                w.Type("IhmStationVideoMaskTextBox", "255.255.255.0");
                w.Type("IhmStationVideoGwTextBox", "192.0.2.1");
                w.Ok();
                Assert.Equal(w.Text("Station.Ip.Err004"), Message.Last);
                // The refused settings leave the camera on DHCP.
                Assert.True(((StationIpVideo)Sta("Camera")).StaIpCfgDhcp);

                w.Menu("Camera", "Avance");
                w.Find<RadioButton>("IhmStationVideoSansDhcp").Checked = true;
                w.Type("IhmStationVideoIpFixeTextBox", "192.0.2.30");
                w.Type("IhmStationVideoMaskTextBox", "255.255.255.0");
                w.Type("IhmStationVideoGwTextBox", "192.0.2.1");
                w.Type("IhmStationVideoNameTextBox", "Garage");
                ListBox resolution = w.Find<ListBox>("IhmStationVideoResolutionListBox");
                // Picking "640 x 480" is expected to be saved as _640X480.
                resolution.SelectedIndex = resolution.FindStringExact("640 x 480");
                w.Ok();
                w.Menu("Borne", "Avance");
                // typed, as the user does
                TextBox ssid = w.Find<TextBox>("IhmStationWifiSsidTextBox");
                ssid.Text = "";
                // Each char goes through the text box's own WndProc as a message with the char as
                // its parameter, not through Text; the later label check needs all 23 characters
                // to arrive.
                foreach (char c in "bureau-du-premier-etage")
                    typeof(TextBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(ssid, new object[] { System.Windows.Forms.Message.Create(ssid.Handle, 0x0102, (System.IntPtr)c, System.IntPtr.Zero) });
                w.Ok();
                // One save must write the new values of both Camera and Borne, checked below as
                // elements of the file.
                w.MainMenu("IhmMenuEnregistrer");

                Assert.False(((StationIpVideo)Sta("Camera")).StaIpCfgDhcp);
                Assert.Equal("bureau-du-premier-etage", w.Find<Label>("IhmStationWifiSsid").Text);
                string saved = File.ReadAllText(w.ConfigFile);
                foreach (string element in new[] { "<IpAddr>192.0.2.30</IpAddr>", "<VideoName>Garage</VideoName>", "<VideoResolution>_640X480</VideoResolution>", "<WifiSsid>bureau-du-premier-etage</WifiSsid>" })
                    Assert.Contains(element, saved);
            }
        }

        /// <summary>
        /// Collects everything written to Debug into one buffer, so the clicks can be checked by
        /// the lines they log.
        /// </summary>
        class Recorder : TraceListener
        {
            public readonly StringBuilder Lines = new StringBuilder();
            public override void Write(string _s) { Lines.Append(_s); }
            public override void WriteLine(string _s) { Lines.AppendLine(_s); }
        }

        [Fact]
        public void TheLinkWebPageAndCameraPageAreOpenedAtTheStationsAddress()
        {
            using (Window w = new Window(Window.Config()))
            {
                Station camera = Sta("Camera");
                camera.StaHostname = "camera.test";
                camera.StaIpAddrDyn = IPAddress.Parse(TestNetwork.ThereIp);
                w.Tree.SelectedNode = w.Node("Camera");
                LinkLabel link = w.Find<LinkLabel>("IhmStationLink");
                // With both a hostname and an IP set, the link shows the hostname.
                Assert.Equal("http://camera.test/", link.Text);

                Recorder recorder = new Recorder();
                // Debug.Listeners is process-wide, so the recorder is removed in finally even if a
                // click throws, keeping later output out of it.
                Debug.Listeners.Add(recorder);
                try
                {
                    // Calling OnLinkClicked raises LinkClicked as a click on the first link would.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                    w.Menu("Camera", "Manuel");
                    w.Menu("Camera", "VideoVoir");
                }
                finally
                {
                    Debug.Listeners.Remove(recorder);
                }
                string lines = recorder.Lines.ToString();
                // All three actions must log the hostname URL, not the IP.
                Assert.Contains("LinkClick=http://camera.test/", lines);
                Assert.Contains("StationManuelClick=http://camera.test/", lines);
                Assert.Contains("StationVideoVoirClick=http://camera.test/", lines);
            }
        }
    }
}
