/*
 * Holds the program-wide model as static state: the segment, plug and station collections, the
 * configuration, the host's own MAC and IP addresses, and the last other HomePlug product
 * detected. TreeModif carries change flags that NetPlug setters raise. Dump writes the whole
 * segment, plug and station tree to the debug log.
 */
using System;
using System.Collections.Generic;
using SelroNor;
using System.Net.NetworkInformation;
using System.Net;

namespace SoftPlugMib
{
  public static class SoftPlug
  {
    #region Donnees statiques
    public static Segments Segments = new Segments();
    public static NetPlugs NetPlugs = new NetPlugs();
    public static Stations Stations = new Stations();
    public static Config Config = new Config();
    public static bool ConfigModif;

    public static List<PhysicalAddress> SoftPlugMacAddresses = new List<PhysicalAddress>();
    public static List<IPAddress> SoftPlugIPAddresses = new List<IPAddress>();

    // On garde les infos sur un autre produit HomePlug detecté pour améliorer les messages d'erreur
    public static DateTime AutreHomePlugAdminDate = DateTime.MinValue;
    public static PhysicalAddress AutreHomePlugAdminMac = null;

    /// <summary>
    /// The struct only groups static flags; its instances carry no data.
    /// </summary>
    public struct TreeModif
    {
      public static bool Segments;
      public static bool NetPlugs;
      public static bool Stations;
    };
    #endregion

    public static void Dump()
    {
      int oldDbg = SoftPlugLogger.DebugLevel;
      int nSeg = 0, nPlug = 0, nSta = 0;

      // The debug level is forced to 1 for the dump and restored at the end, even after an
      // exception, because the catch does not rethrow.
      SoftPlugLogger.DebugLevel = 1;
      try
      {
        foreach (Segment s in Segments)
        {
          nSeg++;
          // Keys are never written; only *** marks that one is set.
          SoftPlugLogger.Dbg(string.Format("Seg{0:d02}={1} type={2} {3} NEK={4}",
                  nSeg, s.SegName, System.Enum.GetName(typeof(SegmentType), s.SegType),
                  (s.SegConfig ? "config" : "decouv"), (s.SegNEK != null ? "***" : "")));

          // A plug whose configured and discovered segments differ is listed, and counted, under
          // each of them.
          foreach (NetPlug np in NetPlugs.GetNetPlugsBySegment(s))
          {
            nPlug++;
            SoftPlugLogger.Dbg(string.Format("   Plug{0:d02}={1} type={2} {3} seg={4} dek={5} name={6}",
                     nPlug, np.NetPlugMacAddress, np.NetPlugCfgType,
                     (np.NetPlugConfig ? "config" : "decouv"), np.NetPlugCfgSegment == null ? "" : np.NetPlugCfgSegment.SegName,
                     np.NetPlugDEK == null ? "" : "***", np.NetPlugName));
            // Sighting details are written only for plugs seen at least once. The root age shows 0
            // when the plug was never seen as root.
            if (np.NetPlugLastSeen.CompareTo(DateTime.MinValue) > 0)
            {
              SoftPlugLogger.Dbg(string.Format("     Present={0}/{1} ({2}s) {3} ({4}s) seg={5} Prot={6} Vers={7}({8})",
                       np.NetPlugPresent, np.NetPlugToDisplay, (int)DateTime.Now.Subtract(np.NetPlugLastSeen).TotalSeconds,
                       (np.NetPlugIsRoot ? "Loc" : "Dis"), np.NetPlugLastSeenRoot.CompareTo(DateTime.MinValue) == 0 ? 0 : (int)DateTime.Now.Subtract(np.NetPlugLastSeenRoot).TotalSeconds,
                       np.NetPlugIsSegment == null ? "" : np.NetPlugIsSegment.SegName,
                       np.NetPlugProtocol, np.NetPlugVersion, np.NetPlugFirmwareVersion));
            }

            foreach (Station st in Stations.GetStationsByNetPlug(np))
            {
              nSta++;
              SoftPlugLogger.Dbg(string.Format("      Sta{0:d02}={1} {2} plug={3} name={4}",
                      nSta, st.StaMacAddr, st.StaType, st.StaCfgNetPlug == null ? "" : st.StaCfgNetPlug.NetPlugName, st.StaName));
            }
          }
        }
        SoftPlugLogger.Info("SoftPlug.Dump: " + nSeg + " segments " + nPlug + " netPlugs " + nSta + " stations dans " + SoftPlugLogger.GetDebugFile);
      }
      catch (Exception ex)
      {
        SoftPlugLogger.Info("SoftPlug.Dump: trap=" + ex.Message);
      }
      SoftPlugLogger.DebugLevel = oldDbg;
    }
  }
}
