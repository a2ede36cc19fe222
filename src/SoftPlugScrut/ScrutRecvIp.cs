using System;
using System.Net;
using System.Threading;
using SelroNor;
using SoftPlugMib;
using SoftPlugNetIf;
using TeldeRel;

namespace SoftPlugScrut
{
    /// <summary>
    /// Thread de réception des trames : chaque trame lue est remise selon son type Ethernet
    /// </summary>
    public class ScrutRecvIp
    {
        /// <summary>
        /// Ne bloque que le côté IP (ARP) : les réponses HomePlug sont toujours décodées, la mise
        /// à jour du firmware les attend pendant que ce thread est verrouillé.
        /// </summary>
        public static bool Locked = true;      // true tant que pas initialisé

        public static void ScrutRecvIpThread()
        {
            SoftPlugLogger.Info("Début de la réception des trames HomePlug et ARP");
            while (Thread.CurrentThread.IsAlive)
            {
                NetPacket packet = null;
                try
                {
                    packet = NetIf.NetIfGetNextPacket();
                    // Plus aucune interface de capture : plus rien à recevoir
                    if (packet == null && NetIf.UsedDeviceCount == 0)
                        break;
                }
                catch
                {
                }
                // Rien de reçu (ou interface pas encore ouverte) : on ne boucle pas à vide
                if (packet == null)
                {
                    Thread.Sleep(10);
                    continue;
                }
                try
                {
                    if (packet.EthernetProtocol == HomePlugFields.HOMEPLUG_MTYPE_INT)
                    {
                        new HomePlugPacket(packet.LowLevelPacket).DecodePacket();
                    }
                    else if (packet.EthernetProtocol == 0x88E1)
                    {
                        // HomePlug AV : ici le décodage AV,
                        // new TeldeRelAV.HomePlugAVPacket(packet.LowLevelPacket).DecodePacket();
                    }
                    else if (packet.EthernetProtocol == 0x0806 && Locked == false)
                    {
                        DecodeArp(packet);
                    }
                }
                catch (Exception ex)
                {
                    SoftPlugLogger.Info("ScrutRecvIp: " + packet.SrcMacAddrStr + " type=" + packet.EthernetProtocol, ex);
                }
            }
        }

        /// <summary>
        /// ARP : l'adresse MAC et l'adresse IP de l'émetteur donnent son IP à la station connue
        /// </summary>
        private static void DecodeArp(NetPacket _packet)
        {
            byte[] arp = _packet.EthernetData;
            // htype(2) ptype(2) hlen(1) plen(1) oper(2) SHA(6) SPA(4) THA(6) TPA(4)
            if (arp == null || arp.Length < 28)
                return;
            byte[] mac = new byte[6];
            Array.Copy(arp, 8, mac, 0, 6);
            byte[] ip = new byte[4];
            Array.Copy(arp, 14, ip, 0, 4);
            IPAddress ipAddr = new IPAddress(ip);
            Station station = SoftPlug.Stations.GetStationByMacAddr(mac);
            if (station != null && !ipAddr.Equals(IPAddress.Any) && !ipAddr.Equals(station.StaIpAddrDyn))
            {
                station.StaIpAddrDyn = ipAddr;
                SoftPlugLogger.Info("ScrutRecvIp: station=" + station + " ip=" + ipAddr);
            }
        }
    }
}
