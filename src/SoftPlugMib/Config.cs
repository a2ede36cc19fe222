/*
 * Holds the application's user settings as plain fields behind get/set properties. The constructor
 * supplies the defaults, and the setters store any value as given, with no checks.
 */
using System;

namespace SoftPlugMib
{
	public class Config
	{
		private SoftPlugLanguage language;
		private Boolean advancedMode;
		private Boolean prioChange;
		private Boolean nekChange;
		private Boolean nekAuto;
		private Boolean wifiAuto;
		private Boolean videoAuto;
		private Boolean saveAuto;
		private Boolean webSearch;
		private Boolean webAuto;
		private String lanIf;

		/// <summary>
		/// Defaults: language Auto, NekChange, SaveAuto and WebSearch switched on, every other flag
		/// switched off, and LanIf set to "ALL".
		/// </summary>
		public Config ()
		{
			this.language = SoftPlugLanguage.Auto;
			this.advancedMode = false;
			this.prioChange = false;
			this.nekChange = true;
			this.nekAuto = false;
			this.wifiAuto = false;
			this.videoAuto = false;
			this.saveAuto = true;
			this.webSearch = true;
			this.webAuto = false;
			this.lanIf = "ALL";
		}

		public SoftPlugLanguage Language
		{
			get { return this.language; }
			set { this.language = value; }
		}

		public Boolean AdvancedMode
		{
			get { return this.advancedMode; }
			set { this.advancedMode = value; }
		}

		public Boolean PrioChange
		{
			get { return this.prioChange; }
			set { this.prioChange = value; }
		}

		public Boolean NekChange
		{
			get { return this.nekChange; }
			set { this.nekChange = value; }
		}

		public Boolean NekAuto
		{
			get { return this.nekAuto; }
			set { this.nekAuto = value; }
		}

		public Boolean WifiAuto
		{
			get { return this.wifiAuto; }
			set { this.wifiAuto = value; }
		}

		public Boolean VideoAuto
		{
			get { return this.videoAuto; }
			set { this.videoAuto = value; }
		}

		public Boolean SaveAuto
		{
			get { return this.saveAuto; }
			set { this.saveAuto = value; }
		}

		public Boolean WebSearch
		{
			get { return this.webSearch; }
			set { this.webSearch = value; }
		}

		public Boolean WebAuto
		{
			get { return this.webAuto; }
			set { this.webAuto = value; }
		}

		/// <summary>
		/// Any string is kept as given, including null or a value other than "ALL". Nothing here
		/// checks it.
		/// </summary>
		public String LanIf
		{
			get { return this.lanIf; }
			set { this.lanIf = value; }
		}
	}
}
