/*
 * Adds wireless settings to StationIp: SSID, WEP string, access-point mode flag, remote MAC and
 * channel. Both constructors forward to the matching StationIp constructor and then apply
 * identical defaults: SSID, WEP and remote MAC null, AP mode off, channel _6. Readers of SSID, WEP
 * or remote MAC must therefore handle null until a value is assigned. The properties store
 * whatever they are given.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace SoftPlugMib
{
   public class StationIpWifi : StationIp
   {
      private String cfgWifiSsid;
      private String cfgWifiWep;
      private Boolean cfgWifiApMode;
      private PhysicalAddress cfgWifiRemoteMac;
      private StationIpWifiCanal cfgWifiCanal;

      public StationIpWifi (String _macAddr, String _name, StationType _type, NetPlug _isNetPlug, NetPlug _cfgNetPlug, Boolean _config, Boolean _dhcp)
         : base (_macAddr, _name, _type, _isNetPlug, _cfgNetPlug, _config, _dhcp)
      {
         this.cfgWifiSsid = null;
         this.cfgWifiWep = null;
         this.cfgWifiApMode = false;
         this.cfgWifiRemoteMac = null;
         this.cfgWifiCanal = StationIpWifiCanal._6;
      }

      /// <summary>
      /// Same defaults as the short constructor. The address, mask and gateway are the only extra
      /// values taken.
      /// </summary>
      public StationIpWifi (String _macAddr, String _name, StationType _type, NetPlug _isNetPlug, NetPlug _cfgNetPlug, Boolean _config, Boolean _dhcp, IPAddress _ipAddr, IPAddress _ipMask, IPAddress _defaultGw)
         : base (_macAddr, _name, _type, _isNetPlug, _cfgNetPlug, _config, _dhcp, _ipAddr, _ipMask, _defaultGw)
      {
         this.cfgWifiSsid = null;
         this.cfgWifiWep = null;
         this.cfgWifiApMode = false;
         this.cfgWifiRemoteMac = null;
         this.cfgWifiCanal = StationIpWifiCanal._6;
      }

      public StationIpWifiCanal StaWifiCfgCanal
      {
         get { return this.cfgWifiCanal; }
         set { this.cfgWifiCanal = value; }
      }

      public String StaWifiCfgSsid
      {
         get { return this.cfgWifiSsid; }
         set { this.cfgWifiSsid = value; }
      }

      public String StaWifiCfgWep
      {
         get { return this.cfgWifiWep; }
         set { this.cfgWifiWep = value; }
      }

      public Boolean StaWifiCfgApMode
      {
         get { return this.cfgWifiApMode; }
         set { this.cfgWifiApMode = value; }
      }

      /// <summary>
      /// Null by default, and a null assignment is accepted.
      /// </summary>
      public PhysicalAddress StaWifiCfgRemoteMac
      {
         get { return this.cfgWifiRemoteMac; }
         set { this.cfgWifiRemoteMac = value; }
      }
   }
}
