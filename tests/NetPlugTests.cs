/*
 * Drives the main window's NetPlug panel (Window) through its tree menu and dialogs, with
 * PlugSimRunner answering for the adapters and logging what reaches them. Config builds the XML
 * inventory the window loads and Adapters the matching adapter set, so names in the tree map to
 * MACs in the log. Act opens a menu entry and confirms its dialog, and the result is read from
 * Message.Last, often through Told. States that depend on timing are awaited with Until, and
 * w.Wait gives the panel's refresh timer time to run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LorroTo;
using Message = LorroTo.Message;
using SoftPlugMib;
using Xunit;
using static Tests.PlugSimRunner;
using static Tests.ProgramRun;

namespace Tests
{
    /// <summary>
    /// The NetPlug panel through the window's tree menu, against the adapters' stand-in: the
    /// adapters on the factory keys (unless a test says otherwise), the config's networks on
    /// keys of their own.
    /// </summary>
    [Collection("net")]
    public class NetPlugTests
    {
        /// <summary>
        /// Salon and Chambre are the local (root) adapters in Adapters and the others are remote;
        /// Chambre and Chambre2 are the AV pair.
        /// </summary>
        const string Salon = "00B052000010", Bureau = "00B052000020", Garage = "00B052000030", Chambre = "00B0520000A1", Chambre2 = "00B0520000A2";
        const string Fw85M = "INT5500-MAC-3-1-3134-01-1010-20060803-FINAL-B", FwAV = "INT6000-MAC-3-3-3357-00-3134-20080825-FINAL-B";

        static string Hex(string _pass, HomePlugKeyType _type) { return new HomePlugKey(_pass, _type).KeyxToString; }

        /// <summary>
        /// Keys from the HomePlug and HomePlugAV passphrases, which are also the library's default
        /// keys (see KeyTests). No segment of Config uses them.
        /// </summary>
        static readonly string Nek = Hex("HomePlug", HomePlugKeyType.HomePlug14M85M_NEK), Nmk = Hex("HomePlugAV", HomePlugKeyType.HomePlugAV_NMK);

        /// <summary>The adapters of the config: 85M local and remote, 14M remote, AV local and remote (on a medium link).</summary>
        internal static string Adapters(string _dakChambre2 = "DistanteAV", string _nmk = null)
        {
            string nmk = _nmk ?? Nmk;
            return Adapter(Salon, "85M", true, Fw85M, "", Nek, "")
                + Adapter(Bureau, "85M", false, Fw85M, Hex("Distante85M", HomePlugKeyType.HomePlug14M85M_DEK), Nek, Station("0016D3000021", 21))
                + Adapter(Garage, "14M", false, "INT51X1", Hex("Distante14M", HomePlugKeyType.HomePlug14M85M_DEK), Nek, "")
                + Adapter(Chambre, "AV", true, FwAV, "", nmk, "")
                + Adapter(Chambre2, "AV", false, FwAV, Hex(_dakChambre2, HomePlugKeyType.HomePlugAV_DAK), nmk, "", 40);
        }

        /// <summary>
        /// Builds one &lt;NetPlug&gt; element; a null DEK omits the element, which is how Salon,
        /// Grenier and Chambre get no password.
        /// </summary>
        static string NetPlug(string _name, string _mac, string _dek, string _type)
        {
            return "<NetPlug><Name>" + _name + "</Name><Mac>" + _mac + "</Mac>" + (_dek != null ? "<DEK>" + _dek + "</DEK>" : "") + "<Type>" + _type + "</Type></NetPlug>";
        }

        /// <summary>
        /// _key is inserted as raw XML, so callers choose between a passphrase (&lt;NEKa&gt;) and
        /// hex bytes (&lt;NEKx&gt;).
        /// </summary>
        static string Segment(string _name, string _type, string _key, params string[] _netPlugs)
        {
            return "<Segment><Name>" + _name + "</Name><Type>" + _type + "</Type>" + _key + "<NetPlugs>" + string.Concat(_netPlugs) + "</NetPlugs></Segment>";
        }

        /// <summary>
        /// Maison holds the 85M and 14M adapters of Adapters on its own key, and Etage holds the AV
        /// pair. Atelier and Cave list MACs that no adapter answers for, so those stay absent.
        /// Replace adds Camera under Bureau only, since that string has one closing NetPlug tag;
        /// SaveAuto is off.
        /// </summary>
        internal static string Config(bool _nekAuto = false)
        {
            return "<SoftPlug><Global><SaveAuto>False</SaveAuto><NekAuto>" + _nekAuto + "</NekAuto><Interface>" + TestNetwork.Here + "</Interface></Global><Segments>" +
                Segment("Maison", "HomePlug14M85M", "<NEKa>MaisonCle</NEKa>", NetPlug("Salon", Salon, null, "CPL85M"),
                        NetPlug("Bureau", Bureau, "Distante85M", "CPL85M").Replace("</NetPlug>", "<Stations><Station><Name>Camera</Name><Mac>0016D3000021</Mac><Type>PC</Type></Station></Stations></NetPlug>"),
                        NetPlug("Garage", Garage, "Distante14M", "CPL14M")) +
                Segment("Atelier", "HomePlug14M85M", "<NEKa>AtelierCle</NEKa>", NetPlug("Grenier", "00B052000060", null, "CPL85M"), NetPlug("Veranda", "00B052000070", "Veranda-85M", "CPL85M")) +
                Segment("Cave", "HomePlug14M85M", "<NEKx>0123456789abcdef</NEKx>", NetPlug("Cellier", "00B052000050", "Cellier-85M", "CPL85M")) +
                Segment("Etage", "HomePlugAV", "<NEKa>Etage-AV</NEKa>", NetPlug("Chambre", Chambre, null, "CPL200M"), NetPlug("Chambre 2", Chambre2, "DistanteAV", "CPL200M")) +
                "</Segments></SoftPlug>";
        }

        static string Shown(Window _w, string _label) { return _w.Find<Label>(_label).Text; }

        /// <summary>
        /// Opens _entry on the _netPlug tree node and confirms the NetPlug dialog, for entries that
        /// need nothing but a confirmation.
        /// </summary>
        internal static void Act(Window _w, string _netPlug, string _entry)
        {
            _w.Menu(_netPlug, _entry, "NetPlug");
            _w.Ok("NetPlug");
        }

        /// <summary>
        /// Expected text for results reported with a NetPlug: the localized text, a newline, then
        /// the NetPlug's own string form.
        /// </summary>
        internal static string Told(Window _w, string _key, NetPlug _np) { return _w.Text(_key) + "\n" + _np; }

        [Fact]
        public void ANetPlugIsShownAndTheTimerKeepsItsStateRatesAndFirmwareUpToDate()
        {
            // Starts with no adapters, so Chambre 2 is configured but absent; sim.Start adds them
            // later while the panel is shown.
            using (PlugSimRunner sim = new PlugSimRunner(""))
            using (Window w = new Window(Config()))
            {
                w.Tree.SelectedNode = w.Node("Chambre 2");
                Assert.Equal("Chambre 2", Shown(w, "IhmRightPanelTitle"));
                Assert.Equal("Etage", Shown(w, "IhmNetPlugSegmentName"));
                Assert.Equal(Chambre2, Shown(w, "IhmNetPlugMac"));
                Assert.Equal(w.Text("NetPlug.Type.CPL200M"), Shown(w, "IhmNetPlugType"));
                Assert.Equal("DistanteAV", Shown(w, "IhmNetPlugDek"));
                Assert.Equal(w.Text("NetPlug.Status.Configure") + w.Text("NetPlug.Status.Absente"), Shown(w, "IhmNetPlugStatus"));
                // the AV adapters on the key of Etage
                sim.Start(Adapters(_nmk: Hex("Etage-AV", HomePlugKeyType.HomePlugAV_NMK)));
                // found by the threads while shown: the timer shows it present
                string status = w.Text("NetPlug.Status.Configure") + w.Text("NetPlug.Status.Presente");
                // The status must change without re-selecting the node, which proves the panel
                // timer refreshes it. The NetPlugIsSegment check also waits until discovery has
                // placed the plug in Etage.
                Assert.True(Until(() => { w.Wait(200); return Shown(w, "IhmNetPlugStatus") == status && Plug(Chambre2).NetPlugIsSegment == Plug(Chambre2).NetPlugCfgSegment; }, 15000));
                Assert.Equal(Color.Green, w.Find<Label>("IhmNetPlugStatus").ForeColor);
                Assert.Equal(w.Text("NetPlug.Label.Distante"), Shown(w, "IhmNetPlugLocalisation"));
                Assert.Equal("Firmware v3.3", Shown(w, "IhmNetPlugFirmware"));
                // chosen again: its help tells its medium link
                w.Tree.SelectedNode = w.Node("Etage");
                w.Tree.SelectedNode = w.Node("Chambre 2");
                Assert.Contains(string.Format(w.Text("NetPlug.Aide.007"), 40, 40), Shown(w, "IhmNetPlugAide1"));

                // an 85M seen on the factory key, older than the embedded firmware: in red, both
                // versions in its tooltip
                Assert.True(Until(() => Plug(Salon).NetPlugFirmwareVersion != null, 15000));
                w.Tree.SelectedNode = w.Node("Salon");
                // Salon answers on the default 85M key, so the status names Net-Public, where it
                // is found, in red. Aide.005 names both Net-Public and Maison, its configured
                // segment.
                Assert.Equal(w.Text("NetPlug.Status.Configure") + w.Text("NetPlug.Status.PresenteDerriere") + "Net-Public" + w.Text("NetPlug.Status.Presente"),
                             Shown(w, "IhmNetPlugStatus"));
                Assert.Equal(Color.Red, w.Find<Label>("IhmNetPlugStatus").ForeColor);
                Assert.Equal(w.Text("NetPlug.Label.Locale"), Shown(w, "IhmNetPlugLocalisation"));
                Assert.Equal("Firmware v1.8", Shown(w, "IhmNetPlugFirmware"));
                Assert.Equal(Color.Red, w.Find<Label>("IhmNetPlugFirmware").ForeColor);
                // The tooltip lives in a private field read by reflection, so renaming
                // IhmNetPlugToolTip breaks this line. It must list Fw85M and the embedded
                // FirmwareTurbo version.
                ToolTip tip = (ToolTip)typeof(NetPlugForm).GetField("IhmNetPlugToolTip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(w.Find<NetPlugForm>("NetPlugForm"));
                Assert.Equal(string.Format(w.Text("NetPlug.ToolTip.Firmware"), Fw85M, FirmwareTurbo.FirmwareTurbo.FirmwareVersionStr), tip.GetToolTip(w.Find<Label>("IhmNetPlugFirmware")));
                Assert.Contains(string.Format(w.Text("NetPlug.Aide.005"), "Net-Public", "Maison"), Shown(w, "IhmNetPlugAide1"));
            }
        }

        [Fact]
        public void RenamingRefusesAnEmptyOrTakenName()
        {
            using (Window w = new Window(Config()))
            {
                // A refused name leaves the dialog open, so the next Type and Ok go to the same
                // dialog. Empty gives Err001, a taken name Err002, and the node keeps its old name
                // until Remise is accepted.
                w.Menu("Garage", "Renommer", "NetPlug");
                w.Type("IhmNetPlugNameTextBox", "");
                w.Ok("NetPlug");
                Assert.Equal(w.Text("NetPlug.Renommer.Err001"), Message.Last);
                w.Type("IhmNetPlugNameTextBox", "Salon");
                w.Ok("NetPlug");
                Assert.Equal(w.Text("NetPlug.Renommer.Err002"), Message.Last);
                Assert.NotNull(w.Node("Garage"));
                w.Type("IhmNetPlugNameTextBox", "Remise");
                w.Ok("NetPlug");
                Assert.Null(w.Node("Garage"));
                // The node's Tag stays the same NetPlug object; only the label and title change,
                // and ConfigModif is raised.
                Assert.Same(Plug(Garage), w.Node("Remise").Tag);
                Assert.Equal("Remise", Shown(w, "IhmRightPanelTitle"));
                Assert.True(SoftPlug.ConfigModif);
            }
        }

        [Fact]
        public void ANetPlugIsAddedToASegmentByMacAndPasswordAndWrongOnesAreRefused()
        {
            using (Window w = new Window(Config()))
            {
                w.Menu("Maison", "Nouvelle", "NetPlug");
                w.Type("IhmNetPlugNameTextBox", "Cuisine");
                w.Type("IhmNetPlugMacTextBox", "00B052000040");
                // Errors surface one at a time in this order: a too-short password (Err001),
                // Bureau's password (Err003), a MAC with a non-hex digit (Err005), and Bureau's
                // MAC (Err006, naming Bureau). Nothing is added until every check passes.
                w.Type("IhmNetPlugDekTextBox", "abc");
                w.Ok("NetPlug");
                Assert.Equal(w.Text("NetPlug.Modifier.Err001"), Message.Last);
                w.Type("IhmNetPlugDekTextBox", "Distante85M");
                w.Ok("NetPlug");
                Assert.Equal(w.Text("NetPlug.Modifier.Err003"), Message.Last);
                w.Type("IhmNetPlugDekTextBox", "Cuisine-14M");
                w.Type("IhmNetPlugMacTextBox", "00B05200004G");
                w.Ok("NetPlug");
                Assert.Equal(w.Text("NetPlug.Modifier.Err005"), Message.Last);
                w.Type("IhmNetPlugMacTextBox", Bureau);
                w.Ok("NetPlug");
                Assert.Equal(string.Format(w.Text("NetPlug.Modifier.Err006"), "Bureau"), Message.Last);
                Assert.Null(w.Node("Cuisine"));

                // A lowercase MAC is accepted and found again in uppercase by Plug. The node goes
                // under Maison, the segment whose menu was used.
                w.Type("IhmNetPlugMacTextBox", "00b052000040");
                w.Ok("NetPlug");
                NetPlug np = Plug("00B052000040");
                Assert.Same(w.Node("Maison"), w.Node("Cuisine").Parent);
                Assert.Equal("Cuisine", np.NetPlugName);
                // No type was picked in the dialog, yet the NetPlug must come out as CPL14M, with
                // the DEK derived from Cuisine-14M.
                Assert.Equal(NetPlugType.CPL14M, np.NetPlugCfgType);
                Assert.Equal(new HomePlugKey("Cuisine-14M", HomePlugKeyType.HomePlug14M85M_DEK).Keyx, np.NetPlugDEK.Keyx);
                Assert.True(np.NetPlugConfig && SoftPlug.ConfigModif);
            }
        }

        [Fact]
        public void TypePasswordAndMacAreModifiedAndTheManagementMacRefused()
        {
            using (Window w = new Window(Config()))
            {
                NetPlug np = Plug(Garage);
                w.Menu("Garage", "Modifier", "NetPlug");
                ListBox types = w.Find<ListBox>("IhmNetPlugTypeListBox");
                types.SelectedItem = types.Items.Cast<NetPlugForm.NetPlugTypeItem>().First(i => i.Value == NetPlugType.CPL14MUSB);
                w.Type("IhmNetPlugDekTextBox", "Garage-USB");
                // Err008 for 00B052000001 refuses the whole change, so the type and password
                // picked above are not applied either.
                w.Type("IhmNetPlugMacTextBox", "00B052000001");
                w.Ok("NetPlug");
                Assert.Equal(w.Text("NetPlug.Modifier.Err008"), Message.Last);
                Assert.Equal(NetPlugType.CPL14M, np.NetPlugCfgType);

                // Same dialog with the MAC fixed: type, password and MAC are applied together, and
                // the panel shows the new type and MAC.
                w.Type("IhmNetPlugMacTextBox", "00B052000031");
                w.Ok("NetPlug");
                Assert.Equal(NetPlugType.CPL14MUSB, np.NetPlugCfgType);
                Assert.Equal("Garage-USB", np.NetPlugDEK.Key);
                Assert.Equal("00B052000031", np.NetPlugMacAddress.ToString());
                Assert.Equal(w.Text("NetPlug.Type.CPL14MUSB"), Shown(w, "IhmNetPlugType"));
                Assert.Equal("00B052000031", Shown(w, "IhmNetPlugMac"));

                // The Modifier dialog also renames, and the node keeps the same NetPlug as its
                // Tag.
                w.Menu("Garage", "Modifier", "NetPlug");
                w.Type("IhmNetPlugNameTextBox", "Remise");
                w.Ok("NetPlug");
                Assert.Equal("Remise", np.NetPlugName);
                Assert.Same(np, w.Node("Remise").Tag);
            }
        }

        [Fact]
        public void ANetPlugIsDeletedAndItsStationsKept()
        {
            using (Window w = new Window(Config()))
            {
                w.Menu("Bureau", "Supprimer", "NetPlug");
                w.Ok("NetPlug");
                // Camera stays in the inventory with no configured NetPlug, and the panel is
                // hidden.
                Assert.Null(w.Node("Bureau"));
                Assert.Null(SoftPlug.NetPlugs.GetNetPlugByName("Bureau"));
                Assert.Null(SoftPlug.Stations.GetStationByName("Camera").StaCfgNetPlug);
                Assert.False(w.Find<NetPlugForm>("NetPlugForm").Visible);
            }
        }

        [Fact]
        public void ItsStationsAreHiddenAndShownAgain()
        {
            using (Window w = new Window(Config()))
            {
                // MasquerStations toggles: the first call removes Camera's node and the second
                // puts it back under Bureau.
                w.Menu("Bureau", "MasquerStations", "NetPlug");
                Assert.Null(w.Node("Camera"));
                w.Menu("Bureau", "MasquerStations", "NetPlug");
                Assert.Same(w.Node("Bureau"), w.Node("Camera").Parent);
            }
        }

        [Fact]
        public void ANetPlugIsPastedIntoASegmentOfItsTypeAndTakesItsKey()
        {
            using (PlugSimRunner sim = new PlugSimRunner(Adapters()))
            using (Window w = new Window(Config(true)))
            {
                // NekAuto is on (Config(true)), and the wait makes sure Salon is a root so the
                // paste can push a key to it.
                Assert.True(Until(() => Plug(Salon).NetPlugIsRoot, 15000));
                w.Menu("Salon", "Couper", "NetPlug");
                // Etage is an AV segment, so pasting an 85M there is refused with Err001, naming
                // Salon and its protocol family.
                w.Menu("Etage", "Coller", "NetPlug");
                Assert.Equal(string.Format(w.Text("NetPlug.Coller.Err001"), "Salon", "HomePlug 14M/85M"), Message.Last);

                // Cut again before pasting into Atelier, a segment of the matching type.
                w.Menu("Salon", "Couper", "NetPlug");
                w.Menu("Atelier", "Coller", "NetPlug");
                Segment atelier = (Segment)w.Node("Atelier").Tag;
                Assert.Same(atelier, Plug(Salon).NetPlugCfgSegment);
                Assert.Contains(w.Node("Atelier").Nodes.Cast<TreeNode>(), n => n.Tag == Plug(Salon));
                // NekAuto: the root takes the key of its new segment
                Assert.True(sim.Logged(Salon + " nek " + atelier.SegNEK.KeyxToString));
                // The paste ends with Err003, the same message the activation test gets for every
                // push its log confirms.
                Assert.Equal(Told(w, "NetPlug.Activer.Err003", Plug(Salon)), Message.Last);
            }
        }

        [Fact]
        public void ActivationGivesTheSegmentKeyTo14M85MAndAVNetPlugsLocalAndRemote()
        {
            using (PlugSimRunner sim = new PlugSimRunner(Adapters()))
            using (Window w = new Window(Config()))
            {
                // All five must be present and both roots known before any push, since each remote
                // is pushed through its root.
                Assert.True(Until(() => new[] { Salon, Bureau, Garage, Chambre, Chambre2 }.All(m => Plug(m).NetPlugPresent) && Plug(Salon).NetPlugIsRoot && Plug(Chambre).NetPlugIsRoot, 15000));
                // the remote ones first: they are reached under the key of their root
                foreach (string name in new[] { "Bureau", "Garage", "Chambre 2", "Salon", "Chambre" })
                {
                    Act(w, name, "Activer");
                    Assert.Equal(Told(w, "NetPlug.Activer.Err003", SoftPlug.NetPlugs.GetNetPlugByName(name)), Message.Last);
                }
                // a 14M has no firmware the program upgrades
                Assert.Throws<InvalidOperationException>(() => w.Menu("Garage", "Upgrader", "NetPlug"));
                // Expected keys come from the segments behind the tree nodes. 85M and 14M pushes
                // log "<mac> nek <key>", and AV pushes log "adapter <mac> nmk <key>".
                string maison = ((Segment)w.Node("Maison").Tag).SegNEK.KeyxToString, etage = ((Segment)w.Node("Etage").Tag).SegNEK.KeyxToString;
                foreach (string mac in new[] { Bureau, Garage, Salon })
                    Assert.True(sim.Logged(mac + " nek " + maison), mac);
                foreach (string mac in new[] { Chambre2, Chambre })
                    Assert.True(sim.Logged("adapter " + mac + " nmk " + etage), mac);
            }
        }

        [Fact]
        public void ActivationIsRefusedWithoutPasswordKeyOrRootAndWarnsWhenTheAdapterRefusesThePassword()
        {
            // Chambre2 gets the DAK from AutreDAK, which differs from the DistanteAV in Config.
            using (PlugSimRunner sim = new PlugSimRunner(Adapters("AutreDAK")))
            using (Window w = new Window(Config()))
            {
                Assert.True(Until(() => Plug(Chambre).NetPlugIsRoot && Plug(Chambre2).NetPlugPresent, 15000));
                // Grenier has no password (Err001). Cellier's segment Cave has only a hex key and
                // no passphrase (Err007). Veranda has a password, but no adapter of Atelier
                // answers, so it has no root (Err008).
                Act(w, "Grenier", "Activer");
                Assert.Equal(w.Text("NetPlug.Activer.Err001"), Message.Last);
                Act(w, "Cellier", "Activer");
                Assert.Equal(w.Text("NetPlug.Activer.Err007"), Message.Last);
                Act(w, "Veranda", "Activer");
                Assert.Equal(w.Text("NetPlug.Activer.Err008"), Message.Last);
                // the AV adapter refuses a DAK that is not its own, broadcast then unicast
                Act(w, "Chambre 2", "Activer");
                Assert.Equal(Told(w, "NetPlug.Activer.Err004", Plug(Chambre2)), Message.Last);
                // No nmk line may appear: the refused DAK stops the push before any key is sent.
                Assert.DoesNotContain(sim.Lines, l => l.Contains(" nmk "));
            }
        }

        [Fact]
        public void UpgradeFromThePanelShowsItsProgressAndTheAdaptersReportTheEmbeddedFirmware()
        {
            using (PlugSimRunner sim = new PlugSimRunner(Adapters()))
            using (Window w = new Window(Config()))
            {
                Assert.True(Until(() => Plug(Salon).NetPlugFirmwareVersion != null && Plug(Chambre).NetPlugFirmwareVersion != null, 15000));
                List<string> shown = new List<string>();
                // Progress popups are closed by the time Act returns (checked below). A WinForms
                // timer every 20 ms therefore records each open popup's title and first label into
                // shown.
                Timer probe = new Timer { Interval = 20 };
                probe.Tick += delegate
                {
                    foreach (IhmProgressPopup p in Application.OpenForms.OfType<IhmProgressPopup>().ToList())
                        shown.Add(p.Text + "|" + p.Controls["IhmProgressPopupLabel1"].Text);
                };
                probe.Start();
                try
                {
                    // Version of the embedded AV firmware; the log must show it sent to Chambre,
                    // and the plug must later report it.
                    string av = new FirmwareAV.FirmwareAV().FirmwareVersionStr;
                    Act(w, "Chambre", "Upgrader");
                    Assert.Equal(Told(w, "NetPlug.Upgrader.Err003", Plug(Chambre)), Message.Last);
                    Assert.Contains(sim.Lines, l => l == "adapter " + Chambre + " firmware " + av);
                    Assert.Contains(w.Text("NetPlug.Upgrader.Titre") + "Chambre|" + w.Text("NetPlug.Upgrader.AV.Termine"), shown);
                    Assert.True(Until(() => Plug(Chambre).NetPlugFirmwareVersion == av, 10000));

                    Act(w, "Salon", "Upgrader");
                    Assert.Equal(Told(w, "NetPlug.Upgrader.Err003", Plug(Salon)), Message.Last);
                    // The log line reads "<mac> firmware <version>", so Split(' ')[2] is the
                    // version, and CompareVersions returns '=' when it matches the embedded 85M
                    // firmware.
                    Assert.Contains(sim.Lines, l => l.StartsWith(Salon + " firmware ") && w.Form.Firmware85M.CompareVersions(l.Split(' ')[2]) == '=');
                    Assert.Contains(w.Text("NetPlug.Upgrader.Titre") + "Salon|" + w.Text("NetPlug.Upgrader.Progress.Fin"), shown);
                    Assert.Empty(Application.OpenForms.OfType<IhmProgressPopup>());
                    // the timer shows the firmware reported again, no longer older than the embedded one
                    Assert.True(Until(() => { w.Wait(200); return w.Form.Firmware85M.CompareVersions(Plug(Salon).NetPlugFirmwareVersion) == '='; }, 10000));
                    w.Wait(1200);
                    Assert.Equal(Color.Black, w.Find<Label>("IhmNetPlugFirmware").ForeColor);
                }
                finally
                {
                    // Stops the sampling even when an assertion failed.
                    probe.Dispose();
                }
            }
        }

        [Fact]
        public void UpgradeIsRefusedForARemote85MAKeylessSegmentOrANewerFirmware()
        {
            // Both 85M adapters use a key no config segment has, so their segment has no known
            // key. The AV local reports a firmware newer than the embedded one.
            string nek = Hex("CleInconnue", HomePlugKeyType.HomePlug14M85M_NEK), newer = "INT6000-MAC-4-2-4200-00-3700-20100101-FINAL-B";
            using (new PlugSimRunner(Adapter("00B052000080", "85M", true, Fw85M, "", nek, "") + Adapter("00B052000090", "85M", false, Fw85M, "", nek, "")
                                     + Adapter(Chambre, "AV", true, newer, "", Nmk, "")))
            using (Window w = new Window(Config()))
            {
                Assert.True(Until(() => Plug("00B052000080").NetPlugFirmwareVersion != null && Plug("00B052000090").NetPlugPresent
                                        && Plug(Chambre).NetPlugFirmwareVersion == newer, 15000));
                // Lets the panel timer pick up the discovered state before the menu is used.
                w.Wait(1200);
                // The auto-named plugs are reached by NetPlugName. The remote 85M gets Err010, the
                // local 85M in the keyless segment Err012, and the newer AV firmware Err006 with
                // that version.
                Act(w, Plug("00B052000090").NetPlugName, "Upgrader");
                Assert.Equal(w.Text("NetPlug.Upgrader.Err010"), Message.Last);
                Act(w, Plug("00B052000080").NetPlugName, "Upgrader");
                Assert.Equal(w.Text("NetPlug.Upgrader.Err012"), Message.Last);
                Act(w, "Chambre", "Upgrader");
                Assert.Equal(string.Format(w.Text("NetPlug.Upgrader.Err006"), newer), Message.Last);
            }
        }
    }
}
