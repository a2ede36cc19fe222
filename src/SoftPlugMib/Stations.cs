/*
 * Keeps every station in a collection keyed by the string form of its MAC address. It supports
 * lookup by MAC or name and queries per NetPlug. The NetPlug queries scan all stations and compare
 * plugs by reference, so only the same instance matches. A station that throws during a scan is
 * written to debug output and skipped, and the scan goes on. GetStationByName and
 * Migrate2StationIp act on the shared SoftPlug.Stations collection rather than on this instance.
 * Migrate2StationIp replaces a station with an IP subtype under the same key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SoftPlugMib
{
	public class Stations : KeyedCollection<String, Station>
	{
		public Stations ()
		{
		}

		/// <summary>
		/// The key is StaMacAddr.ToString(). KeyedCollection throws on adding a second station with
		/// the same key. GetStationByMacAddr finds a station only if HexEncoding produces this same
		/// string.
		/// </summary>
		protected override String GetKeyForItem (Station _station)
		{
			return _station.StaMacAddr.ToString ();
		}

		public List<Station> GetStationsByNetPlug (NetPlug _netPlug)
		{
			List<Station> netPlugStations = new List<Station> ();

			foreach (Station station in this) {
				try {
					// Casting to object forces a reference comparison even if NetPlug overloads
					// ==. A station matching on both its detected and its configured plug is still
					// added only once.
					if ((object) station.StaIsNetPlug == (object) _netPlug || (object) station.StaCfgNetPlug == (object) _netPlug) {
						netPlugStations.Add (station);
					}
				} catch (Exception e) {
					System.Diagnostics.Debug.WriteLine ("selectnetPlug: _station=" + station + " => " + e.Message);
				}
			}
			// Orders the result by Station's default comparison.
			netPlugStations.Sort ();
 
			return netPlugStations;
		}

		public Int32 GetStationsCfgByNetPlugCount (NetPlug _netPlug)
		{
			Int32 nb = 0;

			foreach (Station station in this) {
				try {
					// Counts only configured stations, and matches them on their configured plug.
					// GetStationsIsByNetPlugCount counts the unconfigured ones by detected plug,
					// so the two counts split the stations by StaConfig.
					if (station.StaConfig == true && (object) station.StaCfgNetPlug == (object) _netPlug) {
						nb++;
					}
				} catch (Exception e) {
					System.Diagnostics.Debug.WriteLine ("GetStationsCfgByNetPlugCount: _station=" + station + " => " + e.Message);
				}
			}

			return nb;
		}

		public Int32 GetStationsIsByNetPlugCount (NetPlug _netPlug)
		{
			Int32 nb = 0;

			foreach (Station station in this) {
				try {
					// Complement of GetStationsCfgByNetPlugCount: unconfigured stations, matched
					// on their detected plug.
					if (station.StaConfig == false && (object) station.StaIsNetPlug == (object) _netPlug) {
						nb++;
					}
				} catch (Exception e) {
					System.Diagnostics.Debug.WriteLine ("GetStationsIsByNetPlugCount: _station=" + station + " => " + e.Message);
				}
			}

			return nb;
		}

		public Station GetStationByMacAddr (Byte[] _macAddr)
		{
			String key = SelroNor.HexEncoding.ToString (_macAddr);
			Station station;

			// Any failure from the indexer, such as a key that is not present, is turned into
			// null. Callers therefore get null for an unknown MAC.
			try {
				station = this [key];
			}
			catch {
				station = null;
			}

			return station;
		}

		public Station GetStationByName (String _name)
		{
			// Returns the first match in collection order. Stations with a null name are skipped,
			// and a null _name matches nothing.
			foreach (Station station in SoftPlug.Stations) {
				if (station.StaName != null && station.StaName.Equals (_name)) {
					return station;
				}
			}

			return null;
		}

		public StationIp Migrate2StationIp (Station _station, StationType _type, System.Net.IPAddress _ipAddr)
		{
			// The old station is removed first so the new one can be added under the same MAC key.
			// If a later step fails, the old station is put back.
			SoftPlug.Stations.Remove (_station);
			// Both flags are raised even when the migration later fails and the old station is
			// restored.
			SoftPlug.TreeModif.NetPlugs = true;
			SoftPlug.TreeModif.Stations = true;

			// Only LEAWIFI1, LEAWIFI2 and LEAVIDEO1 are migrated. Any other type is logged and the
			// old station is put back, and the method returns null.
			if (_type == StationType.LEAWIFI1 || _type == StationType.LEAWIFI2) {
				StationIpWifi station;
				try {
					// Built with DHCP on and no configured addresses. The given address is stored
					// as the dynamic one, not the configured one.
					station = new StationIpWifi (_station.StaMacAddr.ToString (), _station.StaName, _type, _station.StaIsNetPlug, _station.StaCfgNetPlug, _station.StaConfig, true);
					station.StaMacAddr = _station.StaMacAddr;
					station.StaConfig = _station.StaConfig;
					station.StaIpAddrDyn = _ipAddr;
					station.StaCreation = _station.StaCreation;
					station.StaLastSeen = _station.StaLastSeen;
					// Throws if the key is already present. The catch logs it and falls through to
					// re-adding the old station.
					SoftPlug.Stations.Add (station);
					return station;
				} catch (Exception e) {
					SelroNor.SoftPlugLogger.Info ("Migrate2StationIp station=" + _station + " oldType=" + _station.StaType + " newType=" + _type + " Source=" + e.Source + " Msg=" + e.Message);
				}
			} else if (_type == StationType.LEAVIDEO1) {
				StationIpVideo station;
				try {
					station = new StationIpVideo (_station.StaMacAddr.ToString (), _station.StaName, _type, _station.StaIsNetPlug, _station.StaCfgNetPlug, _station.StaConfig, true);
					station.StaMacAddr = _station.StaMacAddr;
					station.StaConfig = _station.StaConfig;
					station.StaIpAddrDyn = _ipAddr;
					station.StaCreation = _station.StaCreation;
					station.StaLastSeen = _station.StaLastSeen;
					SoftPlug.Stations.Add (station);
					return station;
				} catch (Exception e) {
					SelroNor.SoftPlugLogger.Info ("Migrate2StationIp station=" + _station + " oldType=" + _station.StaType + " newType=" + _type + " Source=" + e.Source + " Msg=" + e.Message);
				}
			} else {
				SelroNor.SoftPlugLogger.Info ("Migrate2StationIp station=" + _station + " newType=" + _type + " ??");
			}

			// Reached only on failure or an unsupported type. It returns the original station to
			// the collection, and the caller receives null.
			SoftPlug.Stations.Add (_station);
			return null;
		}
	}
}
