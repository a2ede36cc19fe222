using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Tamir.IPLib;
using Tamir.IPLib.Packets;
using SelroNor;
using SoftPlugMib;
using System.Diagnostics;

namespace SoftPlugNetIf
{
    /// <summary>
    /// Describes the class NetInf used to manage the NetIf SoftPlug plugin
    /// </summary>
    public static class NetIf
    {

        /// <summary>
        /// Filled once by InitNetIf; DeviceCount throws NullReferenceException if read before that
        /// call.
        /// </summary>
        private static PcapDeviceList allPcapDevices;
        /// <summary>
        /// Only adapters with both a MAC and an IP string; every send and receive loops over this
        /// list, so its order gives DevIndex.
        /// </summary>
        private static PcapDeviceList usedPcapDevices;
        /// <summary>
        /// Our Ethernet types and ARP (0x806): the filter of every device opened.
        /// </summary>
        private const String filter = "ether proto 0x887b or 0x88e1 or 0x806";

        /// <summary>
        /// Initialisation du plugin NetIf
        /// </summary>
        public static void InitNetIf()
        {
            // Logged for diagnosis only; this list plays no part in choosing capture devices.
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                SoftPlugLogger.Info("NetIf NIC=" + adapter.Description +
                                    "\n     Mac=" + HexEncoding.ToString(adapter.GetPhysicalAddress().GetAddressBytes()) +
                                    " Ip=" + (adapter.GetIPProperties().UnicastAddresses.Count >= 1 ? adapter.GetIPProperties().UnicastAddresses[0].Address.ToString() : "") +
                                    " Id=" + adapter.Id +
                                    "\n     Type=" + adapter.NetworkInterfaceType + " Name=" + adapter.Name);
            }

            // A failure here means the capture library cannot be loaded, so it is rethrown and
            // initialisation stops.
            try
            {
                SoftPlugLogger.Info("NetIfPcap SharpPcapVersion : " + Tamir.IPLib.Version.GetVersionString());
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("NetIfPcap SharpPcapVersion : Impossible d'accéder à la wpcap.dll", ex);
                throw;
            }
            // Unlike the call above, a failure here is only logged and initialisation goes on.
            try
            {
                SoftPlugLogger.Info("NetIfPcap LibPcapVersion : " + SharpPcap.Version);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("NetIfPcap LibPcapVersion : Impossible d'accéder à la wpcap.dll", ex);
            }

            // Created before enumeration so UsedDeviceCount returns 0 rather than throwing if the
            // adapter lookup fails.
            usedPcapDevices = new PcapDeviceList();
            // The devices kept are published once opened and filtered: the reception thread reads
            // the list meanwhile and would open a device it finds closed on its own.
            PcapDeviceList used = new PcapDeviceList();
            try
            {
                allPcapDevices = SharpPcap.GetAllDevices();
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SharpPcap.GetAllDevices", ex);
                throw;
            }
            // No capture adapter at all is fatal for the plugin.
            if (allPcapDevices.Count < 1)
            {
                SoftPlugLogger.Info("Pas d'adaptateur disponible");
                throw new Exception("No winpcap adapter");
            }
            int intf = 0;
            foreach (PcapDevice dev in allPcapDevices)
            {
                intf += 1;
                SoftPlugLogger.Info(String.Format("NetIfPcap: intf={0} Descr={1}", intf, dev.PcapDescription));
                SoftPlugLogger.Info(String.Format("           intf={0} Name={1}", intf, dev.PcapName));
                // Config.LanIf names the only device to use; "ALL" keeps every device.
                if (!"ALL".Equals(SoftPlug.Config.LanIf) && !dev.PcapName.Equals(SoftPlug.Config.LanIf))
                    continue;
                if (dev is NetworkDevice)
                {
                    NetworkDevice nd = (NetworkDevice)dev;
                    // Null and empty strings are both rejected; entries without an address cannot
                    // be used as a frame source.
                    if ((nd.MacAddress != null) && (nd.IpAddress != null) && (!nd.MacAddress.Equals("")) && (!nd.IpAddress.Equals("")))   // filtre sur des entrées mac valides
                    {
                        used.Add(dev);
                        // A value that fails to parse is skipped silently, but the device stays in
                        // usedPcapDevices, and if the IP fails, its MAC is already in the list.
                        try
                        {
                            SoftPlug.SoftPlugMacAddresses.Add(PhysicalAddress.Parse(nd.MacAddress));       // ajout dans la liste d'équipements
                            SoftPlug.SoftPlugIPAddresses.Add(IPAddress.Parse(nd.IpAddress));
                        }
                        catch
                        {
                        }
                        SoftPlugLogger.Info(String.Format("           intf={0} mac={1} ip={2}", intf, nd.MacAddress, nd.IpAddress));
                    }
                    else
                    {
                        SoftPlugLogger.Info(String.Format("           intf={0} empty mac={1} ip={2}", intf, nd.MacAddress, nd.IpAddress));
                    }
                }
            }
            // Adapters were found but none had an address, which is also fatal.
            if (used.Count == 0)
            {
                SoftPlugLogger.Info("Pas d'adaptateur de type réseau disponible");
                throw new Exception("No winpcap netAdapter");
            }
            foreach (PcapDevice dev in used)
            {
                // Opened in non-promiscuous mode
                dev.PcapOpen(false, 20);

                // Here we set the filter by calling dev.PcapSetFilter.  The string 'filter' is matched against the packets.
                // We want to accept packets of our Ethernet types, and arp packets (0x806)
                // The filter applies per device, so only these three Ethernet types ever reach
                // NetIfGetNextPacket.
                dev.PcapSetFilter(filter);
            }
            usedPcapDevices = used;
        }

        public static int DeviceCount
        {
            get
            {
                return allPcapDevices.Count;
            }
        }

        public static int UsedDeviceCount
        {
            get
            {
                return usedPcapDevices.Count;
            }
        }


        /// <summary>
        /// Envoi packet sur l'interface Réseau
        /// </summary>
        public static void NetIfSendPacket(byte[] _dstAddr, byte[] _type, byte[] _packet, int _packetLength)
        {
            // The same frame goes out on every used adapter, each time with that adapter's own MAC
            // as source.
            foreach (PcapDevice dev in usedPcapDevices)
            {
                try
                {
                    // The caller's buffer is rewritten in place: bytes 0-5 destination, 6-11
                    // source, 12-13 type, so it must be at least 14 bytes long.
                    Array.Copy(_dstAddr, 0, _packet, 0, _dstAddr.Length);
                    // The source length is taken from _dstAddr, so a 6-byte destination gives a
                    // 6-byte source copy.
                    Array.Copy(((NetworkDevice)dev).MacAddressBytes, 0, _packet, 6, _dstAddr.Length);
                    _packet[12] = _type[0];
                    _packet[13] = _type[1];
                    // parfois le Pcap est fermé... on tente de le rouvrir
                    if (!dev.PcapOpened)
                    {
                        SoftPlugLogger.Info("NetIfSendPacket: Pcap est fermé pour le device " + dev.PcapDescription);
                        // Reopened as at startup, with the same filter.
                        dev.PcapOpen(false, 20);
                        dev.PcapSetFilter(filter);
                    }
                    if (dev.PcapOpened)
                    {
                        dev.PcapSendPacket(_packet, _packetLength);
                    }
                }
                catch
                {
                } 
            }
        }

        /// <summary>
        /// On lit sur l'interface réseau un message SoftPlug
        /// </summary>
        /// <returns>packet</returns>
        public static NetPacket NetIfGetNextPacket()
        {
            // Devices are polled in list order and the first one holding a frame wins, so a later
            // adapter is read only when the earlier ones have nothing.
            foreach (PcapDevice dev in usedPcapDevices)
            {
                try
                {
                    if (!dev.PcapOpened)
                    {
                        SoftPlugLogger.Info("NetIfGetNextpacket: Pcap est fermé pour le device " + dev.PcapDescription);
                        dev.PcapOpen(false, 20);
                        dev.PcapSetFilter(filter);
                    }
                    if (dev.PcapOpened)
                    {
                        Packet pkt = dev.PcapGetNextPacket();
                        if (pkt != null)
                        {
                            NetPacket pkt2 = new NetPacket(pkt);
                            // With several adapters DevIndex stays 0 whatever device the frame
                            // came from; only a single adapter gives a reliable index.
                            if (usedPcapDevices.Count == 1)
                                pkt2.DevIndex = usedPcapDevices.IndexOf(dev);		// il n'a pas fallu de sélection pour se transmettre
                            return pkt2;
                        }
                    }
                }
                catch
                {
                }
            }
            // Null means no device had a frame, or every attempt threw.
            return null;
        }

        /// <summary>
        /// Trace de l'arrivée d'un paquet (heure et longueur)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="packet"></param>
        private static void NetIf_OnPacketArrival(object sender, Packet packet)
        {
            DateTime dt = packet.PcapHeader.Date;
            int ln = packet.PcapHeader.PacketLength;

            Debug.WriteLine(string.Format("{0}:{1}:{2},{3} Len={4}", dt.Hour, dt.Minute, dt.Second, dt.Millisecond, ln));
        }



    }
}
