/*
 * Shows one station's details in the right-hand panel and runs the edit actions on it: rename,
 * change MAC or type, create, delete, ping test, paste into another NetPlug and advanced settings.
 * Each *Click method lays out the panel for one mode by showing read-only labels or editable
 * controls. It records the target station or NetPlug and the form in the EnModif fields and stores
 * an ActionType in the OK button's Tag. IhmStationOKClick reads that Tag back and calls the
 * matching private validation method. Most validations update SoftPlug, set SoftPlug.ConfigModif
 * and TreeModif.Stations, call mainForm.IhmChangeTree and then redisplay through ShowStation;
 * video and wifi stations also get a sub-form hosted in IhmStationSpecificPanel. The DEBUG symbol
 * defined here keeps the Debug.Write calls in this file compiled in.
 */
#define DEBUG
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.Resources;
using System.Net.NetworkInformation;
using SelroNor;
using LorroTo;
using SoftPlugMib;


namespace LorroTo {
    public partial class StationForm : UserControl {
        /// <summary>
        /// Owner form that supplies the RM resource manager, the text box colours, the right-panel
        /// title label and the tree refresh; the constructor sets it before any method that reads
        /// it.
        /// </summary>
        public MainForm mainForm;
        /// <summary>
        /// Sub-form for IP camera stations, created in the constructor and placed inside
        /// IhmStationSpecificPanel; shown only when the station is a StationIpVideo.
        /// </summary>
        private StationVideoForm stationVideoForm;
        /// <summary>
        /// Sub-form for wifi stations, created the same way and shown only when the station is a
        /// StationIpWifi.
        /// </summary>
        private StationWifiForm stationWifiForm;

        // Champ servant à stocker le StationForm quand on va modifier une station,
        // pour pouvoir récupérer ce StationForm supplémentaire dans le ValiderModif
        // Il ne faut pas mélanger le StationForm principal et le StationForm A / V
        private StationForm stationFormEnModif = null;
        /// <summary>
        /// Station targeted by the pending OK action; every mode that shows OK sets it, except
        /// NouvelleStationClick, which sets netPlugEnModif instead.
        /// </summary>
        private Station stationEnModif = null;
        /// <summary>
        /// Last station passed to ShowStation(Station); the parameterless ShowStation redraws it.
        /// </summary>
        private Station currentStation = null;

        // Champ utilisé lors de la création de nouvelle station.
        // Il permet de savoir où créer la nouvelle station.
        private NetPlug netPlugEnModif = null;

        /// <summary>
        /// Does nothing; kept as a public entry point.
        /// </summary>
        public void HidePanel() {}
        /// <summary>
        /// Stretches the control and its panel, then makes the help label start at the OK button's
        /// height and fill what is left. Example: height 468 with OK at Y 335 gives the help label
        /// 468 - 335 - 5 = 128 pixels, and width 620 gives it 610.
        /// </summary>
        public void FormResize(int width, int height) {
            Width = width;
            Height = height;
            IhmStationPanel.Width = width;
            IhmStationPanel.Height = height;            
            IhmStationAide1.Location = new Point(5, IhmStationOK.Location.Y);
            IhmStationAide1.Width = width - 10;
            IhmStationAide1.Height = height - IhmStationAide1.Location.Y - 5;
        }

        /// <summary>
        /// Replaces the designer's default captions with resource strings for the current language
        /// and sets tooltips and text box colours; it reaches both sub-forms, so it must run after
        /// the constructor has created them.
        /// </summary>
        public void SetLabels() {
            IhmStationSegmentNameLabel.Text = mainForm.RM.GetString("Station.Label.SegmentName");
            IhmStationNetPlugNameLabel.Text = mainForm.RM.GetString("Station.Label.NetPlugName");
            IhmStationNameLabel.Text = mainForm.RM.GetString("Station.Label.Name");
            IhmStationTypeLabel.Text = mainForm.RM.GetString("Station.Label.Type");
            IhmStationMacLabel.Text = mainForm.RM.GetString("Station.Label.Mac");
            IhmStationStatusLabel.Text = mainForm.RM.GetString("Station.Label.Status");
            IhmStationIpDynLabel.Text = mainForm.RM.GetString("Station.Label.IpDyn");
            IhmStationLinkLabel.Text = mainForm.RM.GetString("Station.Label.Link");
            IhmStationCancel.Text = mainForm.RM.GetString("Station.Button.Cancel");

            IhmStationToolTip.SetToolTip(IhmStationSegmentNameLabel, mainForm.RM.GetString("Station.ToolTip.SegmentName"));
            IhmStationToolTip.SetToolTip(IhmStationNetPlugNameLabel, mainForm.RM.GetString("Station.ToolTip.NetPlugName"));
            IhmStationToolTip.SetToolTip(IhmStationNameLabel, mainForm.RM.GetString("Station.ToolTip.Name"));
            IhmStationToolTip.SetToolTip(IhmStationTypeLabel, mainForm.RM.GetString("Station.ToolTip.Type"));
            IhmStationToolTip.SetToolTip(IhmStationMacLabel, mainForm.RM.GetString("Station.ToolTip.Mac"));
            IhmStationToolTip.SetToolTip(IhmStationStatusLabel, mainForm.RM.GetString("Station.ToolTip.Status"));
            IhmStationToolTip.SetToolTip(IhmStationIpDynLabel, mainForm.RM.GetString("Station.ToolTip.IpDyn"));
            IhmStationToolTip.SetToolTip(IhmStationLinkLabel, mainForm.RM.GetString("Station.ToolTip.Link"));

            // The sub-forms localise their own controls, so the call is passed on to them.
            stationVideoForm.SetLabels();
            stationWifiForm.SetLabels();

            // Text box colours come from the main form so they follow its current colour settings.
            IhmStationNameTextBox.ForeColor = mainForm.TextBoxForeColor;
            IhmStationNameTextBox.BackColor = mainForm.TextBoxBackColor;
            IhmStationMacTextBox.ForeColor = mainForm.TextBoxForeColor;
            IhmStationMacTextBox.BackColor = mainForm.TextBoxBackColor;
        }

        private void IhmStationLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Debug.WriteLine("LinkClick=" + e.Link.LinkData.ToString());
            try
            {
                Process.Start(e.Link.LinkData.ToString());
            }
            catch
            {
                Message.Err(mainForm.RM.GetString("Station.Link.Err001"));
            }
        }

        /// <summary>
        /// Refreshes the current station only while the control is visible and the OK button is
        /// hidden, meaning plain display mode. In any edit mode OK is visible, so a refresh never
        /// overwrites fields the user is typing into. Errors are only written to debug output.
        /// </summary>
        public void ShowStation() {
            try {
                if (Visible && (!IhmStationOK.Visible)) {
                    if ((currentStation != null) && (currentStation != null)) {
                        DisplayStation(currentStation);
                    }
                }
            }
            catch (Exception e) {
                Debug.WriteLine("ShowStation() error : " + e.Message);
            }
        }

        /// <summary>
        /// Switches to read-only display mode for a station: remembers it, fills the fields, builds
        /// the help text, shows labels in place of the edit controls and hides OK and Cancel.
        /// </summary>
        public void ShowStation(Station _station) {
            currentStation = _station;

            DisplayStation(_station);

            // The help text always gets the configured or discovered part, and SoftPlug stations
            // get an extra part in front of it.
            StringBuilder textAide = new StringBuilder(256);

            if (_station.StaIsSoftPlug) {
                textAide.Append(mainForm.RM.GetString("Station.Aide.001"));
            }

            // Ici, 1ere fois que l'on montre la station dont l'état de configuration 
            // n'a pas encore été initialisé.
            if (_station.StaConfig) {
                textAide.Append(mainForm.RM.GetString("Station.Aide.002"));
            }
            else {
                textAide.Append(mainForm.RM.GetString("Station.Aide.003"));
            }
            IhmStationAide1.Text = textAide.ToString();

            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("Station.Show.Titre") + _station.StaName;

            // Display mode shows every value as a label; the name and MAC text boxes and the type
            // list box are hidden.
            IhmStationNameTextBox.Hide();
            IhmStationName.Show();
            IhmStationMacTextBox.Hide();
            IhmStationMac.Show();
            IhmStationStatus.Show();
            IhmStationTypeListBox.Hide();
            IhmStationType.Show();
            IhmStationIpDynLabel.Show();
            IhmStationIpDyn.Show();
            IhmStationLinkLabel.Show();
            IhmStationLink.Show();

            // Everything specific is hidden first; then only the sub-form matching the station's
            // runtime type is filled and shown, with the video type tested before the wifi type.
            IhmStationSpecificPanel.Hide();
            stationVideoForm.Hide();
            stationWifiForm.Hide();

            if (_station is StationIpVideo) {
                // Station : Caméra IP
                IhmStationSpecificPanel.Show();
                stationVideoForm.StationVideoShow((StationIpVideo)_station);
                stationVideoForm.Show();

            }
            else if (_station is StationIpWifi) {
                // Station : Wifi
                IhmStationSpecificPanel.Show();
                stationWifiForm.StationWifiShow((StationIpWifi)_station);
                stationWifiForm.Show();
            }

            IhmStationAide1.Show();
            // Hiding OK is also the signal the parameterless ShowStation uses to tell that display
            // mode is active.
            IhmStationOK.Hide();
            IhmStationCancel.Hide();

            Show();
        }

        /// <summary>
        /// Fills every value field and the name text box from the station without changing which
        /// controls are visible; each caller sets visibility itself.
        /// </summary>
        public void DisplayStation(Station _station) {
            IhmStationName.Text = _station.StaName;
            IhmStationNameTextBox.Text = _station.StaName;

            // The NetPlug shown is the configured one when there is one, otherwise the one the
            // station is currently seen behind.
            if (_station.StaCfgNetPlug != null) {
                IhmStationNetPlugName.Text = _station.StaCfgNetPlug.NetPlugName;
                IhmStationSegmentName.Text = _station.StaCfgNetPlug.NetPlugSegmentName;
            }
            else {
                IhmStationNetPlugName.Text = _station.StaIsNetPlug.NetPlugName;
                IhmStationSegmentName.Text = _station.StaIsNetPlug.NetPlugSegmentName;
            }

            // For the local pseudo NetPlug, the segment name is replaced by the localised
            // local-network text.
            if (_station.StaNetPlug == SoftPlug.NetPlugs.PseudoNetPlugLocale) {
                // Station Locale
                IhmStationSegmentName.Text = mainForm.RM.GetString("Station.Show.LocalNetwork");
            }

            // The type label shows the localised text from the list box items, or "?" when the
            // type is not in the list.
            IhmStationMac.Text = _station.StaMacAddr.ToString();
            IhmStationType.Text = GetStationType(_station.StaType);

            // Status starts green. It turns red when a configured station is absent, or present
            // behind a NetPlug other than its configured one. It turns black when a discovered
            // station is absent. Example: configured for NetPlug A but seen behind B gives
            // Configure + PresentDerriere + B's name + PresenteDepuis + last-seen time, shown in
            // red.
            StringBuilder textStatus = new StringBuilder(128);
            // Affichage de la configuration et la date de detection ou de disparition
            IhmStationStatus.ForeColor = Color.Green;
            if (_station.StaConfig) {
                textStatus.Append(mainForm.RM.GetString("Station.Status.Configure"));

                if (_station.StaPresent) {
                    if ((_station.StaCfgNetPlug != null)
                        && (_station.StaIsNetPlug != null)
                        && (_station.StaCfgNetPlug != _station.StaIsNetPlug)) {
                        // présent derriere une autre NetPlug
                        textStatus.Append(mainForm.RM.GetString("Station.Status.PresentDerriere"));
                        textStatus.Append(_station.StaIsNetPlug.NetPlugName);
                        IhmStationStatus.ForeColor = Color.Red;
                    }
                    textStatus.Append(mainForm.RM.GetString("Station.Status.PresenteDepuis")
                                    + _station.StaLastSeen.ToString());
                }
                else {
                    IhmStationStatus.ForeColor = Color.Red;
                    // A last-seen time equal to DateTime.MinValue means the station was never
                    // seen, so the plain absent text is used with no date.
                    if (_station.StaLastSeen.CompareTo(DateTime.MinValue) == 0) {
                        textStatus.Append(mainForm.RM.GetString("Station.Status.Absente"));
                    }
                    else {
                        textStatus.Append(mainForm.RM.GetString("Station.Status.AbsenteDepuis")
                                        + _station.StaLastSeen.ToString());
                    }
                }
            }
            else {
                // A station that is not configured is reported as discovered, followed by the time
                // it appeared or disappeared.
                textStatus.Append(mainForm.RM.GetString("Station.Status.Decouverte"));

                if (_station.StaPresent) {
                    textStatus.Append(mainForm.RM.GetString("Station.Status.PresenteDepuis")
                                    + _station.StaLastSeen.ToString());
                }
                else {
                    textStatus.Append(mainForm.RM.GetString("Station.Status.AbsenteDepuis")
                                    + _station.StaLastSeen.ToString());
                    IhmStationStatus.ForeColor = Color.Black;
                }
            }
            IhmStationStatus.Text = textStatus.ToString();

            // Cleared first so a station without a dynamic IP does not keep the previous station's
            // address or link; Links.Clear also drops the old link target.
            IhmStationIpDyn.Text = "";
            IhmStationLink.Text = "";
            IhmStationLink.Links.Clear();

            if (_station.StaIpAddrDyn != null) {
                if ((_station.StaHostname != null)
                    && (!_station.StaHostname.Equals(_station.StaIpAddrDyn.ToString()))) {
                    IhmStationIpDyn.Text = _station.StaIpAddrDyn.ToString() + " (" + _station.StaHostname + ")";
                }
                else {
                    IhmStationIpDyn.Text = _station.StaIpAddrDyn.ToString();
                }

                if (_station.StaHostname != null) {
                    if (_station is StationIp) {
                        IhmStationLink.Text = "http://" + _station.StaHostname + "/";
                    } else {
                        IhmStationLink.Text = "file://" + _station.StaHostname + "/";
                    }

                    // One link covers the whole text and carries the URL as LinkData, which
                    // IhmStationLinkClicked passes to Process.Start.
                    IhmStationLink.Links.Add(0, IhmStationLink.Text.Length, IhmStationLink.Text);
                }
            }
        }

        /// <summary>
        /// Rename mode: only the name text box is editable. The fields are not refilled, so the
        /// text box keeps the value written by the last DisplayStation call.
        /// </summary>
        public void RenommerClick(Station _station) {
            // Mémorisation du RightPanel en cours
            stationFormEnModif = this;
            stationEnModif = _station;

            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("Station.Renommer.Titre") + _station.StaName;
            
            // IhmStationOKClick reads this Tag from stationFormEnModif to choose the validation.
            IhmStationOK.Tag = ActionType.Renommer;

            IhmStationNameTextBox.Show();
            IhmStationName.Hide();
            IhmStationMacTextBox.Hide();
            IhmStationMac.Show();
            IhmStationTypeListBox.Hide();
            IhmStationType.Show();
            IhmStationIpDyn.Show();
            IhmStationLink.Show();

            IhmStationSpecificPanel.Hide();
            stationVideoForm.Hide();
            stationWifiForm.Hide();

            IhmStationAide1.Hide();
            IhmStationOK.Show();
            IhmStationCancel.Show();

            Show();
        }

        /// <summary>
        /// MAC and type edit mode: refills all fields, preloads the MAC text box with the current
        /// address and selects the current type in the list box.
        /// </summary>
        public void ModifierClick(Station _station) {
            // Mémorisation du RightPanel en cours
            stationFormEnModif = this;
            stationEnModif = _station;

            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("Station.Modifier.Titre") + _station.StaName;

            IhmStationOK.Tag = ActionType.Modifier;

            DisplayStation(_station);

            // PhysicalAddress.ToString gives the hex digits with no separators, the same
            // 12-character form that the text box's MaxLength and ModifierStation's length check
            // expect.
            IhmStationMacTextBox.Text = _station.StaMacAddr.ToString();

            SelectStationType(_station.StaType);

            IhmStationNameTextBox.Hide();
            IhmStationName.Show();
            IhmStationMacTextBox.Show();
            IhmStationMac.Hide();
            IhmStationTypeListBox.Show();
            IhmStationType.Hide();
            IhmStationIpDynLabel.Show();
            IhmStationIpDyn.Show();
            IhmStationLinkLabel.Show();
            IhmStationLink.Show();

            IhmStationSpecificPanel.Hide();
            stationVideoForm.Hide();
            stationWifiForm.Hide();

            // The matching sub-form is made visible here but not reloaded from the station, unlike
            // in AvanceClick.
            if (_station is StationIpVideo) {
                // Station : Caméra IP
                IhmStationSpecificPanel.Show();
                stationVideoForm.Show();
            }
            else if (_station is StationIpWifi) {
                // Station : Wifi
                IhmStationSpecificPanel.Show();
                stationWifiForm.Show();                
            }

            IhmStationAide1.Hide();
            IhmStationOK.Show();
            IhmStationCancel.Show();

            Show();
        }

        /// <summary>
        /// Moves a station to another NetPlug after the user confirms with OK or Cancel; nothing
        /// happens if it is already configured on the target. The question is formatted with {0}
        /// the station name, {1} its current StaNetPlug name and {2} the target name.
        /// </summary>
        public void CollerClick(Station _station, NetPlug _newNetPlug) {
            if (_station.StaCfgNetPlug == _newNetPlug) {
                // La station est déjà dans la NetPlug, Rien à faire
                return;
            }

            DialogResult result = MessageBox.Show(
                                String.Format(
                                    mainForm.RM.GetString("Station.Coller.Question")
                                    , _station.StaName
                                    , _station.StaNetPlug.NetPlugName
                                    , _newNetPlug.NetPlugName)
                              , ""   // Titre de la fenêtre
                              , MessageBoxButtons.OKCancel
                              , MessageBoxIcon.Question);
            if (result == DialogResult.OK) {
                // Pasting also turns a station that was only discovered into a configured one. The
                // change flags are set before IhmChangeTree, the same sequence the validation
                // methods use.
                _station.StaCfgNetPlug = _newNetPlug;

                // Si la station été découverte et pas encore configurée, on la configure
                // par cette opération de catch/release.
                if (!_station.StaConfig) {
                    _station.StaConfig = true;
                }

                SoftPlug.ConfigModif = true;
                SoftPlug.TreeModif.Stations = true;
                mainForm.IhmChangeTree();
            }
        }

        /// <summary>
        /// Delete confirmation mode; nothing is removed until OK runs SupprimerStation.
        /// </summary>
        public void SupprimerClick(Station _station) {
            // Mémorisation du RightPanel en cours
            stationFormEnModif = this;
            stationEnModif = _station;

            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("Station.Supprimer.Titre") + _station.StaName;
           
            IhmStationOK.Tag = ActionType.Supprimer;

            IhmStationNameTextBox.Show();
            IhmStationName.Hide();
            IhmStationMacTextBox.Hide();
            IhmStationMac.Show();
            IhmStationTypeListBox.Hide();
            IhmStationType.Show();
            IhmStationIpDyn.Show();
            IhmStationLink.Show();
            
            IhmStationSpecificPanel.Hide();
            stationVideoForm.Hide();
            stationWifiForm.Hide();

            IhmStationAide1.Hide();
            IhmStationOK.Show();
            IhmStationCancel.Show();

            Show();
        }

        /// <summary>
        /// Creation mode on a NetPlug. It records netPlugEnModif rather than a station, clears
        /// every field and defaults the type to PC. The IP and link rows are hidden because a new
        /// station has neither.
        /// </summary>
        public void NouvelleStationClick(NetPlug _netPlug) {
            // Mémorisation du RightPanel en cours
            stationFormEnModif = this;
            netPlugEnModif = _netPlug;

            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("Station.Nouvelle.Titre") + _netPlug.NetPlugName;

            IhmStationOK.Tag = ActionType.NouvelleStation;

            // Only this mode clears the static MainForm.focusApresChangeTree flag before the tree
            // is changed.
            MainForm.focusApresChangeTree = false;

            IhmStationSegmentName.Text = _netPlug.NetPlugSegmentName;
            IhmStationNetPlugName.Text = _netPlug.NetPlugName;
            IhmStationName.Text = "";
            IhmStationNameTextBox.Text = "";
            IhmStationMacTextBox.Text = "";
            IhmStationStatus.Text = "";

            SelectStationType(StationType.PC);

            IhmStationNameTextBox.Show();
            IhmStationName.Hide();
            IhmStationMacTextBox.Show();
            IhmStationMac.Hide();
            IhmStationTypeListBox.Show();
            IhmStationType.Hide();
            IhmStationIpDynLabel.Hide();
            IhmStationIpDyn.Hide();
            IhmStationLinkLabel.Hide();
            IhmStationLink.Hide();

            IhmStationSpecificPanel.Hide();
            stationVideoForm.Hide();
            stationWifiForm.Hide();

            IhmStationAide1.Hide();
            IhmStationOK.Show();
            IhmStationCancel.Show();

            Show();
        }

        /// <summary>
        /// Ping test mode: refills the fields so the IP being tested is visible; OK runs
        /// TesterStation.
        /// </summary>
        public void TesterClick(Station _station) {
            // Mémorisation du RightPanel en cours
            stationFormEnModif = this;
            stationEnModif = _station;

            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("Station.Tester.Titre") + _station.StaName;

            IhmStationOK.Tag = ActionType.Tester;

            DisplayStation(_station);

            IhmStationNameTextBox.Hide();
            IhmStationName.Show();
            IhmStationMacTextBox.Hide();
            IhmStationMac.Show();
            IhmStationTypeListBox.Hide();
            IhmStationType.Show();
            IhmStationIpDyn.Show();
            IhmStationLink.Show();
            
            IhmStationSpecificPanel.Hide();
            stationVideoForm.Hide();
            stationWifiForm.Hide();

            IhmStationAide1.Hide();
            IhmStationOK.Show();
            IhmStationCancel.Show();

            Show();
        }

        /// <summary>
        /// Tags the OK button with ConfigAuto and lays the panel out like rename mode, with no
        /// refill of the fields.
        /// </summary>
        public void AutoClick(Station _station) {
            // Mémorisation du RightPanel en cours
            stationFormEnModif = this;
            stationEnModif = _station;

            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("Station.Auto.Titre") + _station.StaName;

            IhmStationOK.Tag = ActionType.ConfigAuto;

            IhmStationNameTextBox.Show();
            IhmStationName.Hide();
            IhmStationMacTextBox.Hide();
            IhmStationMac.Show();
            IhmStationTypeListBox.Hide();
            IhmStationType.Show();
            IhmStationIpDyn.Show();
            IhmStationLink.Show();

            IhmStationSpecificPanel.Hide();
            stationVideoForm.Hide();
            stationWifiForm.Hide();

            IhmStationAide1.Hide();
            IhmStationOK.Show();
            IhmStationCancel.Show();

            Show();
        }

        /// <summary>
        /// Advanced mode: the matching sub-form is loaded through its ModifierClick method so that
        /// ConfigAvanceStation can later validate and apply what the user edits there.
        /// </summary>
        public void AvanceClick(Station _station) {
            // Mémorisation du RightPanel en cours
            stationFormEnModif = this;
            stationEnModif = _station;

            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("Station.Avance.Titre") + _station.StaName;

            IhmStationOK.Tag = ActionType.ConfigAvance;

            DisplayStation(_station);

            IhmStationNameTextBox.Hide();
            IhmStationName.Show();
            IhmStationMacTextBox.Hide();
            IhmStationMac.Show();
            IhmStationTypeListBox.Hide();
            IhmStationType.Show();
            IhmStationIpDynLabel.Show();
            IhmStationIpDyn.Show();
            IhmStationLinkLabel.Show();
            IhmStationLink.Show();

            IhmStationSpecificPanel.Hide();
            stationVideoForm.Hide();
            stationWifiForm.Hide();

            if (_station is StationIpVideo) {
                // Station : Caméra IP
                IhmStationSpecificPanel.Show();
                stationVideoForm.StationVideoModifierClick((StationIpVideo)_station);
                stationVideoForm.Show();
            }
            else if (_station is StationIpWifi) {
                // Station : Wifi
                IhmStationSpecificPanel.Show();
                stationWifiForm.StationWifiModifierClick((StationIpWifi)_station);
                stationWifiForm.Show();
            }
            else {
                // Non-video, non-wifi stations have no specific panel.
                IhmStationSpecificPanel.Hide();
                stationVideoForm.Hide();
            }

            IhmStationAide1.Hide();
            IhmStationOK.Show();
            IhmStationCancel.Show();

            Show();
        }

        public void ManuelClick(Station _station) {
            // if i_am_an_IpStation then
            if ((_station is StationIp)
                && (_station.StaHostname != null)) {
                string url = "http://" + _station.StaHostname + "/";
                Debug.WriteLine("StationManuelClick=" + url);
                try {
                    Process.Start(url);
                }
                catch {
                    Message.Err(String.Format(mainForm.RM.GetString("Station.Link.Err002"), url));
                }
            }

            // reafficher le panel de cette station
            ShowStation(_station);
        }

        /// <summary>
        /// Same as ManuelClick, but limited to video stations and using error Err003.
        /// </summary>
        public void VideoVoirClick(Station _station) {
            // if i_am_Video then
            if ((_station is StationIpVideo)
                && (_station.StaHostname != null)) {
                string url = "http://" + _station.StaHostname + "/";
                Debug.WriteLine("StationVideoVoirClick=" + url);
                try {
                    Process.Start(url);
                }
                catch {
                    Message.Err(String.Format(mainForm.RM.GetString("Station.Link.Err003"), url));
                }
            }

            // reafficher le panel de cette station
            ShowStation(_station);
            }


        /// <summary>
        /// sous methode pour la validation du renommage d'une station
        /// </summary>
        /// <param name="_station"></param>
        private void RenommerStation(StationForm _stationForm, Station _station) {

            // The new name is read from stationFormEnModif, the form that started the edit. An
            // unchanged name skips straight to the redisplay. An empty or taken name shows an
            // error and returns without redisplaying, so the text box stays open for a correction.
            string newName = stationFormEnModif.IhmStationNameTextBox.Text;
            if (!newName.Equals(stationEnModif.StaName)) {
                // renommage de la station
                Debug.WriteLine("Station " + stationEnModif.StaName + " => " + newName);

                if (newName.Equals("")) {
                    // Ne rien changer
                    Message.Err(mainForm.RM.GetString("Station.Renommer.Err001"));
                    return;
                }

                // Any station already found under the new name makes the rename fail.
                if (SoftPlug.Stations.GetStationByName(newName) != null) {
                    // Le nom choisi est déjà utilisé sur une autre station
                    Message.Err(mainForm.RM.GetString("Station.Renommer.Err002"));
                    return;
                }

                // Renaming a discovered station also makes it configured.
                _station.StaName = newName;
                _station.StaConfig = true;

                SoftPlug.ConfigModif = true;
                SoftPlug.TreeModif.Stations = true;
                mainForm.IhmChangeTree();
            }

            // Afficher la station
            ShowStation(_station);
        }

        // sous methode pour la validation du changement d'adresse mac d'une station
        private void ModifierStation(StationForm _stationForm, Station _station) {
            // Upper-casing gives PhysicalAddress.Parse upper-case hex digits; the new type comes
            // from the StationTypeItem selected in the list box.
            string newMacAddr = stationFormEnModif.IhmStationMacTextBox.Text.ToUpper();
            StationType newType = ((StationTypeItem)stationFormEnModif.IhmStationTypeListBox.SelectedItem).Value;
            PhysicalAddress pnewMacAddr = null;
            Station staToSuppr = null;
            bool bChgtMac = false;
            bool bChgtType = false;

            if (newType != _station.StaType) {
                bChgtType = true;
            }

            // An empty MAC is rejected with Err003; a MAC cannot be removed this way.
            if (!newMacAddr.Equals("")) {
                // Exactly 12 hex digits without separators are required. Example: "00a0c914c829"
                // becomes "00A0C914C829" and passes, while "00:A0:C9:14:C8:29" has 17 characters
                // and is rejected before parsing.
                if (newMacAddr.Length != 12) {
                    // l'adresse mac doit faire 12 chars sans les ':'
                    Message.Err(mainForm.RM.GetString("Station.Modifier.Err001"));
                    return;
                }

                try {
                    pnewMacAddr = PhysicalAddress.Parse(newMacAddr);
                }
                catch {
                    // idant n'est pas valide
                    Message.Err(mainForm.RM.GetString("Station.Modifier.Err001"));
                    return;
                }

                // The MAC counts as changed when the station had none or the bytes differ. A
                // configured station already holding the new MAC blocks the change; an
                // unconfigured one is only noted here and removed after all checks pass.
                if ((_station.StaMacAddr == null)
                    || !SoftPlugComp.CompareBytes(_station.StaMacAddr.GetAddressBytes(), pnewMacAddr.GetAddressBytes())) {
                    // Changement de Mac
                    staToSuppr = SoftPlug.Stations.GetStationByMacAddr(pnewMacAddr.GetAddressBytes());
                    if (staToSuppr != null) {
                        if (staToSuppr.StaConfig == true) {
                            Message.Err(String.Format(mainForm.RM.GetString("Station.Modifier.Err002"), staToSuppr.StaName));
                            return;
                        }

                    }
                    bChgtMac = true;
                }
            }
            else {
                pnewMacAddr = null;
                Message.Err(mainForm.RM.GetString("Station.Modifier.Err003"));
                return;
            }

            // Debug.Write adds no newline, so the type and MAC changes are appended to one trace
            // line.
            Debug.Write("Station " + _station.StaName);
            if (bChgtType) {
                Debug.Write(" ChgtType=" + _station.StaType + "=>" + newType);
            }
            if (bChgtMac) {
                Debug.Write(" ChgtMac=" + _station.StaMacAddr + "=>" + pnewMacAddr);
            }

            if (bChgtMac || bChgtType) {
                // mise à jour de la station

                if (bChgtMac) {
                    // The unconfigured holder of the new MAC is removed only now. If removal
                    // throws, the failure is logged and shown, and this station keeps its old MAC
                    // and type.
                    if (staToSuppr != null) {
                        // suppression de la station associée à la nouvelle adresse mac
                        try {
                            SoftPlug.Stations.Remove(staToSuppr);
                        }
                        catch (Exception e) {
                            SoftPlugLogger.Info("ModifierStation " + _station.StaMacAddrStr
                                            + " avec la mac de " + staToSuppr.StaMacAddrStr, e);
                            Message.Err(String.Format(mainForm.RM.GetString("Station.Modifier.Err002")
                                        , staToSuppr.StaMacAddrStr));
                            return;
                        }
                    }

                    _station.StaMacAddr = pnewMacAddr;
                }

                // StaTypeSet's return value replaces _station for the rest of the method, so the
                // configured flag and the redisplay apply to the object it returns.
                _station = _station.StaTypeSet(newType);

                _station.StaConfig = true;

                SoftPlug.ConfigModif = true;
                SoftPlug.TreeModif.Stations = true;
                mainForm.IhmChangeTree();
            }

            // Afficher la station
            ShowStation(_station);
        }

        private void NouvelleStation(StationForm _stationForm) {
            Station sta = null;
            NetPlug netPlug = netPlugEnModif;

            if ((netPlug == null) || (netPlug == null)) {
                Message.Err(mainForm.RM.GetString("Station.Nouvelle.Err001"));
            }

            // Name, MAC and type are read from the form that started the creation, and validated
            // in that order.
            string nom = stationFormEnModif.IhmStationNameTextBox.Text;
            string newMacAddr = stationFormEnModif.IhmStationMacTextBox.Text.ToUpper();
            StationType newType = ((StationTypeItem)stationFormEnModif.IhmStationTypeListBox.SelectedItem).Value;
            PhysicalAddress pnewMacAddr = null;

            // An empty or already used name shows the same errors as rename and creates nothing.
            if (nom.Equals("")) {
                // Ne rien changer
                Message.Err(mainForm.RM.GetString("Station.Renommer.Err001"));
            }
            else if (SoftPlug.Stations.GetStationByName(nom) != null) {
                // Le nom choisi est déjà utilisé sur une autre station
                Message.Err(mainForm.RM.GetString("Station.Renommer.Err002"));
            }
            else {
                if (!newMacAddr.Equals("")) {
                    if (newMacAddr.Length != 12) {
                        // l'adresse mac doit faire 12 chars sans les ':'
                        Message.Err(mainForm.RM.GetString("Station.Modifier.Err001"));
                        return;
                    }

                    try {
                        pnewMacAddr = PhysicalAddress.Parse(newMacAddr);
                    }
                    catch {
                        // idant n'est pas valide
                        Message.Err(mainForm.RM.GetString("Station.Modifier.Err001"));
                        return;
                    }
                    
                    // test si une station connue a déjà cette idant
                    Station staAvecMemeMac = SoftPlug.Stations.GetStationByMacAddr(pnewMacAddr.GetAddressBytes());
                    // A station with the same MAC blocks creation if it is configured or present.
                    // Otherwise it is removed, and the lookup is repeated so that any further
                    // station still holding that MAC is reported.
                    if (staAvecMemeMac != null) {
                        if ((staAvecMemeMac.StaConfig == true)
                            || (staAvecMemeMac.StaPresent == true)) {
                            Message.Err(String.Format(mainForm.RM.GetString("Station.Modifier.Err002"), staAvecMemeMac.StaName));
                            return;
                        }
                        // la station trouvée n'était pas présente et non configurée donc on la supprime
                        SoftPlug.Stations.Remove(staAvecMemeMac);

                        staAvecMemeMac = SoftPlug.Stations.GetStationByMacAddr(pnewMacAddr.GetAddressBytes());
                        if (staAvecMemeMac != null) {
                            Message.Err(String.Format(mainForm.RM.GetString("Station.Modifier.Err002"), staAvecMemeMac.StaName));
                            return;
                        }
                    }

                }
                else {
                    pnewMacAddr = null;
                    Message.Err(mainForm.RM.GetString("Station.Modifier.Err003"));
                    return;
                }

                // The class is chosen from the type: LEAVIDEO1 gives StationIpVideo, LEAWIFI1 and
                // LEAWIFI2 give StationIpWifi, and anything else gives a plain Station. It is
                // built from the upper-cased MAC string and the recorded NetPlug.
                try {
                    if (newType == StationType.LEAVIDEO1) {
                        sta = new StationIpVideo(newMacAddr, nom, newType, null, netPlug, true, true);
                    }
                    else if ((newType == StationType.LEAWIFI1) || (newType == StationType.LEAWIFI2)) {
                        sta = new StationIpWifi(newMacAddr, nom, newType, null, netPlug, true, true);
                    }
                    else {
                        sta = new Station(newMacAddr, nom, newType, null, netPlug, true);
                    }

                    if (sta != null) {
                        SoftPlug.Stations.Add(sta);
                    }
                }
                catch {
                    // A failure while constructing or adding the station shows Err002 with the
                    // name and leaves the tree unchanged.
                    Message.Err("", mainForm.RM.GetString("Station.Nouvelle.Err002"), nom);
                    return;
                }
                // The new station is marked configured, the change is flagged and the tree
                // refreshed, and the panel switches to display mode on it.
                sta.StaConfig = true;

                SoftPlug.ConfigModif = true;
                SoftPlug.TreeModif.Stations = true;
                mainForm.IhmChangeTree();

                ShowStation(sta);
            }
        }

        /// <summary>
        /// Needs a dynamic IP; without one it shows Err001 and does not redisplay.
        /// </summary>
        private void TesterStation(StationForm _stationForm, Station _station) {
            if (_station.StaIpAddrDyn == null) {
                Message.Err(mainForm.RM.GetString("Station.Tester.Err001"));
                return;
            }

            Ping p = new Ping();
            PingOptions o = new PingOptions();
            o.DontFragment = true;

            // Create a buffer of 32 bytes of data to be transmitted.
            string data = "TelviVioTelviVioTelviVioTelviVio";
            byte[] buf = System.Text.Encoding.ASCII.GetBytes(data);
            // Ping.Send is synchronous, so with the retry below the UI can wait about 2 x 500 ms =
            // 1 second when the station does not answer; the wait cursor covers that time.
            int timeout = 500;   // timeout unit = millisecondes

            Cursor.Current = Cursors.WaitCursor;

            PingReply reply = p.Send(_station.StaIpAddrDyn, timeout, buf, o);

            // A failed first reply is followed by one more attempt. The final result is shown as
            // information on success, or as a warning ending in the IPStatus name.
            if (reply.Status == IPStatus.Success) {
                Cursor.Current = Cursors.Default;
                Message.Info(mainForm.RM.GetString("Station.Tester.OK"));
            }
            else {
                // Deuxième essai car le premier ne marche pas toujours
                reply = p.Send(_station.StaIpAddrDyn, timeout, buf, o);                
                Cursor.Current = Cursors.Default;
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) {
                    Message.Info(mainForm.RM.GetString("Station.Tester.OK"));
                }
                else {
                    Message.Warn(mainForm.RM.GetString("Station.Tester.Err002") + reply.Status.ToString());
                }
            }

            // Afficher la station
            ShowStation(_station);
        }

        /// <summary>
        /// Removes the station, flags the change and refreshes the tree; all right panels are
        /// hidden because there is no longer a station to display.
        /// </summary>
        private void SupprimerStation(StationForm _stationForm, Station _station) {
            SoftPlug.Stations.Remove(_station);
            SoftPlug.ConfigModif = true;
            SoftPlug.TreeModif.Stations = true;
            mainForm.IhmChangeTree();

            mainForm.HideAllRightPanels();
        }

        /// <summary>
        /// The sub-form of stationFormEnModif first checks the input with ValiderModif, then
        /// applies it with Modifier. The station is marked configured, and ConfigModif set, only
        /// when Modifier returns true. This path does not set TreeModif or call IhmChangeTree. The
        /// station is redisplayed in every case.
        /// </summary>
        private void ConfigAvanceStation(StationForm _stationForm, Station _station) {
            if (_station is StationIpVideo) {
                // Station Caméra IP
                /**************************************************/
                /*** Sous rubrique : StationVideo: 1) IP Cam ***/
                /**************************************************/
                if (stationVideoForm.ValiderModif(_stationForm.stationVideoForm, ((StationIpVideo)_station))) {
                    Debug.Write("Station " + _station.StaName);
                    if (stationVideoForm.Modifier( _stationForm.stationVideoForm, ((StationIpVideo)_station) )) {
                        _station.StaConfig = true;
                        SoftPlug.ConfigModif = true;
                    }
                }

            }// end Camera IP
            else if (_station is StationIpWifi) {
                // Station Wifi
                if (stationWifiForm.ValiderModif(_stationForm.stationWifiForm, ((StationIpWifi)_station))) {
                    Debug.Write("Station " + _station.StaName);
                    if (stationWifiForm.Modifier(_stationForm.stationWifiForm, ((StationIpWifi)_station))) {
                        _station.StaConfig = true;
                        SoftPlug.ConfigModif = true;
                    }
                }

            }

            // reafficher le panel de cette station
            ShowStation(_station);
        }

        /// <summary>
        /// Empty handlers wired by InitializeComponent; removing one also requires removing its
        /// subscription in the designer file.
        /// </summary>
        private void StationFormLoad(object sender, EventArgs e) {
        }

        private void IhmStationSegmentNameLabelClick(object sender, EventArgs e) {
        }

        private void IhmStationMacLabelClick(object sender, EventArgs e) {
        }

        private void IhmStationPanelPaint(object sender, PaintEventArgs e) {
        }

        /// <summary>
        /// Runs the action stored in the OK button's Tag. It stops with only a log entry if no mode
        /// was started, or if the field that action needs is empty: netPlugEnModif for
        /// NouvelleStation, stationEnModif for every other action.
        /// </summary>
        private void IhmStationOKClick(object sender, EventArgs e) {
            if (stationFormEnModif == null) {
                SoftPlugLogger.Info("IhmStationOKClick : stationFormEnModif nul");
                return;
            }

            if ((ActionType)stationFormEnModif.IhmStationOK.Tag == ActionType.NouvelleStation) {
                // Vérifier que netPlugEnModif est bien initialisé
                if ((netPlugEnModif == null) || (netPlugEnModif == null)) {
                    SoftPlugLogger.Info("IhmStationOKClick : netPlugEnModif n'est pas une NetPlug valide");
                    return;
                }
            }
            else {
                // Vérifier que stationEnModif est bien initialisé
                if ((stationEnModif == null) || (stationEnModif == null)) {
                    SoftPlugLogger.Info("IhmStationOKClick : stationEnModif n'est pas une station valide");
                    return;
                }
            }
            // Each case hands the recorded form and target to the matching validation; Afficher
            // only redisplays the station.
            switch ((ActionType)stationFormEnModif.IhmStationOK.Tag) {
                case ActionType.Renommer: {
                        RenommerStation(stationFormEnModif, stationEnModif);
                        break;
                    }
                case ActionType.NouvelleStation: {
                        NouvelleStation(stationFormEnModif);
                        break;
                    }
                case ActionType.Modifier: {
                        ModifierStation(stationFormEnModif, stationEnModif);
                        break;
                    }
                case ActionType.Supprimer: {
                        SupprimerStation(stationFormEnModif, stationEnModif);
                        break;
                    }
                case ActionType.Tester: {
                        TesterStation(stationFormEnModif, stationEnModif);
                        break;
                    }
                case ActionType.ConfigAvance: {
                        ConfigAvanceStation(stationFormEnModif, stationEnModif);
                        break;
                    }
                case ActionType.Afficher: {
                        ShowStation(stationEnModif);
                        break;
                    }
            }
        }	// end BoutonValider

        /// <summary>
        /// Discards the edit by asking the main form to redisplay its current right panel; the
        /// EnModif fields are left as they are.
        /// </summary>
        private void IhmStationCancelClick(object sender, EventArgs e) {
            mainForm.IhmDisplayCurrentRightPanel();
        }

        /// <summary>
        /// Values stored in IhmStationOK.Tag by the *Click methods and read back by
        /// IhmStationOKClick.
        /// </summary>
        private enum ActionType { NouvelleStation, Afficher, Modifier, Renommer, Supprimer, Tester, ConfigAuto, ConfigAvance, ConfigManuel, Voir };

        /// <summary>
        /// mainForm is set first because InitStationTypes reads mainForm.RM. InitializeComponent
        /// must run before the sub-forms are added, since it creates IhmStationSpecificPanel.
        /// </summary>
        public StationForm(MainForm _mainForm) {
            mainForm = _mainForm;
            InitializeComponent();
            stationVideoForm = new StationVideoForm(this);
            IhmStationSpecificPanel.Controls.Add(stationVideoForm);
            stationWifiForm = new StationWifiForm(this);
            IhmStationSpecificPanel.Controls.Add(stationWifiForm);

            InitStationTypes();
        }

        /// <summary>
        /// Pairs a StationType with its localised text; the list box shows the text, and the
        /// validations read Value from the selected item.
        /// </summary>
        public class StationTypeItem {
            string typeText;
            StationType type;

            public StationTypeItem(StationType _type, string _texte) {
                type = _type;
                typeText = _texte;
            }

            public string Text {
                get { return typeText; }
            }
            public StationType Value {
                get { return type; }
            }
        }

        private void InitStationTypes() {
            IhmStationTypeListBox.Items.Clear();
            
            // With Sorted set, items appear in alphabetical order of their shown text, so the
            // display order depends on the translated strings, not on the order of the Add calls.
            IhmStationTypeListBox.Sorted = true;
            IhmStationTypeListBox.DisplayMember = "text";
            IhmStationTypeListBox.Items.Add(new StationTypeItem(StationType.LEAVIDEO1, mainForm.RM.GetString("Station.Type.LEAVIDEO1")));
            IhmStationTypeListBox.Items.Add(new StationTypeItem(StationType.LEAWIFI1, mainForm.RM.GetString("Station.Type.LEAWIFI1")));
            IhmStationTypeListBox.Items.Add(new StationTypeItem(StationType.LEAWIFI2, mainForm.RM.GetString("Station.Type.LEAWIFI2")));
            IhmStationTypeListBox.Items.Add(new StationTypeItem(StationType.OTHER, mainForm.RM.GetString("Station.Type.OTHER")));
            IhmStationTypeListBox.Items.Add(new StationTypeItem(StationType.PC, mainForm.RM.GetString("Station.Type.PC")));
            IhmStationTypeListBox.Items.Add(new StationTypeItem(StationType.PRINTER, mainForm.RM.GetString("Station.Type.PRINTER")));
            IhmStationTypeListBox.Items.Add(new StationTypeItem(StationType.ROUTER, mainForm.RM.GetString("Station.Type.ROUTER")));
            IhmStationTypeListBox.Items.Add(new StationTypeItem(StationType.SERVER, mainForm.RM.GetString("Station.Type.SERVER")));
        }

        /// <summary>
        /// Selects the first item with the given type; if no item matches, the current selection is
        /// left as it is.
        /// </summary>
        private void SelectStationType(StationType _type) {
            foreach (StationTypeItem item in IhmStationTypeListBox.Items) {
                if (item.Value == _type) {
                    IhmStationTypeListBox.SelectedItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Looks up the localised text of a type in the list box items, returning "?" for a type
        /// that has no item.
        /// </summary>
        private string GetStationType(StationType _type) {
            foreach (StationTypeItem item in IhmStationTypeListBox.Items) {
                if (item.Value == _type) {
                    return item.Text;
                }
            }
            return "?";
        }
    }
}
