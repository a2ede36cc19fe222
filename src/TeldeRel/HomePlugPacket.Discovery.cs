using System;
using System.Diagnostics;
using System.Net.NetworkInformation;

using SelroNor;
using SoftPlugMib;
using SoftPlugNetIf;

namespace TeldeRel {
    public partial class HomePlugPacket : NetPacket {
        #region Intellon GetDeviceDescriptionPacket (0xA031)
        /// <summary>
        /// Decode the MME GetDeviceDescription response
        /// </summary>
        /// <returns>Packet decoded, NetPlug or changes in MIB</returns>
        public bool DecodeIntellonGetDeviceDescriptionResponse()
        {

            //
            // Check Packet Validity and get MME Data Size
            //
            byte MellenMin = (byte)(HomePlugFields.HOMEPLUG_MMEOUI_LEN + HomePlugFields.HOMEPLUG_MID_LEN +
                                     GetDevDescrFields.FLAGS_LEN + GetDevDescrFields.PROTOCOL_VERSION_LEN);

            // A packet too short to hold every field read below is counted and flagged, then
            // returns true. False is kept for failures while updating the MIB, so a short packet
            // is treated as handled.
            if ((MELEN < MellenMin) || (MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + MellenMin)))
            {
                PacketTropCourt++;
                erreur = true;
                return true;
            }

            //
            //  Decodage du paquet MME
            //
            int offset = HomePlugFields.HOMEPLUG_MMENTRY_POS;

            //
            // Extract Flags
            //
            byte Flags = data[offset + GetDevDescrFields.FLAGS_POS];
            // The unit is the local one (root) only when the masked connection bits equal the
            // local value. Other bits in the flags byte are ignored.
            bool isRoot = ((Flags & GetDevDescrFields.CONNECTION_FLAG_MASK) == GetDevDescrFields.CONNECTION_FLAG_LOCAL);

            //
            // Extract Protocol Version
            //
            int NPVersion = 0x0102;
            // The two identifier bytes must match before the version bytes are trusted. Otherwise
            // the reply is counted as incoherent, and the 0x0102 default is never stored.
            if ((data[offset + GetDevDescrFields.PROTOCOL_VERSION_POS + 0] == GetDevDescrFields.PROTOCOL_VERSION_ID[0])
              &&(data[offset + GetDevDescrFields.PROTOCOL_VERSION_POS + 1] == GetDevDescrFields.PROTOCOL_VERSION_ID[1]))
                NPVersion = ((data[offset + GetDevDescrFields.PROTOCOL_VERSION_MAJOR_POS]*256) +
                                    data[offset + GetDevDescrFields.PROTOCOL_VERSION_MINOR_POS]);

            else
            {
                PacketIncoherent++;
                erreur = true;
                return true;
            }


            

            //
            // Create MIB Objects
            //
            Segment newSegment = null;
            var mac = SrcMacAddr;
            NetPlug Np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(mac);
            if (Np == null) {
                if (isRoot) {
                    // Only a local unit reporting version 0x0106 gets a segment here. That segment
                    // is named by the hex string of the unit's own MAC, because no NEK is known
                    // yet.
                    if (NPVersion == 0x0106) { // V1_6 UNIQUEMENT
                        try {
                            newSegment = new Segment(null,
                                                      SegmentType.HomePlug14M85M,
                                                      HexEncoding.ToString(new PhysicalAddress(mac).GetAddressBytes())
                                                      );
                            if (newSegment!=null)
                            SoftPlug.Segments.Add(newSegment);
                        }
                        catch(Exception Err) {
                            // A failure to build the segment aborts before any NetPlug is created,
                            // so a later reply can try again.
                            SoftPlugLogger.Info("DecodeGetDeviceDescription: NetPlug="+HexEncoding.ToString(mac)+
                                                " NEK=auto source="+Err.Source+
                                                " msg="+Err.Message);
                            return false;
                        }
                    }
                } // qui cree un segmment NEK

                //
                // Create the new NetPlug
                //
                try {
                    // newSegment is still null unless the root 0x0106 branch above created one.
                    Np = new NetPlug(mac, newSegment);
                    if (Np != null) {
                        Np.NetPlugIsRoot = isRoot;
                        Np.NetPlugVersion = NPVersion;
                        Np.NetPlugCfgType = NetPlugType.CPL85M;
                        Np.NetPlugProtocol = HomePlugProtocol.HomePlug85M;
                        Np.Touch();
                        // TouchRoot is called only for the local unit, so non-root units only get
                        // Touch.
                        if (isRoot) Np.TouchRoot();
                        SoftPlug.NetPlugs.Add(Np);
                    }
                }
                catch(Exception Err) {
                    SoftPlugLogger.Info("DecodeIntellonGetDeviceDescriptionResponse: NetPlug="+mac+
                                        " ERR="+Err.Message);
                    return false;
                }

            } // end if Np == null

            else {
                // Update Liaison to Root
                if (Np.NetPlugIsRoot != isRoot)
                    Np.NetPlugIsRoot = isRoot;
                // Update canal protocol
                if (Np.NetPlugProtocol != HomePlugProtocol.HomePlug85M)
                        Np.NetPlugProtocol = HomePlugProtocol.HomePlug85M;
                // update NP version
                if (Np.NetPlugVersion != NPVersion)
                    Np.NetPlugVersion = NPVersion;
                // Update Np configuration if required
                if ((Np.NetPlugCfgType != NetPlugType.CPL85M) &&
                    (Np.NetPlugCfgType != NetPlugType.CPL85MHUB) )
                    Np.NetPlugCfgType = NetPlugType.CPL85M;
                
                
                
                // The unit is refreshed on every valid reply, even when no field changed.
                Np.Touch();
                if (isRoot) Np.TouchRoot();
            }// Existing Netplug

            return true;
        }

        /// <summary>
        /// Send a Get Device Description Request in broadcast
        /// </summary>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendGetDeviceDescription() {
            // With the broadcast address, every adapter on the local network can answer.
            return SendGetDeviceDescription(HomePlugFields.MAC_BROADCAST);
        }

        /// <summary>
        /// Send a Get Device Description Request
        /// </summary>
        /// <param name="_macAddr">Destination Mac Address of the request</param>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendGetDeviceDescription(PhysicalAddress _macAddr) {
            // A new array is zeroed, so every header byte not set below is sent as zero.
            Byte[] pkt = new Byte[64];

            //
            // Build the MAC Header
            //
            int pktLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            // Build the MMHeader
            byte mmeLen = 0;
            int offset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            pkt[offset + HomePlugFields.HOMEPLUG_MMEOUI_POS + 0] = HomePlugFields.HOMEPLUG_MMEOUI[0];
            pkt[offset + HomePlugFields.HOMEPLUG_MMEOUI_POS + 1] = HomePlugFields.HOMEPLUG_MMEOUI[1];
            pkt[offset + HomePlugFields.HOMEPLUG_MMEOUI_POS + 2] = HomePlugFields.HOMEPLUG_MMEOUI[2];
            pkt[offset + HomePlugFields.HOMEPLUG_MID_POS] = HomePlugFields.HOMEPLUG_DIRECTION_REQUEST;
            // The MID byte is the request-direction value plus 16.
            pkt[offset + HomePlugFields.HOMEPLUG_MID_POS] += (byte)HomePlugMID.GetDeviceDescription;
            mmeLen += (byte)(HomePlugFields.HOMEPLUG_MMEOUI_LEN + HomePlugFields.HOMEPLUG_MID_LEN);

            // Build the MM Type Header
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            // The entry type byte 2 is shared with the extended channel request below. The two
            // requests differ only in their MID and service data.
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecific;
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = mmeLen;
            // The sent length is the MAC header plus the MME header plus the OUI and MID bytes
            // counted in mmeLen.
            pktLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mmeLen;
            //
            // Send MME Request
            //
            try {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, pkt, pktLen);
            }
            catch(Exception Err) {
                SoftPlugLogger.Info("SendGetDeviceDescription error :"+Err.Message);
                return false;
            }
            return true;
        }
        #endregion

        #region Intellon GetNEK based on v1_6 (0xA021)
        /// <summary>
        /// Decode Get NEK Request
        /// </summary>
        /// <returns>Packet decoded, NetPlug or changes in MIB </returns>
        public bool DecodeIntellonGetNEKRequestV1_6()
        {
            // nothing todo, request from other NetPlug
            return true;
        }


        /// <summary>
        /// Decode Intellon Get Network Membership Key Response (v1_5 and later)
        /// </summary>
        /// <returns>Packet decoded, NetPlug or changes in MIB </returns>
        public bool DecodeIntellonGetNEKResponseV1_6()
        {
            //
            // Check Packet Validity and get MME Data Size
            //
            byte MellenMin = (byte)(GetNEKV1_6Fields.MID_LEN + GetNEKV1_6Fields.NEK_SELECT_LEN + GetNEKV1_6Fields.NEK_LEN);

            // This is the same short-packet rule as in the device description decoder. The packet
            // is counted and flagged, but not treated as a failure.
            if ((MELEN < MellenMin) || (MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + MellenMin))) {
                PacketTropCourt++;
                erreur = true;
                return true;
            }

            //
            // Create MIB Objects
            //
            byte[] mac = SrcMacAddr;            
            NetPlug Np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(mac);
            // A NEK reply from an unknown unit is dropped. The unit must first be created by a
            // device description reply, which also sets the version tested below.
            if (Np == null)
                return true; // on apprend le segment lors du GetDeviceDescription

            //
            // via V 1.6, vendor specific MME inside the intellon standard
            //
            byte[] Datx = new byte[HomePlugKeyFields.NEK_LEN];
            System.Array.Clear(Datx, 0, (int)HomePlugKeyFields.NEK_LEN);
            HomePlugKey Nekx = null;
            Segment Sg;

             // The NEK sits at a different offset depending on the stored version. Only exactly
             // 0x0106 uses the v1_6 layout, and every other version, including 0x0102, uses the
             // v1_8 layout.
             if ((Np.NetPlugVersion == 0x0106) ) { // original V1_6
                Array.Copy(data, MMEoffset + GetNEKV1_6Fields.NEK_POS, Datx, 0, (int)GetNEKV1_6Fields.NEK_LEN);
                // Only the first NEK_LEN-1 bytes are compared, so a key that differs from the
                // default only in its last byte counts as the default.
                if (SoftPlugComp.CompareBytes(Datx, 0, HomePlugKeyFields.DEFAULT_KEYX, 0, HomePlugKeyFields.NEK_LEN - 1))
                    // Hack pour corriger le problème de certains boitiers v1_6 :
                    // la clé par défaut fournie est invalide sur le dernier octet
                    Datx[7] = HomePlugKeyFields.DEFAULT_KEYX[7];

                // The key is built after the last-byte correction, so the segment lookup sees the
                // corrected default key.
                Nekx = new HomePlugKey(Datx, HomePlugKeyType.HomePlug14M85M_NEK);
                Sg = SoftPlug.Segments.GetSegmentByNEK(Nekx,(int)GetNEKV1_6Fields.NEK_LEN);
             } else {
                // new method ..VERSION OK AU 0108 authentication_state included
                Array.Copy(data, MMEoffset + GetNEKV1_8Fields.NEK_POS, Datx, 0, (int)GetNEKV1_8Fields.NEK_LEN);
                Nekx = new HomePlugKey(Datx, HomePlugKeyType.HomePlug14M85M_NEK);
                Sg = SoftPlug.Segments.GetSegmentByNEK(Nekx,(int)GetNEKV1_8Fields.NEK_LEN);
             }

            // The first reply carrying a given NEK creates its segment. Later units with the same
            // key join that existing segment.
            if (Sg == null) {
                try {
                    // Creation du segment
                    Sg = new Segment(null, SegmentType.HomePlug14M85M, Nekx);
                    if (Sg != null)
                        SoftPlug.Segments.Add(Sg);
                }
                catch (Exception Err) {
                    SoftPlugLogger.Info("DecodeIntellonGetNEKResponse: NetPlug=" + mac +
                                              " ERR=" + Err.Message);
                    return false;
                }
            }

            // Only the local unit answers this request, so the reply marks the sender as root.
            if (!Np.NetPlugIsRoot)
                Np.NetPlugIsRoot = true;
            Np.TouchRoot();


            // Update canal protocol
            if (Np.NetPlugProtocol != HomePlugProtocol.HomePlug85M)
                Np.NetPlugProtocol = HomePlugProtocol.HomePlug85M;
            // The unit is moved to the segment of the reported key, replacing any segment it had
            // before.
            Np.NetPlugIsSegment = Sg;
            Np.Touch();
            return true;
        }
        /// <summary>
        /// Send a Get NEK with version v1_6 segment in Broadcast
        /// </summary>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendGetNEK()
        {
            // The broadcast form always uses the v1_6 request layout.
            return SendGetNEKV1_6(HomePlugFields.MAC_BROADCAST);
        }

        /// <summary>
        /// Send a Get NEK with version v1_6 segment
        /// </summary>
        /// <param name="_macAddr">Destination Mac Address of the request</param>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendGetNEKV1_6(PhysicalAddress _macAddr)
        {
            Byte[] pkt = new Byte[64];
            //
            // Build the MAC Header
            //
            int pktLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            // Build the MMHeader
            byte mmeLen = 0;
            int offset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            // The request carries only its MID byte, so mmeLen is 1.
            pkt[offset + GetNEKV1_6Fields.MID_POS] = (byte)HomePlugMID.GetNetworkEncryptionKey;
            mmeLen += 1;

            // Build the MM Type Header
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            // The entry type byte 18 selects the NEK request.
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecificFromHost;
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = mmeLen;
            pktLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mmeLen;
            //
            // Send MME Request
            //
            try {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, pkt, pktLen);
            }
            catch (Exception Err) {
                SoftPlugLogger.Info("SendGetNEK error :" + Err.Message);
                return false;
            }
            return true;
        }
        #endregion

        #region HomePlug GetNetworkStatistics (0xA038)    
        /// <summary>
        ///  GetNetwork Statistics Response Message Structure ...
        ///  some undocmented fields exists, so ... no comment
        /// </summary>
        /// <returns></returns>
        public bool DecodeNetworkStatistics()
        {
            //
            // Check Packet length
            //
            if (MELEN < HomePlugPacket.GetNetStatsFields.MME_BASIC_LEN ||
                (MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + HomePlugPacket.GetNetStatsFields.MME_BASIC_LEN))) {
                PacketTropCourt++;
                erreur = true;
                return true;
            }
            
            //
            // Ignore Messages from Host (request)
            //

            if ( (data[MMEoffset + HomePlugPacket.GetNetStatsFields.NETW_CTRL_POS] &
                 HomePlugPacket.GetNetStatsFields.NETW_CTRL_ACTION_MASK)==
                 HomePlugPacket.GetNetStatsFields.NETW_CTRL_ACTION_FROM_HOST)
                return true;

            //
            // MIB : Create a new NetPlug or update info on existing one
            //
            byte[] mac = SrcMacAddr;
            NetPlug Np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(mac);
            // A unit first seen through a statistics reply is created as a root 14M unit, because
            // only the local unit answers with its network table.
            if (Np == null) {
                try {
                    Np = new NetPlug(mac);
                    if (Np != null) {
                        Np.NetPlugIsRoot = true;
                        Np.NetPlugProtocol = HomePlugProtocol.HomePlug14M;
                        Np.Touch();
                        Np.TouchRoot();
                        SoftPlug.NetPlugs.Add(Np);
                    }
                }
                catch (Exception Err) {
                    SoftPlugLogger.Info("DecodeNetworkStatisticsResponse: NetPlug=" + mac + " ERR=" + Err.Message);
                    return false;
                }
            } else {
                if (!Np.NetPlugIsRoot)
                    Np.NetPlugIsRoot = true;
                if (Np.NetPlugProtocol != HomePlugProtocol.HomePlug14M)
                    Np.NetPlugProtocol = HomePlugProtocol.HomePlug14M;
                Np.Touch();
                Np.TouchRoot();
            }
            //
            // Get Segment from possible root node and update others ...
            //

            Segment pseg = Np.NetPlugIsSegment;

            //
            // Look NetworkTable to spot others NetPlugs on the segment
            //
            for (int row = 0; row < 15; row++) {
                // The table is read as 15 fixed rows spaced CANAL1_LEN apart. For example, row 2
                // starts at CANAL1_POS + 2*CANAL1_LEN past the MME data. Rows are read whatever
                // MELEN says beyond the basic length.
                int canal1_pos = MMEoffset + HomePlugPacket.GetNetStatsFields.CANAL1_POS +
                                  (HomePlugPacket.GetNetStatsFields.CANAL1_LEN * row);
                byte[] dstMac = new byte[HomePlugPacket.GetNetStatsFields.NETW_DA_LEN];
                Array.Copy(data, canal1_pos + HomePlugPacket.GetNetStatsFields.NETW_DA_POS, 
                           dstMac, 0, HomePlugPacket.GetNetStatsFields.NETW_DA_LEN);
                // Ignore Multicast address
                if ((dstMac[0] & 0x01) == 0x01)
                    continue;

                // Stations listed in the table are never created here. Only units already in the
                // MIB are updated.
                NetPlug Np2 = SoftPlug.NetPlugs.GetNetPlugByMacAddr(dstMac);
                if (Np2 == null)
                    continue;
                    
                // A station seen in the local unit's table is remote, so it loses the root flag
                // and takes the reporter's segment. That segment may be null if the reporter has
                // none yet.
                if (Np2.NetPlugIsRoot)
                    Np2.NetPlugIsRoot = false;
                // The protocol and configuration type are filled in only when unknown, so a value
                // learned elsewhere is kept.
                if (Np2.NetPlugProtocol == HomePlugProtocol.Unkown)
                    Np2.NetPlugProtocol = HomePlugProtocol.HomePlug14M;
                if (Np2.NetPlugIsSegment != pseg)
                    Np2.NetPlugIsSegment = pseg;
                // dunno if it's 85M, but it can;t be 500 (only 14m dongles) 
                if (Np2.NetPlugCfgType == NetPlugType.UNKNOWN)
                    Np2.NetPlugCfgType = NetPlugType.CPL14M;
                    
                // The rate field is a 16-bit little-endian value. For example, bytes 0x34, 0x12
                // give 0x1234 = 4660 before conversion by getPhyRate.
                double phyRate = getPhyRate(
                                (data[canal1_pos + GetNetStatsFields.BYTES40_POS] +
                                 256 * data[canal1_pos + GetNetStatsFields.BYTES40_POS + 1]));
                Np2.NetPlugRateTx = (int)phyRate; // Update rate
                // Rx is set to -1 to mark that no receive rate comes from this table.
                Np2.NetPlugRateRx = -1; // dunno ..and dont'car
                
            } // End for Row
            return true;
        }

        /// <summary>
        /// Send a Get Network Statistics In Broadcast
        /// </summary>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendGetNetworkStatistics()
        {
            return SendGetNetworkStatistics(HomePlugFields.MAC_BROADCAST);
        }

        /// <summary>
        /// Send a Get Network Statistics
        /// </summary>
        /// <param name="_macAddr">Destination Mac Address of the request</param>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendGetNetworkStatistics(PhysicalAddress _macAddr)
        {
            Byte[] pkt = new Byte[GetNetStatsFields.MME_BASIC_LEN + 64];

            //
            // Build the MAC Header
            //
            int pktLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            // Build the MMHeader
            int mmeLen = 0;
            int offset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            // The request carries the from-host action. The decoder skips packets with that
            // action, so this tool's own requests are never read back as replies.
            pkt[offset + GetNetStatsFields.NETW_CTRL_POS] = GetNetStatsFields.NETW_CTRL_ACTION_FROM_HOST;
            mmeLen += HomePlugPacket.GetNetStatsFields.MME_BASIC_LEN;

            // Build the MM Type Header
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            // The entry type byte 26 selects the network statistics request.
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.NetworkStatistics;
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = (byte)mmeLen;
            pktLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mmeLen;
            //
            // Send MME Request
            //
            try{
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, pkt, pktLen);
            }
            catch(Exception Err) {
                SoftPlugLogger.Info("SendGetParametersStatistics :"+Err.Message);
                return false;
            }
            return true;
        } // end static       
        #endregion

        #region HomePlug GetParametersStatistics (0xA036)
        /// <summary>
        /// Decode the received "Get" ParametersStatisticsRequest
        /// </summary>
        /// <returns></returns>
        public bool DecodeParametersStatisticsRequest()
        {
            // There is another homeplug admin on the scene
            // update with his mac address so that SP knows it
            PhysicalAddress phy = null;
            try
            { // the source address may be malformed (e.g. during boot)
                // The PhysicalAddress constructor may throw on a malformed source, and that packet
                // is then ignored.
                phy = new PhysicalAddress(SrcMacAddr);
            }
            catch
            {
                // ignore malfromed packet ..
                return true;
            }
            // A request from an address that is not one of this tool's own means another
            // management tool is on the network. Its MAC and the time it was seen are kept.
            if (!SoftPlug.SoftPlugMacAddresses.Contains(phy))
            {
                SoftPlug.AutreHomePlugAdminDate = DateTime.Now;
                SoftPlug.AutreHomePlugAdminMac = phy;
            }
            return true;
        }


        /// <summary>
        /// Decode the received "Response" ParametersStatisticsRequest
        /// </summary>
        /// <returns></returns>
        public bool DecodeParametersStatisticsResponse()
        {

            //
            // Check Packet length
            //
            if (MELEN < HomePlugPacket.GetParamStatsFields.MME_LEN  ||
                (MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + HomePlugPacket.GetParamStatsFields.MME_LEN)) ) {
                PacketTropCourt++;
                erreur = true;
                return true;
            }
            //
            // MIB : Create a new NetPlug or update info on existing one
            //
            byte[] mac = SrcMacAddr;
            NetPlug Np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(mac);
            // A unit seen only through this reply is created as 14M but not as root, and gets no
            // segment.
            if (Np == null) {
                try {
                    Np = new NetPlug(mac);                    
                    if (Np != null) {
                        Np.NetPlugProtocol = HomePlugProtocol.HomePlug14M;
                        Np.Touch();
                        SoftPlug.NetPlugs.Add(Np);
                    }
                }
                catch (Exception Err) {
                    SoftPlugLogger.Info("DecodeParametersStatisticsResponse: NetPlug.macAddr=" +
                                        SelroNor.HexEncoding.ToString(mac) + " ERR=" + Err.Message);
                    return false;
                }
            }
            else { // NetPlug::NetPlugExists
                if (Np.NetPlugProtocol == HomePlugProtocol.Unkown)
                    Np.NetPlugProtocol = HomePlugProtocol.HomePlug14M;
                // now safe to update NetplugCfgType
                if (Np.NetPlugCfgType == NetPlugType.UNKNOWN)
                    if (DateTime.Now.Subtract(Np.NetPlugCreation).TotalSeconds > 30) // assume ex 85M took lot of time to appear
                        Np.NetPlugCfgType = NetPlugType.CPL14M;
                Np.Touch();
            }

            return true;
        }


        /// <summary>
        /// Send a Get Parameters Statistics In Broadcast
        /// </summary>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendGetParametersStatistics()
        {
            return SendGetParametersStatistics(HomePlugFields.MAC_BROADCAST);
        }

        /// <summary>
        /// Send a Get Parameters Statistics
        /// </summary>
        /// <param name="_macAddr">Destination Mac Address of the request</param>
        /// <returns></returns>
        public static bool SendGetParametersStatistics(PhysicalAddress _macAddr)
        {
            Byte[] pkt = new Byte[64];

            //
            // Build the MAC Header
            //
            int pktLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            // Build the MMHeader (no data for paramStats)
            int mmeLen = 0;
            // This request has no MME data, so MELEN is 0 and the packet is only the two headers.
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.ParametersAndStatisticsRequest;
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = (byte)mmeLen;
            pktLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mmeLen;
            //
            // Send MME Request
            //
            try{
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, pkt, pktLen);
            }
            catch(Exception Err) {
                SoftPlugLogger.Info("SendGetParametersStatistics :"+Err.Message);
                return false;
            }
            return true;
        } // end static           
        #endregion

        #region HomePlug SET_LOCAL_PARAMETERS (0xA000)
        /// <summary>
        /// Decodes the local parameters reply. It reads the NEK stored in EPROM, attaches the
        /// sender to the segment of that key and marks the segment active when it matches the
        /// configured one.
        /// </summary>
        public bool DecodeSetLocalParameters() {
                //
                // Assume request single, no decoding possible
                //
                if (MELEN == HomePlugPacket.LocalParamFields.MME_EXTENDED_REQ_LEN)
                    return true;

                //
                // Check Packet length
                //
                if (MELEN != HomePlugPacket.LocalParamFields.MME_EXTENDED_RSP_LEN  ||
                    (MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + HomePlugPacket.LocalParamFields.MME_EXTENDED_RSP_LEN)) ) {
                    PacketTropCourt++;
                    erreur = true;
                    return true;
                }

                //
                // Ignore lecture from RAM (debugging screen only)
                // 
                if (data[MMEoffset + HomePlugPacket.LocalParamFields.CTRL_POS] !=
                             HomePlugPacket.LocalParamFields.CTRL_RSP_EPROM) {
                    return true;
                }
                //
                // Extract Network Encryption Key
                // 
                byte[] nek = new byte[HomePlugPacket.LocalParamFields.NEK_LEN];
                System.Array.Copy(data, MMEoffset + HomePlugPacket.LocalParamFields.NEK_POS,
                                  nek, 0, HomePlugPacket.LocalParamFields.NEK_LEN);
                HomePlugKey Nekx = new HomePlugKey(nek, HomePlugKeyType.HomePlug14M85M_NEK);

                //
                // MIB : get segment related to this NEK. Create one if missing.
                //
                SoftPlugLogger.Dbg("MacAddr="+SrcMacAddrStr);
                // The source MAC is copied before the MIB calls below, and this copy is used for
                // every later lookup.
                byte[] nptmac = SrcMacAddr; // on sauve le mac avant de faire n'importe quoi
                // This lookup passes no key length, unlike the NEK reply decoder.
                Segment Sg = SoftPlug.Segments.GetSegmentByNEK(Nekx);
                if (Sg == null) {
                    try {
                        Sg = new Segment(null, SegmentType.HomePlug14M85M, Nekx);
                    if (Sg != null)
                        SoftPlug.Segments.Add(Sg);

                    }
                    catch (Exception Err) {
                        SoftPlugLogger.Info("DecodeLocalParameters: NetPlug="+nptmac+
                                                  " ERR="+Err.Message);
                        return false;
                    }
                } // end if Sg == null 
                //
                // MIB : Create a new NetPlug or update info on existing one
                //
                
                NetPlug Np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(nptmac);
                if (Np == null) {
                    try {
                        Np = new NetPlug(nptmac, Sg);
                        if (Np != null) {
                            Np.NetPlugProtocol = HomePlugProtocol.HomePlug14M;
                            Np.Touch();
                            Np.TouchRoot();
                            SoftPlug.NetPlugs.Add(Np);
                        }
                    }
                    catch (Exception Err) {
                        SoftPlugLogger.Info("DecodeNetworkStatisticsResponse: NetPlug="+nptmac+" ERR="+Err.Message);
                        return false;
                    }
                }
                else {
                    if (Np.NetPlugProtocol != HomePlugProtocol.HomePlug14M)
                        Np.NetPlugProtocol = HomePlugProtocol.HomePlug14M;
                    // The segment from the EPROM key always replaces the unit's current segment.
                    Np.NetPlugIsSegment = Sg;
                    Np.Touch();
                    Np.TouchRoot();
                } // end else

                //
                // Mark as Active Segment if required
                //
                if (Np.NetPlugCfgSegment != null) {
                    if (Np.NetPlugCfgSegment == Np.NetPlugIsSegment) {
                        Np.NetPlugActive = true;
                    }
                } 

                return true;
        }


        /// <summary>
        /// Send a Local Parameters Request In Broadcast
        /// </summary>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendSetLocalParameters() {
            return SendSetLocalParameters(HomePlugFields.MAC_BROADCAST);
        }

        /// <summary>
        /// Send a Local Parameters Request
        /// </summary>
        /// <param name="_macAddr">Destination Mac Address of the request</param>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendSetLocalParameters(PhysicalAddress _macAddr) {
            Byte[] pkt = new Byte[HomePlugPacket.LocalParamFields.MME_EXTENDED_REQ_LEN+64];

            //
            // Build the MAC Header
            //
            int pktLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            // Build the MMHeader
            int mmeLen = 0;
            int offset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            // Asking for an EPROM read makes the reply pass the CTRL check in
            // DecodeSetLocalParameters.
            pkt[offset + HomePlugPacket.LocalParamFields.CTRL_POS] =
                                HomePlugPacket.LocalParamFields.CTRL_REQ_READ_EPROM;
            mmeLen += HomePlugPacket.LocalParamFields.MME_EXTENDED_REQ_LEN;

            // Build the MM Type Header
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            // The entry type byte 25 selects the local parameters request.
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.SetLocalParameters;
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = (byte)mmeLen;
            pktLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mmeLen;
            //
            // Send MME Request
            //
            try {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, pkt, pktLen);
            }
            catch (Exception Err) {
                SoftPlugLogger.Info("SendLocalParameters :" + Err.Message);
                return false;
            }
            return true;
        } // end static


        #region Intellon Get Extended Channel Charactistics (0xA039)
        /// <summary>
        /// Decode Get Extended Characteristics Request
        /// </summary>
        /// <returns></returns>
        public bool DecodeIntellonGetExtendedChannelCharacteristicsRequest() {
            // nothing todo, request from other NetPlug
            return true;
        }

        /// <summary>
        /// Decode Get Extended Characteristics Response
        /// </summary>
        /// <returns></returns>
        public bool DecodeIntellonGetExtendedChannelCharacteristicsResponse() {
            // for the moment, we juste track the fact the we have a intellon
            System.Diagnostics.Debug.WriteLine("DecodeIntellonGetExtendedCharacteristicsResponse: NetPlug=" + SrcMacAddrStr);
            return true;
        }

        /// <summary>
        /// Send a Extended Characteristics Request in Broadcast
        /// </summary>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendGetExtendedChannelCharacteristics() {
            return SendGetExtendedChannelCharacteristics(HomePlugFields.MAC_BROADCAST);
        }

        /// <summary>
        /// Send a Extended Characteristics Request
        /// </summary>
        /// <param name="_macAddr">Destination Mac Address of the request</param>
        /// <returns>true if request is successfully sent</returns>
        public static bool SendGetExtendedChannelCharacteristics(PhysicalAddress _macAddr) {

            Byte[] pkt = new Byte[64];

            //
            // Build the MAC Header
            //
            int pktLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            // Build the MMHeader
            byte mmeLen = 0;
            // dataLen counts the service data that follows the OUI and MID. It is kept apart from
            // mmeLen.
            int dataLen = 0;

            int offset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            int msgData = offset + HomePlugFields.HOMEPLUG_MSGDATA_POS;

            // let's set the service msg data
            pkt[msgData + HomePlugPacket.GetExtChannelCharFields.NUM_STATIONS_POS] =
                HomePlugPacket.GetExtChannelCharFields.NUM_STATIONS_RETRIEVE_ALL;
            // The station count is set to the retrieve-all value, so one request covers every
            // station.
            dataLen += HomePlugPacket.GetExtChannelCharFields.NUM_STATIONS_LEN;

            // let's fill in the mme we want
            pkt[offset + HomePlugFields.HOMEPLUG_MMEOUI_POS + 0] = HomePlugFields.HOMEPLUG_MMEOUI[0];
            pkt[offset + HomePlugFields.HOMEPLUG_MMEOUI_POS + 1] = HomePlugFields.HOMEPLUG_MMEOUI[1];
            pkt[offset + HomePlugFields.HOMEPLUG_MMEOUI_POS + 2] = HomePlugFields.HOMEPLUG_MMEOUI[2];
            pkt[offset + HomePlugFields.HOMEPLUG_MID_POS] = HomePlugFields.HOMEPLUG_DIRECTION_REQUEST;
            // The MID byte is the request-direction value plus 25.
            pkt[offset + HomePlugFields.HOMEPLUG_MID_POS] += (byte)HomePlugMID.GetExtendedChannelCharacteristics;


            // Write the Data Length (Service Data Length Field) in the packet

            pkt[offset + HomePlugFields.HOMEPLUG_MSGDATALENGTH_POS] = (byte)(dataLen % 256);
            // The service data length is written little-endian. For example, 300 is written as 44,
            // then 1. Here it is 1 and 0 for the single station-count field.
            pkt[offset + HomePlugFields.HOMEPLUG_MSGDATALENGTH_POS + 1] = (byte)(dataLen / 256);

            // MELEN counts only the OUI and MID, but pktLen below also adds the length field and
            // the service data.
            mmeLen += (byte)(HomePlugFields.HOMEPLUG_MMEOUI_LEN + HomePlugFields.HOMEPLUG_MID_LEN);

            // Build the MM Type Header
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecific;
            pkt[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = mmeLen;
            // The total is the MAC header, the MME header, the OUI and MID, the service data and
            // its 2-byte length field.
            pktLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mmeLen + dataLen + HomePlugFields.HOMEPLUG_MSGDATALENGTH_LEN;
            //
            // Send MME Request
            //
            try {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, pkt, pktLen);
            }
            catch (Exception Err) {
                SoftPlugLogger.Info("SendGetExtendedChannelCharacteristics error :" + Err.Message);
                return false;
            }
            return true;
        } // end static      

        /// <summary>
        /// Decode Get Channels Capacities Request
        /// </summary>
        /// <returns>Packet decoded, NetPlug or changes in MIB </returns>
        public bool DecodeIntellonGetChannelCapacitiesRequest() {
            // nothing todo, request from other NetPlug
            return true;
        }
        #endregion
        #endregion
    }
}
