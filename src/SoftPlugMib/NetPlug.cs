/*
 * Models one powerline adapter: its MAC address, name, key, type, configured and discovered
 * segments, protocol, link rates and the times it was last seen. Construction validates the MAC
 * and checks the name, the MAC and any non-AV key against the shared SoftPlug.NetPlugs collection,
 * making up a default name from a static counter when none is given. It does not add the object to
 * that collection. Setters raise SoftPlug.TreeModif flags or log changes. Touch and TouchRoot
 * stamp sightings, which the presence, display, root and status getters compare with the
 * configured delays.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using SelroNor;

namespace SoftPlugMib
{
  public class NetPlug : IComparable
  {
    #region Config generale
    /// <summary>
    /// Shared counter for default names. It advances only while searching for a free index, and
    /// RazConfig resets it to 1.
    /// </summary>
    private static int netPlugIndex = 1;
    /// <summary>
    /// Seconds after the last sighting at which a plug counts as absent, both in NetPlugPresent and
    /// in GetNetPlugStatus.
    /// </summary>
    public static int delaiNetPlugAbsente = 10;
    /// <summary>
    /// Seconds after the last sighting at which an unconfigured plug stops being displayed.
    /// </summary>
    public static int delaiNetPlugSupprimee = 60;
    public static int delaiNetPlugDistante = 60;
    public static String DefaultUnIdentifiedPrefix = null;
    public static String DefaultIdentifiedPrefix = null;
    #endregion

    #region NetPlug
    private int err = 0;
    private HomePlugProtocol protocol = HomePlugProtocol.Unkown;
    private PhysicalAddress macAddr;
    private string name;
    private HomePlugKey dek;
    private NetPlugType cfgType;
    private bool config;
    private bool isRoot = false;
    private bool active = false;
    private bool avecStations;
    /// <summary>
    /// cfgSegment is where the configuration puts the plug and isSegment is where discovery found
    /// it. When both are set and differ, GetNetPlugStatus reports Mauvais.
    /// </summary>
    private Segment cfgSegment, isSegment;
    private int version;
    /// <summary>
    /// lastSeen and lastSeenRoot start at DateTime.MinValue, so a plug that was never touched is
    /// absent and not root.
    /// </summary>
    private DateTime creation, lastSeen, lastSeenRoot;
    public bool NekLue = false; // Pas de NEK correcte lu depuis CCo

    private string firmwareVersion = null;

    // Etat de la liaison => qualite de liaison
    private int rateRx = 0; // 0 pour local
    private int rateTx = 0;
    #endregion

    #region NetPlug New
    public NetPlug(String _macAddr) { NetPlugCreate(_macAddr, null, null, false, NetPlugType.UNKNOWN, null); }

    public NetPlug(byte[] _macAddr)
    {
      NetPlugCreate(HexEncoding.ToString(_macAddr), null, null, false, NetPlugType.UNKNOWN, null);
    }

    public NetPlug(byte[] _macAddr, Segment _segment)
    {
      NetPlugCreate(HexEncoding.ToString(_macAddr), null, null, false, NetPlugType.UNKNOWN, _segment);
    }

    public NetPlug(String _macAddr, String _name, String _DEK, NetPlugType _type, Segment _segment, bool _config)
    {
      NetPlugCreate(_macAddr, _name, _DEK, _config, _type, _segment);
    }

    /// <summary>
    /// All checks run before any field is assigned, so a rejected MAC, DEK or name leaves no
    /// half-built state. The MAC must parse and be unused, a non-AV DEK must be unique, and the
    /// name (generated when null) must be unused. Callers must add the object to SoftPlug.NetPlugs
    /// themselves.
    /// </summary>
    private void NetPlugCreate(String _macAddrStr, String _name, String _DEK, bool _config, NetPlugType _type, Segment _segment)
    {
      // Macaddr
      try
      {
        macAddr = PhysicalAddress.Parse(_macAddrStr);
      }
      catch (Exception e) { throw new Exception("Bad macAddr : " + _macAddrStr + " (" + e.Message + ")"); }
      if (SoftPlug.NetPlugs.GetNetPlugByMacAddr(macAddr.GetAddressBytes()) != null)
        throw new ArgumentException("Duplicate NetPlug macAddr : " + _macAddrStr);

      // DEK
      HomePlugKeyType keyType = HomePlugKeyType.HomePlug14M85M_DEK;
      // CPL200M adapters, and those of unknown type on a HomePlugAV segment (CPL200M below),
      // carry an AV DAK; other types get a 14M/85M DEK.
      if (_type == NetPlugType.CPL200M || (_type == NetPlugType.UNKNOWN && _segment != null && _segment.SegType == SegmentType.HomePlugAV)) keyType = HomePlugKeyType.HomePlugAV_DAK;
      HomePlugKey newDEK = null;
      // A null or empty DEK leaves dek unset. AV DAKs skip the uniqueness check, so several AV
      // adapters can hold the same one.
      if (_DEK != null && _DEK.Equals("") == false)
      {
        newDEK = new HomePlugKey(_DEK, keyType);
        if (keyType != HomePlugKeyType.HomePlugAV_DAK && SoftPlug.NetPlugs.GetNetPlugByDEK(newDEK) != null)
          throw new ArgumentException("Duplicate NetPlug DEK : " + _DEK);
      }

      // NetPlugName
      if (_name == null) _name = nomParDefaut();
      if (SoftPlug.NetPlugs.GetNetPlugByName(_name) != null)
        throw new ArgumentException("Duplicate NetPlug name : " + _name);


      // An unknown type is resolved only when a segment is given: HomePlugAV gives CPL200M and any
      // other segment type gives CPL14M. With no segment the type stays UNKNOWN.
      if (_type == NetPlugType.UNKNOWN)
      {
        if (_segment != null)
        {
          if (_segment.SegType == SegmentType.HomePlugAV)
            _type = NetPlugType.CPL200M;
          else
            _type = NetPlugType.CPL14M;
        }
      }

      // NetPlugCfgSegment
      if (_segment == null) _segment = SoftPlug.Segments.NoSegment;

      NetPlugName = _name;
      dek = newDEK;
      cfgType = _type;
      avecStations = true;
      cfgSegment = _segment;
      config = _config;
      // A configured plug keeps isSegment null until discovery reports it. An unconfigured one is
      // assumed to be where it was configured, which is SoftPlug.Segments.NoSegment when no
      // segment was given.
      if (_config == false)
      {
        isRoot = false;
        isSegment = _segment;
      }
      creation = DateTime.Now;

      SoftPlug.TreeModif.NetPlugs = true;

      // The key itself is never logged; only *** marks that one is set.
      SoftPlugLogger.Info("New NetPlug: " + this + " type=" + cfgType.ToString() +
              (isSegment != null ? " isSeg=" + isSegment.SegName : "") +
              (cfgSegment != null ? " cfgSeg=" + cfgSegment.SegName : "") +
              " isRoot=" + isRoot +
              " cfg=" + config +
              " dek=" + (dek != null ? "***" : ""));
    }
    #endregion

    #region Attributs toujours utilisables
    public PhysicalAddress NetPlugMacAddress
    {
      get { return macAddr; }
      set
      {
        if (macAddr.Equals(value) == false)
        {
          try
          {
            // The collection is keyed by MAC, so the item is removed and re-added to rebuild its
            // key; assigning the field alone would leave a stale key. A MAC already held by
            // another adapter is refused before anything changes.
            if (SoftPlug.NetPlugs.GetNetPlugByMacAddr(value.GetAddressBytes()) != null)
              throw new ArgumentException("Duplicate NetPlug macAddr : " + value);
            SoftPlug.NetPlugs.Remove(this); macAddr = value; SoftPlug.NetPlugs.Add(this);
          }
          catch (Exception e) { throw new Exception("NetPlug: Changement adresse MAC de " + value.ToString(), e); }
        }
      }
    }

    public String NetPlugMacAddressStr
    {
      get
      {
        if (macAddr == null)
          return "";
        else
        {
          byte[] b = macAddr.GetAddressBytes();
          // Assumes a six-byte address. For example, bytes 00 1A 2B 3C 4D 5E give
          // 00:1A:2B:3C:4D:5E, whereas the collection key from PhysicalAddress.ToString has no
          // separators.
          return String.Format("{0:X02}:{1:X02}:{2:X02}:{3:X02}:{4:X02}:{5:X02}", b[0], b[1], b[2], b[3], b[4], b[5]);
        }
      }
    }

    /// <summary>
    /// Unlike construction, assigning a name here runs no uniqueness check against the collection.
    /// </summary>
    public String NetPlugName
    {
      get { return name; }
      set { name = value; }
    }

    public bool NetPlugActive
    {
      get { return active; }
      set { active = value; }
    }

    public NetPlugType NetPlugCfgType
    {
      get { return cfgType; }
      set { cfgType = value; }
    }

    public int NetPlugVersion
    {
      get { return version; }
      set { version = value; }
    }

    public HomePlugKey NetPlugDEK
    {
      get { return dek; }
      set { dek = value; }
    }

    public Segment NetPlugIsSegment
    {
      get { return isSegment; }
      set
      {
        // Only a real change touches state, and it raises the Segments flag rather than the
        // NetPlugs one.
        if (isSegment != value)
        {
          isSegment = value;

          SoftPlug.TreeModif.Segments = true;

          // si le NetPlug n'est pas dans la config
          // le segment de la config est le même que celui de la decouverte
          if (config == false) cfgSegment = value;
        }
      }
    }

    public Segment NetPlugCfgSegment
    {
      get { return cfgSegment; }
      set
      {
        if (cfgSegment != value)
        {
          cfgSegment = value;
          SoftPlug.TreeModif.Segments = true;
        }
      }
    }

    /// <summary>
    /// Prefers the configured segment and falls back to the discovered one.
    /// </summary>
    public Segment NetPlugSegment
    {
      get
      {
        if (cfgSegment != null)
          return cfgSegment;
        else
          return isSegment;

      }
    }

    public bool NetPlugAvecStations
    {
      get { return avecStations; }
      set
      {
        if (avecStations != value)
        {
          avecStations = value;
          SoftPlug.TreeModif.NetPlugs = true;
        }
      }
    }

    /// <summary>
    /// Version firmware.
    /// </summary>
    public string NetPlugFirmwareVersion
    {
      get { return firmwareVersion; }
      set
      {
        firmwareVersion = value;
        SoftPlugLogger.Info("Mod NetPlug: " + this + " FirmwareVersion=" + firmwareVersion);
      }
    }

    #endregion

    #region Attributs NetPlug
    public int NetPlugErr
    {
      get { return err; }
      set { err = value; }
    }

    public HomePlugProtocol NetPlugProtocol
    {
      get { return protocol; }
      set
      {
        if (protocol != value)
        {
          protocol = value;
          SoftPlugLogger.Info("Mod NetPlug: " + this + " protocol=" + protocol);
        }
      }
    }

    public bool NetPlugIsRoot
    {
      get
      {
        // Root status expires, so TouchRoot must refresh it at least every 60 s. For example, if
        // TouchRoot last ran 61 s ago, this returns false even though the field is still true.
        if (isRoot == true)
        {
          // S'il y a presque une minute qu'on n'a pas revu son CCo local, on 
          // considère que le CCo est mort !!!
          if (DateTime.Now.Subtract(lastSeenRoot).TotalSeconds <= 60)
            return true;
          else
            return false;
        }
        else
          return false;
      }
      // Logs only when the field actually changes, so repeated TouchRoot calls produce a single
      // log line.
      set
      {
        if (isRoot != value)
        {
          isRoot = value;
          SoftPlugLogger.Info("Mod NetPlug: " + this + " isRoot=" + isRoot);
        }
      }
    }

    public bool NetPlugConfig
    {
      get { return config; }
      set { config = value; }
    }

    public int NetPlugRateRx
    {
      get { return rateRx; }
      set { rateRx = value; }
    }

    public int NetPlugRateTx
    {
      get { return rateTx; }
      set { rateTx = value; }
    }

    public DateTime NetPlugCreation
    {
      get { return creation; }
      set { creation = value; }
    }

    public DateTime NetPlugLastSeen
    {
      get { return lastSeen; }
      set { lastSeen = value; }
    }

    public DateTime NetPlugLastSeenRoot
    {
      get { return lastSeenRoot; }
    }

    public bool NetPlugPresent
    {
      // With the default of 10 s, a plug last touched 11 s ago is absent.
      get { return (DateTime.Now.Subtract(lastSeen).TotalSeconds <= delaiNetPlugAbsente); }
    }

    public bool NetPlugToDisplay
    {
      // Configured plugs are always displayed. Others disappear once delaiNetPlugSupprimee seconds
      // (60 by default) have passed since the last sighting.
      get { return (config || DateTime.Now.Subtract(lastSeen).TotalSeconds <= delaiNetPlugSupprimee); }
    }
    #endregion

    #region Methodes de base
    override public String ToString()
    {
      // When the name is just the MAC in PhysicalAddress form, it is not repeated in parentheses.
      if (name.Equals(macAddr.ToString()))
        return name;
      else
        return name + " (" + macAddr.ToString() + ")";
    }

    // Nom par defaut pour un NetPlug à sa création (UnIdentifiedNetPlug_999 inconnu)
    private String nomParDefaut()
    {
      // Scans upward from netPlugIndex for the first index where both the unidentified and the
      // identified names are free, so a later switch to the identified form cannot collide. For
      // example, if index 3 is free under the unidentified prefix but taken under the identified
      // one, the scan moves on to 4. The counter stays at the index found.
      String currNetPlugName;
      do
      {
        currNetPlugName = String.Format("{0}_{1}", DefaultUnIdentifiedPrefix, netPlugIndex);
        if (SoftPlug.NetPlugs.GetNetPlugByName(currNetPlugName) == null)
        {
          String currNetPlugNameIdentified = String.Format("{0}_{1}", DefaultIdentifiedPrefix, netPlugIndex);
          if (SoftPlug.NetPlugs.GetNetPlugByName(currNetPlugNameIdentified) == null)
            break;
        }
        netPlugIndex++;
      } while (true);

      return currNetPlugName;
    }

    // IdentifiedNetPlug qqchose par defaut pour un NetPlug renommé
    public String getNewIdentifiedName()
    {
      // Reuses the digits of a default unidentified name when the matching identified name is
      // free. Otherwise it runs the same scan as nomParDefaut and returns the identified form of
      // the first index free under both prefixes.
      String currNetPlugName, currNetPlugNameIdentified;

      // Si le nom actuel est par défaut : remplace UnIdentifiedNetPlug par IdentifiedNetPlug avec le meme indice
      System.Text.RegularExpressions.Regex objRegExp = new System.Text.RegularExpressions.Regex(
              String.Format("^{0}_([0-9]+)$", DefaultUnIdentifiedPrefix));
      System.Text.RegularExpressions.Match matches = objRegExp.Match(name);
      if (matches.Success)
      {
        currNetPlugNameIdentified = String.Format("{0}_{1}", DefaultIdentifiedPrefix, matches.Groups[1].ToString());
        if (SoftPlug.NetPlugs.GetNetPlugByName(currNetPlugNameIdentified) == null) return currNetPlugNameIdentified;
      }

      // Sinon recherche premier IdentifiedNetPlug dispo
      do
      {
        currNetPlugName = String.Format("{0}_{1}", DefaultUnIdentifiedPrefix, netPlugIndex);
        if (SoftPlug.NetPlugs.GetNetPlugByName(currNetPlugName) == null)
        {
          currNetPlugNameIdentified = String.Format("{0}_{1}", DefaultIdentifiedPrefix, netPlugIndex);
          if (SoftPlug.NetPlugs.GetNetPlugByName(currNetPlugNameIdentified) == null)
            break;
        }
        netPlugIndex++;
      } while (true);

      return currNetPlugNameIdentified;
    }

    public static void RazConfig() { netPlugIndex = 1; }
    #endregion

    #region Methodes specifiques

    public int CompareTo(Object _netPlug)
    {
      // Orders plugs by name, which List.Sort in NetPlugs relies on. Comparing with anything other
      // than a NetPlug throws.
      if (_netPlug is NetPlug)
        return NetPlugName.CompareTo(((NetPlug)_netPlug).NetPlugName);
      else throw new ArgumentException("not a netPlug");
    }

    public void Touch()
    {
      // Checked before lastSeen is updated, so a plug that had dropped out of display flags a tree
      // change when it comes back.
      if (!NetPlugToDisplay)
        SoftPlug.TreeModif.NetPlugs = true;
      lastSeen = DateTime.Now;
    }

    public void TouchRoot()
    {
      // Reads the field rather than the expiring getter, so after a lapse the setter is not called
      // again. Refreshing lastSeenRoot alone makes NetPlugIsRoot true again.
      if (!isRoot)
        NetPlugIsRoot = true;
      lastSeenRoot = DateTime.Now;
    }

    public string NetPlugSegmentName
    {
      get
      {
        return cfgSegment != null ? cfgSegment.SegName : isSegment != null ? isSegment.SegName : "";
      }
    }



    /// <summary>
    /// Checks run in this order: absence, segment mismatch, local root, then rate thresholds. For
    /// example, HomePlugAV with rateRx 40 is above 30 but not above 55, giving Moyen. With rateRx
    /// -1 and rateTx 6, the 14M thresholds apply and also give Moyen.
    /// </summary>
    public NetPlugStatus GetNetPlugStatus()
    {
      // Plug disparu (plus de presence)
      if (DateTime.Now.Subtract(lastSeen).TotalSeconds > delaiNetPlugAbsente)
        return NetPlugStatus.Absent;

      // Plug dans le mauvais segment
      if (cfgSegment != null && isSegment != null
              && cfgSegment != isSegment) return NetPlugStatus.Mauvais;

      // Root local
      if (NetPlugIsRoot) return NetPlugStatus.LocaleOK;

      int r;
      HomePlugProtocol p;
      if (rateRx == -1)
      {
        // Pas de RateRx dispo
        // => applique les seuils HomePlug14M au rateTx
        r = rateTx;
        p = HomePlugProtocol.HomePlug14M;
      }
      else
      {
        r = rateRx;
        p = protocol;
      }

      switch (p)
      {
        case HomePlugProtocol.HomePlug14M:
          if (r > 8) return NetPlugStatus.Bon;
          else if (r > 4) return NetPlugStatus.Moyen;
          else return NetPlugStatus.Faible;
        case HomePlugProtocol.HomePlug85M:
          if (r > 60) return NetPlugStatus.Bon;
          else if (r > 20) return NetPlugStatus.Moyen;
          else return NetPlugStatus.Faible;
        case HomePlugProtocol.HomePlugAV:
          if (r > 55) return NetPlugStatus.Bon;
          else if (r > 30) return NetPlugStatus.Moyen;
          else return NetPlugStatus.Faible;
        // Unkown or any other protocol value gives Mauvais.
        default:
          return NetPlugStatus.Mauvais;
      }
    }

    // Configuration
    public bool MustBeSaved()
    {
      // A plug must be saved when it is configured itself or when any of its stations is
      // configured.
      if (NetPlugConfig)
        return true;      // Dans la config

      foreach (Station s in SoftPlug.Stations.GetStationsByNetPlug(this))
      {
        if (s.StaConfig)
          return true;    // Station dans la config
      }

      return false;
    }
    #endregion
  }
}
