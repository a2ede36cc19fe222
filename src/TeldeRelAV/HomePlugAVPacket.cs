#region Using
using System;
using System.Text;
using System.Net.NetworkInformation;

using SoftPlugNetIf;

using SelroNor;
using SoftPlugMib;
#endregion

namespace TeldeRelAV
{
    /// <summary>
    /// Trame HomePlug AV (type Ethernet 0x88E1) : MMV, MMTYPE little-endian, l'OUI pour les
    /// messages constructeur, puis les données. Une requête de code X est confirmée par X + 1.
    /// NetIf crée un NetPacket ; le thread de réception en fait un HomePlugAVPacket pour les
    /// trames AV et appelle DecodePacket.
    /// </summary>
    public partial class HomePlugAVPacket : NetPacket
    {
        #region private fields

        byte MMV;
        int MMTYPE;

        byte[] data;
        // position des données du message (après l'en-tête MMV/MMTYPE/OUI)
        int payload;

        bool erreur;

        /* statistiques sur les erreurs de reception */
        private int PacketTropCourt = 0;
        private int PacketIncoherent = 0;
        #endregion

        #region Constructor

        /// Constructor. We save only the relevant fields of the packet.
        public HomePlugAVPacket(object _packet) : base(_packet)
        {
            if (MacLength < HomePlugAVFields.HOMEPLUGAV_HEADER_LEN)
            {
                PacketTropCourt++;
                erreur = true;
                return;
            }

            // Les positions sont relatives aux données Ethernet, pas à la trame entière.
            data = EthernetData;
            MMV = data[HomePlugAVFields.HOMEPLUGAV_MMV_POS];
            MMTYPE = data[HomePlugAVFields.HOMEPLUGAV_MMTYPE_POS] + 256 * data[HomePlugAVFields.HOMEPLUGAV_MMTYPE_POS + 1];
            payload = HomePlugAVFields.HOMEPLUGAV_HEADER_LEN;

            // Un message constructeur porte l'OUI ; un autre OUI est compté incohérent et n'est
            // pas décodé.
            if (MMTYPE >= HomePlugAVFields.MMTYPE_VS_MIN && MMTYPE <= HomePlugAVFields.MMTYPE_VS_MAX)
            {
                if (MacLength < HomePlugAVFields.HOMEPLUGAV_VS_HEADER_LEN
                    || !SoftPlugComp.CompareBytes(data, HomePlugAVFields.HOMEPLUGAV_OUI_POS, HomePlugAVFields.HOMEPLUGAV_OUI, 0, HomePlugAVFields.HOMEPLUGAV_OUI.Length))
                {
                    PacketIncoherent++;
                    erreur = true;
                    return;
                }
                payload = HomePlugAVFields.HOMEPLUGAV_VS_HEADER_LEN;
            }

            if ((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.PACKET_RX) != 0)
                SoftPlugLogger.Dbg("RCV " + ToString());
        }

        /// Useful to log relevant fields of the packet
        public override string ToString()
        {
            return "HomePlugAV " + SrcMacAddrStr + "=>" + DstMacAddrStr + " MacLen=" + MacLength + " MMV=" + MMV + " MMTYPE=" + MMTYPE.ToString("X4");
        }

        /// <summary>
        /// The flag is set by the constructor or a decoder when the frame is too short or
        /// inconsistent.
        /// </summary>
        public bool Erreur
        {
            get { return this.erreur; }
        }
        #endregion

        #region Receive

        /// Decode an HomePlug AV packet once the object has been built
        public bool DecodePacket()
        {
            if (erreur)
                return false;

            // Requête d'un autre poste (ou d'un autre outil d'administration) : rien à faire.
            if ((MMTYPE & HomePlugAVFields.MMTYPE_MASK) == HomePlugAVFields.MMTYPE_REQ)
                return true;

            if ((MMTYPE & HomePlugAVFields.MMTYPE_MASK) == HomePlugAVFields.MMTYPE_CNF)
            {
                HomePlugAV_MMTYPE request = (HomePlugAV_MMTYPE)(MMTYPE - HomePlugAVFields.MMTYPE_CNF);
                switch (request)
                {
                    case HomePlugAV_MMTYPE.GetDeviceVersion:
                        return DecodeGetDeviceVersionConfirm();
                    case HomePlugAV_MMTYPE.NetworkInfo:
                        return DecodeNetworkInfoConfirm();
                    case HomePlugAV_MMTYPE.ReadModuleData:
                        return DecodeReadModuleDataConfirm();
                    case HomePlugAV_MMTYPE.CMBridgingInfo:
                        return DecodeBridgingInfoConfirm();
                    case HomePlugAV_MMTYPE.SetEncryptionKey:
                        return DecodeSetEncryptionKeyConfirm();
                    case HomePlugAV_MMTYPE.GetNvmParameters:
                    case HomePlugAV_MMTYPE.WriteModuleData:
                    case HomePlugAV_MMTYPE.CommitModules:
                    case HomePlugAV_MMTYPE.ResetDevice:
                        return DecodeUpgradeConfirm(request);
                }
            }

            // error message
            SoftPlugLogger.Dbg("DecodePacket(" + ToString() + ") : Inconnu");
            return false;
        }

        /// <summary>
        /// A confirmation shorter than the fields read is counted and flagged, but still returns
        /// true, so it is treated as handled.
        /// </summary>
        private bool TropCourt(int _len)
        {
            if (MacLength >= payload + _len)
                return false;
            PacketTropCourt++;
            erreur = true;
            return true;
        }

        /// <summary>
        /// Crée la NetPlug AV inconnue, ou met à jour le protocole et le type d'une NetPlug
        /// connue, puis la marque présente. null si la création échoue.
        /// </summary>
        private NetPlug TouchNetPlugAV(byte[] _mac)
        {
            NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(_mac);
            if (np == null)
            {
                try
                {
                    // A new AV NetPlug waits in the AV placeholder segment until its NMK is read.
                    np = new NetPlug(_mac, SoftPlug.Segments.NoAVSegment);
                    np.NetPlugCfgType = NetPlugType.CPL200M;
                    np.NetPlugProtocol = HomePlugProtocol.HomePlugAV;
                    np.Touch();
                    SoftPlug.NetPlugs.Add(np);
                }
                catch (Exception Err)
                {
                    SoftPlugLogger.Info("HomePlugAVPacket: NetPlug=" + HexEncoding.ToString(_mac) + " ERR=" + Err.Message);
                    return null;
                }
            }
            else
            {
                if (np.NetPlugProtocol != HomePlugProtocol.HomePlugAV)
                    np.NetPlugProtocol = HomePlugProtocol.HomePlugAV;
                if (np.NetPlugCfgType != NetPlugType.CPL200M)
                    np.NetPlugCfgType = NetPlugType.CPL200M;
                np.Touch();
            }
            return np;
        }

        #region VS_SW_VER (0xA000)
        /// <summary>
        /// Every AV adapter answers the broadcast request with its firmware version: the answer
        /// creates the NetPlug (CPL200M, protocol HomePlugAV) and keeps it present.
        /// </summary>
        public bool DecodeGetDeviceVersionConfirm()
        {
            if (TropCourt(GetDeviceVersionFields.CNF_VERSION_POS))
                return true;
            if (data[payload + GetDeviceVersionFields.CNF_STATUS_POS] != 0)
            {
                erreur = true;
                return true;
            }

            // La chaîne s'arrête à sa longueur, au premier zéro ou à la fin de la trame.
            int pos = payload + GetDeviceVersionFields.CNF_VERSION_POS;
            int len = Math.Min(data[payload + GetDeviceVersionFields.CNF_VERLENGTH_POS], MacLength - pos);
            string version = Encoding.ASCII.GetString(data, pos, len).Split('\0')[0];

            byte[] mac = SrcMacAddr;
            if (upgradeMacAddr != null && SoftPlugComp.CompareBytes(mac, upgradeMacAddr.GetAddressBytes()))
                lastDeviceVersion = version;

            NetPlug np = TouchNetPlugAV(mac);
            if (np == null)
                return false;
            if (np.NetPlugFirmwareVersion != version)
            {
                np.NetPlugFirmwareVersion = version;
                np.NetPlugVersion = GetVersionFromFirmware(version);
            }
            return true;
        }

        /// <summary>
        /// "…MAC-a-b-…" gives a * 256 + b (the layout of HomePlugAVFirmwareVersion), 0 when the
        /// string has no such fields.
        /// </summary>
        private static int GetVersionFromFirmware(string _version)
        {
            int major, minor;
            int i = _version.IndexOf("MAC-");
            if (i < 0)
                return 0;
            string[] nums = _version.Substring(i + 4).Split('-');
            if (nums.Length < 2 || !int.TryParse(nums[0], out major) || !int.TryParse(nums[1], out minor))
                return 0;
            return major * 256 + minor;
        }

        /// <summary>
        /// Send a Get Device Version Request
        /// </summary>
        public static bool SendGetDeviceVersion(PhysicalAddress _macAddr)
        {
            return SendMME(_macAddr, HomePlugAV_MMTYPE.GetDeviceVersion, null, 0);
        }
        #endregion

        #region VS_NW_INFO (0xA038)
        /// <summary>
        /// Only the local adapter answers (request sent to MAC_DEFAULT_MANAGEMENT): it is the
        /// root; the stations of its networks are the remote adapters, in its segment, with the
        /// average PHY rates it sees toward them.
        /// </summary>
        public bool DecodeNetworkInfoConfirm()
        {
            if (TropCourt(NetworkInfoFields.CNF_NETWORKS_POS))
                return true;

            NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(SrcMacAddr);
            // on apprend la NetPlug lors du GetDeviceVersion
            if (np == null)
                return true;
            np.TouchRoot();
            np.Touch();
            Segment seg = np.NetPlugIsSegment;

            int numNetworks = data[payload + NetworkInfoFields.CNF_NUMAVLNS_POS];
            int pos = NetworkInfoFields.CNF_NETWORKS_POS;
            for (int n = 0; n < numNetworks; n++)
            {
                if (TropCourt(pos + NetworkInfoFields.NETWORK_LEN))
                    return true;
                int numStations = data[payload + pos + NetworkInfoFields.NUMSTAS_POS];
                pos += NetworkInfoFields.NETWORK_LEN;
                for (int s = 0; s < numStations; s++)
                {
                    if (TropCourt(pos + NetworkInfoFields.STATION_LEN))
                        return true;
                    byte[] mac = new byte[HomePlugAVFields.MAC_SIZE];
                    Array.Copy(data, payload + pos + NetworkInfoFields.STATION_MAC_POS, mac, 0, HomePlugAVFields.MAC_SIZE);
                    NetPlug npi = SoftPlug.NetPlugs.GetNetPlugByMacAddr(mac);
                    if (npi != null && npi != np)
                    {
                        // Any adapter listed by the local one is remote, in the local one's
                        // segment.
                        if (npi.NetPlugIsRoot)
                            npi.NetPlugIsRoot = false;
                        if (npi.NetPlugIsSegment != seg)
                            npi.NetPlugIsSegment = seg;
                        // The local adapter's TX rate toward the station is the station's receive
                        // rate, and its RX rate the station's transmit rate.
                        npi.NetPlugRateRx = data[payload + pos + NetworkInfoFields.STATION_AVGTX_POS];
                        npi.NetPlugRateTx = data[payload + pos + NetworkInfoFields.STATION_AVGRX_POS];
                    }
                    pos += NetworkInfoFields.STATION_LEN;
                }
            }
            return true;
        }

        /// <summary>
        /// Send a Network Information Request
        /// </summary>
        public static bool SendGetNetworkInfo(PhysicalAddress _macAddr)
        {
            return SendMME(_macAddr, HomePlugAV_MMTYPE.NetworkInfo, null, 0);
        }
        #endregion

        #region VS_RD_MOD (0xA024) : NMK du bloc de paramètres (PIB)
        /// <summary>
        /// The local adapter returns the NMK of its parameter block: the NMK gives its segment (a
        /// new AV segment when none has this key) and NekLue tells that a correct key was read.
        /// </summary>
        public bool DecodeReadModuleDataConfirm()
        {
            if (TropCourt(ReadModuleDataFields.CNF_DATA_POS))
                return true;
            // Only the NMK read is decoded.
            if (data[payload + ReadModuleDataFields.CNF_MODULEID_POS] != ReadModuleDataFields.MODULE_PIB
                || HexEncoding.GetIntFromByte4LSB(data, (uint)(payload + ReadModuleDataFields.CNF_OFFSET_POS)) != ReadModuleDataFields.PIB_NMK_OFFSET)
                return true;

            byte[] mac = SrcMacAddr;
            NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(mac);
            if (np == null)
                return true;

            if (data[payload + ReadModuleDataFields.CNF_STATUS_POS] != 0
                || data[payload + ReadModuleDataFields.CNF_LENGTH_POS] + 256 * data[payload + ReadModuleDataFields.CNF_LENGTH_POS + 1] < HomePlugAVFields.NMK_SIZE
                || TropCourt(ReadModuleDataFields.CNF_DATA_POS + HomePlugAVFields.NMK_SIZE))
            {
                np.NekLue = false;
                erreur = true;
                return true;
            }

            byte[] nmk = new byte[HomePlugAVFields.NMK_SIZE];
            Array.Copy(data, payload + ReadModuleDataFields.CNF_DATA_POS, nmk, 0, HomePlugAVFields.NMK_SIZE);
            HomePlugKey key = new HomePlugKey(nmk, HomePlugKeyType.HomePlugAV_NMK);
            // on cherche le segment par le NMK
            Segment seg = SoftPlug.Segments.GetSegmentByNEK(key);
            if (seg == null)
            {
                try
                {
                    seg = new Segment(null, SegmentType.HomePlugAV, key);
                    SoftPlug.Segments.Add(seg);
                }
                catch (Exception e)
                {
                    SoftPlugLogger.Info("DecodeReadModuleDataConfirm: NetPlug=" + HexEncoding.ToString(mac) + " NMK=" + key + " ERR=" + e.Message);
                    return false;
                }
            }

            // un NMK lu signifie que l'on est root
            np.TouchRoot();
            if (np.NetPlugProtocol != HomePlugProtocol.HomePlugAV)
                np.NetPlugProtocol = HomePlugProtocol.HomePlugAV;
            if (np.NetPlugIsSegment != seg)
                np.NetPlugIsSegment = seg;
            np.NekLue = true;
            np.Touch();
            return true;
        }

        /// <summary>
        /// Send a Read Module Data Request for the NMK of the parameter block
        /// </summary>
        public static bool SendReadNMK(PhysicalAddress _macAddr)
        {
            byte[] req = new byte[ReadModuleDataFields.REQ_LEN];
            req[ReadModuleDataFields.REQ_MODULEID_POS] = ReadModuleDataFields.MODULE_PIB;
            // length and offset are little-endian and below 256: only their first byte is set
            req[ReadModuleDataFields.REQ_LENGTH_POS] = HomePlugAVFields.NMK_SIZE;
            req[ReadModuleDataFields.REQ_OFFSET_POS] = (byte)ReadModuleDataFields.PIB_NMK_OFFSET;
            return SendMME(_macAddr, HomePlugAV_MMTYPE.ReadModuleData, req, req.Length);
        }
        #endregion

        #region CM_BRG_INFO (0x6020)
        /// <summary>
        /// Each adapter lists the addresses bridged behind it. Those of a remote adapter become its
        /// stations; those of the local one go to the local pseudo NetPlug, unless they are
        /// present behind a remote adapter, as for the HomePlug 1.0 local bridge table.
        /// </summary>
        public bool DecodeBridgingInfoConfirm()
        {
            if (TropCourt(BridgingInfoFields.CNF_BDA_POS))
                return true;

            NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(SrcMacAddr);
            if (np == null || data[payload + BridgingInfoFields.CNF_BSF_POS] == 0)
                return true;

            int numBda = data[payload + BridgingInfoFields.CNF_NBDA_POS];
            if (TropCourt(BridgingInfoFields.CNF_BDA_POS + numBda * HomePlugAVFields.MAC_SIZE))
                return true;

            bool local = np.NetPlugIsRoot;
            //on teste le netplug root pour le remonter dans toutes les stations jointes autonomes !
            NetPlug behind = local ? SoftPlug.NetPlugs.PseudoNetPlugLocale : np;
            for (int i = 0; i < numBda; i++)
            {
                byte[] host = new byte[HomePlugAVFields.MAC_SIZE];
                Array.Copy(data, payload + BridgingInfoFields.CNF_BDA_POS + i * HomePlugAVFields.MAC_SIZE, host, 0, HomePlugAVFields.MAC_SIZE);

                // skip multicast
                if ((host[0] & 1) == 1)
                    continue;

                Station stat = SoftPlug.Stations.GetStationByMacAddr(host);
                if (stat == null)
                {
                    try
                    {
                        stat = new Station(host, null, StationType.OTHER, behind, null, false);
                        stat.Touch();
                        SoftPlug.Stations.Add(stat);
                    }
                    catch (Exception e)
                    {
                        SoftPlugLogger.Info("DecodeBridgingInfoConfirm: NetPlug=" + np + " Station=" + HexEncoding.ToString(host) + " ERR=" + e.Message);
                    }
                    continue;
                }
                if (stat.StaIsNetPlug != behind)
                {
                    // a local table does not take a station present behind a remote NetPlug
                    if (local && stat.StaIsNetPlug != null && !stat.StaIsNetPlug.NetPlugIsRoot && stat.StaPresent)
                        continue;
                    stat.StaIsNetPlug = behind;
                }
                stat.Touch();
            }
            return true;
        }

        /// <summary>
        /// Send a Bridging Information Request
        /// </summary>
        public static bool SendGetBridgingInfo(PhysicalAddress _macAddr)
        {
            return SendMME(_macAddr, HomePlugAV_MMTYPE.CMBridgingInfo, null, 0);
        }
        #endregion

        #endregion

        #region send

        /// <summary>
        /// Discovery round: the version of every AV adapter (broadcast), the network information
        /// and the NMK of the local one, and the addresses bridged behind every adapter. The
        /// confirmations are decoded by DecodePacket.
        /// </summary>
        public static bool SendDiscoveryRequests()
        {
            bool ok = SendGetDeviceVersion(HomePlugAVFields.MAC_BROADCAST);
            ok &= SendGetNetworkInfo(HomePlugAVFields.MAC_DEFAULT_MANAGEMENT);
            ok &= SendReadNMK(HomePlugAVFields.MAC_DEFAULT_MANAGEMENT);
            ok &= SendGetBridgingInfo(HomePlugAVFields.MAC_BROADCAST);
            return ok;
        }

        /// <summary>
        /// Sends one management message: MMV, MMTYPE, the OUI for a vendor message, then
        /// _payloadLen bytes of _payload, in a frame of at least 60 bytes.
        /// </summary>
        private static bool SendMME(PhysicalAddress _macAddr, HomePlugAV_MMTYPE _mmtype, byte[] _payload, int _payloadLen)
        {
            int mmtype = (int)_mmtype;
            int offset = HomePlugAVFields.HOMEPLUGAV_MACHEADER_LEN;
            byte[] packet = new byte[HomePlugAVFields.HOMEPLUGAV_MIN_FRAME_LEN + HomePlugAVFields.HOMEPLUGAV_VS_HEADER_LEN + _payloadLen];

            packet[offset + HomePlugAVFields.HOMEPLUGAV_MMV_POS] = HomePlugAVFields.HOMEPLUGAV_MMV;
            packet[offset + HomePlugAVFields.HOMEPLUGAV_MMTYPE_POS] = (byte)(mmtype & 0xFF);
            packet[offset + HomePlugAVFields.HOMEPLUGAV_MMTYPE_POS + 1] = (byte)(mmtype >> 8);
            if (mmtype >= HomePlugAVFields.MMTYPE_VS_MIN && mmtype <= HomePlugAVFields.MMTYPE_VS_MAX)
            {
                Array.Copy(HomePlugAVFields.HOMEPLUGAV_OUI, 0, packet, offset + HomePlugAVFields.HOMEPLUGAV_OUI_POS, HomePlugAVFields.HOMEPLUGAV_OUI.Length);
                offset += HomePlugAVFields.HOMEPLUGAV_VS_HEADER_LEN;
            }
            else
            {
                offset += HomePlugAVFields.HOMEPLUGAV_HEADER_LEN;
            }
            if (_payloadLen > 0)
                Array.Copy(_payload, 0, packet, offset, _payloadLen);
            offset = Math.Max(offset + _payloadLen, HomePlugAVFields.HOMEPLUGAV_MIN_FRAME_LEN);

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugAVFields.HOMEPLUGAV_MTYPE, packet, offset);
                if ((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.PACKET_TX) != 0)
                    SoftPlugLogger.Dbg("SND HomePlugAV " + _mmtype + " macAddr=" + _macAddr + " len=" + offset);
            }
            catch (Exception e)
            {
                SoftPlugLogger.Info("SendMME " + _mmtype + " macAddr=" + _macAddr + " error :" + e.Message);
                return false;
            }
            return true;
        }
        #endregion
    }
}
