#region Using directives
// --------------------------------------------------------------------------
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using SelroNor;
using TeldeRelAV;
using TeldeRel;
using SoftPlugMib;
using SoftPlugScrut;
using FirmwareTurbo;

// --------------------------------------------------------------------------
#endregion

namespace LorroTo
{
    /// <summary>
    /// UserControl pour afficher/éditer les netPlugs
    /// </summary>
    public class NetPlugForm : System.Windows.Forms.UserControl
    {
        #region Delegate
        // ------------------------------------------------------------------
        // définition d'un delegate pour lancer les tâches dans on thread
        // ------------------------------------------------------------------

        /// <summary>
        /// Délégué d'affichage de la progression pendant une mise à jour
        /// </summary>
        /// <param name="_s"></param>
        /// <param name="_p"></param>
        public delegate void delegateThreadUpgradeVersIhmShowProgress(string _s, int _p);

        #endregion

        #region variables
        // ------------------------------------------------------------------
        /// <summary>
        /// Le controle popup de progression de l'upgrade
        /// </summary>
        public static IhmProgressPopup progressPopup;

        /// <summary>
        /// Le thread qui lance la mise à jour
        /// </summary>
        private System.Threading.Thread upgraderNetPlugThread;

        /// <summary>
        /// delegate pour passer le thread de mise à jour à l'IHM
        /// </summary>
        private static delegateThreadUpgradeVersIhmShowProgress dIhmShowProgress;

        /// <summary>
        /// Référence sur le panel que l'on est en train de modifier  
        /// </summary>
        private NetPlugForm netPlugFormEnModif = null;

        /// <summary>
        /// Référence sur la NetPlug que l'on est en train de modifier  
        /// </summary>
        private SoftPlugMib.NetPlug netPlugEnModif = null;

        /// <summary>
        /// Référence sur la NetPlug qui est affichée dans le panel (batterie de test)  
        /// </summary>
        private SoftPlugMib.NetPlug currentNetPlug = null;

        /// <summary>
        /// Référence sur le segment que l'on est en train de modifier  
        /// </summary>
        private SoftPlugMib.Segment segmentEnModif = null;

        /// <summary>
        /// La fenêtre principale
        /// </summary>
        private MainForm mainForm;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Most displayed values have a read-only Label and an editing control at the same
        /// position, for example IhmNetPlugName and IhmNetPlugNameTextBox both at 152,88. The click
        /// methods below choose which control of each pair is visible.
        /// </summary>
        private System.Windows.Forms.Button IhmNetPlugCancel;
        private System.Windows.Forms.Label IhmNetPlugFirmware;
        private System.Windows.Forms.ToolTip IhmNetPlugToolTip;
        private System.Windows.Forms.Label IhmNetPlugStatus;
        private System.Windows.Forms.Label IhmNetPlugStatusLabel;
        private System.Windows.Forms.Label IhmNetPlugLocalisation;
        private System.Windows.Forms.RadioButton IhmNetPlugLocalisationLocale;
        private System.Windows.Forms.RadioButton IhmNetPlugLocalisationDistante;
        /// <summary>
        /// InitNetPlugTypes refills this list for every plug or segment shown, so its items depend
        /// on the type of the segment displayed last.
        /// </summary>
        private System.Windows.Forms.ListBox IhmNetPlugTypeListBox;
        private System.Windows.Forms.TextBox IhmNetPlugMacTextBox;
        private System.Windows.Forms.Label IhmNetPlugType;
        private System.Windows.Forms.Label IhmNetPlugMac;
        private System.Windows.Forms.Label IhmNetPlugTypeLabel;
        private System.Windows.Forms.Label IhmNetPlugLocalisationLabel;
        private System.Windows.Forms.Label IhmNetPlugMacLabel;
        private System.Windows.Forms.TextBox IhmNetPlugNameTextBox;
        private System.Windows.Forms.TextBox IhmNetPlugDekTextBox;
        /// <summary>
        /// Help area under the buttons. ShowNetPlug, ActiverClick and UpgraderClick fill it with
        /// concatenated resource strings, and FormResize stretches it over the space left below the
        /// OK button.
        /// </summary>
        private System.Windows.Forms.Label IhmNetPlugAide1;
        private System.Windows.Forms.Label IhmNetPlugDekLabel;
        private System.Windows.Forms.Label IhmNetPlugDek;
        /// <summary>
        /// The Tag of this button holds the ActionType set by the last click method, and
        /// IhmNetPlugOKClick reads it back to choose which action runs.
        /// </summary>
        private System.Windows.Forms.Button IhmNetPlugOK;
        private System.Windows.Forms.Label IhmNetPlugSegmentNameLabel;
        private System.Windows.Forms.Label IhmNetPlugSegmentName;
        private System.Windows.Forms.Label IhmNetPlugNameLabel;
        private System.Windows.Forms.Label IhmNetPlugName;
        private System.Windows.Forms.Panel IhmNetPlugPanel;

        // ------------------------------------------------------------------
        #endregion

        #region Constructeur
        // ------------------------------------------------------------------
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="_mainForm">La fenêtre principale</param>
        public NetPlugForm(MainForm _mainForm)
        {
            // The main window supplies everything this control reads from outside: the resource
            // manager RM, the text box colors, the two firmware objects, the right panel title and
            // the tree refresh.
            mainForm = _mainForm;
            InitializeComponent();
        }
        // ------------------------------------------------------------------
        #endregion

        #region Contenu du NetPlugTypeListBox
        // ------------------------------------------------------------------
        /// <summary>
        /// L'élément à mettre dans la combo des type de NetPlug
        /// </summary>
        public class NetPlugTypeItem
        {
            // ------------------------------------------------------------------
            // variables privées
            private string typeText;
            /// <summary>
            /// Pairs a plug type with its localized text, so the list box can show text while the
            /// code compares types.
            /// </summary>
            private SoftPlugMib.NetPlugType type;
            // ------------------------------------------------------------------

            /// <summary>
            /// Constructeur
            /// </summary>
            /// <param name="_type">Le type de NetPlug</param>
            /// <param name="_texte">Le nom du type de NetPlug</param>
            public NetPlugTypeItem(SoftPlugMib.NetPlugType _type, string _texte)
            {
                type = _type;
                typeText = _texte;
            }

            /// <summary>
            /// Get accessor of typeText
            /// </summary>
            public string Text
            {
                // The localized text; GetNetPlugType returns it to fill the read-only type label.
                get { return typeText; }
            }

            /// <summary>
            /// Get accessor of type
            /// </summary>
            public SoftPlugMib.NetPlugType Value
            {
                // The type compared by SelectNetPlugType and GetNetPlugType, and read back from
                // the selected item by ModifierNetPlug and NouvelleNetPlug.
                get { return type; }
            }
        }

        /// <summary>
        /// Initialise le combo des type de NetPlug en fonction du type du segment
        /// </summary>
        /// <param name="_segmentType">Le type de segment</param>
        private void InitNetPlugTypes(SegmentType _segmentType)
        {
            // Clearing first drops the items of a previously shown segment, because this runs each
            // time a plug or a segment is displayed.
            IhmNetPlugTypeListBox.Items.Clear();
            IhmNetPlugTypeListBox.Sorted = true;
            IhmNetPlugTypeListBox.DisplayMember = "text";
            // A HomePlug14M85M segment offers four types. Every other segment type gets CPL200M
            // alone, so the list holds at least one item after this call.
            if (_segmentType == SegmentType.HomePlug14M85M)
            {
                IhmNetPlugTypeListBox.Items.Add(new NetPlugTypeItem(NetPlugType.CPL14M, mainForm.RM.GetString("NetPlug.Type.CPL14M")));
                IhmNetPlugTypeListBox.Items.Add(new NetPlugTypeItem(NetPlugType.CPL14MUSB, mainForm.RM.GetString("NetPlug.Type.CPL14MUSB")));
                IhmNetPlugTypeListBox.Items.Add(new NetPlugTypeItem(NetPlugType.CPL85M, mainForm.RM.GetString("NetPlug.Type.CPL85M")));
                IhmNetPlugTypeListBox.Items.Add(new NetPlugTypeItem(NetPlugType.CPL85MHUB, mainForm.RM.GetString("NetPlug.Type.CPL85MHUB")));
            }
            else
            {
                IhmNetPlugTypeListBox.Items.Add(new NetPlugTypeItem(NetPlugType.CPL200M, mainForm.RM.GetString("NetPlug.Type.CPL200M")));
            }
        }

        /// <summary>
        /// Sélectionne le bon élément dans le combo des types
        /// </summary>
        /// <param name="_type"></param>
        private void SelectNetPlugType(SoftPlugMib.NetPlugType _type)
        {
            // Linear search by type. The first item with that type becomes the selection and the
            // method stops.
            foreach (NetPlugTypeItem item in IhmNetPlugTypeListBox.Items)
                if (item.Value == _type)
                {
                    IhmNetPlugTypeListBox.SelectedItem = item;
                    return;
                }
            // When no item has the requested type, the first item is selected. This relies on
            // InitNetPlugTypes having filled the list just before.
            IhmNetPlugTypeListBox.SelectedItem = IhmNetPlugTypeListBox.Items[0];
        }

        /// <summary>
        /// Retourne le texte dans le combo des types pour le type de NetPlug défini
        /// </summary>
        /// <param name="_type">Le type de NetPlug</param>
        /// <returns>string représentation du type dans le combo</returns>
        private string GetNetPlugType(SoftPlugMib.NetPlugType _type)
        {
            // Searches only the items loaded now, so callers must first run InitNetPlugTypes for
            // the right segment type, as DisplayNetPlug does.
            foreach (NetPlugTypeItem item in IhmNetPlugTypeListBox.Items)
                if (item.Value == _type)
                    return item.Text;
            // Returned when the type is not offered for the loaded segment, for example a CPL85M
            // plug looked up while the list holds only CPL200M.
            return "?";
        }

        // ------------------------------------------------------------------
        #endregion

        #region Ecran
        // ------------------------------------------------------------------
        /// <summary>
        /// Cache le panel
        /// </summary>
        public void HidePanel()
        {
            // Hides only the inner panel; the UserControl itself keeps its own visibility.
            IhmNetPlugPanel.Hide();
        }

        /// <summary>
        /// Affecte la taille de l'écran
        /// </summary>
        public void FormResize(int width, int height)
        {
            // The control and its inner panel both take the full size given by the caller.
            this.Width = width;
            this.Height = height;
            IhmNetPlugPanel.Width = width;
            IhmNetPlugPanel.Height = height;
            // The status label reaches from its left edge to the right border. With its designer X
            // of 152 and a width of 620 it becomes 468 pixels wide.
            IhmNetPlugStatus.Width = width - IhmNetPlugStatus.Location.X;
            IhmNetPlugAide1.Width = width;
            // The help label starts 5 pixels below the OK button. With the designer values, button
            // Y 225 and height 23, that is Y 253.
            IhmNetPlugAide1.Location = new Point(0, IhmNetPlugOK.Location.Y + IhmNetPlugOK.Height + 5);
            // It fills the remaining height minus a 5 pixel margin: for a height of 470 that gives
            // 470 - 253 - 5 = 212 pixels.
            IhmNetPlugAide1.Height = height - IhmNetPlugAide1.Location.Y - 5;
        }

        /// <summary>
        /// Affiche les labels dans la langue courante
        /// </summary>
        public void SetLabels()
        {
            // les labels
            IhmNetPlugSegmentNameLabel.Text = mainForm.RM.GetString("NetPlug.Label.SegmentName");
            // Each call reads every caption again from mainForm.RM, so it can be repeated to
            // refresh the texts. The Cancel button is relabeled here, while OK keeps its designer
            // text.
            IhmNetPlugNameLabel.Text = mainForm.RM.GetString("NetPlug.Label.Name");
            IhmNetPlugTypeLabel.Text = mainForm.RM.GetString("NetPlug.Label.Type");
            IhmNetPlugLocalisationLabel.Text = mainForm.RM.GetString("NetPlug.Label.Localisation");
            IhmNetPlugDekLabel.Text = mainForm.RM.GetString("NetPlug.Label.Dek");
            IhmNetPlugMacLabel.Text = mainForm.RM.GetString("NetPlug.Label.Mac");
            IhmNetPlugStatusLabel.Text = mainForm.RM.GetString("NetPlug.Label.Status");
            IhmNetPlugCancel.Text = mainForm.RM.GetString("NetPlug.Button.Cancel");
            // les tooltips
            IhmNetPlugToolTip.SetToolTip(IhmNetPlugSegmentNameLabel, mainForm.RM.GetString("NetPlug.ToolTip.SegmentName"));
            // Tooltips are attached to the caption labels on the left, not to the value labels or
            // editing boxes.
            IhmNetPlugToolTip.SetToolTip(IhmNetPlugNameLabel, mainForm.RM.GetString("NetPlug.ToolTip.Name"));
            IhmNetPlugToolTip.SetToolTip(IhmNetPlugTypeLabel, mainForm.RM.GetString("NetPlug.ToolTip.Type"));
            IhmNetPlugToolTip.SetToolTip(IhmNetPlugLocalisationLabel, mainForm.RM.GetString("NetPlug.ToolTip.Localisation"));
            IhmNetPlugToolTip.SetToolTip(IhmNetPlugDekLabel, mainForm.RM.GetString("NetPlug.ToolTip.Dek"));
            IhmNetPlugToolTip.SetToolTip(IhmNetPlugMacLabel, mainForm.RM.GetString("NetPlug.ToolTip.Mac"));
            IhmNetPlugToolTip.SetToolTip(IhmNetPlugStatusLabel, mainForm.RM.GetString("NetPlug.ToolTip.Status"));
            // les couleurs ...
            IhmNetPlugNameTextBox.ForeColor = mainForm.TextBoxForeColor;
            // Only the editable boxes take the main window colors; the read-only value labels keep
            // their own.
            IhmNetPlugNameTextBox.BackColor = mainForm.TextBoxBackColor;
            IhmNetPlugDekTextBox.ForeColor = mainForm.TextBoxForeColor;
            IhmNetPlugDekTextBox.BackColor = mainForm.TextBoxBackColor;
            IhmNetPlugMacTextBox.ForeColor = mainForm.TextBoxForeColor;
            IhmNetPlugMacTextBox.BackColor = mainForm.TextBoxBackColor;
            IhmNetPlugDekTextBox.ForeColor = mainForm.TextBoxForeColor;
            IhmNetPlugDekTextBox.BackColor = mainForm.TextBoxBackColor;
        }

        /// <summary>
        /// Affiche la NetPlug courante
        /// </summary>
        public void ShowNetPlug()
        {
            // Any exception while redrawing is written to the debug output only, and the panel
            // keeps what it showed before.
            try
            {
                // Redraws only while the control is visible and OK is hidden, which is plain
                // display mode. While an edit panel is open, the text boxes the user is filling
                // are not overwritten by DisplayNetPlug.
                if (Visible && !IhmNetPlugOK.Visible)
                {
                    if (currentNetPlug != null)
                    {
                        // The stored plug is set by ShowNetPlug(NetPlug), so this redraw shows the
                        // plug last opened in display mode.
                        if (currentNetPlug != null)
                            DisplayNetPlug(currentNetPlug);
                    }
                }
            }
            catch (Exception _ex) { Debug.WriteLine("ShowNetPlug() error : " + _ex.Message); }
        }

        /// <summary>
        /// affiche une nouvelle NetPlug
        /// </summary>
        /// <param name="_netPlug">La NetPlug à afficher</param>
        public void ShowNetPlug(NetPlug _netPlug)
        {
            // Stored so that the parameterless ShowNetPlug can redraw the same plug later, for
            // example after a tree refresh.
            currentNetPlug = _netPlug;
            DisplayNetPlug(_netPlug);
            // The help text is built from resource strings that are appended in a fixed order.
            StringBuilder sAide = new StringBuilder(256);
            // Any exception while building the help text is swallowed, and whatever was appended
            // before it is still shown.
            try
            {
                // calcul de l'aide
                if (_netPlug.NetPlugMacAddress.Equals(TeldeRelAV.HomePlugAVFields.MAC_DEFAULT_MANAGEMENT))
                    sAide.Append(mainForm.RM.GetString("NetPlug.Aide.003"));
                else
                {
                    // For a plug whose MAC is not the default management address, an unconfigured
                    // plug gets Aide.001, and otherwise a missing DEK gets Aide.002. At most one
                    // of these two texts is appended.
                    if (_netPlug.NetPlugConfig == false)
                        sAide.Append(mainForm.RM.GetString("NetPlug.Aide.001"));
                    else if (_netPlug.NetPlugDEK == null)
                        sAide.Append(mainForm.RM.GetString("NetPlug.Aide.002"));
                    // A root HomePlug85M plug with firmware version V1_5 adds Aide.006, the same
                    // text ActiverNetPlug shows when it refuses such a plug.
                    if (_netPlug.NetPlugIsRoot && _netPlug.NetPlugProtocol == SoftPlugMib.HomePlugProtocol.HomePlug85M && _netPlug.NetPlugVersion == HomePlugFirmwareVersion.V1_5)
                        sAide.Append(mainForm.RM.GetString("NetPlug.Aide.006"));
                    // A present plug can add a segment mismatch text and a rate text. An absent
                    // plug gets Aide.004 instead.
                    if (_netPlug.NetPlugPresent)
                    {
                        // un doute sur la liste des segments ?
                        if (_netPlug.NetPlugIsSegment != null && _netPlug.NetPlugCfgSegment != null && _netPlug.NetPlugIsSegment != _netPlug.NetPlugCfgSegment)
                            sAide.AppendFormat(mainForm.RM.GetString("NetPlug.Aide.005"), _netPlug.NetPlugIsSegment.SegName, _netPlug.NetPlugCfgSegment.SegName);

                        // reseau moyen ou faible
                        switch (_netPlug.GetNetPlugStatus())
                        {
                            // Moyen and Faible put the receive and transmit rates into their
                            // texts. Any other status adds nothing.
                            case SoftPlugMib.NetPlugStatus.Moyen:
                                sAide.AppendFormat(mainForm.RM.GetString("NetPlug.Aide.007"), _netPlug.NetPlugRateRx, _netPlug.NetPlugRateTx);
                                break;

                            case SoftPlugMib.NetPlugStatus.Faible:
                                sAide.AppendFormat(mainForm.RM.GetString("NetPlug.Aide.008"), _netPlug.NetPlugRateRx, _netPlug.NetPlugRateTx);
                                break;
                        }
                    }
                    else
                    {
                        sAide.Append(mainForm.RM.GetString("NetPlug.Aide.004"));
                    }
                }
            }
            catch { }

            // The help text is set after the try block, so it is assigned even when building it
            // failed halfway.
            IhmNetPlugAide1.Text = sAide.ToString();

            // titre de la partie droite
            mainForm.IhmRightPanelTitle.Text = _netPlug.NetPlugName;

            // Display mode: value labels are shown, edit controls and both buttons are hidden.
            // Hiding OK is what lets the parameterless ShowNetPlug redraw this panel later.
            IhmNetPlugName.Show();
            IhmNetPlugNameTextBox.Hide();
            IhmNetPlugDek.Show();
            IhmNetPlugDekTextBox.Hide();
            IhmNetPlugType.Show();
            IhmNetPlugTypeListBox.Hide();
            IhmNetPlugLocalisation.Show();
            IhmNetPlugLocalisationLocale.Hide();
            IhmNetPlugLocalisationDistante.Hide();
            IhmNetPlugMac.Show();
            IhmNetPlugMacTextBox.Hide();
            IhmNetPlugStatus.Show();
            IhmNetPlugAide1.Show();
            IhmNetPlugOK.Hide();
            IhmNetPlugCancel.Hide();
            // The control is shown last, after all fields and visibilities are in place.
            Show();
        }

        /// <summary>
        /// Affiche la NetPlug dans le panel (mode affichage)
        /// </summary>
        /// <param name="_netPlug">La NetPlug à afficher</param>
        public void DisplayNetPlug(NetPlug _netPlug)
        {
            // NouvelleNetPlugClick hides these two captions, so every display of an existing plug
            // shows them again.
            IhmNetPlugLocalisationLabel.Show();
            IhmNetPlugStatusLabel.Show();
            // nom
            IhmNetPlugName.Text = _netPlug.NetPlugName;
            // Both the label and the editing box get the current value, so any mode that then
            // shows the box starts from the stored name.
            IhmNetPlugNameTextBox.Text = _netPlug.NetPlugName;
            // nom de reseau
            IhmNetPlugSegmentName.Text = _netPlug.NetPlugSegmentName;
            // dek
            IhmNetPlugDek.Text = (_netPlug.NetPlugDEK != null) ? _netPlug.NetPlugDEK.Key : "";
            // A plug without a DEK shows an empty string in both controls.
            IhmNetPlugDekTextBox.Text = (_netPlug.NetPlugDEK != null) ? _netPlug.NetPlugDEK.Key : "";
            // mac
            IhmNetPlugMac.Text = _netPlug.NetPlugMacAddress.ToString();
            IhmNetPlugMacTextBox.Text = _netPlug.NetPlugMacAddress.ToString();
            // The MAC is drawn red when it equals HomePlugAVFields.MAC_DEFAULT_MANAGEMENT, the
            // value ShowNetPlug turns into help Aide.003 and the edit methods refuse as input.
            IhmNetPlugMac.ForeColor = (_netPlug.NetPlugMacAddress.Equals(TeldeRelAV.HomePlugAVFields.MAC_DEFAULT_MANAGEMENT) ? Color.Red : Color.Black);


            // The status line is assembled from resource fragments according to the configured and
            // present flags.
            StringBuilder sStatus = new StringBuilder(128);

            // Green is the starting color; the branches below switch it to red or black.
            IhmNetPlugStatus.ForeColor = Color.Green;
            // Configured plug: present, present behind another segment (red), or absent (red). An
            // absent plug shows its last-seen time, unless NetPlugLastSeen is DateTime.MinValue,
            // which gives the plain Absente text.
            if (_netPlug.NetPlugConfig)
            {
                sStatus.Append(mainForm.RM.GetString("NetPlug.Status.Configure"));
                if (_netPlug.NetPlugPresent)
                {
                    // NetPlugCfgSegment and NetPlugIsSegment must both be known and differ before
                    // the "behind" text with the NetPlugIsSegment name is added.
                    if (_netPlug.NetPlugCfgSegment != null && _netPlug.NetPlugIsSegment != null && _netPlug.NetPlugCfgSegment != _netPlug.NetPlugIsSegment)
                    {
                        sStatus.Append(mainForm.RM.GetString("NetPlug.Status.PresenteDerriere"));
                        sStatus.Append(_netPlug.NetPlugIsSegment.SegName);
                        IhmNetPlugStatus.ForeColor = Color.Red;
                    }
                    // Presente is appended after the "behind" text as well, so a mismatched plug
                    // shows both parts.
                    sStatus.Append(mainForm.RM.GetString("NetPlug.Status.Presente"));
                }
                else
                {
                    IhmNetPlugStatus.ForeColor = Color.Red;
                    // A NetPlugLastSeen equal to DateTime.MinValue gives the Absente text without
                    // a time.
                    if (_netPlug.NetPlugLastSeen.CompareTo(DateTime.MinValue) == 0)
                        sStatus.Append(mainForm.RM.GetString("NetPlug.Status.Absente"));
                    else
                        sStatus.Append(mainForm.RM.GetString("NetPlug.Status.AbsenteDepuis") + _netPlug.NetPlugLastSeen.ToString());
                }
            }
            else
            {
                // Discovered but unconfigured plug: green when present, black when absent, with
                // the last-seen time appended.
                sStatus.Append(mainForm.RM.GetString("NetPlug.Status.Decouverte"));
                if (_netPlug.NetPlugPresent)
                {
                    sStatus.Append(mainForm.RM.GetString("NetPlug.Status.Presente"));
                }
                else
                {
                    sStatus.Append(mainForm.RM.GetString("NetPlug.Status.AbsenteDepuis") + _netPlug.NetPlugLastSeen.ToString());
                    IhmNetPlugStatus.ForeColor = Color.Black;
                }
            }
            // The finished status text is set once, after color and content are decided.
            IhmNetPlugStatus.Text = sStatus.ToString();

            // Tooltip, text and color are reset first, so a previous plug's firmware details do
            // not stay when this plug has none.
            IhmNetPlugToolTip.SetToolTip(IhmNetPlugFirmware, "");
            IhmNetPlugFirmware.Text = "";
            IhmNetPlugFirmware.ForeColor = Color.Black;
            // The version prints as high byte dot low byte: a NetPlugVersion of 261 (1 * 256 + 5)
            // shows "Firmware v1.5". A value of 0 leaves the label empty.
            if (_netPlug.NetPlugVersion != 0)
                IhmNetPlugFirmware.Text = String.Format("Firmware v{0}.{1}", _netPlug.NetPlugVersion / 256, _netPlug.NetPlugVersion & 255);
            // The full firmware version string becomes the label's tooltip.
            if (_netPlug.NetPlugFirmwareVersion != null)
            {
                IhmNetPlugToolTip.SetToolTip(IhmNetPlugFirmware, _netPlug.NetPlugFirmwareVersion);

                // couleur de la version si la version des fichiers est differente
                if (_netPlug.NetPlugProtocol == HomePlugProtocol.HomePlug85M && _netPlug.NetPlugFirmwareVersion != null && mainForm.Firmware85M != null)
                {
                    // Only a result of '<' from Firmware85M.CompareVersions changes the display:
                    // the label turns red and the tooltip names both the plug's version and
                    // FirmwareTurbo.FirmwareVersionStr.
                    char _c = mainForm.Firmware85M.CompareVersions(_netPlug.NetPlugFirmwareVersion);
                    if (_c == '<')
                    {
                        IhmNetPlugFirmware.ForeColor = Color.Red;
                        IhmNetPlugToolTip.SetToolTip(IhmNetPlugFirmware, String.Format(mainForm.RM.GetString("NetPlug.ToolTip.Firmware"), _netPlug.NetPlugFirmwareVersion, FirmwareTurbo.FirmwareTurbo.FirmwareVersionStr));
                    }
                }
            }


            // Localisation is filled only for a present plug: Locale for a root plug, Distante
            // otherwise. An absent plug gets an empty text.
            if (_netPlug.NetPlugPresent == true)
            {
                if (_netPlug.NetPlugIsRoot)
                    IhmNetPlugLocalisation.Text = mainForm.RM.GetString("NetPlug.Label.Locale");
                else
                    IhmNetPlugLocalisation.Text = mainForm.RM.GetString("NetPlug.Label.Distante");
            }
            else
            {
                IhmNetPlugLocalisation.Text = "";
            }

            // The list is refilled for the plug's own segment before the label lookup, because
            // GetNetPlugType reads the loaded items. NetPlugSegment must be set for every plug
            // shown here.
            InitNetPlugTypes(_netPlug.NetPlugSegment.SegType);
            IhmNetPlugType.Text = GetNetPlugType(_netPlug.NetPlugCfgType);
        }

        // ------------------------------------------------------------------
        #endregion

        #region Gestion des cliques dans l'arbre de gauche
        // ------------------------------------------------------------------
        /// <summary>
        /// Affiche le panel de renommage
        /// </summary>
        /// <param name="_netPlug"></param>
        public void RenommerClick(NetPlug _netPlug)
        {
            // Records this form and the plug so that IhmNetPlugOKClick can read them back when OK
            // is pressed.
            netPlugFormEnModif = this;
            netPlugEnModif = _netPlug;
            // titre de la partie droite
            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("NetPlug.Renommer.Titre") + _netPlug.NetPlugName;
            // The action is stored in the OK button's Tag, and the OK handler dispatches on it.
            IhmNetPlugOK.Tag = ActionType.Renommer;
            // DisplayNetPlug fills every field, including the name box, and then only the name box
            // is made editable.
            DisplayNetPlug(_netPlug);
            IhmNetPlugName.Hide();
            IhmNetPlugNameTextBox.Show();
            IhmNetPlugDek.Show();
            IhmNetPlugDekTextBox.Hide();
            IhmNetPlugType.Show();
            IhmNetPlugTypeListBox.Hide();
            IhmNetPlugLocalisation.Show();
            IhmNetPlugLocalisationLocale.Hide();
            IhmNetPlugLocalisationDistante.Hide();
            IhmNetPlugMac.Show();
            IhmNetPlugMacTextBox.Hide();
            IhmNetPlugStatus.Show();
            // Help is hidden and both buttons are shown; a visible OK also stops the parameterless
            // ShowNetPlug from redrawing over the edit.
            IhmNetPlugAide1.Hide();
            IhmNetPlugOK.Show();
            IhmNetPlugCancel.Show();
            Show();
        }

        /// <summary>
        /// Affiche le panel de création d'une NetPlug
        /// </summary>
        /// <param name="_segment"></param>
        public void NouvelleNetPlugClick(Segment _segment)
        {
            // No plug exists yet, so netPlugEnModif is cleared, and the OK handler checks
            // segmentEnModif for this action instead.
            netPlugFormEnModif = this;
            netPlugEnModif = null;
            segmentEnModif = _segment;
            IhmNetPlugOK.Tag = ActionType.NouvelleNetPlug;
            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("NetPlug.NouvelleNetPlug.Titre") + _segment.SegName;
            // Fields are cleared one by one, because DisplayNetPlug needs a plug and is not called
            // here.
            IhmNetPlugSegmentName.Text = _segment.SegName;
            IhmNetPlugNameTextBox.Text = "";
            IhmNetPlugDekTextBox.Text = "";
            IhmNetPlugMacTextBox.Text = "";
            IhmNetPlugStatus.Text = "";
            IhmNetPlugFirmware.Text = "";
            MainForm.focusApresChangeTree = false;

            // The list is loaded for the target segment, then the default type is chosen: CPL14M
            // for HomePlug14M85M segments and CPL200M for the others.
            InitNetPlugTypes(_segment.SegType);
            SelectNetPlugType(_segment.SegType == SegmentType.HomePlug14M85M ? NetPlugType.CPL14M : NetPlugType.CPL200M);

            // HomePlugAV segments get a fixed label with the CPL200M text. Other segment types get
            // the list box so that a type can be chosen.
            if (_segment.SegType == SegmentType.HomePlugAV)
            {
                IhmNetPlugType.Text = GetNetPlugType(NetPlugType.CPL200M);
                IhmNetPlugType.Show();
                IhmNetPlugTypeListBox.Hide();
            }
            else
            {
                IhmNetPlugType.Hide();
                IhmNetPlugTypeListBox.Show();
            }

            IhmNetPlugName.Hide();
            IhmNetPlugNameTextBox.Show();
            IhmNetPlugDek.Hide();
            IhmNetPlugDekTextBox.Show();
            IhmNetPlugLocalisation.Hide();
            IhmNetPlugLocalisationLocale.Hide();
            IhmNetPlugLocalisationDistante.Hide();
            IhmNetPlugMac.Hide();
            IhmNetPlugMacTextBox.Show();
            IhmNetPlugStatus.Hide();
            IhmNetPlugAide1.Hide();
            IhmNetPlugOK.Show();
            IhmNetPlugCancel.Show();
            // The location and status captions are hidden because a new plug has neither value;
            // DisplayNetPlug shows them again later.
            IhmNetPlugLocalisationLabel.Hide();
            IhmNetPlugStatusLabel.Hide();
            Show();
        }

        /// <summary>
        /// Affiche le panel d'activation
        /// </summary>
        /// <param name="_netPlug"></param>
        public void ActiverClick(NetPlug _netPlug)
        {
            // Records the form and the plug for the OK handler, which will run ActiverNetPlug on
            // them.
            netPlugFormEnModif = this;
            netPlugEnModif = _netPlug;
            // titre de la partie droite
            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("NetPlug.Activer.Titre") + _netPlug.NetPlugName;
            IhmNetPlugOK.Tag = ActionType.Activer;
            DisplayNetPlug(_netPlug);

            // The help warns in advance about conditions under which activation is refused: a V1_5
            // root 85M plug, a missing or empty segment NEK outside HomePlugAV, and a remote plug
            // without a present segment root.
            StringBuilder sAide = new StringBuilder(256);
            if (_netPlug.NetPlugIsRoot && _netPlug.NetPlugProtocol == SoftPlugMib.HomePlugProtocol.HomePlug85M && _netPlug.NetPlugVersion == HomePlugFirmwareVersion.V1_5)
                sAide.Append(mainForm.RM.GetString("NetPlug.Aide.006"));

            // erreurs
            if (_netPlug.NetPlugProtocol != SoftPlugMib.HomePlugProtocol.HomePlugAV && (_netPlug.NetPlugCfgSegment == null || _netPlug.NetPlugCfgSegment.SegNEK == null || _netPlug.NetPlugCfgSegment.SegNEK.Key == null || _netPlug.NetPlugCfgSegment.SegNEK.Key.Equals("")))
                sAide.Append(mainForm.RM.GetString("NetPlug.Aide.009"));
            // A remote plug also needs its configured segment's root plug to be known and present.
            if (_netPlug.NetPlugIsRoot == false && (_netPlug.NetPlugCfgSegment == null || _netPlug.NetPlugCfgSegment.SegRoot == null || _netPlug.NetPlugCfgSegment.SegRoot.NetPlugPresent == false))
                sAide.Append(mainForm.RM.GetString("NetPlug.Aide.010"));

            // An empty help text means none of these warnings apply.
            IhmNetPlugAide1.Text = sAide.ToString();

            IhmNetPlugName.Show();
            IhmNetPlugNameTextBox.Hide();
            IhmNetPlugDek.Show();
            IhmNetPlugDekTextBox.Hide();
            IhmNetPlugType.Show();
            IhmNetPlugTypeListBox.Hide();
            IhmNetPlugLocalisation.Show();
            IhmNetPlugMac.Show();
            IhmNetPlugMacTextBox.Hide();
            IhmNetPlugStatus.Show();
            IhmNetPlugAide1.Show();
            IhmNetPlugOK.Show();
            IhmNetPlugCancel.Show();
            Show();
        }

        /// <summary>
        /// Affiche le panel d'upgrade de la NetPlug
        /// </summary>
        /// <param name="_netPlug"></param>
        public void UpgraderClick(NetPlug _netPlug)
        {
            // Records the form and the plug for the OK handler, which will run UpgraderNetPlug on
            // them.
            netPlugFormEnModif = this;
            netPlugEnModif = _netPlug;
            // titre de la partie droite
            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("NetPlug.Upgrader.Titre") + _netPlug.NetPlugName;
            IhmNetPlugOK.Tag = ActionType.Upgrader;
            DisplayNetPlug(_netPlug);

            // Help for the upgrade screen, built from the same conditions that UpgraderNetPlug
            // checks before it starts.
            StringBuilder sAide = new StringBuilder(256);

            // erreurs
            if (_netPlug.NetPlugProtocol != SoftPlugMib.HomePlugProtocol.HomePlugAV && (_netPlug.NetPlugCfgSegment == null || _netPlug.NetPlugCfgSegment.SegNEK == null || _netPlug.NetPlugCfgSegment.SegNEK.Key == null || _netPlug.NetPlugCfgSegment.SegNEK.Key.Equals("")))
                sAide.Append(mainForm.RM.GetString("NetPlug.Aide.011"));

            // Stays true only when the plug is present, is not a remote HomePlug85M plug and has a
            // known firmware string; then Aide.015 is appended.
            bool bFirmware = true;

            // An absent plug gets Aide.012, and the other firmware checks are skipped.
            if (_netPlug.NetPlugPresent == false)
            {
                sAide.Append(mainForm.RM.GetString("NetPlug.Aide.012"));
                bFirmware = false;
            }
            else
            {
                // A remote HomePlug85M plug gets Aide.013.
                if (_netPlug.NetPlugProtocol == SoftPlugMib.HomePlugProtocol.HomePlug85M && _netPlug.NetPlugIsRoot == false)
                {
                    sAide.Append(mainForm.RM.GetString("NetPlug.Aide.013"));
                    bFirmware = false;
                }
                // A plug whose firmware string is unknown gets Aide.014.
                if (_netPlug.NetPlugFirmwareVersion == null)
                {
                    sAide.Append(mainForm.RM.GetString("NetPlug.Aide.014"));
                    bFirmware = false;
                }
            }

            // Aide.015 is added only when no blocking condition above was found.
            if (bFirmware) sAide.Append(mainForm.RM.GetString("NetPlug.Aide.015"));

            IhmNetPlugAide1.Text = sAide.ToString();

            IhmNetPlugName.Show();
            IhmNetPlugNameTextBox.Hide();
            IhmNetPlugDek.Show();
            IhmNetPlugDekTextBox.Hide();
            IhmNetPlugType.Show();
            IhmNetPlugTypeListBox.Hide();
            IhmNetPlugLocalisation.Show();
            IhmNetPlugMac.Show();
            IhmNetPlugMacTextBox.Hide();
            IhmNetPlugStatus.Show();
            IhmNetPlugAide1.Show();
            IhmNetPlugOK.Show();
            IhmNetPlugCancel.Show();
            Show();
        }

        /// <summary>
        /// Bascule le masquage des stations de la NetPlug
        /// </summary>
        /// <param name="_netPlug"></param>
        public void MasquerStationsClick(NetPlug _netPlug)
        {
            // No panel is shown and the OK Tag is left as it was; this action takes effect at
            // once.
            netPlugFormEnModif = this;
            netPlugEnModif = _netPlug;
            // Flips the plug's station display flag, then marks the plug branch as changed so that
            // IhmChangeTree rebuilds it.
            _netPlug.NetPlugAvecStations = !_netPlug.NetPlugAvecStations;
            SoftPlug.TreeModif.NetPlugs = true;
            mainForm.IhmChangeTree();
        }

        /// <summary>
        /// Affiche le panel de suppression d'une NetPlug
        /// </summary>
        /// <param name="_netPlug"></param>
        public void SupprimerClick(NetPlug _netPlug)
        {
            // Shows the plug read-only with OK and Cancel. The deletion itself happens only in
            // SupprimerNetPlug, after OK is pressed.
            netPlugFormEnModif = this;
            netPlugEnModif = _netPlug;
            // titre de la partie droite
            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("NetPlug.Supprimer.Titre") + _netPlug.NetPlugName;
            IhmNetPlugOK.Tag = ActionType.Supprimer;
            DisplayNetPlug(_netPlug);
            IhmNetPlugName.Show();
            IhmNetPlugNameTextBox.Hide();
            IhmNetPlugDek.Show();
            IhmNetPlugDekTextBox.Hide();
            IhmNetPlugType.Show();
            IhmNetPlugTypeListBox.Hide();
            IhmNetPlugLocalisation.Show();
            IhmNetPlugMac.Show();
            IhmNetPlugMacTextBox.Hide();
            IhmNetPlugStatus.Show();
            IhmNetPlugAide1.Hide();
            IhmNetPlugOK.Show();
            IhmNetPlugCancel.Show();
            Show();
        }

        /// <summary>
        /// Affiche le panel de modification de la NetPlug
        /// </summary>
        /// <param name="_netPlug"></param>
        public void ModifierClick(NetPlug _netPlug)
        {
            // Records the form and the plug for the OK handler, which will run ModifierNetPlug on
            // them.
            netPlugFormEnModif = this;
            netPlugEnModif = _netPlug;
            // titre de la partie droite
            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("NetPlug.Modifier.Titre") + _netPlug.NetPlugName;
            IhmNetPlugOK.Tag = ActionType.Modifier;
            DisplayNetPlug(_netPlug);
            // Must come after DisplayNetPlug, which clears and reloads the list for the plug's
            // segment; a selection made earlier would be lost by that Clear.
            SelectNetPlugType(_netPlug.NetPlugCfgType);

            // A discovered plug gets a suggested name from getNewIdentifiedName in the box. The
            // label keeps the old name, so ModifierNetPlug treats the suggestion as a name change.
            if (_netPlug.NetPlugConfig == false)
            {
                IhmNetPlugNameTextBox.Text = _netPlug.getNewIdentifiedName();
            }

            // As for a new plug, HomePlugAV segments show the type as a fixed label and the other
            // types offer the list box.
            if (_netPlug.NetPlugSegment.SegType == SegmentType.HomePlugAV)
            {
                IhmNetPlugType.Show();
                IhmNetPlugTypeListBox.Hide();
            }
            else
            {
                IhmNetPlugType.Hide();
                IhmNetPlugTypeListBox.Show();
            }

            IhmNetPlugName.Hide();
            IhmNetPlugNameTextBox.Show();
            IhmNetPlugDek.Hide();
            IhmNetPlugDekTextBox.Show();
            // Location stays read-only. The two location radio buttons are only ever hidden by the
            // methods in this control.
            IhmNetPlugLocalisation.Show();
            IhmNetPlugMac.Hide();
            IhmNetPlugMacTextBox.Show();
            IhmNetPlugStatus.Show();
            IhmNetPlugAide1.Hide();
            IhmNetPlugOK.Show();
            IhmNetPlugCancel.Show();
            Show();
        }

        /// <summary>
        /// Valide le copier/coller d'une NetPlug.
        /// </summary>
        /// <param name="_netPlug">La NetPlug concernée</param>
        /// <param name="_newSegment">Le nouveau segment</param>
        public void CollerClick(NetPlug _netPlug, Segment _newSegment)
        {
            // Pasting onto the plug's current configured segment does nothing.
            if (_netPlug.NetPlugCfgSegment == _newSegment)
                return;

            // A plug without a configured segment, or a target of another segment type, is
            // refused. The message names the NetPlugSegment type as HomePlug 14M/85M or HomePlug
            // 200M.
            if (_netPlug.NetPlugCfgSegment == null || _netPlug.NetPlugCfgSegment.SegType != _newSegment.SegType)
            {
                Message.Err(String.Format(mainForm.RM.GetString("NetPlug.Coller.Err001"), _netPlug.NetPlugName,
                                          (_netPlug.NetPlugSegment.SegType == SegmentType.HomePlug14M85M ? "HomePlug 14M/85M" : "HomePlug 200M")
                             ));
                return;
            }

            // The confirmation names the plug, its NetPlugSegment and the target segment.
            DialogResult _result = System.Windows.Forms.MessageBox.Show(String.Format(mainForm.RM.GetString("NetPlug.Coller.Question"), _netPlug.NetPlugName, _netPlug.NetPlugSegment.SegName, _newSegment.SegName), "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (_result == DialogResult.OK)
            {
                // Moving a discovered plug also makes it configured.
                _netPlug.NetPlugCfgSegment = _newSegment;
                if (_netPlug.NetPlugConfig == false)
                    _netPlug.NetPlugConfig = true;

                // Marks the configuration as changed and the plug branch of the tree for
                // rebuilding.
                SoftPlug.ConfigModif = true;
                SoftPlug.TreeModif.NetPlugs = true;

                // With NekAuto the plug is activated at once, and a root plug then also activates
                // its whole new segment with the packet class matching the segment type. A null
                // form keeps ActiverNetPlug from redrawing the panel.
                if (SoftPlug.Config.NekAuto)
                {
                    // Wait cursor, since ActiverNetPlug can sleep for several seconds while it
                    // waits for the plug to answer.
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    try
                    {
                        ActiverNetPlug(null, _netPlug);
                        if (_netPlug.NetPlugIsRoot)
                        {
                            if (_netPlug.NetPlugCfgSegment.SegType == SegmentType.HomePlug14M85M)
                                HomePlugPacket.ActiverSegment(_netPlug.NetPlugCfgSegment);
                            else if (_netPlug.NetPlugCfgSegment.SegType == SegmentType.HomePlugAV)
                                HomePlugAVPacket.ActiverSegment(_netPlug.NetPlugCfgSegment);
                        }
                    }
                    catch { }
                    // Restored after the catch, so an exception does not leave the wait cursor
                    // showing.
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
                // The tree is rebuilt only after OK; Cancel in the question leaves the plug
                // unchanged.
                mainForm.IhmChangeTree();
            }
        }
        // ------------------------------------------------------------------
        #endregion


        #region ClickOK
        // ------------------------------------------------------------------
        /// <summary>
        /// Modifie le nom de la NetPlug
        /// </summary>
        /// <param name="_netPlugForm"></param>
        /// <param name="_netPlug"></param>
        private void RenommerNetPlug(NetPlugForm _netPlugForm, NetPlug _netPlug)
        {
            // The name is read from the form recorded by the click method and compared with
            // netPlugEnModif. IhmNetPlugOKClick passes that same plug as _netPlug.
            String _name = netPlugFormEnModif.IhmNetPlugNameTextBox.Text;
            // An unchanged name skips every check and only returns to display mode through
            // ShowNetPlug below.
            if (_name.Equals(netPlugEnModif.NetPlugName) == false)
            {
                System.Diagnostics.Debug.WriteLine("NetPlug " + netPlugEnModif.NetPlugName + " => " + _name);

                // An empty name gives Err001, and a name already in use gives Err002; in both
                // cases the plug is left untouched and the edit panel stays open.
                if (_name.Equals(""))
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Renommer.Err001")));
                    return;
                }
                if (SoftPlug.NetPlugs.GetNetPlugByName(_name) != null)
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Renommer.Err002")));
                    return;
                }
                // Renaming also configures the plug and, when it has no configured segment,
                // attaches it to the segment where it was seen.
                _netPlug.NetPlugName = _name;
                if (_netPlug.NetPlugCfgSegment == null)
                    _netPlug.NetPlugCfgSegment = _netPlug.NetPlugIsSegment;
                _netPlug.NetPlugConfig = true;

                SoftPlug.ConfigModif = true;
                SoftPlug.TreeModif.NetPlugs = true;
                mainForm.IhmChangeTree();
            }
            // Back to display mode, with the help text rebuilt for the plug.
            ShowNetPlug(_netPlug);
        }

        /// <summary>
        /// Modifie les paramètres de la NetPlug
        /// </summary>
        /// <param name="_netPlugForm"></param>
        /// <param name="_netPlug"></param>
        private void ModifierNetPlug(NetPlugForm _netPlugForm, NetPlug _netPlug)
        {
            // All inputs are read first; the MAC is upper-cased before parsing.
            String _dek = netPlugFormEnModif.IhmNetPlugDekTextBox.Text;
            String _mac = netPlugFormEnModif.IhmNetPlugMacTextBox.Text.ToUpper();
            String _name = netPlugFormEnModif.IhmNetPlugNameTextBox.Text;
            Segment _segment = _netPlug.NetPlugSegment;
            NetPlug _otherNetPlug = null;
            // The selected item is read even when the list box is hidden on HomePlugAV segments;
            // ModifierClick selected the plug's own type there.
            NetPlugType _netPlugType = ((NetPlugTypeItem)netPlugFormEnModif.IhmNetPlugTypeListBox.SelectedItem).Value;
            HomePlugKey _homePlugKey = null;
            System.Net.NetworkInformation.PhysicalAddress _physicalAdress = null;
            // Flags record which fields differ. Nothing on the plug is changed until every input
            // check below has passed.
            bool _dekModif = false;
            bool _typeModif = false;
            bool _macModif = false;

            // The name is checked only when it changed, with the same messages as renaming.
            if (_name.Equals(netPlugEnModif.NetPlugName) == false)
            {
                if (_name.Equals(""))
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Renommer.Err001")));
                    return;
                }
                if (SoftPlug.NetPlugs.GetNetPlugByName(_name) != null)
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Renommer.Err002")));
                    return;
                }
            }

            // HomePlug14M85M segments use a DEK key type, and every other segment type uses the
            // HomePlugAV DAK type.
            HomePlugKeyType _keyType;
            if (_segment.SegType == SegmentType.HomePlug14M85M)
                _keyType = HomePlugKeyType.HomePlug14M85M_DEK;
            else
                _keyType = HomePlugKeyType.HomePlugAV_DAK;

            // vérifie la validité du type de NetPlug
            if (_netPlugType != _netPlug.NetPlugCfgType)
            {
                // A type change is only flagged here and applied with the other changes later.
                _typeModif = true;
            }

            // vérifie la validité du mot de passe
            if (_dek.Equals(""))
            {
                // An empty box clears an existing key by storing null. An empty box on a plug
                // without a key is not a change.
                if (_netPlug.NetPlugDEK != null)
                {
                    _homePlugKey = null;
                    _dekModif = true;
                }
            }
            else
            {
                // A new or different text must be 4 to 24 characters long ("abc" gives Err001),
                // and each character's code must lie between 32 (space) and 127, else Err002.
                if (_netPlug.NetPlugDEK == null || !_dek.Equals(_netPlug.NetPlugDEK.Key))
                {
                    if (_dek.Length < 4 || _dek.Length > 24)
                    {
                        Message.Err(mainForm.RM.GetString("NetPlug.Modifier.Err001"));
                        return;
                    }
                    char[] _cs = _dek.ToCharArray();
                    for (int i = 0; i < _cs.Length; i++)
                    {
                        if (_cs[i] < ' ' || _cs[i] > 127)
                        {
                            Message.Err(mainForm.RM.GetString("NetPlug.Modifier.Err002"));
                            return;
                        }
                    }

                    // An exception from the HomePlugKey constructor gives Err004.
                    try
                    {
                        _homePlugKey = new HomePlugKey(_dek, _keyType);

                        // Uniqueness is checked only for non-DAK keys, that is on HomePlug14M85M
                        // segments. Another plug already holding the same key gives Err003.
                        if (_homePlugKey.KeyType != HomePlugKeyType.HomePlugAV_DAK && SoftPlug.NetPlugs.GetNetPlugByDEK(_homePlugKey) != null)
                        {
                            Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err003")));
                            return;
                        }
                    }
                    catch
                    {
                        Message.Err(mainForm.RM.GetString("NetPlug.Modifier.Err004"));
                        return;
                    }

                    // The key is flagged as changed only when it passed every check.
                    _dekModif = true;
                }
            }

            // vérifie la validité de l'adresse MAC (si renseignée)
            if (!_mac.Equals(""))
            {
                // The MAC must be exactly 12 characters (the text box MaxLength is also 12), and
                // it must parse with PhysicalAddress.Parse; otherwise Err005.
                if (_mac.Length != 12)
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err005")));
                    return;
                }
                try
                {
                    _physicalAdress = PhysicalAddress.Parse(_mac);
                }
                catch
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err005")));
                    return;
                }

                // The default management MAC is refused with Err008.
                if (_physicalAdress.Equals(TeldeRelAV.HomePlugAVFields.MAC_DEFAULT_MANAGEMENT))
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err008")));
                    return;
                }

                // Only a MAC that differs from the current one, or is set on a plug without a MAC,
                // is checked for owners and flagged as changed.
                if (_netPlug.NetPlugMacAddress == null || SoftPlugComp.CompareBytes(_netPlug.NetPlugMacAddress.GetAddressBytes(), _physicalAdress.GetAddressBytes()) == false)
                {
                    // A configured plug that owns the MAC blocks the change with Err006. An
                    // unconfigured owner is kept in _otherNetPlug and removed when the changes are
                    // applied.
                    _otherNetPlug = SoftPlug.NetPlugs.GetNetPlugByMacAddr(_physicalAdress.GetAddressBytes());
                    if (_otherNetPlug != null)
                    {
                        if (_otherNetPlug.NetPlugConfig)
                        {
                            Message.Err(String.Format(mainForm.RM.GetString("NetPlug.Modifier.Err006"), _otherNetPlug.NetPlugName));
                            return;
                        }
                    }
                    _macModif = true;
                }
            }
            else
            {
                // An empty MAC gives Err007, so every modified plug keeps a MAC.
                _physicalAdress = null;
                Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err007")));
                return;
            }

            // A name, type, key or MAC change counts as a modification.
            if (_macModif || _dekModif || _typeModif || _name.Equals(_netPlug.NetPlugName) == false)
            {
                // Changes are applied only when at least one field differs.
                if (_typeModif)
                    _netPlug.NetPlugCfgType = _netPlugType;
                if (_dekModif)
                    _netPlug.NetPlugDEK = _homePlugKey;
                if (_macModif)
                {
                    // supprime l'ancienne netplug si on modifie son adresse mac
                    if (_otherNetPlug != null)
                    {
                        // The discovered plug holding the MAC is removed before the MAC is
                        // assigned. If the removal throws, it is logged, Err006 is shown and the
                        // method returns before assigning the MAC.
                        try
                        {
                            SoftPlug.NetPlugs.Remove(_otherNetPlug);
                        }
                        catch (System.Exception _ex)
                        {
                            SoftPlugLogger.Info("ModifierNetPlug " + _netPlug.NetPlugMacAddressStr + " avec la mac de " + _otherNetPlug.NetPlugMacAddressStr, _ex);
                            Message.Err(String.Format(mainForm.RM.GetString("NetPlug.Modifier.Err006"), _otherNetPlug.NetPlugName));
                            return;
                        }
                    }
                    _netPlug.NetPlugMacAddress = _physicalAdress;
                }

                // A plug without a configured segment is attached to the segment where it was
                // seen.
                if (_netPlug.NetPlugCfgSegment == null)
                    _netPlug.NetPlugCfgSegment = _netPlug.NetPlugIsSegment;
                // The name is assigned whether or not it changed, and the plug becomes configured.
                _netPlug.NetPlugName = _name;
                _netPlug.NetPlugConfig = true;

                // Marks the configuration as changed before any network notification.
                SoftPlug.ConfigModif = true;
                // With automatic NEK, a type, key or MAC change makes a root plug reactivate its
                // whole segment, and a remote plug get its key pushed alone. Exceptions are
                // swallowed and the cursor is always restored.
                if (SoftPlug.Config.NekAuto && (_macModif || _dekModif || _typeModif))
                {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    try
                    {
                        // notification au réseau
                        if (_netPlug.NetPlugIsRoot)
                        {
                            if (_netPlug.NetPlugCfgSegment.SegType == SegmentType.HomePlug14M85M)
                                HomePlugPacket.ActiverSegment(_netPlug.NetPlugCfgSegment);
                            else if (_netPlug.NetPlugCfgSegment.SegType == SegmentType.HomePlugAV)
                                HomePlugAVPacket.ActiverSegment(_netPlug.NetPlugCfgSegment);
                        }
                        // envoi d'un DAK unicast
                        else
                        {
                            ActiverNetPlug(null, _netPlug);
                        }
                    }
                    catch { }
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }

                // The tree branch is marked and rebuilt so the new name or state appears at once.
                SoftPlug.TreeModif.NetPlugs = true;
                mainForm.IhmChangeTree();
            }
            else
            {
                // When nothing differs, Err011 is shown, and the panel stays in edit mode because
                // ShowNetPlug is not reached.
                Message.Err(mainForm.RM.GetString("NetPlug.Modifier.Err011"));
                return;
            }
            // Back to display mode for the modified plug.
            ShowNetPlug(netPlugEnModif);
        }

        /// <summary>
        /// Créée une nouvelle netplug
        /// </summary>
        /// <param name="_netPlugForm"></param>
        private void NouvelleNetPlug(NetPlugForm _netPlugForm)
        {
            // The segment comes from segmentEnModif, which NouvelleNetPlugClick set; there is no
            // plug yet.
            String _name = netPlugFormEnModif.IhmNetPlugNameTextBox.Text;
            String _dek = netPlugFormEnModif.IhmNetPlugDekTextBox.Text;
            String _mac = netPlugFormEnModif.IhmNetPlugMacTextBox.Text.ToUpper();
            Segment _segment = segmentEnModif;
            // NouvelleNetPlugClick selected a default type, so an item is selected here even when
            // the list box is hidden.
            NetPlugType _netPlugType = ((NetPlugTypeItem)netPlugFormEnModif.IhmNetPlugTypeListBox.SelectedItem).Value;
            // Name rules are the same as for renaming: empty gives Err001, and a name in use gives
            // Err002.
            if (_name.Equals(""))
            {
                Message.Err((mainForm.RM.GetString("NetPlug.Renommer.Err001")));
                return;
            }
            if (SoftPlug.NetPlugs.GetNetPlugByName(_name) != null)
            {
                Message.Err((mainForm.RM.GetString("NetPlug.Renommer.Err002")));
                return;
            }

            // The key type follows the segment type in the same way as in ModifierNetPlug.
            HomePlugKeyType _keyType;
            if (_segment.SegType == SegmentType.HomePlug14M85M)
                _keyType = HomePlugKeyType.HomePlug14M85M_DEK;
            else
                _keyType = HomePlugKeyType.HomePlugAV_DAK;

            // vérifie la validité du mot de passe
            HomePlugKey _homePlugKey;
            // Same DEK rules as in ModifierNetPlug; an empty box leaves the new plug without a
            // key.
            if (!_dek.Equals(""))
            {
                if (_dek.Length < 4 || _dek.Length > 24)
                {
                    Message.Err(mainForm.RM.GetString("NetPlug.Modifier.Err001"));
                    return;
                }
                char[] _cs = _dek.ToCharArray();
                for (int i = 0; i < _cs.Length; i++)
                {
                    if (_cs[i] < ' ' || _cs[i] > 127)
                    {
                        Message.Err(mainForm.RM.GetString("NetPlug.Modifier.Err002"));
                        return;
                    }
                }
                try
                {
                    // The key object is built only for validation and the duplicate check. The
                    // NetPlug constructor below receives the raw text _dek.
                    _homePlugKey = new HomePlugKey(_dek, _keyType);

                    if (_homePlugKey.KeyType != HomePlugKeyType.HomePlugAV_DAK && SoftPlug.NetPlugs.GetNetPlugByDEK(_homePlugKey) != null)
                    {
                        Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err003")));
                        return;
                    }
                }
                catch
                {
                    Message.Err(mainForm.RM.GetString("NetPlug.Modifier.Err004"));
                    return;
                }
            }
            else
            {
                _homePlugKey = null;
            }

            // vérifie la validité de l'adresse MAC
            PhysicalAddress _physicalAdress;
            // Reused: first for an existing entry with the same MAC, then for the new plug itself.
            NetPlug _otherNetPlug;
            // The MAC is required, with the same length, parse and default-address checks as in
            // ModifierNetPlug.
            if (!_mac.Equals(""))
            {
                if (_mac.Length != 12)
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err005")));
                    return;
                }
                try
                {
                    _physicalAdress = PhysicalAddress.Parse(_mac);
                }
                catch
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err005")));
                    return;
                }

                if (_physicalAdress.Equals(TeldeRelAV.HomePlugAVFields.MAC_DEFAULT_MANAGEMENT))
                {
                    Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err008")));
                    return;
                }

                // An existing entry with this MAC blocks creation with Err006 when it is
                // configured or present; a discovered, absent entry is removed.
                _otherNetPlug = SoftPlug.NetPlugs.GetNetPlugByMacAddr(_physicalAdress.GetAddressBytes());

                if (_otherNetPlug != null)
                {
                    // localisée mais plus configurée
                    if (_otherNetPlug.NetPlugConfig || _otherNetPlug.NetPlugPresent)
                    {
                        Message.Err(String.Format(mainForm.RM.GetString("NetPlug.Modifier.Err006"), _otherNetPlug.NetPlugName));
                        return;
                    }

                    SoftPlug.NetPlugs.Remove(_otherNetPlug);
                    // Evite le crash si plusieurs netplugs avec la meme mac : on vérifie bien qu'il n'existe plus
                    _otherNetPlug = SoftPlug.NetPlugs.GetNetPlugByMacAddr(_physicalAdress.GetAddressBytes());
                    if (_otherNetPlug != null)
                    {
                        Message.Err(String.Format(mainForm.RM.GetString("NetPlug.Modifier.Err006"), _otherNetPlug.NetPlugName));
                        return;
                    }
                }
            }
            else
            {
                // An empty MAC gives Err007 and nothing is created.
                _physicalAdress = null;
                Message.Err((mainForm.RM.GetString("NetPlug.Modifier.Err007")));
                return;
            }

            // crée la NetPlug
            try
            {
                // The constructor takes the MAC text, name, DEK text (possibly empty), type,
                // segment and true. On any exception, Err010 shows the name, source and message,
                // and nothing is added.
                _otherNetPlug = new NetPlug(_mac, _name, _dek, _netPlugType, _segment, true);
                if (_otherNetPlug != null)
                    SoftPlug.NetPlugs.Add(_otherNetPlug);
            }
            catch (Exception _ex)
            {
                Message.Err("", mainForm.RM.GetString("NetPlug.Modifier.Err010"), _name + " source=" + _ex.Source + " msg=" + _ex.Message);
                return;
            }

            // The new plug counts as a configuration change.
            SoftPlug.ConfigModif = true;
            // With NekAuto, the whole configured segment of the new plug is activated with the
            // packet class for its type; exceptions are swallowed and the cursor is restored
            // afterwards.
            if (SoftPlug.Config.NekAuto)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                try
                {
                    // notification au réseau
                    if (_otherNetPlug.NetPlugCfgSegment.SegType == SegmentType.HomePlug14M85M)
                        HomePlugPacket.ActiverSegment(_otherNetPlug.NetPlugCfgSegment);
                    else if (_otherNetPlug.NetPlugCfgSegment.SegType == SegmentType.HomePlugAV)
                        HomePlugAVPacket.ActiverSegment(_otherNetPlug.NetPlugCfgSegment);
                }
                catch { }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            // The tree is rebuilt before the new plug is shown in display mode.
            SoftPlug.TreeModif.NetPlugs = true;
            mainForm.IhmChangeTree();
            // evite les problèmes d'affichage du label status (effet de bord lors des changement de taille)
            ShowNetPlug(_otherNetPlug);
        }

        /// <summary>
        /// Supprimer la NetPlug 
        /// </summary>
        /// <param name="_netPlugForm"></param>
        /// <param name="_netPlug"></param>
        private void SupprimerNetPlug(NetPlugForm _netPlugForm, NetPlug _netPlug)
        {
            // recherche les stations accrochées à la netplug
            // on supprime seulement les references des stations sur la netplug
            // les stations seront toujours présentes
            foreach (Station _s in SoftPlug.Stations.GetStationsByNetPlug(_netPlug))
            {
                // Stations stay in the list but lose both their seen and configured references to
                // this plug.
                _s.StaIsNetPlug = null;
                _s.StaCfgNetPlug = null;
            }
            // The plug is removed only after the station references are cleared.
            SoftPlug.NetPlugs.Remove(_netPlug);

            SoftPlug.ConfigModif = true;
            SoftPlug.TreeModif.NetPlugs = true;
            // After the tree is rebuilt, the right side shows no panel, since the plug no longer
            // exists.
            mainForm.IhmChangeTree();
            // On réaffiche rien dans le panel de droite...
            mainForm.HideAllRightPanels();
        }

        /// <summary>
        /// Activer la NetPlug
        /// </summary>
        /// <param name="_netPlugForm"></param>
        /// <param name="_netPlug"></param>
        private void ActiverNetPlug(NetPlugForm _netPlugForm, NetPlug _netPlug)
        {
            // erreurs d'activation
            if (_netPlug.NetPlugIsRoot && _netPlug.NetPlugProtocol == SoftPlugMib.HomePlugProtocol.HomePlug85M && _netPlug.NetPlugVersion == HomePlugFirmwareVersion.V1_5)
            {
                // The first of four checks, each showing an error and returning before anything is
                // sent: a root HomePlug85M plug on V1_5 is refused.
                Message.Err((mainForm.RM.GetString("NetPlug.Aide.006")));
                return;
            }

            // A remote plug needs its own DEK.
            if (_netPlug.NetPlugIsRoot == false && _netPlug.NetPlugDEK == null)
            {
                Message.Err((mainForm.RM.GetString("NetPlug.Activer.Err001")));
                return;
            }

            // Outside HomePlugAV segments, the configured segment must exist and hold a non-empty
            // NEK.
            if (_netPlug.NetPlugSegment.SegType != SoftPlugMib.SegmentType.HomePlugAV && (_netPlug.NetPlugCfgSegment == null || _netPlug.NetPlugCfgSegment.SegNEK == null || _netPlug.NetPlugCfgSegment.SegNEK.Key == null || _netPlug.NetPlugCfgSegment.SegNEK.Key.Equals("")))
            {
                Message.Err((mainForm.RM.GetString("NetPlug.Activer.Err007")));
                return;
            }

            // A remote plug needs its configured segment's root plug known and present.
            if (_netPlug.NetPlugIsRoot == false && (_netPlug.NetPlugCfgSegment == null || _netPlug.NetPlugCfgSegment.SegRoot == null || _netPlug.NetPlugCfgSegment.SegRoot.NetPlugPresent == false))
            {
                Message.Err((mainForm.RM.GetString("NetPlug.Activer.Err008")));
                return;
            }

            // The DEK is logged only as "***" or empty, never its value.
            SoftPlugLogger.Info("Activer netPlug=" + _netPlug + " dek=" + (_netPlug.NetPlugDEK != null ? "***" : "") + " isRoot=" + _netPlug.NetPlugIsRoot +
                        "\n  cfgSegment=" + (_netPlug.NetPlugCfgSegment != null ? _netPlug.NetPlugCfgSegment.ToString() : "") + " isSegment=" + (_netPlug.NetPlugIsSegment != null ? _netPlug.NetPlugIsSegment.ToString() : ""));

            // The root plug of the configured segment is logged in the same way, its key masked.
            if (_netPlug.NetPlugCfgSegment != null && _netPlug.NetPlugCfgSegment.SegRoot != null)
            {
                NetPlug _rootNetPlug = _netPlug.NetPlugCfgSegment.SegRoot;
                SoftPlugLogger.Info("  rootNetPlug=" + (_rootNetPlug != null ? _rootNetPlug.ToString() : "") + " rootDek=" + (_rootNetPlug.NetPlugDEK != null ? "***" : ""));
            }


            // HomePlug14M85M: the key is sent with SetNetworkEncryptionKey, and a false result
            // gives Err002 with the cursor restored.
            if (_netPlug.NetPlugSegment.SegType == SegmentType.HomePlug14M85M)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                if (HomePlugPacket.SetNetworkEncryptionKey(_netPlug) == false)
                {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    Message.Err("", (mainForm.RM.GetString("NetPlug.Activer.Err002")), _netPlug);
                    return;
                }

                // attend le DAK
                bool _gotDAK = false;
                // Polls NetPlugActive once a second, up to 20 times (about 20 seconds). This loop
                // only reads the flag and stops as soon as it is true.
                for (int i = 0; i < 20; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (_netPlug.NetPlugActive == true)
                    {
                        _gotDAK = true;
                        break;
                    }
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                // Info Err003 when the plug answered, Warn Err004 otherwise. Neither returns, so
                // the tree refresh below still runs.
                if (_gotDAK == true)
                    Message.Info("", (mainForm.RM.GetString("NetPlug.Activer.Err003")), _netPlug);
                else
                    Message.Warn("", (mainForm.RM.GetString("NetPlug.Activer.Err004")), _netPlug);
            }

            else if (_netPlug.NetPlugSegment.SegType == SegmentType.HomePlugAV)
            {
                // HomePlugAV: a first key request, then up to 5 seconds of polling. A false send
                // result gives Err005.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                if (HomePlugAVPacket.SendEncryptionKeyRequest(_netPlug) == false)
                {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    Message.Err("", (mainForm.RM.GetString("NetPlug.Activer.Err005")), _netPlug);
                    return;
                }

                // attend le DAK
                bool _gotDAK = false;
                for (int i = 0; i < 5; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (_netPlug.NetPlugActive == true)
                    {
                        _gotDAK = true;
                        break;
                    }
                }

                // si pas de dak, envoi une commande unicast
                if (_gotDAK == false)
                {
                    // Without an answer, after a 2 second pause a second request is sent with
                    // true, then up to 5 more seconds of polling; in the worst case 12 seconds of
                    // sleeping.
                    System.Threading.Thread.Sleep(2000);
                    if (HomePlugAVPacket.SendEncryptionKeyRequest(_netPlug, true) == false)
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        Message.Err("", (mainForm.RM.GetString("NetPlug.Activer.Err006")), _netPlug);
                        return;
                    }

                    // attend le DAK
                    _gotDAK = false;
                    for (int i = 0; i < 5; i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (_netPlug.NetPlugActive == true)
                        {
                            _gotDAK = true;
                            break;
                        }
                    }
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                if (_gotDAK == true)
                {
                    Message.Info("", (mainForm.RM.GetString("NetPlug.Activer.Err003")), _netPlug);
                }
                else
                {
                    Message.Warn("", (mainForm.RM.GetString("NetPlug.Activer.Err004")), _netPlug);
                }
            }

            else
            {
                // Any other segment type gives Err002, and nothing is sent.
                Message.Err("", (mainForm.RM.GetString("NetPlug.Activer.Err002")), _netPlug);
                return;
            }

            // The tree is rebuilt after both outcomes of the wait.
            mainForm.IhmChangeTree();
            // After activation from the panel the edited plug is redrawn. CollerClick and
            // ModifierNetPlug call this method with a null form and show what they need themselves.
            if (_netPlugForm != null && netPlugEnModif != null)
                ShowNetPlug(netPlugEnModif);
        }

        /// <summary>
        /// Upgrader la NetPlug
        /// </summary>
        /// <param name="_netPlugForm"></param>
        /// <param name="_netPlug"></param>
        private void UpgraderNetPlug(NetPlugForm _netPlugForm, NetPlug _netPlug)
        {
            // Preconditions, each ending with an error: an absent plug gives Err009, and a remote
            // HomePlug85M plug gives Err010.
            if (_netPlug.NetPlugPresent == false)
            {
                Message.Err((mainForm.RM.GetString("NetPlug.Upgrader.Err009")));
                return;
            }

            if (_netPlug.NetPlugProtocol == HomePlugProtocol.HomePlug85M && _netPlug.NetPlugIsRoot == false)
            {
                Message.Err((mainForm.RM.GetString("NetPlug.Upgrader.Err010")));
                return;
            }

            // A HomePlug85M plug without a firmware string gives Err011.
            if (_netPlug.NetPlugProtocol == HomePlugProtocol.HomePlug85M && _netPlug.NetPlugFirmwareVersion == null)
            {
                Message.Err((mainForm.RM.GetString("NetPlug.Upgrader.Err011")));
                return;
            }

            // A non-AV plug whose configured segment has no NEK, or an empty one, gives Err012.
            if (_netPlug.NetPlugProtocol != HomePlugProtocol.HomePlugAV && (_netPlug.NetPlugCfgSegment == null || _netPlug.NetPlugCfgSegment.SegNEK == null || _netPlug.NetPlugCfgSegment.SegNEK.Key == null || _netPlug.NetPlugCfgSegment.SegNEK.Key.Equals("")))
            {
                Message.Err((mainForm.RM.GetString("NetPlug.Upgrader.Err012")));
                return;
            }

            // '-' remains for protocols other than HomePlug85M and HomePlugAV. No question is
            // asked then, and the upgrade goes ahead.
            char _c = '-';
            if (_netPlug.NetPlugProtocol == SoftPlugMib.HomePlugProtocol.HomePlug85M)
                _c = mainForm.Firmware85M.CompareVersions(_netPlug.NetPlugFirmwareVersion);
            else if (_netPlug.NetPlugProtocol == SoftPlugMib.HomePlugProtocol.HomePlugAV)
                _c = mainForm.FirmwareAV.CompareVersions(_netPlug.NetPlugFirmwareVersion);

            // '<' asks with Err005, '>' refuses with Err006 and '=' asks with Err007. Cancel in
            // either question returns before any thread starts.
            if (_c == '<')
            {
                DialogResult _result = System.Windows.Forms.MessageBox.Show(String.Format(mainForm.RM.GetString("NetPlug.Upgrader.Err005"), _netPlug.NetPlugFirmwareVersion), "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (_result == DialogResult.OK)
                {
                }
                else
                {
                    return;
                }
            }
            else if (_c == '>')
            {
                Message.Err(String.Format(mainForm.RM.GetString("NetPlug.Upgrader.Err006"), _netPlug.NetPlugFirmwareVersion));
                return;
            }
            else if (_c == '=')
            {
                DialogResult _result = System.Windows.Forms.MessageBox.Show(String.Format(mainForm.RM.GetString("NetPlug.Upgrader.Err007"), _netPlug.NetPlugFirmwareVersion), "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (_result == DialogResult.OK)
                {
                }
                else
                {
                    return;
                }
            }
            // A wait cursor and a repaint before the worker thread and the popup start.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // C'est pas beau mais on traite plein d'evenement windows... rafraîchis l'affichage avant de débuter le thread !
            mainForm.Refresh();

            // Ouvre la fenetre de popup
            progressPopup = new IhmProgressPopup(mainForm);
            // The popup is created for each upgrade and kept in the static field.
            progressPopup.InitStatusPopup(_netPlug);

            // lance le thread d'upgrade
            upgraderNetPlugThread = new System.Threading.Thread(threadUpgraderNetPlug);
            // The worker runs threadUpgraderNetPlug with normal priority under a fixed thread
            // name.
            upgraderNetPlugThread.Priority = System.Threading.ThreadPriority.Normal;
            upgraderNetPlugThread.Name = "SoftPlugProgress";
            // The plug is passed as the thread's object argument.
            upgraderNetPlugThread.Start(_netPlug);
            // 500 ms pause before the modal popup. ShowDialog holds this handler until the popup
            // closes, and the popup is then disposed.
            System.Threading.Thread.Sleep(500);
            progressPopup.ShowDialog();
            progressPopup.Dispose();

            // Back on the UI thread after the popup closes: cursor reset and the plug shown again.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            ShowNetPlug(netPlugEnModif);
        }

        /// <summary>
        /// Ajoute le delegate de l'IHM
        /// </summary>
        /// <param name="_d"></param>
        public static void AddDelegateIhmShowProgress(delegateThreadUpgradeVersIhmShowProgress _d)
        {
            // Only one delegate is kept, and a later call replaces the earlier one.
            // threadUpgraderNetPlug calls it with -2 on failure and -1 on completion.
            dIhmShowProgress = _d;
        }

        /// <summary>
        /// mise à jour de la NetPlug dans un thread a part
        /// </summary>
        /// <param name="_object"></param>
        private void threadUpgraderNetPlug(object _object)
        {
            // Runs on the worker thread started by UpgraderNetPlug, with the plug as its argument.
            NetPlug _netPlug = (NetPlug)_object;
            bool _result = false;
            string _erreur = null;
            string _mes = null;
            // The root flag is captured before the upgrade and restored after it.
            bool _isRoot = _netPlug.NetPlugIsRoot;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            System.Diagnostics.Debug.WriteLine("Début threadUpgraderNetPlug " + _netPlug.NetPlugName);
            try
            {
                // The three Locked flags are set for the firmware transfer and cleared again on
                // both the normal and the exception path.
                ScrutSend.Locked = true;
                ScrutRecvIp.Locked = true;
                ScrutMajWeb.Locked = true;
                // HomePlug85M uses Firmware85M.Upgrader and HomePlugAV uses FirmwareAV.Upgrader.
                // For any other protocol nothing is called, and the result still counts as
                // success.
                if (_netPlug.NetPlugProtocol == HomePlugProtocol.HomePlug85M)
                    mainForm.Firmware85M.Upgrader(_netPlug);
                else if (_netPlug.NetPlugProtocol == HomePlugProtocol.HomePlugAV)
                    mainForm.FirmwareAV.Upgrader(_netPlug);

                ScrutSend.Locked = false;
                ScrutRecvIp.Locked = false;
                ScrutMajWeb.Locked = false;
                // Reached only when no exception was thrown by the upgrader.
                _result = true;
            }
            catch (System.Exception _ex)
            {
                ScrutSend.Locked = false;
                ScrutRecvIp.Locked = false;
                ScrutMajWeb.Locked = false;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                // The error text depends on the root flag: Err001 for a root plug, Err013
                // otherwise. The exception message is kept for the error box.
                if (_isRoot == true)
                    _erreur = mainForm.RM.GetString("NetPlug.Upgrader.Err001");
                else
                    _erreur = mainForm.RM.GetString("NetPlug.Upgrader.Err013");

                _mes = _ex.Message;
            }
            // The firmware string is cleared after every attempt, successful or not.
            _netPlug.NetPlugFirmwareVersion = null;
            // Puts back the root flag captured before the upgrade; TouchRoot is called only on a
            // plug that was root before it.
            _netPlug.NetPlugIsRoot = _isRoot;
            // TouchRoot is called only for a plug that was root before the upgrade.
            if (_isRoot == true)
                _netPlug.TouchRoot();

            // dés que l'on fait une mise à jour, on perd le DEK
            bool _envoyeCle = false;
            // The key is sent again after both outcomes; an exception leaves _envoyeCle false.
            try
            {
                if (_netPlug.NetPlugProtocol == SoftPlugMib.HomePlugProtocol.HomePlug85M)
                    _envoyeCle = HomePlugPacket.SetNetworkEncryptionKey(_netPlug);
                else if (_netPlug.NetPlugProtocol == SoftPlugMib.HomePlugProtocol.HomePlugAV)
                    _envoyeCle = HomePlugAVPacket.SendEncryptionKeyRequest(_netPlug);
            }
            catch { }
            // A failed upgrade shows its error, reports -2 to the progress delegate and aborts the
            // thread, so the later steps are not reached.
            if (_result == false)
            {
                Message.Err("", _erreur, _mes);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                dIhmShowProgress("", -2);
                Thread.CurrentThread.Abort();
            }

            // A failed key send shows Err002, reports -2 and aborts the thread.
            if (_envoyeCle == false)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                Message.Err("", (mainForm.RM.GetString("NetPlug.Upgrader.Err002")), _netPlug);
                dIhmShowProgress("", -2);
                Thread.CurrentThread.Abort();
            }

            // attend le DAK
            bool _gotDAK = false;
            // Polls NetPlugActive once a second, up to 20 seconds, as ActiverNetPlug does for
            // HomePlug14M85M.
            for (int i = 0; i < 20; i++)
            {
                System.Threading.Thread.Sleep(1000);
                if (_netPlug.NetPlugActive == true)
                {
                    _gotDAK = true;
                    break;
                }
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            if (_gotDAK == true)
                Message.Info("", (mainForm.RM.GetString("NetPlug.Upgrader.Err003")), _netPlug);
            else
                Message.Warn("", (mainForm.RM.GetString("NetPlug.Upgrader.Err004")), _netPlug);


            // -1 reports completion to the progress delegate before the thread ends.
            dIhmShowProgress("", -1);
            Thread.CurrentThread.Abort();
        }
        // ------------------------------------------------------------------
        #endregion


        #region Dispose
        // ------------------------------------------------------------------
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components, including the tooltip, are disposed only on an explicit
            // dispose.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #endregion

        #region Designer generated code
        // ------------------------------------------------------------------
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.IhmNetPlugPanel = new System.Windows.Forms.Panel();
            this.IhmNetPlugCancel = new System.Windows.Forms.Button();
            this.IhmNetPlugFirmware = new System.Windows.Forms.Label();
            this.IhmNetPlugStatus = new System.Windows.Forms.Label();
            this.IhmNetPlugStatusLabel = new System.Windows.Forms.Label();
            this.IhmNetPlugLocalisation = new System.Windows.Forms.Label();
            this.IhmNetPlugLocalisationDistante = new System.Windows.Forms.RadioButton();
            this.IhmNetPlugLocalisationLocale = new System.Windows.Forms.RadioButton();
            this.IhmNetPlugMacTextBox = new System.Windows.Forms.TextBox();
            this.IhmNetPlugTypeListBox = new System.Windows.Forms.ListBox();
            this.IhmNetPlugMac = new System.Windows.Forms.Label();
            this.IhmNetPlugType = new System.Windows.Forms.Label();
            this.IhmNetPlugMacLabel = new System.Windows.Forms.Label();
            this.IhmNetPlugLocalisationLabel = new System.Windows.Forms.Label();
            this.IhmNetPlugTypeLabel = new System.Windows.Forms.Label();
            this.IhmNetPlugDek = new System.Windows.Forms.Label();
            this.IhmNetPlugName = new System.Windows.Forms.Label();
            this.IhmNetPlugSegmentName = new System.Windows.Forms.Label();
            this.IhmNetPlugAide1 = new System.Windows.Forms.Label();
            this.IhmNetPlugDekTextBox = new System.Windows.Forms.TextBox();
            this.IhmNetPlugDekLabel = new System.Windows.Forms.Label();
            this.IhmNetPlugOK = new System.Windows.Forms.Button();
            this.IhmNetPlugNameTextBox = new System.Windows.Forms.TextBox();
            this.IhmNetPlugNameLabel = new System.Windows.Forms.Label();
            this.IhmNetPlugSegmentNameLabel = new System.Windows.Forms.Label();
            this.IhmNetPlugToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.IhmNetPlugPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // IhmNetPlugPanel
            // 
            this.IhmNetPlugPanel.AutoScroll = true;
            this.IhmNetPlugPanel.AutoSize = true;
            this.IhmNetPlugPanel.BackColor = System.Drawing.Color.Transparent;
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugCancel);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugFirmware);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugStatus);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugStatusLabel);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugLocalisation);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugLocalisationDistante);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugLocalisationLocale);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugMacTextBox);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugTypeListBox);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugMac);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugType);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugMacLabel);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugLocalisationLabel);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugTypeLabel);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugDek);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugName);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugSegmentName);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugAide1);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugDekTextBox);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugDekLabel);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugOK);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugNameTextBox);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugNameLabel);
            this.IhmNetPlugPanel.Controls.Add(this.IhmNetPlugSegmentNameLabel);
            this.IhmNetPlugPanel.Location = new System.Drawing.Point(0, 0);
            this.IhmNetPlugPanel.Name = "IhmNetPlugPanel";
            this.IhmNetPlugPanel.Size = new System.Drawing.Size(620, 631);
            this.IhmNetPlugPanel.TabIndex = 0;
            // 
            // IhmNetPlugCancel
            // 
            this.IhmNetPlugCancel.Location = new System.Drawing.Point(161, 225);
            this.IhmNetPlugCancel.Name = "IhmNetPlugCancel";
            this.IhmNetPlugCancel.Size = new System.Drawing.Size(75, 23);
            this.IhmNetPlugCancel.TabIndex = 22;
            this.IhmNetPlugCancel.Text = "Annuler";
            this.IhmNetPlugCancel.UseVisualStyleBackColor = true;
            this.IhmNetPlugCancel.Click += new System.EventHandler(this.IhmNetPlugCancelClick);
            // 
            // IhmNetPlugFirmware
            // 
            this.IhmNetPlugFirmware.AutoEllipsis = true;
            this.IhmNetPlugFirmware.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugFirmware.Location = new System.Drawing.Point(290, 176);
            this.IhmNetPlugFirmware.Name = "IhmNetPlugFirmware";
            this.IhmNetPlugFirmware.Size = new System.Drawing.Size(260, 18);
            this.IhmNetPlugFirmware.TabIndex = 21;
            // 
            // IhmNetPlugStatus
            // 
            this.IhmNetPlugStatus.AutoEllipsis = true;
            this.IhmNetPlugStatus.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugStatus.Location = new System.Drawing.Point(152, 198);
            this.IhmNetPlugStatus.Name = "IhmNetPlugStatus";
            this.IhmNetPlugStatus.Size = new System.Drawing.Size(387, 18);
            this.IhmNetPlugStatus.TabIndex = 20;
            // 
            // IhmNetPlugStatusLabel
            // 
            this.IhmNetPlugStatusLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugStatusLabel.Location = new System.Drawing.Point(0, 198);
            this.IhmNetPlugStatusLabel.Name = "IhmNetPlugStatusLabel";
            this.IhmNetPlugStatusLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmNetPlugStatusLabel.TabIndex = 19;
            this.IhmNetPlugStatusLabel.Text = "Etat de la NetPlug  :";
            this.IhmNetPlugStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmNetPlugLocalisation
            // 
            this.IhmNetPlugLocalisation.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugLocalisation.Location = new System.Drawing.Point(152, 176);
            this.IhmNetPlugLocalisation.Name = "IhmNetPlugLocalisation";
            this.IhmNetPlugLocalisation.Size = new System.Drawing.Size(300, 18);
            this.IhmNetPlugLocalisation.TabIndex = 18;
            // 
            // IhmNetPlugLocalisationDistante
            // 
            this.IhmNetPlugLocalisationDistante.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.IhmNetPlugLocalisationDistante.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugLocalisationDistante.Location = new System.Drawing.Point(307, 176);
            this.IhmNetPlugLocalisationDistante.Name = "IhmNetPlugLocalisationDistante";
            this.IhmNetPlugLocalisationDistante.Size = new System.Drawing.Size(136, 20);
            this.IhmNetPlugLocalisationDistante.TabIndex = 5;
            this.IhmNetPlugLocalisationDistante.TabStop = true;
            this.IhmNetPlugLocalisationDistante.Text = "NetPlug distante";
            this.IhmNetPlugLocalisationDistante.UseVisualStyleBackColor = true;
            // 
            // IhmNetPlugLocalisationLocale
            // 
            this.IhmNetPlugLocalisationLocale.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugLocalisationLocale.Location = new System.Drawing.Point(170, 176);
            this.IhmNetPlugLocalisationLocale.Name = "IhmNetPlugLocalisationLocale";
            this.IhmNetPlugLocalisationLocale.Size = new System.Drawing.Size(120, 20);
            this.IhmNetPlugLocalisationLocale.TabIndex = 4;
            this.IhmNetPlugLocalisationLocale.TabStop = true;
            this.IhmNetPlugLocalisationLocale.Text = "NetPlug locale";
            this.IhmNetPlugLocalisationLocale.UseVisualStyleBackColor = true;
            // 
            // IhmNetPlugMacTextBox
            // 
            this.IhmNetPlugMacTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.IhmNetPlugMacTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.IhmNetPlugMacTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugMacTextBox.Location = new System.Drawing.Point(152, 132);
            this.IhmNetPlugMacTextBox.MaxLength = 12;
            this.IhmNetPlugMacTextBox.Name = "IhmNetPlugMacTextBox";
            this.IhmNetPlugMacTextBox.Size = new System.Drawing.Size(300, 22);
            this.IhmNetPlugMacTextBox.TabIndex = 3;
            // 
            // IhmNetPlugTypeListBox
            // 
            this.IhmNetPlugTypeListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.IhmNetPlugTypeListBox.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugTypeListBox.FormattingEnabled = true;
            this.IhmNetPlugTypeListBox.IntegralHeight = false;
            this.IhmNetPlugTypeListBox.ItemHeight = 15;
            this.IhmNetPlugTypeListBox.Location = new System.Drawing.Point(152, 110);
            this.IhmNetPlugTypeListBox.MinimumSize = new System.Drawing.Size(2, 18);
            this.IhmNetPlugTypeListBox.Name = "IhmNetPlugTypeListBox";
            this.IhmNetPlugTypeListBox.Size = new System.Drawing.Size(300, 22);
            this.IhmNetPlugTypeListBox.Sorted = true;
            this.IhmNetPlugTypeListBox.TabIndex = 2;
            // 
            // IhmNetPlugMac
            // 
            this.IhmNetPlugMac.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugMac.Location = new System.Drawing.Point(152, 132);
            this.IhmNetPlugMac.Name = "IhmNetPlugMac";
            this.IhmNetPlugMac.Size = new System.Drawing.Size(120, 18);
            this.IhmNetPlugMac.TabIndex = 17;
            // 
            // IhmNetPlugType
            // 
            this.IhmNetPlugType.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugType.Location = new System.Drawing.Point(152, 110);
            this.IhmNetPlugType.Name = "IhmNetPlugType";
            this.IhmNetPlugType.Size = new System.Drawing.Size(300, 18);
            this.IhmNetPlugType.TabIndex = 15;
            // 
            // IhmNetPlugMacLabel
            // 
            this.IhmNetPlugMacLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugMacLabel.Location = new System.Drawing.Point(0, 132);
            this.IhmNetPlugMacLabel.Name = "IhmNetPlugMacLabel";
            this.IhmNetPlugMacLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmNetPlugMacLabel.TabIndex = 14;
            this.IhmNetPlugMacLabel.Text = "Adresse MAC :";
            this.IhmNetPlugMacLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmNetPlugLocalisationLabel
            // 
            this.IhmNetPlugLocalisationLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugLocalisationLabel.Location = new System.Drawing.Point(0, 176);
            this.IhmNetPlugLocalisationLabel.Name = "IhmNetPlugLocalisationLabel";
            this.IhmNetPlugLocalisationLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmNetPlugLocalisationLabel.TabIndex = 13;
            this.IhmNetPlugLocalisationLabel.Text = "Localisation :";
            this.IhmNetPlugLocalisationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmNetPlugTypeLabel
            // 
            this.IhmNetPlugTypeLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugTypeLabel.Location = new System.Drawing.Point(0, 110);
            this.IhmNetPlugTypeLabel.Name = "IhmNetPlugTypeLabel";
            this.IhmNetPlugTypeLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmNetPlugTypeLabel.TabIndex = 12;
            this.IhmNetPlugTypeLabel.Text = "Type de NetPlug :";
            this.IhmNetPlugTypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmNetPlugDek
            // 
            this.IhmNetPlugDek.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugDek.Location = new System.Drawing.Point(152, 154);
            this.IhmNetPlugDek.Name = "IhmNetPlugDek";
            this.IhmNetPlugDek.Size = new System.Drawing.Size(300, 18);
            this.IhmNetPlugDek.TabIndex = 11;
            // 
            // IhmNetPlugName
            // 
            this.IhmNetPlugName.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugName.Location = new System.Drawing.Point(152, 88);
            this.IhmNetPlugName.Name = "IhmNetPlugName";
            this.IhmNetPlugName.Size = new System.Drawing.Size(300, 18);
            this.IhmNetPlugName.TabIndex = 1;
            // 
            // IhmNetPlugSegmentName
            // 
            this.IhmNetPlugSegmentName.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugSegmentName.Location = new System.Drawing.Point(152, 66);
            this.IhmNetPlugSegmentName.Name = "IhmNetPlugSegmentName";
            this.IhmNetPlugSegmentName.Size = new System.Drawing.Size(300, 18);
            this.IhmNetPlugSegmentName.TabIndex = 9;
            // 
            // IhmNetPlugAide1
            // 
            this.IhmNetPlugAide1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.IhmNetPlugAide1.AutoEllipsis = true;
            this.IhmNetPlugAide1.BackColor = System.Drawing.Color.Transparent;
            this.IhmNetPlugAide1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugAide1.Location = new System.Drawing.Point(0, 250);
            this.IhmNetPlugAide1.Name = "IhmNetPlugAide1";
            this.IhmNetPlugAide1.Padding = new System.Windows.Forms.Padding(5);
            this.IhmNetPlugAide1.Size = new System.Drawing.Size(608, 258);
            this.IhmNetPlugAide1.TabIndex = 8;
            // 
            // IhmNetPlugDekTextBox
            // 
            this.IhmNetPlugDekTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.IhmNetPlugDekTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.IhmNetPlugDekTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugDekTextBox.Location = new System.Drawing.Point(152, 154);
            this.IhmNetPlugDekTextBox.Name = "IhmNetPlugDekTextBox";
            this.IhmNetPlugDekTextBox.Size = new System.Drawing.Size(300, 22);
            this.IhmNetPlugDekTextBox.TabIndex = 4;
            // 
            // IhmNetPlugDekLabel
            // 
            this.IhmNetPlugDekLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugDekLabel.Location = new System.Drawing.Point(0, 154);
            this.IhmNetPlugDekLabel.Name = "IhmNetPlugDekLabel";
            this.IhmNetPlugDekLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmNetPlugDekLabel.TabIndex = 5;
            this.IhmNetPlugDekLabel.Text = "Mot de passe :";
            this.IhmNetPlugDekLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmNetPlugOK
            // 
            this.IhmNetPlugOK.Location = new System.Drawing.Point(247, 225);
            this.IhmNetPlugOK.Name = "IhmNetPlugOK";
            this.IhmNetPlugOK.Size = new System.Drawing.Size(75, 23);
            this.IhmNetPlugOK.TabIndex = 5;
            this.IhmNetPlugOK.Text = "OK";
            this.IhmNetPlugOK.UseVisualStyleBackColor = true;
            this.IhmNetPlugOK.Click += new System.EventHandler(this.IhmNetPlugOKClick);
            // 
            // IhmNetPlugNameTextBox
            // 
            this.IhmNetPlugNameTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.IhmNetPlugNameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.IhmNetPlugNameTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugNameTextBox.Location = new System.Drawing.Point(152, 88);
            this.IhmNetPlugNameTextBox.Name = "IhmNetPlugNameTextBox";
            this.IhmNetPlugNameTextBox.Size = new System.Drawing.Size(300, 22);
            this.IhmNetPlugNameTextBox.TabIndex = 1;
            // 
            // IhmNetPlugNameLabel
            // 
            this.IhmNetPlugNameLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugNameLabel.Location = new System.Drawing.Point(0, 88);
            this.IhmNetPlugNameLabel.Name = "IhmNetPlugNameLabel";
            this.IhmNetPlugNameLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmNetPlugNameLabel.TabIndex = 2;
            this.IhmNetPlugNameLabel.Text = "Nom de la NetPlug :";
            this.IhmNetPlugNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmNetPlugSegmentNameLabel
            // 
            this.IhmNetPlugSegmentNameLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmNetPlugSegmentNameLabel.Location = new System.Drawing.Point(0, 66);
            this.IhmNetPlugSegmentNameLabel.Name = "IhmNetPlugSegmentNameLabel";
            this.IhmNetPlugSegmentNameLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmNetPlugSegmentNameLabel.TabIndex = 0;
            this.IhmNetPlugSegmentNameLabel.Text = "Nom du réseau :";
            this.IhmNetPlugSegmentNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmNetPlugToolTip
            // 
            this.IhmNetPlugToolTip.AutoPopDelay = 30000;
            this.IhmNetPlugToolTip.InitialDelay = 500;
            this.IhmNetPlugToolTip.IsBalloon = true;
            this.IhmNetPlugToolTip.ReshowDelay = 100;
            this.IhmNetPlugToolTip.Popup += new System.Windows.Forms.PopupEventHandler(this.IhmNetPlugToolTipPopup);
            // 
            // NetPlugForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.IhmNetPlugPanel);
            this.Name = "NetPlugForm";
            this.Size = new System.Drawing.Size(620, 470);
            this.IhmNetPlugPanel.ResumeLayout(false);
            this.IhmNetPlugPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        // ------------------------------------------------------------------
        #endregion

        #region Gestion des boutons OK/Cancel
        // ------------------------------------------------------------------
        /// <summary>
        /// Action de fonctionnement
        /// </summary>
        private enum ActionType
        {
            /// <summary>
            /// Stored in IhmNetPlugOK.Tag by the click methods and read back by IhmNetPlugOKClick.
            /// </summary>
            Afficher, NouvelleNetPlug, Renommer, Supprimer, Modifier, Activer, Upgrader
        }

        /// <summary>
        /// Clique sur le bouton OK (affecte une netplug dans la liste)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IhmNetPlugOKClick(object sender, System.EventArgs e)
        {
            // OK is ignored, with a log line, when no click method recorded a form.
            if (netPlugFormEnModif == null)
            {
                SoftPlugLogger.Info("IhmNetPlugOKClick : netPlugFormEnModif nul");
                return;
            }
            // A new plug needs segmentEnModif; every other action needs netPlugEnModif. Each
            // missing reference is logged and the click is ignored.
            if ((ActionType)netPlugFormEnModif.IhmNetPlugOK.Tag == ActionType.NouvelleNetPlug)
            {
                if (segmentEnModif == null)
                {
                    SoftPlugLogger.Info("IhmNetPlugOKClick : segmentEnModif n'est pas un segment valide");
                    return;
                }
            }
            else
            {
                if (netPlugEnModif == null)
                {
                    SoftPlugLogger.Info("IhmNetPlugOKClick : netPlugEnModif n'est pas une netPlug valide");
                    return;
                }
            }

            // Runs the action recorded in the Tag, with the form and plug stored by the click
            // method.
            switch ((ActionType)netPlugFormEnModif.IhmNetPlugOK.Tag)
            {
                case ActionType.Renommer:
                    RenommerNetPlug(netPlugFormEnModif, netPlugEnModif);
                    break;

                case ActionType.NouvelleNetPlug:
                    NouvelleNetPlug(netPlugFormEnModif);
                    break;

                case ActionType.Modifier:
                    ModifierNetPlug(netPlugFormEnModif, netPlugEnModif);
                    break;

                case ActionType.Supprimer:
                    SupprimerNetPlug(netPlugFormEnModif, netPlugEnModif);
                    break;

                case ActionType.Activer:
                    ActiverNetPlug(netPlugFormEnModif, netPlugEnModif);
                    break;

                case ActionType.Upgrader:
                    UpgraderNetPlug(netPlugFormEnModif, netPlugEnModif);
                    break;

                // Afficher only redraws the plug in display mode.
                case ActionType.Afficher:
                    ShowNetPlug(netPlugEnModif);
                    break;
            }
        }

        /// <summary>
        /// Ouverture d'une bulle d'aide
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IhmNetPlugToolTipPopup(object sender, PopupEventArgs e)
        {
        }

        /// <summary>
        /// Clique sur le bouton Annuler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IhmNetPlugCancelClick(object sender, System.EventArgs e)
        {
            // Cancel writes nothing to the plug, and the main window shows its current right panel
            // again.
            mainForm.IhmDisplayCurrentRightPanel();
        }

        // ------------------------------------------------------------------
        #endregion
    }
}
