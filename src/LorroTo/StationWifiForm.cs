/*
 * A user control that shows and edits one station's IP and Wi-Fi settings, held in a
 * SoftPlugMib.StationIpWifi object: DHCP or fixed address, mask, gateway, channel, SSID and WEP
 * key. Each setting has a read-only label and an edit control at the same position.
 * StationWifiShow displays the labels and hides the edit controls. StationWifiModifierClick does
 * the reverse and loads the station's values into the text boxes, radio buttons and channel list.
 * ValiderModif checks the edited fields, and Modifier reads them again, writes them into the
 * station object and reports whether anything differed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LorroTo
{
	// -------------------------------------------------------------------------------------
	// Classe StationWifiForm 
	// -------------------------------------------------------------------------------------
	public class StationWifiForm : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ToolTip IhmStationWifiToolTip;
		private System.Windows.Forms.TextBox IhmStationWifiSsidTextBox;
		private System.Windows.Forms.TextBox IhmStationWifiWepTextBox;
		private System.Windows.Forms.Label IhmStationWifiWep;
		private System.Windows.Forms.Label IhmStationWifiWepLabel;
		private System.Windows.Forms.ListBox IhmStationWifiCanalListBox;
		private System.Windows.Forms.Label IhmStationWifiSsid;
		private System.Windows.Forms.Label IhmStationWifiCanal;
		private System.Windows.Forms.Label IhmStationWifiSsidLabel;
		private System.Windows.Forms.Label IhmStationWifiCanalLabel;
		private System.Windows.Forms.Label IhmStationWifiGw;
		private System.Windows.Forms.TextBox IhmStationWifiGwTextBox;
		private System.Windows.Forms.TextBox IhmStationWifiMaskTextBox;
		private System.Windows.Forms.TextBox IhmStationWifiIpFixeTextBox;
		private System.Windows.Forms.RadioButton IhmStationWifiAvecDhcp;
		private System.Windows.Forms.RadioButton IhmStationWifiSansDhcp;
		private System.Windows.Forms.Label IhmStationWifiGwLabel;
		private System.Windows.Forms.Label IhmStationWifiMask;
		private System.Windows.Forms.Label IhmStationWifiMaskLabel;
		private System.Windows.Forms.Label IhmStationWifiIpFixe;
		private System.Windows.Forms.Label IhmStationWifiIpFixeLabel;
		private System.Windows.Forms.Label IhmStationWifiDhcp;
		private System.Windows.Forms.Label IhmStationWifiDhcpLabel;
		/// <summary>
		/// Owning form, reached through its mainForm for the resource manager RM and the text box
		/// colours used by every method below.
		/// </summary>
		private StationForm stationForm;

		// ---------------------------------------------------------------------------------
		// Constructeur standard
		// ---------------------------------------------------------------------------------
		public StationWifiForm(StationForm _stationForm)
		{
			stationForm = _stationForm;
			// InitializeComponent must run first because InitStationWifiCanaux fills the list box
			// that it creates.
			InitializeComponent  ();
			InitStationWifiCanaux();
		}

		/// <summary>
		/// Replaces the designer's default captions with strings from the resource manager. It also
		/// sets tooltips on the four IP labels only, and applies the shared colours to the five
		/// text boxes. The constructor does not call it, so the owner must call it once mainForm
		/// and RM are usable.
		/// </summary>
		public void SetLabels()
		{
			IhmStationWifiDhcpLabel 	.Text = stationForm.mainForm.RM.GetString("Station.Label.IpDhcp"); 
			IhmStationWifiSansDhcp		.Text = stationForm.mainForm.RM.GetString("Station.Label.IpSansDhcp");
			IhmStationWifiAvecDhcp		.Text = stationForm.mainForm.RM.GetString("Station.Label.IpAvecDhcp");
			IhmStationWifiIpFixeLabel	.Text = stationForm.mainForm.RM.GetString("Station.Label.IpFixe");
			IhmStationWifiMaskLabel 	.Text = stationForm.mainForm.RM.GetString("Station.Label.IpMask");
			IhmStationWifiGwLabel   	.Text = stationForm.mainForm.RM.GetString("Station.Label.IpGw");
			IhmStationWifiCanalLabel	.Text = stationForm.mainForm.RM.GetString("Station.Label.WifiCanal");
			IhmStationWifiSsidLabel		.Text = stationForm.mainForm.RM.GetString("Station.Label.WifiSsid");
			IhmStationWifiWepLabel		.Text = stationForm.mainForm.RM.GetString("Station.Label.WifiWep");

			IhmStationWifiToolTip		.SetToolTip(IhmStationWifiDhcpLabel, stationForm.mainForm.RM.GetString("Station.ToolTip.IpDhcp")); 
			IhmStationWifiToolTip		.SetToolTip(IhmStationWifiIpFixeLabel, stationForm.mainForm.RM.GetString("Station.ToolTip.IpFixe")); 
			IhmStationWifiToolTip		.SetToolTip(IhmStationWifiMaskLabel,   stationForm.mainForm.RM.GetString("Station.ToolTip.IpMask")); 
			IhmStationWifiToolTip		.SetToolTip(IhmStationWifiGwLabel  ,   stationForm.mainForm.RM.GetString("Station.ToolTip.IpGw"));    

			IhmStationWifiGwTextBox		.ForeColor    = stationForm.mainForm.TextBoxForeColor; 
			IhmStationWifiGwTextBox		.BackColor    = stationForm.mainForm.TextBoxBackColor; 
			IhmStationWifiIpFixeTextBox	.ForeColor    = stationForm.mainForm.TextBoxForeColor; 
			IhmStationWifiIpFixeTextBox	.BackColor    = stationForm.mainForm.TextBoxBackColor; 
			IhmStationWifiMaskTextBox	.ForeColor    = stationForm.mainForm.TextBoxForeColor; 
			IhmStationWifiMaskTextBox	.BackColor    = stationForm.mainForm.TextBoxBackColor; 
			IhmStationWifiSsidTextBox	.ForeColor    = stationForm.mainForm.TextBoxForeColor; 
			IhmStationWifiSsidTextBox	.BackColor    = stationForm.mainForm.TextBoxBackColor; 
			IhmStationWifiWepTextBox	.ForeColor    = stationForm.mainForm.TextBoxForeColor; 
			IhmStationWifiWepTextBox	.BackColor    = stationForm.mainForm.TextBoxBackColor;  
		}

		/// <summary>
		/// Switches to read-only mode by showing the value labels and hiding the radio buttons,
		/// text boxes and channel list, then fills the labels from the station.
		/// </summary>
		public void StationWifiShow(SoftPlugMib.StationIpWifi _station)
		{
			IhmStationWifiAvecDhcp	.Hide();
			IhmStationWifiSansDhcp	.Hide();
			IhmStationWifiDhcp	.Show();
			IhmStationWifiIpFixe	.Show();
			IhmStationWifiMask	.Show();
			IhmStationWifiGw	.Show();
			IhmStationWifiIpFixeTextBox  .Hide();
			IhmStationWifiMaskTextBox    .Hide();
			IhmStationWifiGwTextBox	     .Hide();
			IhmStationWifiCanal	     .Show();
			IhmStationWifiCanalListBox   .Hide();
			IhmStationWifiSsid	     .Show();
			IhmStationWifiSsidTextBox    .Hide();
			IhmStationWifiWep	     .Show();
			IhmStationWifiWepTextBox     .Hide();
			
			// With DHCP the fixed address, mask and gateway are blanked and their captions greyed.
			// Otherwise the three stored addresses are printed with ToString.
			if (_station.StaIpCfgDhcp)
			{
				IhmStationWifiDhcp	.Text = stationForm.mainForm.RM.GetString("Station.Label.IpAvecDhcp");
				IhmStationWifiIpFixe	.Text = "";
				IhmStationWifiMask	.Text = "";
				IhmStationWifiGw	.Text = "";
				// En grisé
				IhmStationWifiIpFixeLabel.Enabled = false;
				IhmStationWifiMaskLabel	 .Enabled = false;
				IhmStationWifiGwLabel	 .Enabled = false;
			}
			else
			{
				IhmStationWifiDhcp	.Text = stationForm.mainForm.RM.GetString("Station.Label.IpSansDhcp");
				IhmStationWifiIpFixe	.Text = _station.StaIpCfgAddr.ToString();
				IhmStationWifiMask	.Text = _station.StaIpCfgMask.ToString();
				IhmStationWifiGw	.Text = _station.StaIpCfgDefaultGW.ToString();
				IhmStationWifiIpFixeLabel.Enabled = true;
				IhmStationWifiMaskLabel	 .Enabled = true;
				IhmStationWifiGwLabel	 .Enabled = true;
			}

			// Shows the channel's list text, or "?" when the station's channel matches none of the
			// thirteen list items.
			IhmStationWifiCanal 	.Text = GetStationWifiCanal(_station.StaWifiCfgCanal);
			IhmStationWifiWep   	.Text = _station.StaWifiCfgWep;
			IhmStationWifiSsid  	.Text = _station.StaWifiCfgSsid;
		}

		/// <summary>
		/// Switches to edit mode, the mirror image of StationWifiShow, and preloads every edit
		/// control from the station so the user starts from the stored values.
		/// </summary>
		public void StationWifiModifierClick(SoftPlugMib.StationIpWifi _station)
		{
			IhmStationWifiAvecDhcp	    .Show();
			IhmStationWifiSansDhcp	    .Show();
			IhmStationWifiDhcp	    .Hide();
			IhmStationWifiIpFixe	    .Hide();
			IhmStationWifiMask	    .Hide();
			IhmStationWifiGw	    .Hide();
			IhmStationWifiIpFixeTextBox .Show();
			IhmStationWifiMaskTextBox   .Show();
			IhmStationWifiGwTextBox	    .Show();
			IhmStationWifiCanal	    .Hide();
			IhmStationWifiCanalListBox  .Show();
			IhmStationWifiSsid	    .Hide();
			IhmStationWifiSsidTextBox   .Show();
			IhmStationWifiWep	    .Hide();
			IhmStationWifiWepTextBox    .Show();

			if (_station.StaIpCfgDhcp)
			{
				// Changing these radio buttons can raise IhmStationWifiSansDhcpCheckedChanged,
				// which empties the three address boxes. The boxes are therefore filled only after
				// Checked is set, so the loaded values survive.
				IhmStationWifiAvecDhcp	    .Checked = true;
				IhmStationWifiSansDhcp	    .Checked = false;
				IhmStationWifiIpFixeTextBox .Text = "";
				IhmStationWifiMaskTextBox   .Text = "";
				IhmStationWifiGwTextBox     .Text = "";
				// En grisé
				IhmStationWifiIpFixeTextBox .Enabled = false;
				IhmStationWifiMaskTextBox   .Enabled = false;
				IhmStationWifiGwTextBox     .Enabled = false;
				IhmStationWifiIpFixeLabel   .Enabled = false;
				IhmStationWifiMaskLabel	    .Enabled = false;
				IhmStationWifiGwLabel	    .Enabled = false;
			}
			else
			{
				IhmStationWifiAvecDhcp	    .Checked = false;
				IhmStationWifiSansDhcp	    .Checked = true;
				IhmStationWifiIpFixeTextBox .Text = _station.StaIpCfgAddr.ToString();
				IhmStationWifiMaskTextBox   .Text = _station.StaIpCfgMask.ToString();
				IhmStationWifiGwTextBox     .Text = _station.StaIpCfgDefaultGW.ToString();
				IhmStationWifiIpFixeLabel   .Enabled = true;
				IhmStationWifiMaskLabel	    .Enabled = true;
				IhmStationWifiGwLabel	    .Enabled = true;
			}

			// Leaves the list selection unchanged when the station's channel is not one of the
			// items.
			SelectStationWifiCanal(_station.StaWifiCfgCanal);
			IhmStationWifiWepTextBox   .Text    = _station.StaWifiCfgWep;
			IhmStationWifiSsidTextBox  .Text    = _station.StaWifiCfgSsid;
		}

		/// <summary>
		/// Wired only to the fixed-address button's CheckedChanged, but it tests the DHCP button,
		/// which is already updated when the event fires. Both branches empty the three boxes, so
		/// any switch between modes discards typed addresses. Only the enabled state differs:
		/// greyed with DHCP, editable without.
		/// </summary>
		private void IhmStationWifiSansDhcpCheckedChanged(object sender, EventArgs e)
		{
			if (IhmStationWifiAvecDhcp.Checked)
			{
				IhmStationWifiIpFixeTextBox  .Text    = "";
				IhmStationWifiMaskTextBox    .Text    = "";
				IhmStationWifiGwTextBox      .Text    = "";
				// En grisé
				IhmStationWifiIpFixeTextBox  .Enabled = false;
				IhmStationWifiMaskTextBox    .Enabled = false;
				IhmStationWifiGwTextBox      .Enabled = false;
				IhmStationWifiIpFixeLabel    .Enabled = false;
				IhmStationWifiMaskLabel	     .Enabled = false;
				IhmStationWifiGwLabel	     .Enabled = false;
			}
			else
			{
				IhmStationWifiIpFixeTextBox  .Text    = "";
				IhmStationWifiMaskTextBox    .Text    = "";
				IhmStationWifiGwTextBox      .Text    = "";
				IhmStationWifiIpFixeLabel.Enabled = true;
				IhmStationWifiMaskLabel  .Enabled = true;
				IhmStationWifiGwLabel	 .Enabled = true;
				IhmStationWifiIpFixeTextBox  .Enabled = true;
				IhmStationWifiMaskTextBox    .Enabled = true;
				IhmStationWifiGwTextBox      .Enabled = true;
			}
		}

		/// <summary>
		/// Returns true at once when DHCP is chosen. Otherwise it checks the address, then the
		/// mask, then the gateway: first for an empty box, then for IPAddress.Parse success. The
		/// first failure shows its own resource message through Message.Err and returns false. For
		/// example, an empty mask stops at Err002 before any parsing, while "192.168.1.x" in the
		/// address box stops at Err004.
		/// </summary>
		public Boolean ValiderModif(StationWifiForm _stationWifiForm, SoftPlugMib.StationIpWifi _station)
		{
			if (IhmStationWifiAvecDhcp.Checked)
			{
			}
			else
			{
				if (IhmStationWifiIpFixeTextBox.Text.Equals(""))
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err001"));
					return false;
				}
				if (IhmStationWifiMaskTextBox.Text.Equals(""))
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err002"));
					return false;
				}
				if (IhmStationWifiGwTextBox.Text.Equals(""))
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err003"));
					return false;
				}
				// The parsed value is discarded; only whether Parse throws matters here.
				try
				{
					System.Net.IPAddress val = System.Net.IPAddress.Parse(IhmStationWifiIpFixeTextBox.Text);;
				}
				catch
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err004"));
					return false;
				}
				try
				{
					System.Net.IPAddress val = System.Net.IPAddress.Parse(IhmStationWifiMaskTextBox.Text);;
				}
				catch
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err005"));
					return false;
				}
				try
				{
					System.Net.IPAddress val = System.Net.IPAddress.Parse(IhmStationWifiGwTextBox.Text);;
				}
				catch
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err006"));
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies the edited values into the station and returns true if any of them differed from
		/// what it held. The station is written even when nothing changed. A failed check returns
		/// false before any field of the station is written.
		/// </summary>
		public Boolean Modifier(StationWifiForm _stationWifiForm, SoftPlugMib.StationIpWifi _station)
		{
			System.Net.IPAddress ipAddr = null;
			System.Net.IPAddress ipMask = null;
			System.Net.IPAddress ipGw   = null;
			Boolean modif = false;

			// Needs a selected channel item; StationWifiModifierClick provides one when the
			// station's channel is in the list.
			SoftPlugMib.StationIpWifiCanal canal = ((StationWifiCanalItem)IhmStationWifiCanalListBox.SelectedItem).Value;
			String ssid = IhmStationWifiSsidTextBox.Text;
			String wep  = IhmStationWifiWepTextBox.Text;

			// Switching between DHCP and a fixed address counts as a change on its own.
			if (IhmStationWifiAvecDhcp.Checked)
			{
				if (!_station.StaIpCfgDhcp)
				{
					modif = true;
				}
			}
			else
			{
				if (_station.StaIpCfgDhcp)
				{
					modif = true;
				}
				
				// Repeats the checks of ValiderModif, but keeps the parsed addresses for storing
				// and comparison.
				if (IhmStationWifiIpFixeTextBox.Text.Equals(""))
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err001"));
					return false;
				}
				if (IhmStationWifiMaskTextBox.Text.Equals(""))
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err002"));
					return false;
				}
				if (IhmStationWifiGwTextBox.Text.Equals(""))
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err003"));
					return false;
				}
				try
				{
					ipAddr = System.Net.IPAddress.Parse(IhmStationWifiIpFixeTextBox.Text);
				}
				catch
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err004"));
					return false;
				}
				try
				{
					ipMask = System.Net.IPAddress.Parse(IhmStationWifiMaskTextBox.Text);
				}
				catch
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err005"));
					return false;
				}
				try
				{
					ipGw = System.Net.IPAddress.Parse(IhmStationWifiGwTextBox.Text);
				}
				catch
				{
					Message.Err(stationForm.mainForm.RM.GetString("Station.Ip.Err006"));
					return false;
				}
				// A stored address that is null counts as a change, as does any address that
				// differs from the parsed one.
				if (_station.StaIpCfgAddr == null || !_station.StaIpCfgAddr.Equals(ipAddr))   { modif = true; }
				if (_station.StaIpCfgMask == null || !_station.StaIpCfgMask.Equals(ipMask))   { modif = true; }
				if (_station.StaIpCfgDefaultGW == null || !_station.StaIpCfgDefaultGW.Equals(ipGw))   { modif = true; }
			}

			// WEP and SSID are compared only when the stored value is not null. For example, a
			// null stored SSID and a typed "abc" leave modif unchanged here, although the SSID is
			// still overwritten below.
			if (_station.StaWifiCfgWep        != null && !_station.StaWifiCfgWep.Equals(wep)	 ) { modif = true; }
			if (_station.StaWifiCfgSsid       != null && !_station.StaWifiCfgSsid.Equals(ssid)	 ) { modif = true; }
			if (_station.StaWifiCfgCanal != canal)							   { modif = true; }

			// With DHCP the three stored addresses are cleared to null. Otherwise they take the
			// values parsed above, which are non-null because every parse succeeded.
			if (IhmStationWifiAvecDhcp.Checked)
			{
				// INIT IP --------------
				_station.StaIpCfgDhcp 		= true;
				_station.StaIpCfgAddr 		= null;
				_station.StaIpCfgMask 		= null;
				_station.StaIpCfgDefaultGW 	= null;
			}
			else
			{
				// INIT IP --------------
				_station.StaIpCfgDhcp 		= false;
				_station.StaIpCfgAddr 		= ipAddr;
				_station.StaIpCfgMask 		= ipMask;
				_station.StaIpCfgDefaultGW 	= ipGw;
			}

			// MODIFIER SSID ----------------
			_station.StaWifiCfgSsid		= ssid;

			// WEP --------------------------------
			_station.StaWifiCfgWep		= wep;

			// MODIFIER CANAL----------------
			_station.StaWifiCfgCanal	= canal;

			// True means at least one compared field differed; the caller decides what to do with
			// it.
			return modif;
		}

		/// <summary>
		/// List box item pairing a channel value with the text shown for it. The list box displays
		/// the text, and GetStationWifiCanal and SelectStationWifiCanal search by the value.
		/// </summary>
		public class StationWifiCanalItem
		{
			string canalText;
			SoftPlugMib.StationIpWifiCanal canal;

			public StationWifiCanalItem(SoftPlugMib.StationIpWifiCanal _canal, string _texte)
			{
				canal    = _canal;
				canalText =  _texte;
			}

			/// <summary>
			/// Named by the list box's DisplayMember and returned by GetStationWifiCanal for the
			/// read-only label.
			/// </summary>
			public string Text
			{
				get { return canalText; }
			}

			public SoftPlugMib.StationIpWifiCanal Value
			{
				get { return canal; }
			}
		}

		/// <summary>
		/// Rebuilds the channel list with thirteen items. With Sorted set, items are ordered by
		/// their displayed string rather than by channel number, so "Canal 10" to "Canal 13" come
		/// before "Canal 2".
		/// </summary>
		private void InitStationWifiCanaux()
		{
			IhmStationWifiCanalListBox.Items.Clear() ;
			IhmStationWifiCanalListBox.Sorted = true ;
			IhmStationWifiCanalListBox.DisplayMember = "text" ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._1,  "Canal 1") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._2,  "Canal 2") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._3,  "Canal 3") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._4,  "Canal 4") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._5,  "Canal 5") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._6,  "Canal 6") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._7,  "Canal 7") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._8,  "Canal 8") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._9,  "Canal 9") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._10,   "Canal 10") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._11,   "Canal 11") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._12,   "Canal 12") ) ;
			IhmStationWifiCanalListBox.Items.Add ( new StationWifiCanalItem (SoftPlugMib.StationIpWifiCanal._13,   "Canal 13") ) ;
		}

		/// <summary>
		/// Selects the first item whose value equals the channel and stops there. If nothing
		/// matches, the previous selection stays.
		/// </summary>
		private void SelectStationWifiCanal(SoftPlugMib.StationIpWifiCanal _canal)
		{
			foreach( StationWifiCanalItem item in IhmStationWifiCanalListBox.Items)
			{
				if (item.Value == _canal)
				{
					IhmStationWifiCanalListBox.SelectedItem = item;
					break;
				}
			}
		}

		/// <summary>
		/// Linear search over the list items. The "?" fallback keeps the read-only label filled for
		/// a channel outside the list.
		/// </summary>
		private String GetStationWifiCanal(SoftPlugMib.StationIpWifiCanal _canal)
		{
			foreach( StationWifiCanalItem item in IhmStationWifiCanalListBox.Items)
			{
				if (item.Value == _canal)
				{
					return item.Text;
				}
			}
			return "?";
		}

		// ---------------------------------------------------------------------------------
		// Avec 'Ressources internes
		// ---------------------------------------------------------------------------------
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// components owns the tooltip created in InitializeComponent, so disposing it releases the
		/// tooltip too.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
				  components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.IhmStationWifiDhcpLabel = new System.Windows.Forms.Label();
			this.IhmStationWifiDhcp = new System.Windows.Forms.Label();
			this.IhmStationWifiIpFixeLabel = new System.Windows.Forms.Label();
			this.IhmStationWifiIpFixe = new System.Windows.Forms.Label();
			this.IhmStationWifiMaskLabel = new System.Windows.Forms.Label();
			this.IhmStationWifiMask = new System.Windows.Forms.Label();
			this.IhmStationWifiGwLabel = new System.Windows.Forms.Label();
			this.IhmStationWifiGw = new System.Windows.Forms.Label();
			this.IhmStationWifiSansDhcp = new System.Windows.Forms.RadioButton();
			this.IhmStationWifiAvecDhcp = new System.Windows.Forms.RadioButton();
			this.IhmStationWifiIpFixeTextBox = new System.Windows.Forms.TextBox();
			this.IhmStationWifiMaskTextBox = new System.Windows.Forms.TextBox();
			this.IhmStationWifiGwTextBox = new System.Windows.Forms.TextBox();
			this.IhmStationWifiCanalLabel = new System.Windows.Forms.Label();
			this.IhmStationWifiSsidTextBox = new System.Windows.Forms.TextBox();
			this.IhmStationWifiSsidLabel = new System.Windows.Forms.Label();
			this.IhmStationWifiCanal = new System.Windows.Forms.Label();
			this.IhmStationWifiSsid = new System.Windows.Forms.Label();
			this.IhmStationWifiCanalListBox = new System.Windows.Forms.ListBox();
			this.IhmStationWifiWepLabel = new System.Windows.Forms.Label();
			this.IhmStationWifiWep = new System.Windows.Forms.Label();
			this.IhmStationWifiWepTextBox = new System.Windows.Forms.TextBox();
			this.IhmStationWifiToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// IhmStationWifiDhcpLabel
			// 
			this.IhmStationWifiDhcpLabel.Location = new System.Drawing.Point(0, 0);
			this.IhmStationWifiDhcpLabel.Name = "IhmStationWifiDhcpLabel";
			this.IhmStationWifiDhcpLabel.Size = new System.Drawing.Size(150, 18);
			this.IhmStationWifiDhcpLabel.TabIndex = 0;
			this.IhmStationWifiDhcpLabel.Text = "Configuration réseau :";
			this.IhmStationWifiDhcpLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// IhmStationWifiDhcp
			// 
			this.IhmStationWifiDhcp.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiDhcp.Location = new System.Drawing.Point(152, 0);
			this.IhmStationWifiDhcp.Name = "IhmStationWifiDhcp";
			this.IhmStationWifiDhcp.Size = new System.Drawing.Size(300, 18);
			this.IhmStationWifiDhcp.TabIndex = 1;
			// 
			// IhmStationWifiIpFixeLabel
			// 
			this.IhmStationWifiIpFixeLabel.Location = new System.Drawing.Point(0, 22);
			this.IhmStationWifiIpFixeLabel.Name = "IhmStationWifiIpFixeLabel";
			this.IhmStationWifiIpFixeLabel.Size = new System.Drawing.Size(150, 18);
			this.IhmStationWifiIpFixeLabel.TabIndex = 2;
			this.IhmStationWifiIpFixeLabel.Text = "Adresse IP fixe :";
			this.IhmStationWifiIpFixeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// IhmStationWifiIpFixe
			// 
			this.IhmStationWifiIpFixe.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiIpFixe.Location = new System.Drawing.Point(152, 20);
			this.IhmStationWifiIpFixe.Name = "IhmStationWifiIpFixe";
			this.IhmStationWifiIpFixe.Size = new System.Drawing.Size(96, 18);
			this.IhmStationWifiIpFixe.TabIndex = 3;
			this.IhmStationWifiIpFixe.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// IhmStationWifiMaskLabel
			// 
			this.IhmStationWifiMaskLabel.Location = new System.Drawing.Point(248, 22);
			this.IhmStationWifiMaskLabel.Margin = new System.Windows.Forms.Padding(0);
			this.IhmStationWifiMaskLabel.Name = "IhmStationWifiMaskLabel";
			this.IhmStationWifiMaskLabel.Size = new System.Drawing.Size(70, 18);
			this.IhmStationWifiMaskLabel.TabIndex = 4;
			this.IhmStationWifiMaskLabel.Text = "Masque :";
			this.IhmStationWifiMaskLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// IhmStationWifiMask
			// 
			this.IhmStationWifiMask.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiMask.Location = new System.Drawing.Point(315, 22);
			this.IhmStationWifiMask.Name = "IhmStationWifiMask";
			this.IhmStationWifiMask.Size = new System.Drawing.Size(96, 18);
			this.IhmStationWifiMask.TabIndex = 5;
			this.IhmStationWifiMask.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// IhmStationWifiGwLabel
			// 
			this.IhmStationWifiGwLabel.Location = new System.Drawing.Point(410, 22);
			this.IhmStationWifiGwLabel.Name = "IhmStationWifiGwLabel";
			this.IhmStationWifiGwLabel.Size = new System.Drawing.Size(72, 18);
			this.IhmStationWifiGwLabel.TabIndex = 6;
			this.IhmStationWifiGwLabel.Text = "Passerelle :";
			this.IhmStationWifiGwLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// IhmStationWifiGw
			// 
			this.IhmStationWifiGw.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiGw.Location = new System.Drawing.Point(490, 20);
			this.IhmStationWifiGw.Name = "IhmStationWifiGw";
			this.IhmStationWifiGw.Size = new System.Drawing.Size(96, 18);
			this.IhmStationWifiGw.TabIndex = 7;
			this.IhmStationWifiGw.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// IhmStationWifiSansDhcp
			// 
			this.IhmStationWifiSansDhcp.Location = new System.Drawing.Point(152, 0);
			this.IhmStationWifiSansDhcp.Name = "IhmStationWifiSansDhcp";
			this.IhmStationWifiSansDhcp.Size = new System.Drawing.Size(152, 18);
			this.IhmStationWifiSansDhcp.TabIndex = 14;
			this.IhmStationWifiSansDhcp.TabStop = true;
			this.IhmStationWifiSansDhcp.Text = "Adresse IP fixe";
			this.IhmStationWifiSansDhcp.UseVisualStyleBackColor = true;
			this.IhmStationWifiSansDhcp.CheckedChanged += new System.EventHandler(this.IhmStationWifiSansDhcpCheckedChanged);
			// 
			// IhmStationWifiAvecDhcp
			// 
			this.IhmStationWifiAvecDhcp.Location = new System.Drawing.Point(320, 0);
			this.IhmStationWifiAvecDhcp.Name = "IhmStationWifiAvecDhcp";
			this.IhmStationWifiAvecDhcp.Size = new System.Drawing.Size(224, 18);
			this.IhmStationWifiAvecDhcp.TabIndex = 15;
			this.IhmStationWifiAvecDhcp.TabStop = true;
			this.IhmStationWifiAvecDhcp.Text = "Adresse IP automatique (DHCP)";
			this.IhmStationWifiAvecDhcp.UseVisualStyleBackColor = true;
			// 
			// IhmStationWifiIpFixeTextBox
			// 
			this.IhmStationWifiIpFixeTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.IhmStationWifiIpFixeTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiIpFixeTextBox.Location = new System.Drawing.Point(152, 22);
			this.IhmStationWifiIpFixeTextBox.MaxLength = 15;
			this.IhmStationWifiIpFixeTextBox.Name = "IhmStationWifiIpFixeTextBox";
			this.IhmStationWifiIpFixeTextBox.Size = new System.Drawing.Size(96, 22);
			this.IhmStationWifiIpFixeTextBox.TabIndex = 16;
			// 
			// IhmStationWifiMaskTextBox
			// 
			this.IhmStationWifiMaskTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.IhmStationWifiMaskTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiMaskTextBox.Location = new System.Drawing.Point(315, 22);
			this.IhmStationWifiMaskTextBox.MaxLength = 15;
			this.IhmStationWifiMaskTextBox.Name = "IhmStationWifiMaskTextBox";
			this.IhmStationWifiMaskTextBox.Size = new System.Drawing.Size(96, 22);
			this.IhmStationWifiMaskTextBox.TabIndex = 17;
			// 
			// IhmStationWifiGwTextBox
			// 
			this.IhmStationWifiGwTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.IhmStationWifiGwTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiGwTextBox.Location = new System.Drawing.Point(490, 22);
			this.IhmStationWifiGwTextBox.MaxLength = 15;
			this.IhmStationWifiGwTextBox.Name = "IhmStationWifiGwTextBox";
			this.IhmStationWifiGwTextBox.Size = new System.Drawing.Size(96, 22);
			this.IhmStationWifiGwTextBox.TabIndex = 18;
			// 
			// IhmStationWifiCanalLabel
			// 
			this.IhmStationWifiCanalLabel.Location = new System.Drawing.Point(0, 44);
			this.IhmStationWifiCanalLabel.Name = "IhmStationWifiCanalLabel";
			this.IhmStationWifiCanalLabel.Size = new System.Drawing.Size(150, 18);
			this.IhmStationWifiCanalLabel.TabIndex = 19;
			this.IhmStationWifiCanalLabel.Text = "Canal Wifi :";
			this.IhmStationWifiCanalLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// IhmStationWifiSsidTextBox
			// 
			this.IhmStationWifiSsidTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.IhmStationWifiSsidTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiSsidTextBox.Location = new System.Drawing.Point(328, 44);
			this.IhmStationWifiSsidTextBox.MaxLength = 32;
			this.IhmStationWifiSsidTextBox.Name = "IhmStationWifiSsidTextBox";
			this.IhmStationWifiSsidTextBox.Size = new System.Drawing.Size(264, 22);
			this.IhmStationWifiSsidTextBox.TabIndex = 20;
			// 
			// IhmStationWifiSsidLabel
			// 
			this.IhmStationWifiSsidLabel.Location = new System.Drawing.Point(248, 44);
			this.IhmStationWifiSsidLabel.Margin = new System.Windows.Forms.Padding(0);
			this.IhmStationWifiSsidLabel.Name = "IhmStationWifiSsidLabel";
			this.IhmStationWifiSsidLabel.Size = new System.Drawing.Size(70, 18);
			this.IhmStationWifiSsidLabel.TabIndex = 21;
			this.IhmStationWifiSsidLabel.Text = "SSID :";
			this.IhmStationWifiSsidLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// IhmStationWifiCanal
			// 
			this.IhmStationWifiCanal.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiCanal.Location = new System.Drawing.Point(152, 44);
			this.IhmStationWifiCanal.Name = "IhmStationWifiCanal";
			this.IhmStationWifiCanal.Size = new System.Drawing.Size(80, 18);
			this.IhmStationWifiCanal.TabIndex = 22;
			// 
			// IhmStationWifiSsid
			// 
			this.IhmStationWifiSsid.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiSsid.Location = new System.Drawing.Point(320, 44);
			this.IhmStationWifiSsid.Name = "IhmStationWifiSsid";
			this.IhmStationWifiSsid.Size = new System.Drawing.Size(272, 18);
			this.IhmStationWifiSsid.TabIndex = 23;
			// 
			// IhmStationWifiCanalListBox
			// 
			this.IhmStationWifiCanalListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.IhmStationWifiCanalListBox.FormattingEnabled = true;
			this.IhmStationWifiCanalListBox.IntegralHeight = false;
			this.IhmStationWifiCanalListBox.ItemHeight = 16;
			this.IhmStationWifiCanalListBox.Location = new System.Drawing.Point(152, 44);
			this.IhmStationWifiCanalListBox.Name = "IhmStationWifiCanalListBox";
			this.IhmStationWifiCanalListBox.Size = new System.Drawing.Size(80, 20);
			this.IhmStationWifiCanalListBox.TabIndex = 24;
			// 
			// IhmStationWifiWepLabel
			// 
			this.IhmStationWifiWepLabel.Location = new System.Drawing.Point(0, 66);
			this.IhmStationWifiWepLabel.Name = "IhmStationWifiWepLabel";
			this.IhmStationWifiWepLabel.Size = new System.Drawing.Size(150, 18);
			this.IhmStationWifiWepLabel.TabIndex = 25;
			this.IhmStationWifiWepLabel.Text = "Clé WEP (Ascii) :";
			this.IhmStationWifiWepLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// IhmStationWifiWep
			// 
			this.IhmStationWifiWep.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiWep.Location = new System.Drawing.Point(152, 66);
			this.IhmStationWifiWep.Name = "IhmStationWifiWep";
			this.IhmStationWifiWep.Size = new System.Drawing.Size(440, 18);
			this.IhmStationWifiWep.TabIndex = 26;
			// 
			// IhmStationWifiWepTextBox
			// 
			this.IhmStationWifiWepTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.IhmStationWifiWepTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmStationWifiWepTextBox.Location = new System.Drawing.Point(152, 66);
			this.IhmStationWifiWepTextBox.MaxLength = 15;
			this.IhmStationWifiWepTextBox.Name = "IhmStationWifiWepTextBox";
			this.IhmStationWifiWepTextBox.Size = new System.Drawing.Size(440, 22);
			this.IhmStationWifiWepTextBox.TabIndex = 27;
			// 
			// IhmStationWifiToolTip
			// 
			this.IhmStationWifiToolTip.AutoPopDelay = 30000;
			this.IhmStationWifiToolTip.InitialDelay = 500;
			this.IhmStationWifiToolTip.IsBalloon = true;
			this.IhmStationWifiToolTip.ReshowDelay = 100;
			this.IhmStationWifiToolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			// 
			// StationWifiForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.IhmStationWifiWepTextBox);
			this.Controls.Add(this.IhmStationWifiWep);
			this.Controls.Add(this.IhmStationWifiWepLabel);
			this.Controls.Add(this.IhmStationWifiCanalListBox);
			this.Controls.Add(this.IhmStationWifiSsid);
			this.Controls.Add(this.IhmStationWifiCanal);
			this.Controls.Add(this.IhmStationWifiSsidLabel);
			this.Controls.Add(this.IhmStationWifiSsidTextBox);
			this.Controls.Add(this.IhmStationWifiCanalLabel);
			this.Controls.Add(this.IhmStationWifiGwTextBox);
			this.Controls.Add(this.IhmStationWifiMaskTextBox);
			this.Controls.Add(this.IhmStationWifiIpFixeTextBox);
			this.Controls.Add(this.IhmStationWifiAvecDhcp);
			this.Controls.Add(this.IhmStationWifiSansDhcp);
			this.Controls.Add(this.IhmStationWifiGw);
			this.Controls.Add(this.IhmStationWifiGwLabel);
			this.Controls.Add(this.IhmStationWifiMask);
			this.Controls.Add(this.IhmStationWifiMaskLabel);
			this.Controls.Add(this.IhmStationWifiIpFixe);
			this.Controls.Add(this.IhmStationWifiIpFixeLabel);
			this.Controls.Add(this.IhmStationWifiDhcp);
			this.Controls.Add(this.IhmStationWifiDhcpLabel);
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "StationWifiForm";
			this.Size = new System.Drawing.Size(620, 185);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
