/*
 * Holds every NetPlug in a KeyedCollection keyed by the MAC address string. It offers lookups by
 * segment, MAC, name and key, and counts of configured and discovered plugs per segment. The scans
 * over segments and roots catch and log per-item exceptions through Debug.WriteLine, so one
 * failing plug does not stop them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using SelroNor;

namespace SoftPlugMib
{
  ///
  /// KeyedCollection == IMPORTANT == KeyedCollection
  ///
  public class NetPlugs : KeyedCollection<String, NetPlug>
  {
    #region Donnees
    public NetPlug PseudoNetPlugLocale;
    #endregion

    #region Initialisation
    public NetPlugs()
    {
    }

    /// <summary>
    /// The key is PhysicalAddress.ToString, hex digits without separators. It is taken when an item
    /// is added, so changing a MAC means removing and re-adding the plug.
    /// </summary>
    protected override string GetKeyForItem(NetPlug _netPlug)
    {
      return _netPlug.NetPlugMacAddress.ToString();
    }

    public List<NetPlug> GetNetPlugsBySegment(Segment _segment)
    {
      List<NetPlug> result = new List<NetPlug>();
      foreach (NetPlug n in this)
      {
        try
        {
          // A plug whose discovered and configured segments differ is returned for both. The
          // result is sorted by name through NetPlug.CompareTo.
          if (n.NetPlugIsSegment == _segment || n.NetPlugCfgSegment == _segment)
            result.Add(n);
        }
        catch (Exception e) { Debug.WriteLine("GetNetPlugsBySegment: _netPlug=" + n + " => " + e.Message); }
      }
      result.Sort();
      return result;
    }

    public List<NetPlug> GetNetPlugs()
    {
      List<NetPlug> result = new List<NetPlug>();
      try
      {
        foreach (NetPlug n in this)
        {
          result.Add(n);
        }
      }
      catch (Exception e) { Debug.WriteLine("GetNetPlugs: " + e.Message); }
      return result;
    }

    /// <summary>
    /// The two counts split plugs by NetPlugConfig: configured plugs count by configured segment,
    /// the others by discovered segment. No plug is counted by both methods.
    /// </summary>
    public int GetNetPlugsCfgBySegmentCount(Segment _segment)
    {
      int result = 0;
      foreach (NetPlug n in this)
      {
        try
        {
          if ((n.NetPlugConfig) && (n.NetPlugCfgSegment == _segment)) result++;
        }
        catch (Exception e) { Debug.WriteLine("GetNetPlugsCfgBySegmentCount: _netPlug=" + n + " => " + e.Message); }
      }
      return result;
    }

    public int GetNetPlugsIsBySegmentCount(Segment _segment)
    {
      int result = 0;
      foreach (NetPlug n in this)
      {
        try
        {
          if ((n.NetPlugConfig == false) && (n.NetPlugIsSegment == _segment)) result++;
        }
        catch (Exception e) { Debug.WriteLine("GetNetPlugsIsBySegmentCount: _netPlug=" + n + " => " + e.Message); }
      }
      return result;
    }

    public NetPlug GetNetPlugByKey(String _key)
    {
      NetPlug result;
      try
      {
        // Reads the shared SoftPlug.NetPlugs instance; the exception thrown for a missing key is
        // turned into null.
        result = SoftPlug.NetPlugs[_key];
      }
      catch { result = null; }
      return result;
    }

    /// <summary>
    /// These lookups scan SoftPlug.NetPlugs linearly and return the first match, or null.
    /// </summary>
    public NetPlug GetNetPlugByMacAddr(byte[] _mac)
    {
      foreach (NetPlug n in SoftPlug.NetPlugs)
      {
        if (n.NetPlugMacAddress != null
                && SoftPlugComp.CompareBytes(_mac, n.NetPlugMacAddress.GetAddressBytes()))
          return n;
      }
      return null;
    }

    public NetPlug GetNetPlugByName(string _name)
    {
      foreach (NetPlug n in SoftPlug.NetPlugs)
      {
        if (n.NetPlugName != null
                && n.NetPlugName.Equals(_name))
          return n;
      }
      return null;
    }

    public NetPlug GetNetPlugByDEK(HomePlugKey _DEK)
    {
      foreach (NetPlug n in SoftPlug.NetPlugs)
      {
        if (n.NetPlugDEK != null && n.NetPlugDEK.sameKey(_DEK))
          return n;
      }
      return null;
    }

    /// <summary>
    /// Uses the expiring NetPlugIsRoot getter, so plugs whose last root sighting is over 60 s old
    /// are left out.
    /// </summary>
    public List<NetPlug> GetRoots()
    {
      List<NetPlug> result = new List<NetPlug>();
      foreach (NetPlug n in this)
      {
        try
        {
          if (n.NetPlugIsRoot) result.Add(n);
        }
        catch (Exception e) { Debug.WriteLine("GetRoots: _netPlug=" + n + " => " + e.Message); }
      }
      return result;
    }
    #endregion

    public void InitLocalPseudoNetPlug()
    {
      // Construction runs the usual checks and generates a default name, but the plug is kept only
      // in this field and is not added to the collection.
      PseudoNetPlugLocale = new NetPlug("FF0000000000");
    }
  }
}
