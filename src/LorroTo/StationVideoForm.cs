/*
 * Shows or edits the IP and video settings of one StationIpVideo inside StationForm's panel. Every
 * field has a bold read-only value label and an editor placed at the same location, and ModeSaisie
 * decides which of the two is visible. StationVideoShow fills the labels, while
 * StationVideoModifierClick loads the editors from the station. ValiderModif checks the edited
 * addresses and reports the first problem through Message.Err. Modifier then writes the editors
 * back into the station and tells whether anything changed. Texts and colours are read through
 * stationForm.mainForm, so that form must be set up before SetLabels or any display method runs.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using SoftPlugMib;

namespace LorroTo
{
	// -------------------------------------------------------------------------------------
	// Classe StationVideoForm : adresse IP et réglages vidéo d'une caméra IP
	// -------------------------------------------------------------------------------------
	public class StationVideoForm : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ToolTip IhmStationVideoToolTip;
		private System.Windows.Forms.Label IhmStationVideoDhcpLabel;
		private System.Windows.Forms.Label IhmStationVideoDhcp;
		private System.Windows.Forms.RadioButton IhmStationVideoSansDhcp;
		private System.Windows.Forms.RadioButton IhmStationVideoAvecDhcp;
		private System.Windows.Forms.Label IhmStationVideoIpFixeLabel;
		private System.Windows.Forms.Label IhmStationVideoIpFixe;
		private System.Windows.Forms.TextBox IhmStationVideoIpFixeTextBox;
		private System.Windows.Forms.Label IhmStationVideoMaskLabel;
		private System.Windows.Forms.Label IhmStationVideoMask;
		private System.Windows.Forms.TextBox IhmStationVideoMaskTextBox;
		private System.Windows.Forms.Label IhmStationVideoGwLabel;
		private System.Windows.Forms.Label IhmStationVideoGw;
		private System.Windows.Forms.TextBox IhmStationVideoGwTextBox;
		private System.Windows.Forms.Label IhmStationVideoNameLabel;
		private System.Windows.Forms.Label IhmStationVideoName;
		private System.Windows.Forms.TextBox IhmStationVideoNameTextBox;
		private System.Windows.Forms.Label IhmStationVideoResolutionLabel;
		private System.Windows.Forms.Label IhmStationVideoResolution;
		private System.Windows.Forms.ListBox IhmStationVideoResolutionListBox;
		private System.Windows.Forms.Label IhmStationVideoRefreshLabel;
		private System.Windows.Forms.Label IhmStationVideoRefresh;
		private System.Windows.Forms.ListBox IhmStationVideoRefreshListBox;
		/// <summary>
		/// Gives access to mainForm for its resource manager (RM) and its text box colours; it is
		/// read by every method after the constructor.
		/// </summary>
		private StationForm stationForm;

		// ---------------------------------------------------------------------------------
		// Constructeur standard
		// ---------------------------------------------------------------------------------
		public StationVideoForm(StationForm _stationForm)
		{
			stationForm = _stationForm;
			InitializeComponent();
			// Must run after InitializeComponent, which creates the two list boxes. The items it
			// adds are what GetItem later searches.
			InitStationVideoListes();
		}

		/// <summary>
		/// Textes et bulles d'aide ; les libellés IP sont ceux de StationWifiForm.
		/// </summary>
		public void SetLabels()
		{
			MainForm _mainForm = stationForm.mainForm;
			IhmStationVideoDhcpLabel	.Text = _mainForm.RM.GetString("Station.Label.IpDhcp");
			IhmStationVideoSansDhcp		.Text = _mainForm.RM.GetString("Station.Label.IpSansDhcp");
			IhmStationVideoAvecDhcp		.Text = _mainForm.RM.GetString("Station.Label.IpAvecDhcp");
			IhmStationVideoIpFixeLabel	.Text = _mainForm.RM.GetString("Station.Label.IpFixe");
			IhmStationVideoMaskLabel	.Text = _mainForm.RM.GetString("Station.Label.IpMask");
			IhmStationVideoGwLabel		.Text = _mainForm.RM.GetString("Station.Label.IpGw");
			IhmStationVideoNameLabel	.Text = _mainForm.RM.GetString("Station.Label.VideoName");
			IhmStationVideoResolutionLabel	.Text = _mainForm.RM.GetString("Station.Label.VideoResolution");
			IhmStationVideoRefreshLabel	.Text = _mainForm.RM.GetString("Station.Label.VideoRefresh");

			IhmStationVideoToolTip		.SetToolTip(IhmStationVideoDhcpLabel, _mainForm.RM.GetString("Station.ToolTip.IpDhcp"));
			IhmStationVideoToolTip		.SetToolTip(IhmStationVideoIpFixeLabel, _mainForm.RM.GetString("Station.ToolTip.IpFixe"));
			IhmStationVideoToolTip		.SetToolTip(IhmStationVideoMaskLabel, _mainForm.RM.GetString("Station.ToolTip.IpMask"));
			IhmStationVideoToolTip		.SetToolTip(IhmStationVideoGwLabel, _mainForm.RM.GetString("Station.ToolTip.IpGw"));

			// Only the four text boxes take the main form's colours; the list boxes keep their
			// own.
			foreach (TextBox _textBox in new TextBox[] { IhmStationVideoIpFixeTextBox, IhmStationVideoMaskTextBox, IhmStationVideoGwTextBox, IhmStationVideoNameTextBox })
			{
				_textBox.ForeColor = _mainForm.TextBoxForeColor;
				_textBox.BackColor = _mainForm.TextBoxBackColor;
			}
		}

		/// <summary>
		/// Lecture seule : les valeurs dans des libellés.
		/// </summary>
		public void StationVideoShow(StationIpVideo _station)
		{
			// Hides the editors and shows the value labels before they are filled.
			ModeSaisie(false);
			// With DHCP the three address labels are blanked instead of showing the station's
			// stored addresses.
			if (_station.StaIpCfgDhcp)
			{
				IhmStationVideoDhcp	.Text = stationForm.mainForm.RM.GetString("Station.Label.IpAvecDhcp");
				IhmStationVideoIpFixe	.Text = "";
				IhmStationVideoMask	.Text = "";
				IhmStationVideoGw	.Text = "";
			}
			else
			{
				IhmStationVideoDhcp	.Text = stationForm.mainForm.RM.GetString("Station.Label.IpSansDhcp");
				// Convert.ToString gives the dotted text of the IPAddress, or an empty string when
				// the address is null.
				IhmStationVideoIpFixe	.Text = Convert.ToString(_station.StaIpCfgAddr);
				IhmStationVideoMask	.Text = Convert.ToString(_station.StaIpCfgMask);
				IhmStationVideoGw	.Text = Convert.ToString(_station.StaIpCfgDefaultGW);
			}
			// En grisé avec DHCP
			IhmStationVideoIpFixeLabel	.Enabled = !_station.StaIpCfgDhcp;
			IhmStationVideoMaskLabel	.Enabled = !_station.StaIpCfgDhcp;
			IhmStationVideoGwLabel		.Enabled = !_station.StaIpCfgDhcp;

			IhmStationVideoName		.Text = _station.StaVideoCfgName;
			// The station's resolution and refresh must be among the items added by
			// InitStationVideoListes. GetItem returns null for any other value, and reading .Text
			// from that null would throw.
			IhmStationVideoResolution	.Text = GetItem(IhmStationVideoResolutionListBox, _station.StaVideoCfgResolution).Text;
			IhmStationVideoRefresh		.Text = GetItem(IhmStationVideoRefreshListBox, _station.StaVideoCfgRefresh).Text;
		}

		/// <summary>
		/// Saisie : les éditeurs remplis depuis la station, qui n'est changée que par Modifier.
		/// </summary>
		public void StationVideoModifierClick(StationIpVideo _station)
		{
			ModeSaisie(true);
			// Checked d'abord : le changement de mode vide les adresses
			IhmStationVideoAvecDhcp	.Checked = _station.StaIpCfgDhcp;
			IhmStationVideoSansDhcp	.Checked = !_station.StaIpCfgDhcp;
			// Called directly because a radio button raises CheckedChanged only when its state
			// really changes. This call makes sure the address boxes are cleared and enabled to
			// match the mode, even when the radio was already in that state.
			IhmStationVideoSansDhcpCheckedChanged(this, EventArgs.Empty);
			if (!_station.StaIpCfgDhcp)
			{
				// Filled only after the handler has run, since the handler empties these boxes.
				IhmStationVideoIpFixeTextBox	.Text = Convert.ToString(_station.StaIpCfgAddr);
				IhmStationVideoMaskTextBox	.Text = Convert.ToString(_station.StaIpCfgMask);
				IhmStationVideoGwTextBox	.Text = Convert.ToString(_station.StaIpCfgDefaultGW);
			}
			IhmStationVideoNameTextBox		.Text = _station.StaVideoCfgName;
			// If the value is not found, SelectedItem becomes null and nothing is selected.
			// Modifier would then fail when it casts the selection.
			IhmStationVideoResolutionListBox	.SelectedItem = GetItem(IhmStationVideoResolutionListBox, _station.StaVideoCfgResolution);
			IhmStationVideoRefreshListBox		.SelectedItem = GetItem(IhmStationVideoRefreshListBox, _station.StaVideoCfgRefresh);
		}

		/// <summary>
		/// Montre les éditeurs en saisie, les libellés sinon.
		/// </summary>
		private void ModeSaisie(bool _saisie)
		{
			// The field title labels (the …Label controls) are left out of both lists, so they
			// stay visible in either mode.
			foreach (Control _c in new Control[] { IhmStationVideoAvecDhcp, IhmStationVideoSansDhcp, IhmStationVideoIpFixeTextBox, IhmStationVideoMaskTextBox,
				IhmStationVideoGwTextBox, IhmStationVideoNameTextBox, IhmStationVideoResolutionListBox, IhmStationVideoRefreshListBox })
				_c.Visible = _saisie;
			foreach (Control _c in new Control[] { IhmStationVideoDhcp, IhmStationVideoIpFixe, IhmStationVideoMask, IhmStationVideoGw,
				IhmStationVideoName, IhmStationVideoResolution, IhmStationVideoRefresh })
				_c.Visible = !_saisie;
		}

		/// <summary>
		/// Changer de mode vide les adresses ; avec DHCP elles sont grisées.
		/// </summary>
		private void IhmStationVideoSansDhcpCheckedChanged(object sender, EventArgs e)
		{
			// The handler is wired only to IhmStationVideoSansDhcp. Checking one radio unchecks
			// the other, so one event covers both, and the mode is read from AvecDhcp.
			bool _fixe = !IhmStationVideoAvecDhcp.Checked;
			foreach (Control _c in new Control[] { IhmStationVideoIpFixeTextBox, IhmStationVideoMaskTextBox, IhmStationVideoGwTextBox })
			{
				// Any mode change, DHCP or fixed, wipes the three addresses.
				_c.Text = "";
				_c.Enabled = _fixe;
			}
			IhmStationVideoIpFixeLabel	.Enabled = _fixe;
			IhmStationVideoMaskLabel	.Enabled = _fixe;
			IhmStationVideoGwLabel		.Enabled = _fixe;
		}

		/// <summary>
		/// Vérifie la saisie sans changer la station : en adresse fixe, aucun champ vide, puis
		/// chaque adresse lisible. Seule la première erreur est signalée.
		/// </summary>
		public Boolean ValiderModif(StationVideoForm _stationVideoForm, StationIpVideo _station)
		{
			// With DHCP nothing is checked: the name and the two lists are never validated.
			if (IhmStationVideoAvecDhcp.Checked)
				return true;
			TextBox[] _textBoxes = { IhmStationVideoIpFixeTextBox, IhmStationVideoMaskTextBox, IhmStationVideoGwTextBox };
			string[] _errVide = { "Station.Ip.Err001", "Station.Ip.Err002", "Station.Ip.Err003" };
			string[] _errIp = { "Station.Ip.Err004", "Station.Ip.Err005", "Station.Ip.Err006" };
			IPAddress _ip;
			// All empty checks run before any parse. Example: address "abc" with an empty gateway
			// reports Err003 (empty gateway), not Err004.
			for (int i = 0; i < _textBoxes.Length; i++)
			{
				if (_textBoxes[i].Text.Equals(""))
				{
					Message.Err(stationForm.mainForm.RM.GetString(_errVide[i]));
					return false;
				}
			}
			for (int i = 0; i < _textBoxes.Length; i++)
			{
				// IPAddress.TryParse only checks syntax. It also accepts IPv6 text and short
				// forms, such as "10" read as 0.0.0.10.
				if (!IPAddress.TryParse(_textBoxes[i].Text, out _ip))
				{
					Message.Err(stationForm.mainForm.RM.GetString(_errIp[i]));
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Ecrit la saisie dans la station ; vrai si une valeur a changé. Une adresse illisible
		/// laisse la station intacte et rend faux.
		/// </summary>
		public Boolean Modifier(StationVideoForm _stationVideoForm, StationIpVideo _station)
		{
			// With DHCP the && short-circuits, so the three addresses stay null. In fixed mode, a
			// failed parse returns before the station is touched.
			bool _dhcp = IhmStationVideoAvecDhcp.Checked;
			IPAddress _ipAddr = null, _ipMask = null, _ipGw = null;
			if (!_dhcp && !(IPAddress.TryParse(IhmStationVideoIpFixeTextBox.Text, out _ipAddr)
				&& IPAddress.TryParse(IhmStationVideoMaskTextBox.Text, out _ipMask)
				&& IPAddress.TryParse(IhmStationVideoGwTextBox.Text, out _ipGw)))
				return false;
			string _name = IhmStationVideoNameTextBox.Text;
			// Needs an item selected in each list box; the boxed enum stored in the item is cast
			// back to its type.
			StationIpVideoResolution _resolution = (StationIpVideoResolution)((StationVideoItem)IhmStationVideoResolutionListBox.SelectedItem).Value;
			StationIpVideoRefresh _refresh = (StationIpVideoRefresh)((StationVideoItem)IhmStationVideoRefreshListBox.SelectedItem).Value;

			// The static Equals treats two nulls as equal and compares IPAddress values. A null
			// station name counts as "". Example: a DHCP station with null addresses, kept in DHCP
			// with the same name and lists, gives false.
			Boolean _modif = _dhcp != _station.StaIpCfgDhcp
				|| !Equals(_ipAddr, _station.StaIpCfgAddr) || !Equals(_ipMask, _station.StaIpCfgMask) || !Equals(_ipGw, _station.StaIpCfgDefaultGW)
				|| !_name.Equals(_station.StaVideoCfgName ?? "")
				|| _resolution != _station.StaVideoCfgResolution || _refresh != _station.StaVideoCfgRefresh;

			// Avec DHCP les trois adresses sont nulles
			_station.StaIpCfgDhcp		= _dhcp;
			// Every field is written, even when _modif is false.
			_station.StaIpCfgAddr		= _ipAddr;
			_station.StaIpCfgMask		= _ipMask;
			_station.StaIpCfgDefaultGW	= _ipGw;
			_station.StaVideoCfgName	= _name;
			_station.StaVideoCfgResolution	= _resolution;
			_station.StaVideoCfgRefresh	= _refresh;
			return _modif;
		}

		/// <summary>
		/// Un élément de liste : une valeur d'énumération et son texte.
		/// </summary>
		public class StationVideoItem
		{
			/// <summary>
			/// Holds a boxed enum value; GetItem compares it with Equals, so it matches only the
			/// same enum type and value.
			/// </summary>
			object value;
			string text;

			public StationVideoItem(object _value, string _text)
			{
				value = _value;
				text = _text;
			}

			public string Text
			{
				get { return text; }
			}

			public object Value
			{
				get { return value; }
			}
		}

		private void InitStationVideoListes()
		{
			// DisplayMember makes each list show an item's Text property, not its ToString.
			IhmStationVideoResolutionListBox.DisplayMember = "Text";
			IhmStationVideoResolutionListBox.Items.Add(new StationVideoItem(StationIpVideoResolution._640X480, "640 x 480"));
			IhmStationVideoResolutionListBox.Items.Add(new StationVideoItem(StationIpVideoResolution._320X240, "320 x 240"));
			IhmStationVideoRefreshListBox.DisplayMember = "Text";
			IhmStationVideoRefreshListBox.Items.Add(new StationVideoItem(StationIpVideoRefresh._50HZ, "50 Hz"));
			IhmStationVideoRefreshListBox.Items.Add(new StationVideoItem(StationIpVideoRefresh._60HZ, "60 Hz"));
		}

		/// <summary>
		/// Linear search over the items. It returns the first item whose Value equals _value, or
		/// null when none does, including when _value is null.
		/// </summary>
		private static StationVideoItem GetItem(ListBox _listBox, object _value)
		{
			foreach (StationVideoItem _item in _listBox.Items)
			{
				if (_item.Value.Equals(_value))
					return _item;
			}
			return null;
		}

		// ---------------------------------------------------------------------------------
		// Avec 'Ressources internes
		// ---------------------------------------------------------------------------------
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// components owns the tooltip, so disposing it releases the tooltip as well.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Quatre lignes dans les 620 x 90 du panneau de StationForm : mode IP, adresses, nom,
		/// résolution et fréquence.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.IhmStationVideoToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.IhmStationVideoToolTip.AutoPopDelay = 30000;
			this.IhmStationVideoToolTip.InitialDelay = 500;
			this.IhmStationVideoToolTip.IsBalloon = true;
			this.IhmStationVideoToolTip.ReshowDelay = 100;
			this.IhmStationVideoToolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.SuspendLayout();

			this.IhmStationVideoDhcpLabel		= NewLabel("IhmStationVideoDhcpLabel", 0, 0, 150, false);
			this.IhmStationVideoDhcp		= NewLabel("IhmStationVideoDhcp", 152, 0, 300, true);
			this.IhmStationVideoSansDhcp		= NewRadioButton("IhmStationVideoSansDhcp", 152, 152);
			this.IhmStationVideoAvecDhcp		= NewRadioButton("IhmStationVideoAvecDhcp", 320, 224);
			this.IhmStationVideoSansDhcp.CheckedChanged += new System.EventHandler(this.IhmStationVideoSansDhcpCheckedChanged);

			this.IhmStationVideoIpFixeLabel		= NewLabel("IhmStationVideoIpFixeLabel", 0, 22, 150, false);
			this.IhmStationVideoIpFixe		= NewLabel("IhmStationVideoIpFixe", 152, 22, 96, true);
			this.IhmStationVideoIpFixeTextBox	= NewTextBox("IhmStationVideoIpFixeTextBox", 152, 22, 96, 15);
			this.IhmStationVideoMaskLabel		= NewLabel("IhmStationVideoMaskLabel", 248, 22, 70, false);
			this.IhmStationVideoMask		= NewLabel("IhmStationVideoMask", 315, 22, 96, true);
			this.IhmStationVideoMaskTextBox		= NewTextBox("IhmStationVideoMaskTextBox", 315, 22, 96, 15);
			this.IhmStationVideoGwLabel		= NewLabel("IhmStationVideoGwLabel", 410, 22, 72, false);
			this.IhmStationVideoGw			= NewLabel("IhmStationVideoGw", 490, 22, 96, true);
			this.IhmStationVideoGwTextBox		= NewTextBox("IhmStationVideoGwTextBox", 490, 22, 96, 15);

			this.IhmStationVideoNameLabel		= NewLabel("IhmStationVideoNameLabel", 0, 44, 150, false);
			this.IhmStationVideoName		= NewLabel("IhmStationVideoName", 152, 44, 440, true);
			this.IhmStationVideoNameTextBox		= NewTextBox("IhmStationVideoNameTextBox", 152, 44, 440, 32);

			this.IhmStationVideoResolutionLabel	= NewLabel("IhmStationVideoResolutionLabel", 0, 66, 150, false);
			this.IhmStationVideoResolution		= NewLabel("IhmStationVideoResolution", 152, 66, 96, true);
			this.IhmStationVideoResolutionListBox	= NewListBox("IhmStationVideoResolutionListBox", 152, 66);
			this.IhmStationVideoRefreshLabel	= NewLabel("IhmStationVideoRefreshLabel", 248, 66, 110, false);
			this.IhmStationVideoRefresh		= NewLabel("IhmStationVideoRefresh", 360, 66, 96, true);
			this.IhmStationVideoRefreshListBox	= NewListBox("IhmStationVideoRefreshListBox", 360, 66);

			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "StationVideoForm";
			this.Size = new System.Drawing.Size(620, 90);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		// Libellé : à droite pour un titre de champ, en gras à gauche pour une valeur
		private System.Windows.Forms.Label NewLabel(string _name, int _x, int _y, int _width, bool _valeur)
		{
			// Each label is added to Controls as soon as it is built; its height is always 18.
			System.Windows.Forms.Label _label = new System.Windows.Forms.Label();
			_label.Name = _name;
			_label.Location = new System.Drawing.Point(_x, _y);
			_label.Size = new System.Drawing.Size(_width, 18);
			// A value label is left-aligned and bold, while a field title is right-aligned next to
			// its editor.
			_label.TextAlign = _valeur ? System.Drawing.ContentAlignment.MiddleLeft : System.Drawing.ContentAlignment.MiddleRight;
			if (_valeur)
				_label.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Controls.Add(_label);
			return _label;
		}

		private System.Windows.Forms.TextBox NewTextBox(string _name, int _x, int _y, int _width, int _maxLength)
		{
			System.Windows.Forms.TextBox _textBox = new System.Windows.Forms.TextBox();
			_textBox.Name = _name;
			_textBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			_textBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			_textBox.Location = new System.Drawing.Point(_x, _y);
			_textBox.MaxLength = _maxLength;
			_textBox.Size = new System.Drawing.Size(_width, 22);
			this.Controls.Add(_textBox);
			_textBox.BringToFront();
			return _textBox;
		}

		/// <summary>
		/// All radio buttons go on the first row (y = 0), the DHCP line.
		/// </summary>
		private System.Windows.Forms.RadioButton NewRadioButton(string _name, int _x, int _width)
		{
			System.Windows.Forms.RadioButton _radio = new System.Windows.Forms.RadioButton();
			_radio.Name = _name;
			_radio.Location = new System.Drawing.Point(_x, 0);
			_radio.Size = new System.Drawing.Size(_width, 18);
			_radio.UseVisualStyleBackColor = true;
			this.Controls.Add(_radio);
			_radio.BringToFront();
			return _radio;
		}

		/// <summary>
		/// With IntegralHeight off and a height of 20 for 16-pixel items, the box shows about one
		/// row: mainly the selected value.
		/// </summary>
		private System.Windows.Forms.ListBox NewListBox(string _name, int _x, int _y)
		{
			System.Windows.Forms.ListBox _listBox = new System.Windows.Forms.ListBox();
			_listBox.Name = _name;
			_listBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			_listBox.IntegralHeight = false;
			_listBox.ItemHeight = 16;
			_listBox.Location = new System.Drawing.Point(_x, _y);
			_listBox.Size = new System.Drawing.Size(96, 20);
			this.Controls.Add(_listBox);
			_listBox.BringToFront();
			return _listBox;
		}
	}
}
