/*
 * Adds video settings to StationIp: a video name, a resolution and a refresh value. Both
 * constructors pass their arguments through to the matching StationIp constructor and then apply
 * the same defaults: no name, _320X240 resolution and _50HZ refresh. The properties store values
 * without checks, so callers must handle a null name until one is set.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace SoftPlugMib
{
   public class StationIpVideo : StationIp
   {
      private String cfgVideoName;
      private StationIpVideoResolution cfgVideoResolution;
      private StationIpVideoRefresh cfgVideoRefresh;

      public StationIpVideo (String _macAddr, String _name, StationType _type, NetPlug _isNetPlug, NetPlug _cfgNetPlug, Boolean _config, Boolean _dhcp)
         : base (_macAddr, _name, _type, _isNetPlug, _cfgNetPlug, _config, _dhcp)
      {
         this.cfgVideoName = null;
         this.cfgVideoResolution = StationIpVideoResolution._320X240;
         this.cfgVideoRefresh = StationIpVideoRefresh._50HZ;
      }

      /// <summary>
      /// Same defaults as the short constructor. Only the IP address, mask and gateway differ.
      /// </summary>
      public StationIpVideo (String _macAddr, String _name, StationType _type, NetPlug _isNetPlug, NetPlug _cfgNetPlug, Boolean _config, Boolean _dhcp, IPAddress _ipAddr, IPAddress _ipMask, IPAddress _defaultGw)
         : base (_macAddr, _name, _type, _isNetPlug, _cfgNetPlug, _config, _dhcp, _ipAddr, _ipMask, _defaultGw)
      {
         this.cfgVideoName = null;
         this.cfgVideoResolution = StationIpVideoResolution._320X240;
         this.cfgVideoRefresh = StationIpVideoRefresh._50HZ;
      }

      /// <summary>
      /// Null after construction until a caller assigns it.
      /// </summary>
      public String StaVideoCfgName
      {
         get { return this.cfgVideoName; }
         set { this.cfgVideoName = value; }
      }

      public StationIpVideoRefresh StaVideoCfgRefresh
      {
         get { return this.cfgVideoRefresh; }
         set { this.cfgVideoRefresh = value; }
      }

      public StationIpVideoResolution StaVideoCfgResolution
      {
         get { return this.cfgVideoResolution; }
         set { this.cfgVideoResolution = value; }
      }
   }
}
