using System;
using System.Net.NetworkInformation;
using System.Threading;
using SelroNor;
using SoftPlugMib;
using TeldeRel;
using TeldeRelAV;

namespace SoftPlugScrut
{
    /// <summary>
    /// Thread d'envoi du cycle de découverte des NetPlugs HomePlug 1.0/85M
    /// </summary>
    public class ScrutSend
    {
        public static bool Locked = true;      // true tant que pas initialisé

        /// <summary>
        /// Une NetPlug est absente 10 s après sa dernière réponse (NetPlug.delaiNetPlugAbsente) :
        /// un cycle toutes les 2 s la revoit plusieurs fois avant.
        /// </summary>
        private const int PeriodeCycle = 2000;

        public static void ScrutSendThread()
        {
            SoftPlugLogger.Info("Début de la scrutation des NetPlugs");
            int cycle = 0;
            while (Thread.CurrentThread.IsAlive)
            {
                if (Locked == true)
                {
                    Thread.Sleep(500);
                }
                else
                {
                    try
                    {
                        EnvoiCycle(cycle++);
                    }
                    catch (Exception ex)
                    {
                        // la liste des NetPlugs peut changer pendant le parcours : on reprend au cycle suivant
                        SoftPlugLogger.Info("ScrutSend", ex);
                    }
                    Thread.Sleep(PeriodeCycle);
                }
            }
        }

        private static void EnvoiCycle(int _cycle)
        {
            // En broadcast : chaque NetPlug répond selon son type (85M : description, 14M locale :
            // paramètres locaux et statistiques réseau, toutes : paramètres et statistiques)
            HomePlugPacket.SendGetDeviceDescription();
            HomePlugPacket.SendGetParametersStatistics();
            HomePlugPacket.SendSetLocalParameters();
            HomePlugPacket.SendGetNetworkStatistics();
            // Le décodage prend la direction de la dernière requête : une seule par cycle
            HomePlugPacket.SendGetChannelCapacities(_cycle % 2 == 0);

            // Aux NetPlugs locales : NEK et tables de pont selon le protocole et la version
            foreach (NetPlug np in SoftPlug.NetPlugs.GetRoots())
            {
                PhysicalAddress mac = np.NetPlugMacAddress;
                if (np.NetPlugProtocol == HomePlugProtocol.HomePlug85M)
                {
                    if (np.NetPlugFirmwareVersion == null)
                        HomePlugPacket.SendGetFirmwareVersionRequest(mac);
                    if (np.NetPlugVersion == HomePlugFirmwareVersion.V1_5)
                    {
                        HomePlugPacket.SendReadNekMemoryV1_5(mac);
                        HomePlugPacket.SendGetLocalBridgeV1_5(mac);
                        HomePlugPacket.SendGetRemoteBridgeV1_5(mac);
                    }
                    else
                    {
                        HomePlugPacket.SendGetNEKV1_6(mac);
                        HomePlugPacket.SendGetLocalBridgeV1_6(mac);
                        HomePlugPacket.SendGetRemoteBridgeV1_6(mac);
                    }
                }
                else if (np.NetPlugProtocol == HomePlugProtocol.HomePlug14M)
                {
                    HomePlugPacket.SendGetBridgingCharacteristics(false, 0, mac);
                    // Deux NetPlugs distantes par index de table
                    int distantes = np.NetPlugIsSegment != null ? np.NetPlugIsSegment.GetRemoteNetPlugs().Count : 0;
                    for (byte index = 0; index * 2 < Math.Max(distantes, 1); index++)
                        HomePlugPacket.SendGetBridgingCharacteristics(true, index, mac);
                }
            }

            // HomePlug AV : version, réseau, NMK de la locale et ponts de chaque NetPlug AV
            HomePlugAVPacket.SendDiscoveryRequests();
        }
    }
}
