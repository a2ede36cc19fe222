/*
 * Opens the window on a config text, or none, and checks the start: the tree of segments, net
 * plugs and stations, the message for a missing interface or a refused file, a rename kept across
 * save and restart, a message raised off the UI thread, and the timer's presence colour and
 * autosave.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorroTo;
using Message = LorroTo.Message;
using SoftPlugMib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests of the "net" collection never run in parallel with one another, as they share the
    /// tests' network and the program's static state.
    /// </summary>
    [Collection("net")]
    public class StartTests
    {
        static string[] Texts(TreeNodeCollection _nodes)
        {
            // Ordinal sort makes the checks independent of tree order; Salon's children, for
            // instance, compare as Borne then PC salon.
            return _nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t, System.StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void TheTreeShowsTheConfigFile()
        {
            using (Window w = new Window(Window.Config()))
            {
                Assert.True(w.Form.Visible);
                Assert.Null(Message.Last);
                Assert.Equal(new[] { "Maison", "Net-Public", "NetAV-Public" }, Texts(w.Tree.Nodes));
                Assert.Equal(new[] { "Bureau", "Salon" }, Texts(w.Node("Maison").Nodes));
                Assert.Equal(new[] { "Borne", "PC salon" }, Texts(w.Node("Salon").Nodes));
                Assert.Equal(new[] { "Camera" }, Texts(w.Node("Bureau").Nodes));
                // Camera starts Gray; the timer test expects DarkGreen once the station has been
                // touched.
                Assert.Equal(Color.Gray, w.Node("Camera").ForeColor);
            }
        }

        [Fact]
        public void WithoutAFileTheDefaultSegmentsShowAndTheMissingInterfaceIsTold()
        {
            using (Window w = new Window(null))
            {
                Assert.True(w.Form.Visible);
                Assert.Equal(new[] { "Net-Public", "NetAV-Public" }, Texts(w.Tree.Nodes));
                Assert.StartsWith(w.Text("Main.NetIf.Err001"), Message.Last);
            }
        }

        [Fact]
        public void AConfigFileThatIsRefusedIsToldAndTheDefaultSegmentsShow()
        {
            // The interface is valid and only the language is unknown, so the refusal must come
            // from the file's content.
            using (Window w = new Window("<SoftPlug><Global><Interface>" + TestNetwork.Here + "</Interface><Language>Klingon</Language></Global></SoftPlug>"))
            {
                Assert.True(w.Form.Visible);
                Assert.StartsWith(w.Text("Main.Config.Err001"), Message.Last);
                Assert.Equal(new[] { "Net-Public", "NetAV-Public" }, Texts(w.Tree.Nodes));
            }
        }

        [Fact]
        public void AChangeIsSavedAndBackAtTheNextStart()
        {
            string saved;
            using (Window w = new Window(Window.Config()))
            {
                w.Menu("PC salon", "Renommer");
                w.Type("IhmStationNameTextBox", "Portable");
                w.Ok();
                w.MainMenu("IhmMenuEnregistrer");
                saved = File.ReadAllText(w.ConfigFile);
            }
            Assert.Contains("<Name>Portable</Name>", saved);
            // The saved text becomes the next window's config, so the new name has to survive the
            // round trip through the file.
            using (Window w = new Window(saved))
                Assert.Equal(new[] { "Borne", "Portable" }, Texts(w.Node("Salon").Nodes));
        }

        [Fact]
        public void AMessageFromAWorkerThreadIsShownByTheWindowWithoutBlockingTheWorker()
        {
            using (Window w = new Window(Window.Config()))
            {
                System.Threading.Thread worker = new System.Threading.Thread(() => Message.Err("", "Echec", "détail"));
                worker.Start();
                // Join within 2000 ms shows Message.Err returns without waiting on the window;
                // Last already holds title and detail joined by a newline.
                Assert.True(worker.Join(2000));
                Assert.Equal("Echec\ndétail", Message.Last);
                w.Wait(500);
                Assert.Equal(1, w.Answered);
            }
        }

        [Fact]
        public void TheTimerShowsPresenceAndSavesChangesByItself()
        {
            using (Window w = new Window(Window.Config()))
            {
                w.Tree.SelectedNode = w.Node("Camera");
                SoftPlug.Stations.GetStationByName("Camera").Touch();
                // Setting both flags gives the timer a pending change to write; 1500 ms later the
                // flag must be cleared and the file must hold the version comment.
                SoftPlug.Config.SaveAuto = true;
                SoftPlug.ConfigModif = true;
                w.Wait(1500);
                Assert.Equal(Color.DarkGreen, w.Node("Camera").ForeColor);
                Assert.Contains(w.Text("Station.Status.PresenteDepuis"), w.Find<Label>("IhmStationStatus").Text);
                Assert.False(SoftPlug.ConfigModif);
                Assert.Contains("<!--Version du", File.ReadAllText(w.ConfigFile));
            }
        }
    }
}
