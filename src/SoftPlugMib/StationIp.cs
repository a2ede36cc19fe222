/*
 * Extends Station with configured IP settings: a DHCP flag, address, mask, default gateway and a
 * management password. The short constructor sets only the DHCP flag, so the address, mask and
 * gateway stay null until their properties are set. The long constructor sets all of them. Neither
 * constructor sets the password, so it stays null until StaIpCfgMngtPasswd is assigned. ToString
 * has to cope with a null address.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace SoftPlugMib
{
   public class StationIp : Station
   {
      private IPAddress cfgIpAddr;
      private IPAddress cfgIpMask;
      private IPAddress cfgIpDefaultGw;
      private Boolean cfgIpDhcp;
      private String cfgIpMngtPasswd;

      /// <summary>
      /// Used by Stations.Migrate2StationIp (through the subclasses) with DHCP on and no addresses.
      /// </summary>
      public StationIp (String _macAddr, String _name, StationType _type, NetPlug _isNetPlug, NetPlug _cfgNetPlug, Boolean _config, Boolean _dhcp)
         : base (_macAddr, _name, _type, _isNetPlug, _cfgNetPlug, _config)
      {
         this.cfgIpDhcp = _dhcp;
      }

      public StationIp (String _macAddr, String _name, StationType _type, NetPlug _isNetPlug, NetPlug _cfgNetPlug, Boolean _config, Boolean _dhcp, IPAddress _ipAddr, IPAddress _ipMask, IPAddress _defaultGw)
         : base (_macAddr, _name, _type, _isNetPlug, _cfgNetPlug, _config)
      {
         this.cfgIpDhcp = _dhcp;
         this.cfgIpAddr = _ipAddr;
         this.cfgIpMask = _ipMask;
         this.cfgIpDefaultGw = _defaultGw;
      }

      public Boolean StaIpCfgDhcp
      {
         get { return this.cfgIpDhcp; }
         set { this.cfgIpDhcp = value; }
      }

      public IPAddress StaIpCfgAddr
      {
         get { return this.cfgIpAddr; }
         set { this.cfgIpAddr = value; }
      }

      public IPAddress StaIpCfgMask
      {
         get { return this.cfgIpMask; }
         set { this.cfgIpMask = value; }
      }

      public IPAddress StaIpCfgDefaultGW
      {
         get { return this.cfgIpDefaultGw; }
         set { this.cfgIpDefaultGw = value; }
      }

      public String StaIpCfgMngtPasswd
      {
         get { return this.cfgIpMngtPasswd; }
         set { this.cfgIpMngtPasswd = value; }
      }

      public override String ToString ()
      {
         return this.StaName + " " + (this.cfgIpAddr != null ? this.cfgIpAddr.ToString () : "") + " [" + this.StaMacAddr + "]";
      }

   }
}
