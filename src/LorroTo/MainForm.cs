using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelroNor;
using SoftPlugMib;
using SoftPlugNetIf;
using SoftPlugScrut;

namespace LorroTo
{
    /// <summary>
    /// Fenêtre principale : à gauche l'arbre segments / NetPlugs / stations, à droite le panneau
    /// de l'élément choisi. Au démarrage elle lit la configuration, ouvre les interfaces réseau et
    /// lance les threads de scrutation.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        #region Donnees
        /// <summary>
        /// Textes de l'IHM ; doit exister avant la création des panneaux.
        /// </summary>
        public ResourceManager RM = new ResourceManager("Main.Resources.SoftPlug", typeof(MainForm).Assembly);
        public IhmParam ihmParam;
        public Color TextBoxForeColor = SystemColors.WindowText;
        public Color TextBoxBackColor = SystemColors.Window;
        /// <summary>
        /// Faux pendant la saisie d'un nouvel élément : la reconstruction de l'arbre ne
        /// resélectionne pas l'élément courant. Remis à vrai au prochain choix dans l'arbre.
        /// </summary>
        public static bool focusApresChangeTree = true;

        public Label IhmRightPanelTitle;
        private TreeView IhmTree;
        private Panel IhmRightPanel;
        private MenuStrip IhmMenu;
        private ToolStripMenuItem IhmMenuFichier;
        private ToolStripMenuItem IhmMenuEnregistrer;
        private ToolStripMenuItem IhmMenuAide;
        private ContextMenuStrip IhmTreeMenu;
        private System.Windows.Forms.Timer IhmTimer;

        private StationForm stationForm;
        private NetPlugForm netPlugForm;
        private HelpForm helpForm;
        /// <summary>
        /// Firmware AV embarqué, pour comparer les versions et mettre à jour les NetPlugs AV.
        /// </summary>
        public FirmwareAV.FirmwareAV FirmwareAV;
        /// <summary>
        /// Firmware 85M embarqué ; null s'il n'a pas pu être chargé.
        /// </summary>
        public FirmwareTurbo.FirmwareTurbo Firmware85M;

        // Sujets du menu Aide (textes Menu.Help.Aide.<sujet> et Help.Aide.<sujet>)
        private static readonly string[] aides = { "General", "Segments", "NetPlugs", "Stations" };
        // Station coupée, en attente d'être collée sur une NetPlug
        private Station stationCoupee = null;
        // NetPlug coupée, en attente d'être collée sur un segment
        private NetPlug netPlugCoupee = null;
        // Présences affichées dans l'arbre, pour le reconstruire quand elles changent
        private string presenceAffichee = "";
        // Vrai pendant la reconstruction de l'arbre : la sélection ne change pas de panneau
        private bool changeTreeEnCours = false;
        // Vrai dès que les threads de scrutation sont lancés
        private static bool scrutsLances = false;
        // Vrai quand les mises à jour trouvées ont été annoncées
        private bool majAnnoncee = false;
        #endregion

        #region Main
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
        #endregion

        #region Constructeur
        public MainForm()
        {
            Message.Owner = this;
            InitializeComponent();
            SetLabels();

            // Paramètres de l'IHM, démarre aussi le journal
            ihmParam = new IhmParam();
            SoftPlugLogger.DebugLevel = ihmParam.DebugFlag;
            Segment.SegDefaultName14M85M = RM.GetString("Main.Segment.Nom14M85M");
            Segment.SegDefaultName200M = RM.GetString("Main.Segment.Nom200M");
            Segment.SegDefaultNamePublic = RM.GetString("Main.Segment.NomPublic");
            Segment.SegDefaultNameSecured = RM.GetString("Main.Segment.NomSecurise");
            NetPlug.DefaultUnIdentifiedPrefix = RM.GetString("Main.NetPlug.PrefixeInconnue");
            NetPlug.DefaultIdentifiedPrefix = RM.GetString("Main.NetPlug.Prefixe");

            // Configuration : le fichier, sinon les segments par défaut
            if (!new MibXml(ihmParam.PathConfigName).ReadConfig())
            {
                if (File.Exists(ihmParam.PathConfigName))
                    Message.Err("", RM.GetString("Main.Config.Err001"), ihmParam.PathConfigName);
                if (SoftPlug.Segments.NoSegment == null)
                    SoftPlug.Segments.InitNoSegment();
            }
            SoftPlug.Segments.InitDefaultSegment(null, null);
            SoftPlug.NetPlugs.InitLocalPseudoNetPlug();

            // Interfaces réseau : sans elles la fenêtre s'ouvre quand même
            try
            {
                NetIf.InitNetIf();
            }
            catch (Exception _ex)
            {
                SoftPlugLogger.Info("InitNetIf", _ex);
                Message.Err("", RM.GetString("Main.NetIf.Err001"), _ex.Message);
            }

            FirmwareAV = new global::FirmwareAV.FirmwareAV();
            try
            {
                Firmware85M = new FirmwareTurbo.FirmwareTurbo();
            }
            catch (Exception _ex)
            {
                SoftPlugLogger.Info("Firmware85M", _ex);
            }

            // Recherche des mises à jour sur le Web
            SoftPlugUpgrade.SoftPlugUpgrade.UpdateInfoUrl = ihmParam.WebUpdateUrl;
            SoftPlugUpgrade.SoftPlugUpgrade.SoftPlugVersion = typeof(MainForm).Assembly.GetName().Version;

            // Threads de scrutation
            StartScruts();

            SoftPlug.TreeModif.Segments = true;
            IhmChangeTree();
            IhmTimer.Start();
        }

        /// <summary>
        /// Lance les threads de scrutation, une seule fois : ils vivent autant que le programme.
        /// Puis les déverrouille.
        /// </summary>
        public static void StartScruts()
        {
            if (!scrutsLances)
            {
                scrutsLances = true;
                StartScrut(new ThreadStart(ScrutIp2Host.ScrutIp2HostThread), "ScrutIp2Host");
                StartScrut(new ThreadStart(ScrutRecvIp.ScrutRecvIpThread), "ScrutRecvIp");
                StartScrut(new ThreadStart(ScrutSend.ScrutSendThread), "ScrutSend");
                StartScrut(new ThreadStart(ScrutMajWeb.ScrutMajWebThread), "ScrutMajWeb");
            }
            ScrutIp2Host.Locked = false;
            ScrutRecvIp.Locked = false;
            ScrutSend.Locked = false;
            ScrutMajWeb.Locked = false;
        }

        private static void StartScrut(ThreadStart _thread, string _nom)
        {
            Thread _t = new Thread(_thread);
            _t.Name = _nom;
            _t.IsBackground = true;
            _t.Start();
        }
        #endregion

        #region Membres utilisés par les panneaux
        public void SetLabels()
        {
            Text = RM.GetString("Main.Titre");
            IhmMenuFichier.Text = RM.GetString("Menu.Fichier");
            IhmMenuEnregistrer.Text = RM.GetString("Menu.Fichier.Enregistrer");
            IhmMenuAide.Text = RM.GetString("Menu.Help");
            foreach (ToolStripItem _item in IhmMenuAide.DropDownItems)
                _item.Text = RM.GetString("Menu.Help.Aide." + _item.Tag);
            stationForm.SetLabels();
            netPlugForm.SetLabels();
            helpForm.SetLabels();
        }

        /// <summary>
        /// Reconstruit l'arbre quand un des drapeaux SoftPlug.TreeModif est levé, puis les baisse.
        /// Les trois niveaux sont reconstruits ensemble. Appelable depuis un autre thread.
        /// </summary>
        public void IhmChangeTree()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new delegateIhmChangeTree(IhmChangeTree));
                return;
            }
            if (!SoftPlug.TreeModif.Segments && !SoftPlug.TreeModif.NetPlugs && !SoftPlug.TreeModif.Stations)
                return;
            SoftPlug.TreeModif.Segments = false;
            SoftPlug.TreeModif.NetPlugs = false;
            SoftPlug.TreeModif.Stations = false;
            presenceAffichee = Presence();

            object _courant = IhmTree.SelectedNode == null ? null : IhmTree.SelectedNode.Tag;
            changeTreeEnCours = true;
            IhmTree.BeginUpdate();
            try
            {
                IhmTree.Nodes.Clear();
                Segments _segments = SoftPlug.Segments;
                foreach (Segment _seg in _segments.GetSegmentsSorted())
                {
                    List<NetPlug> _netPlugs = SoftPlug.NetPlugs.GetNetPlugsBySegment(_seg).FindAll(delegate(NetPlug _np) { return _np.NetPlugToDisplay; });
                    // Les segments d'attente n'apparaissent que s'ils tiennent des NetPlugs
                    if (_netPlugs.Count == 0 && (_seg == _segments.NoSegment || _seg == _segments.NoAVSegment || _seg == _segments.PseudoEmptySegment))
                        continue;
                    TreeNode _segNode = AjouterNoeud(IhmTree.Nodes, _seg.SegName, _seg);
                    foreach (NetPlug _np in _netPlugs)
                    {
                        TreeNode _npNode = AjouterNoeud(_segNode.Nodes, _np.NetPlugName, _np);
                        if (_np.NetPlugAvecStations)
                            AjouterStations(_npNode, _np);
                    }
                }
                // Stations du réseau local, vues sans NetPlug
                NetPlug _locale = SoftPlug.NetPlugs.PseudoNetPlugLocale;
                if (_locale != null && SoftPlug.Stations.GetStationsByNetPlug(_locale).Count > 0)
                    AjouterStations(AjouterNoeud(IhmTree.Nodes, RM.GetString("Station.Show.LocalNetwork"), null), _locale);
                IhmTree.ExpandAll();
                if (focusApresChangeTree && _courant != null)
                    IhmTree.SelectedNode = ChercherNoeud(IhmTree.Nodes, _courant);
            }
            catch (InvalidOperationException)
            {
                // Liste modifiée par un thread de scrutation : l'arbre est refait au prochain tic
                SoftPlug.TreeModif.Segments = true;
            }
            finally
            {
                IhmTree.EndUpdate();
                changeTreeEnCours = false;
            }
            MajMenuArbre();
        }

        public void HideAllRightPanels()
        {
            IhmRightPanelTitle.Text = "";
            stationForm.Hide();
            netPlugForm.Hide();
            helpForm.Hide();
        }

        /// <summary>
        /// Remontre le panneau de l'élément choisi dans l'arbre.
        /// </summary>
        public void IhmDisplayCurrentRightPanel()
        {
            focusApresChangeTree = true;
            object _tag = IhmTree.SelectedNode == null ? null : IhmTree.SelectedNode.Tag;
            HideAllRightPanels();
            if (_tag is Station)
                stationForm.ShowStation((Station)_tag);
            else if (_tag is NetPlug)
                netPlugForm.ShowNetPlug((NetPlug)_tag);
            else if (_tag is Segment)
                IhmRightPanelTitle.Text = ((Segment)_tag).SegName;
        }
        #endregion

        #region Arbre
        private TreeNode AjouterNoeud(TreeNodeCollection _nodes, string _texte, object _tag)
        {
            TreeNode _node = _nodes.Add(_texte);
            _node.Tag = _tag;
            // Présent en vert, absent en gris
            if (_tag is NetPlug)
                _node.ForeColor = ((NetPlug)_tag).NetPlugPresent ? Color.DarkGreen : Color.Gray;
            else if (_tag is Station)
                _node.ForeColor = ((Station)_tag).StaPresent ? Color.DarkGreen : Color.Gray;
            return _node;
        }

        private void AjouterStations(TreeNode _node, NetPlug _np)
        {
            foreach (Station _sta in SoftPlug.Stations.GetStationsByNetPlug(_np))
                AjouterNoeud(_node.Nodes, _sta.StaName, _sta);
        }

        private static TreeNode ChercherNoeud(TreeNodeCollection _nodes, object _tag)
        {
            foreach (TreeNode _node in _nodes)
            {
                if (_node.Tag == _tag)
                    return _node;
                TreeNode _trouve = ChercherNoeud(_node.Nodes, _tag);
                if (_trouve != null)
                    return _trouve;
            }
            return null;
        }

        /// <summary>
        /// Présence et affichage des NetPlugs et des stations, en une chaîne comparée à chaque tic.
        /// </summary>
        private string Presence()
        {
            StringBuilder _sb = new StringBuilder();
            try
            {
                foreach (NetPlug _np in SoftPlug.NetPlugs)
                    _sb.Append(_np.NetPlugToDisplay ? (_np.NetPlugPresent ? 'P' : 'A') : '-');
                foreach (Station _sta in SoftPlug.Stations)
                    _sb.Append(_sta.StaPresent ? 'P' : 'A');
            }
            catch (InvalidOperationException)
            {
                // Liste modifiée par un thread de scrutation : on garde l'état affiché
                return presenceAffichee;
            }
            return _sb.ToString();
        }

        private void IhmTreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            MajMenuArbre();
            if (!changeTreeEnCours)
                IhmDisplayCurrentRightPanel();
        }

        private void IhmTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Le clic droit choisit aussi le noeud du menu contextuel ; un clic gauche sur le
            // noeud déjà choisi remontre son panneau (après l'aide par exemple)
            if (e.Button == MouseButtons.Right)
                IhmTree.SelectedNode = e.Node;
            else if (e.Node == IhmTree.SelectedNode)
                IhmDisplayCurrentRightPanel();
        }
        #endregion

        #region Menu contextuel de l'arbre
        /// <summary>
        /// Chaque entrée porte dans son Tag la condition où elle s'applique à l'élément choisi.
        /// </summary>
        private void MajMenuArbre()
        {
            object _tag = IhmTree.SelectedNode == null ? null : IhmTree.SelectedNode.Tag;
            foreach (ToolStripItem _item in IhmTreeMenu.Items)
                _item.Available = ((Predicate<object>)_item.Tag)(_tag);
        }

        private void IhmTreeMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Le menu s'ouvre avant le clic sur le noeud : le noeud sous la souris est choisi d'abord
            TreeNode _node = IhmTree.GetNodeAt(IhmTree.PointToClient(Control.MousePosition));
            if (_node != null)
                IhmTree.SelectedNode = _node;
            MajMenuArbre();
            e.Cancel = true;
            foreach (ToolStripItem _item in IhmTreeMenu.Items)
                if (_item.Available)
                    e.Cancel = false;
        }

        /// <summary>
        /// Fait l'action d'une entrée sur l'élément choisi dans l'arbre, s'il est du type voulu.
        /// </summary>
        private void Agir<T>(Action<T> _action) where T : class
        {
            T _objet = IhmTree.SelectedNode == null ? null : IhmTree.SelectedNode.Tag as T;
            if (_objet != null)
            {
                helpForm.Hide();
                _action(_objet);
            }
        }

        /// <summary>
        /// Une entrée IhmMenu&lt;panneau&gt;&lt;action&gt;, de texte Menu.&lt;panneau&gt;.&lt;action&gt;.
        /// </summary>
        private void AjouterEntree(string _panneau, string _action, Predicate<object> _condition, EventHandler _click)
        {
            ToolStripMenuItem _item = new ToolStripMenuItem();
            _item.Name = "IhmMenu" + _panneau + _action;
            _item.Text = RM.GetString("Menu." + _panneau + "." + _action);
            _item.Tag = _condition;
            _item.Click += _click;
            IhmTreeMenu.Items.Add(_item);
        }
        #endregion

        #region Menus Fichier et Aide, minuterie
        private void IhmMenuEnregistrerClick(object sender, EventArgs e)
        {
            new MibXml(ihmParam.PathConfigName).WriteConfig();
        }

        private void IhmMenuAideClick(object sender, EventArgs e)
        {
            HideAllRightPanels();
            helpForm.ShowAide((string)((ToolStripItem)sender).Tag);
            helpForm.Show();
        }

        /// <summary>
        /// Chaque seconde : l'arbre si des drapeaux sont levés ou si les présences ont changé, le
        /// panneau montré, et la configuration si elle a changé (Config.SaveAuto).
        /// </summary>
        private void IhmTimerTick(object sender, EventArgs e)
        {
            if (Presence() != presenceAffichee)
                SoftPlug.TreeModif.NetPlugs = true;
            IhmChangeTree();
            stationForm.ShowStation();
            netPlugForm.ShowNetPlug();
            if (SoftPlug.ConfigModif && SoftPlug.Config.SaveAuto)
                new MibXml(ihmParam.PathConfigName).WriteConfig();
            AnnoncerMaj();
        }

        /// <summary>
        /// Dit une fois à l'utilisateur ce que la recherche des mises à jour a trouvé : le
        /// message, la version et l'adresse où la prendre.
        /// </summary>
        private void AnnoncerMaj()
        {
            if (majAnnoncee || (SoftPlugUpgrade.SoftPlugUpgrade.SoftPlugNewVersion == null && SoftPlugUpgrade.SoftPlugUpgrade.Firmware85MNewVersion == null))
                return;
            majAnnoncee = true;
            if (SoftPlugUpgrade.SoftPlugUpgrade.SoftPlugNewVersion != null)
                Message.Info("", SoftPlugUpgrade.SoftPlugUpgrade.SoftPlugMsg + " (" + SoftPlugUpgrade.SoftPlugUpgrade.SoftPlugNewVersion + ")", SoftPlugUpgrade.SoftPlugUpgrade.SoftPlugUrl);
            if (SoftPlugUpgrade.SoftPlugUpgrade.Firmware85MNewVersion != null)
                Message.Info("", SoftPlugUpgrade.SoftPlugUpgrade.Firmware85MMsg + " (" + SoftPlugUpgrade.SoftPlugUpgrade.Firmware85MNewVersion + ")", SoftPlugUpgrade.SoftPlugUpgrade.Firmware85MUrl);
        }

        private void MainFormResize(object sender, EventArgs e)
        {
            stationForm.FormResize(IhmRightPanel.ClientSize.Width, IhmRightPanel.ClientSize.Height);
            netPlugForm.FormResize(IhmRightPanel.ClientSize.Width, IhmRightPanel.ClientSize.Height);
            helpForm.FormResize(IhmRightPanel.ClientSize.Width, IhmRightPanel.ClientSize.Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                IhmTimer.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region Composants
        private void InitializeComponent()
        {
            SuspendLayout();
            // Menu principal
            IhmMenuEnregistrer = new ToolStripMenuItem();
            IhmMenuEnregistrer.Name = "IhmMenuEnregistrer";
            IhmMenuEnregistrer.Click += new EventHandler(IhmMenuEnregistrerClick);
            IhmMenuFichier = new ToolStripMenuItem();
            IhmMenuFichier.Name = "IhmMenuFichier";
            IhmMenuFichier.DropDownItems.Add(IhmMenuEnregistrer);
            IhmMenuAide = new ToolStripMenuItem();
            IhmMenuAide.Name = "IhmMenuAide";
            foreach (string _aide in aides)
            {
                ToolStripMenuItem _item = new ToolStripMenuItem();
                _item.Name = "IhmMenuAide" + _aide;
                _item.Tag = _aide;
                _item.Click += new EventHandler(IhmMenuAideClick);
                IhmMenuAide.DropDownItems.Add(_item);
            }
            IhmMenu = new MenuStrip();
            IhmMenu.Name = "IhmMenu";
            IhmMenu.Items.AddRange(new ToolStripItem[] { IhmMenuFichier, IhmMenuAide });

            // Menu contextuel de l'arbre : les entrées publiques de NetPlugForm et de StationForm
            IhmTreeMenu = new ContextMenuStrip();
            IhmTreeMenu.Name = "IhmTreeMenu";
            IhmTreeMenu.Opening += new System.ComponentModel.CancelEventHandler(IhmTreeMenuOpening);
            AjouterEntree("NetPlug", "Renommer", delegate(object _o) { return _o is NetPlug; }, delegate { Agir<NetPlug>(netPlugForm.RenommerClick); });
            AjouterEntree("NetPlug", "Modifier", delegate(object _o) { return _o is NetPlug; }, delegate { Agir<NetPlug>(netPlugForm.ModifierClick); });
            AjouterEntree("NetPlug", "Activer", delegate(object _o) { return _o is NetPlug; }, delegate { Agir<NetPlug>(netPlugForm.ActiverClick); });
            AjouterEntree("NetPlug", "Upgrader", delegate(object _o) { return _o is NetPlug && (((NetPlug)_o).NetPlugProtocol == HomePlugProtocol.HomePlug85M || ((NetPlug)_o).NetPlugProtocol == HomePlugProtocol.HomePlugAV); }, delegate { Agir<NetPlug>(netPlugForm.UpgraderClick); });
            AjouterEntree("NetPlug", "MasquerStations", delegate(object _o) { return _o is NetPlug; }, delegate { Agir<NetPlug>(netPlugForm.MasquerStationsClick); });
            AjouterEntree("NetPlug", "Couper", delegate(object _o) { return _o is NetPlug; }, delegate { Agir<NetPlug>(delegate(NetPlug _np) { netPlugCoupee = _np; }); });
            AjouterEntree("NetPlug", "Coller", delegate(object _o) { return _o is Segment && netPlugCoupee != null; }, delegate { Agir<Segment>(delegate(Segment _seg) { netPlugForm.CollerClick(netPlugCoupee, _seg); netPlugCoupee = null; }); });
            AjouterEntree("NetPlug", "Supprimer", delegate(object _o) { return _o is NetPlug; }, delegate { Agir<NetPlug>(netPlugForm.SupprimerClick); });
            AjouterEntree("NetPlug", "Nouvelle", delegate(object _o) { return _o is Segment; }, delegate { Agir<Segment>(netPlugForm.NouvelleNetPlugClick); });
            AjouterEntree("Station", "Renommer", delegate(object _o) { return _o is Station; }, delegate { Agir<Station>(stationForm.RenommerClick); });
            AjouterEntree("Station", "Modifier", delegate(object _o) { return _o is Station; }, delegate { Agir<Station>(stationForm.ModifierClick); });
            AjouterEntree("Station", "Couper", delegate(object _o) { return _o is Station; }, delegate { Agir<Station>(delegate(Station _s) { stationCoupee = _s; }); });
            AjouterEntree("Station", "Coller", delegate(object _o) { return _o is NetPlug && stationCoupee != null; }, delegate { Agir<NetPlug>(delegate(NetPlug _np) { stationForm.CollerClick(stationCoupee, _np); stationCoupee = null; }); });
            AjouterEntree("Station", "Supprimer", delegate(object _o) { return _o is Station; }, delegate { Agir<Station>(stationForm.SupprimerClick); });
            AjouterEntree("Station", "Nouvelle", delegate(object _o) { return _o is NetPlug; }, delegate { Agir<NetPlug>(stationForm.NouvelleStationClick); });
            AjouterEntree("Station", "Tester", delegate(object _o) { return _o is Station; }, delegate { Agir<Station>(stationForm.TesterClick); });
            AjouterEntree("Station", "Avance", delegate(object _o) { return _o is StationIpVideo || _o is StationIpWifi; }, delegate { Agir<Station>(stationForm.AvanceClick); });
            AjouterEntree("Station", "Manuel", delegate(object _o) { return _o is StationIp && ((Station)_o).StaHostname != null; }, delegate { Agir<Station>(stationForm.ManuelClick); });
            AjouterEntree("Station", "VideoVoir", delegate(object _o) { return _o is StationIpVideo && ((Station)_o).StaHostname != null; }, delegate { Agir<Station>(stationForm.VideoVoirClick); });

            // Arbre à gauche
            IhmTree = new TreeView();
            IhmTree.Name = "IhmTree";
            IhmTree.Dock = DockStyle.Left;
            IhmTree.Width = 240;
            IhmTree.HideSelection = false;
            IhmTree.ContextMenuStrip = IhmTreeMenu;
            IhmTree.AfterSelect += new TreeViewEventHandler(IhmTreeAfterSelect);
            IhmTree.NodeMouseClick += new TreeNodeMouseClickEventHandler(IhmTreeNodeMouseClick);

            // Panneaux à droite, sous leur titre commun
            IhmRightPanel = new Panel();
            IhmRightPanel.Name = "IhmRightPanel";
            IhmRightPanel.Dock = DockStyle.Fill;
            IhmRightPanelTitle = new Label();
            IhmRightPanelTitle.Name = "IhmRightPanelTitle";
            IhmRightPanelTitle.BackColor = Color.Transparent;
            IhmRightPanelTitle.Font = new Font("Arial", 12F, FontStyle.Bold);
            IhmRightPanelTitle.Location = new Point(10, 20);
            IhmRightPanelTitle.Size = new Size(600, 30);
            stationForm = new StationForm(this);
            stationForm.Location = new Point(0, 0);
            stationForm.Hide();
            netPlugForm = new NetPlugForm(this);
            netPlugForm.Location = new Point(0, 0);
            netPlugForm.Hide();
            helpForm = new HelpForm(this);
            helpForm.Location = new Point(0, 0);
            helpForm.Hide();
            IhmRightPanel.Controls.Add(IhmRightPanelTitle);
            IhmRightPanel.Controls.Add(stationForm);
            IhmRightPanel.Controls.Add(netPlugForm);
            IhmRightPanel.Controls.Add(helpForm);
            IhmRightPanelTitle.BringToFront();

            IhmTimer = new System.Windows.Forms.Timer();
            IhmTimer.Interval = 1000;
            IhmTimer.Tick += new EventHandler(IhmTimerTick);

            // Le dernier ajouté est placé le premier : menu en haut, arbre à gauche, panneaux
            Controls.Add(IhmRightPanel);
            Controls.Add(IhmTree);
            Controls.Add(IhmMenu);
            MainMenuStrip = IhmMenu;
            Name = "MainForm";
            ClientSize = new Size(240 + 620, 468 + IhmMenu.Height);
            MinimumSize = Size;
            Resize += new EventHandler(MainFormResize);
            ResumeLayout(false);
            PerformLayout();
            MainFormResize(this, EventArgs.Empty);
        }
        #endregion
    }
}
