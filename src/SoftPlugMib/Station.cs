/*
 * Represents a device identified by a MAC address, and holds its name, type, NetPlug links,
 * IP/hostname and last-seen time. Creation checks that the MAC is not already used by a station in
 * SoftPlug.Stations or by a netplug in SoftPlug.NetPlugs, picks a default name from a static
 * counter when none is given, and sets SoftPlug.TreeModif.Stations. Presence and status come from
 * lastSeen, which Touch refreshes, against a 60-second window. RazConfig restarts the default-name
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace SoftPlugMib
{
	/// <summary>
	/// Station.
	/// </summary>
	public class Station : IComparable
	{
		private PhysicalAddress macAddr;
		private string name;
		private StationType type;
		/// <summary>
		/// StaNetPlug returns this when set and falls back to isNetPlug; creation requires at least
		/// one of the two to be non-null.
		/// </summary>
		private NetPlug cfgNetPlug;
		private bool config;
		private IPAddress ipAddrDyn;
		private string hostname;
		private DateTime creation;
		private DateTime lastSeen;
        private bool isSoftPlug;
        private NetPlug isNetPlug;

		public Station(string _macAddrStr, /*@null@*/ string _name, StationType _type, NetPlug _isNetPlug, NetPlug _cfgNetPlug, bool _config)
		{
			this.creerStation(_macAddrStr, _name, _type, _isNetPlug, _cfgNetPlug, _config);
		}

		public Station(byte[] _macAddr, /*@null@*/ string _name, StationType _type, NetPlug _isNetPlug, NetPlug _cfgNetPlug, bool _config)
		{
			// The bytes are turned into a hex string and then go through the same
			// PhysicalAddress.Parse path as the string constructor.
			this.creerStation(SelroNor.HexEncoding.ToString(_macAddr), _name, _type, _isNetPlug, _cfgNetPlug, _config);
		}

		private void creerStation(string _macAddrStr, /*@null@*/ string _name, StationType _type, NetPlug _isNetPlug, NetPlug _cfgNetPlug, bool _config)
		{
			try {
				// Any parse failure is rethrown as ArgumentException, with the offending string
				// added to the message.
				this.macAddr = PhysicalAddress.Parse(_macAddrStr);
			} catch (Exception ex) {
				throw new ArgumentException(ex.Message + " macAddr=" + _macAddrStr);
			}
			// The MAC must be free among both stations and netplugs; both checks run before a name
			// is chosen.
			if (/*@null@*/ SoftPlug.Stations.GetStationByMacAddr(this.macAddr.GetAddressBytes()) != null) {
				throw new ArgumentException("Duplicate Station Key in stations : " + _macAddrStr); 
			}
			if (/*@null@*/ SoftPlug.NetPlugs.GetNetPlugByMacAddr(this.macAddr.GetAddressBytes()) != null) {
				throw new ArgumentException("Duplicate Station Key in netPlugs : " + _macAddrStr); 
			}
			// A generated name is already known to be free, so the duplicate check below only
			// rejects an explicit name.
			if (_name == null) {
				_name = this.nomParDefaut();
			}
			if (/*@null@*/ SoftPlug.Stations.GetStationByName(_name) != null) {
				throw new ArgumentException("Duplicate Station Name : " + _name); 
			}
            if (_isNetPlug == null && _cfgNetPlug == null)
            {
				throw new ArgumentNullException("netPlug"); 
			}
			// A configured station must carry a configured NetPlug; StaConfig keeps this rule when
			// config is switched on later.
			if (_config && (_cfgNetPlug == null)) {
				throw new ArgumentNullException("cfgNetPlug"); 
			}
			this.name = _name;
			this.type = _type;
			this.config = _config;
			this.cfgNetPlug = _cfgNetPlug;
            this.isNetPlug = _isNetPlug;
            // For a SoftPlug MAC, the first SoftPlug IP is taken and its hostname is resolved by
            // reverse DNS; a failed lookup is ignored and leaves hostname null.
            this.isSoftPlug = SoftPlug.SoftPlugMacAddresses.Contains(this.macAddr);
			this.creation = DateTime.Now;

			if (this.isSoftPlug) {
				if (SoftPlug.SoftPlugIPAddresses.Count > 0) {
					this.ipAddrDyn = SoftPlug.SoftPlugIPAddresses[0];
					try {
						IPHostEntry iphost = Dns.GetHostEntry(this.ipAddrDyn);
						this.hostname = iphost.HostName;
					} catch {
					}
				}
			}


            SoftPlug.TreeModif.Stations = true;
            SelroNor.SoftPlugLogger.Info("New Station: " + this + " type=" + this.type + " config=" + this.config +
                                               " cfgNetPlug=" + this.cfgNetPlug + " isNetPlug=" + this.isNetPlug);
		}


        /// <summary>
		/// Gets the sta mac addr.
        /// </summary>
        /// <value>The sta mac addr.</value>
		/// <exception cref="Exception"></exception>
		public PhysicalAddress StaMacAddr {
			get { 
				return this.macAddr; 
			}
			set {
				// The station is removed and re-added around the change so the collection sees the
				// new address; any failure is wrapped with the new value in the message.
				if (! (this.macAddr.Equals(value))) {
					try {
					SoftPlug.Stations.Remove(this);
						this.macAddr = value;
					SoftPlug.Stations.Add(this);
					} catch (Exception ex) {
						throw new Exception("Station: Changement adresse MAC de " + value.ToString(), ex);
					}
				}
			}
		}

		public string StaMacAddrStr {
			get {
				if (this.macAddr == null) {
					return "";
				}
				else{
	                byte[] adresse = this.macAddr.GetAddressBytes();
	                // Formats the first six bytes as upper-case hex pairs; for example, bytes
	                // 0x00,0x1A,0x2B,0x3C,0x4D,0x5E give 00:1A:2B:3C:4D:5E.
	                return String.Format("{0:X02}:{1:X02}:{2:X02}:{3:X02}:{4:X02}:{5:X02}", adresse[0],
	                    adresse[1], adresse[2], adresse[3], adresse[4], adresse[5]);
				}
			}
		}


		public string StaName {
			get { 
				return this.name; 
			}
			set {
				this.name = value;
			}
		}


		public bool StaConfig {
			get { 
				return this.config; 
			}
			set {
				if (this.config != value) {
					// Switching config on without a configured NetPlug adopts isNetPlug; switching
					// it off leaves cfgNetPlug in place.
					if (! (this.config)) {
						if (this.cfgNetPlug == null) {
							this.cfgNetPlug = this.isNetPlug;
						}
					}
					this.config = value;
				}
			}
		}

        public bool StaIsSoftPlug
        {
            get
            {
                return isSoftPlug;
            }
            set
            {
                isSoftPlug = value;
            }
        }

        public NetPlug StaIsNetPlug
        {
            get
            {
                return isNetPlug;
            }
            set
            {
                if (isNetPlug != value)
                {
                    isNetPlug = value;
                    SoftPlug.TreeModif.NetPlugs = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the station Netpug.
        /// </summary>
        /// <value>The sta cfg net plug.</value>
        public NetPlug StaCfgNetPlug {
			get { 
				return this.cfgNetPlug; 
			}
			set {
				if (this.cfgNetPlug != value) {
					this.cfgNetPlug = value;
                    SoftPlug.TreeModif.NetPlugs = true;
				}
			}
		}

        /// <summary>
        /// Gets the logical Netplug.
        /// </summary>
        /// <value>The sta net plug.</value>
		public NetPlug StaNetPlug {
			get { 
				if (this.cfgNetPlug != null) {
					return this.cfgNetPlug;
				}
				else{
                    return this.isNetPlug;
                }
			}
		}

		public StationType StaType {
			get { 
				return this.type; 
			}
		}


		public Station StaTypeSet(StationType _type)
		{
			if (_type != this.type) {
				// Video and wifi types need an IP subclass, so Migrate2StationIp returns a
				// replacement object; callers must use the returned station rather than this one.
				// Other types are changed in place.
				if (_type == StationType.LEAVIDEO1 && (! (this is StationIpVideo))) {
			        return (SoftPlug.Stations.Migrate2StationIp(this, _type, null));
				}
				if ((_type == StationType.LEAWIFI1 || _type == StationType.LEAWIFI2) && (! (this is StationIpWifi))) {
			        return (SoftPlug.Stations.Migrate2StationIp(this, _type, null));
				}
				this.type = _type;
			}
			return (this);
		}

		public IPAddress StaIpAddrDyn {
			get {
				return this.ipAddrDyn;
			}
			set {
				if (! (this.ipAddrDyn == value)) { 
					this.ipAddrDyn = value;
				}
			}
		}


		public string StaHostname {
			get {
				return this.hostname;
			}
			set {
				this.hostname = value;
			}
		}


		public DateTime StaLastSeen {
			get {
				return this.lastSeen;
			}
			set {
				this.lastSeen = value;
			}
		}


		public bool StaPresent {
			get { 
				// Before the first Touch, lastSeen is DateTime.MinValue, so a new station reads as
				// absent.
				return DateTime.Now.Subtract(this.lastSeen).TotalSeconds <= 60;
			}
		}


		private static int stationIndex = 1;

		protected string nomParDefaut()
		{
			// The counter is static and only moves forward; with Station_1 and Station_2 taken,
			// the call returns Station_3 and the counter stays at 3 for the next call.
			while (true) {
				string name = String.Format("Station_{0}", Station.stationIndex);
				if (SoftPlug.Stations.GetStationByName(name) == null) {
					return name;
				}
				Station.stationIndex++;
			}
		}

		public static void RazConfig() { 
			Station.stationIndex = 1; 
		}

		/// <summary>
		/// Compares to an other station in order
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that indicates the relative order of the station comparison.
		/// </returns>
		/// <param name="_station">Other station</param>
		/// <exception cref="ArgumentException">Not a NetPlug</exception>
		public int CompareTo(object _station)
		{
			if (_station is Station) {
				// Stations sort by name, so a list sorted with this order follows StaName.
				return this.StaName.CompareTo(((Station) _station).StaName);
			} else {
				throw new ArgumentException("not a netPlug");
			}
		}

		public void Touch()
		{
			this.lastSeen = DateTime.Now;
		}

		public DateTime StaCreation {
			get { return this.creation; }
			set { this.creation = value; }
		}


		public override string ToString()
        {
            return this.name + " [" + this.macAddr + "]";			
        }

		public StationStatus GetStationStatus()
		{
			// Absence wins over every other status; after that a SoftPlug station reports SoftPlug
			// even when it is configured, and configured beats Unknown.
			if (DateTime.Now.Subtract(this.lastSeen).TotalSeconds > 60) {
				return StationStatus.Absent;
			}
			if (this.isSoftPlug) {
				return StationStatus.SoftPlug;
			}
			if (this.config) {
				return StationStatus.OK;
			}
			return StationStatus.Unknown;
		}



	}

}
