/*
 * Decodes HomePlug management responses about bridge tables, encryption keys and key
 * confirmations, and builds the matching requests and key-setting frames. Decoders read the
 * received frame in `data` (bounded by MacLength, with MMEoffset and MELEN describing the MME),
 * check its length, then update the shared registries SoftPlug.NetPlugs, SoftPlug.Stations and
 * SoftPlug.Segments. Bridged stations are attached either to the pseudo local NetPlug or to the
 * NetPlug that reports bridging them, and a NEK read from a plug's memory finds or creates its
 * segment. Senders fill a zeroed 64-byte buffer at offsets taken from the field classes and pass
 * it to NetIf.NetIfSendPacket, logging and returning false on an exception. ActiverSegment calls
 * SetNetworkEncryptionKey for each plug, which picks the 14M or 85M, local or remote sender.
 */
using System;
using System.Diagnostics;
using SoftPlugNetIf;
using SelroNor;
using SoftPlugMib;
namespace TeldeRel
{
    public partial class HomePlugPacket : NetPacket
    {
        /// <summary>
        /// Registers the stations in a root NetPlug's local bridge table and attaches them to the
        /// pseudo local NetPlug. It returns true on every path, including short frames and unknown
        /// senders. A bad frame shows only through erreur being set and the PacketTropCourt counter
        /// going up.
        /// </summary>
        public bool DecodeIntellonGetLocalBridgeResponseV1_6()
        {
            int offsetVSByte;
            int minrsp;
            int minlen;
            byte nadd;
            NetPlug root;
            NetPlug pNpl;

            // Index in data where the vendor-specific message data starts: the MME header length
            // plus the message-data position inside it. Every field position below is added to
            // this base.
            offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_LEN + HomePlugFields.HOMEPLUG_MSGDATA_POS;
            minrsp = offsetVSByte + TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.MIN_RSP_LEN;
            minlen = HomePlugFields.HOMEPLUG_MMEHEADER_LEN + minrsp;
            // The first check covers only the fixed part of the response. It must pass before the
            // address count is read, so that reading nadd cannot index past the received bytes.
            if (MacLength < minlen)
            {
                PacketTropCourt++;
                erreur = true;
                return true;
            }
            // The count is one byte, so there are at most 255 entries of ADDR1_LEN bytes each. For
            // example, if ADDR1_LEN were 8, three addresses would add 24 bytes to minrsp.
            nadd = data[offsetVSByte + TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.NUM_ADDRESS_POS];
            minrsp += nadd * TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.ADDR1_LEN;
            // The second comparison uses minrsp itself, which is the offset in data just past the
            // last address entry.
            minlen = minrsp;
            if (MacLength < minlen)
            {
                PacketTropCourt++;
                erreur = true;
                return true;
            }

            // Only a known NetPlug flagged as root is processed. Frames from any other sender are
            // dropped without being counted as errors.
            root = SoftPlug.NetPlugs.GetNetPlugByMacAddr(SrcMacAddr);
            if (root == null) return true;
            if (!root.NetPlugIsRoot) return true;

            // Every station taken from this table is given this one pseudo NetPlug as its owner.
            pNpl = SoftPlug.NetPlugs.PseudoNetPlugLocale;
            int locadd = offsetVSByte + TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.ADDR1_POS;
            for (int ind = 0; ind < nadd; ind++)
            {
                // Entry i starts at locadd + i * ADDR1_LEN, and the MAC sits at ADDR_MAC_POS
                // inside the entry.
                int addOffset = locadd + ind * TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.ADDR1_LEN;
                byte[] locMac = new byte[(int)TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.ADDR_MAC_LEN];
                Array.Copy(data, addOffset + TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.ADDR_MAC_POS, locMac, 0, (int)TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.ADDR_MAC_LEN);
                // A set low bit in the first MAC octet marks a group (multicast or broadcast)
                // address, so the entry is not treated as a station.
                if ((locMac[0] & 0x01) == 1) continue;
                Station loc = SoftPlug.Stations.GetStationByMacAddr(locMac);
                // An unknown MAC becomes a new Station of type OTHER owned by pNpl, which is
                // touched and then added to the registry. If the constructor throws, only this
                // entry is skipped and the loop goes on.
                if (loc == null)
                {
                    try
                    {
                        loc = new Station(locMac, null, StationType.OTHER, pNpl, null, false);
                        if (loc != null)
                        {
                            loc.Touch();
                            SoftPlug.Stations.Add(loc);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                else
                {
                    // A known station moves to pNpl unless it currently belongs to a non-root
                    // NetPlug and is present. In that case the entry is skipped and the station is
                    // not touched.
                    if (loc.StaIsNetPlug != pNpl)
                    {
                        if ((loc.StaIsNetPlug != null) && (loc.StaIsNetPlug != null) && (!loc.StaIsNetPlug.NetPlugIsRoot) && loc.StaPresent)
                        {
                            continue;
                        }
                        loc.StaIsNetPlug = pNpl;
                    }
                    // Touch runs whether or not the owner changed, but never for entries skipped
                    // above.
                    loc.Touch();
                }
            }
            return true;
        }

        /// <summary>
        /// This overload takes no address and sends through SendGetLocalBridgeV1_5 to
        /// HomePlugFields.MAC_BROADCAST.
        /// </summary>
        public static bool SendGetLocalBridgeV1_6()
        {
            return SendGetLocalBridgeV1_5(HomePlugFields.MAC_BROADCAST);
        }

        /// <summary>
        /// Builds a vendor-specific GetLocalBridgeTable request whose payload is a single operation
        /// byte, and sends it to _macAddr. Bytes that are not written keep the zero that new
        /// byte[64] gives them.
        /// </summary>
        public static bool SendGetLocalBridgeV1_6(System.Net.NetworkInformation.PhysicalAddress _macAddr)
        {
            byte[] buff = new byte[64];
            int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            byte mel = 0;
            int oper_len = 0;
            // offsetVSByte is the start of the vendor entry inside the MME header, and
            // offsetMMData is where the operation payload begins, past the OUI, MID and length
            // fields.
            int offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            int offsetMMData = offsetVSByte + HomePlugFields.HOMEPLUG_MSGDATA_POS;

            // oper_len counts payload bytes. It fills the two-byte message length field below and
            // also enters the total frame length.
            buff[offsetMMData + TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.OPER_POS] = TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.OPER_GET;
            oper_len += (int)TeldeRel.HomePlugPacket.GetLocalBridgeFieldsV1_6.OPER_LEN;

            /* Vendor Specific Part */
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MMEOUI_POS] = HomePlugFields.HOMEPLUG_MMEOUI[0];
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MMEOUI_POS + 1] = HomePlugFields.HOMEPLUG_MMEOUI[1];
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MMEOUI_POS + 2] = HomePlugFields.HOMEPLUG_MMEOUI[2];
            // The MID byte is the request-direction value with the message id added to it, not
            // ORed with it.
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MID_POS] = HomePlugFields.HOMEPLUG_DIRECTION_REQUEST;
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MID_POS] += (byte)HomePlugMID.GetLocalBridgeTable;
            // The payload length is stored high byte first. For example, oper_len 1 gives 0x00
            // 0x01, and oper_len 300 would give 0x01 0x2C.
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MSGDATALENGTH_POS] = (byte)(oper_len / 256);
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MSGDATALENGTH_POS + 1] = (byte)(oper_len % 256);
            // mel counts only the OUI and MID bytes. The payload and its two-byte length field are
            // added separately into hpPacketLength.
            mel += (byte)(HomePlugFields.HOMEPLUG_MMEOUI_LEN + HomePlugFields.HOMEPLUG_MID_LEN);

            /* Homeplug part */
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x01;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecific;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = mel;
            // Total = MAC header + MME header + mel + payload + length field. The sum must stay
            // within the 64-byte buffer.
            hpPacketLength += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mel + oper_len + HomePlugFields.HOMEPLUG_MSGDATALENGTH_LEN;

            // A send failure is logged with the exception message and reported as false. No retry
            // is made.
            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, hpPacketLength);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendGetLocalBridgeV1_6 error :" + ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The request form of this message is accepted and ignored: it returns true with no
        /// effect.
        /// </summary>
        public bool DecodeIntellonGetRemoteBridgeRequestV1_6()
        {
            return true;
        }

        /// <summary>
        /// Reads a remote bridge table made of ndev device entries followed by nrem remote entries.
        /// Each remote entry attaches a bridged station to the NetPlug whose MAC is given as the
        /// bridging address. Unlike the local table, the sender only has to be a known NetPlug; its
        /// root flag is not checked.
        /// </summary>
        public bool DecodeIntellonGetRemoteBridgeResponseV1_6()
        {
            int offsetVSByte;
            int minrsp;
            int minlen;
            byte ndev;
            byte nrem;
            NetPlug root;

            offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_LEN + HomePlugFields.HOMEPLUG_MSGDATA_POS;
            minrsp = offsetVSByte + TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.MIN_RSP_LEN;
            minlen = HomePlugFields.HOMEPLUG_MMEHEADER_LEN + minrsp;
            if (MacLength < minlen)
            {
                PacketTropCourt++;
                erreur = true;
                return true;
            }
            // Both counts are single bytes in the fixed part, and the first length check has
            // already covered that part.
            ndev = data[offsetVSByte + TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.NUM_DEVICES_POS];
            nrem = data[offsetVSByte + TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.NUM_REMOTE_POS];
            // For example, ndev 2 and nrem 3 add 2 * DEV1_LEN + 3 * REMOTE1_LEN to the minimum
            // length.
            minrsp += ndev * TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.DEV1_LEN +
                        nrem * TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.REMOTE1_LEN;
            minlen = minrsp;
            if (MacLength < minlen)
            {
                PacketTropCourt++;
                erreur = true;
                return true;
            }

            root = SoftPlug.NetPlugs.GetNetPlugByMacAddr(SrcMacAddr);
            if (root == null) return true;
            int devadd = offsetVSByte + TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.DEV1_POS;
            int indnp;
            int dmacoff;
            byte[] dMac;
            for (indnp = 0; indnp < ndev; indnp++)
            {
                dmacoff = devadd + indnp * TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.DEV1_LEN;
                dMac = new byte[(int)TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.DEV_MAC_LEN];
                Array.Copy(data, dmacoff + TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.DEV_MAC_POS, dMac, 0, (int)TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.DEV_MAC_LEN);
                if ((dMac[0] & 0x01) == 1) continue;
            }

            // Remote entries begin right after the last device entry, at devadd + ndev * DEV1_LEN.
            int remadd = devadd + ndev * TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.DEV1_LEN;
            for (int indev = 0; indev < nrem; indev++)
            {
                // Each remote entry holds the bridged station MAC and the bridging NetPlug MAC at
                // their own positions inside REMOTE1_LEN bytes.
                int addOffset = remadd + indev * TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.REMOTE1_LEN;
                byte[] locMac = new byte[(int)TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.REMOTE_BRIDGED_MAC_LEN];
                Array.Copy(data, addOffset + TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.REMOTE_BRIDGED_MAC_POS, locMac, 0, (int)TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.REMOTE_BRIDGED_MAC_LEN);
                if ((locMac[0] & 0x01) == 1) continue;

                byte[] brMac = new byte[(int)TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.REMOTE_BRIDGING_MAC_LEN];
                Array.Copy(data, addOffset + TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.REMOTE_BRIDGING_MAC_POS, brMac, 0, (int)TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.REMOTE_BRIDGING_MAC_LEN);
                // An entry is skipped when its bridging address is a group address or not a known
                // NetPlug, so a station is never created without an owner.
                if ((brMac[0] & 0x01) == 1) continue;
                NetPlug br = SoftPlug.NetPlugs.GetNetPlugByMacAddr(brMac);
                if (br == null) continue;

                Station loc = SoftPlug.Stations.GetStationByMacAddr(locMac);
                // If creating the station fails, the whole frame is given up: the error is logged,
                // false is returned and any later entries are not processed. The local-table
                // decoder skips only the failing entry.
                if (loc == null)
                {
                    try
                    {
                        loc = new Station(locMac, null, StationType.OTHER, br, null, false);
                        if (loc != null)
                        {
                            loc.Touch();
                            SoftPlug.Stations.Add(loc);
                        }
                    }
                    catch (Exception Ex)
                    {
                        SoftPlugLogger.Info("DecodeRemoteBridgeV1_6: Root=" + SrcMacAddrStr + " Remote=" + br + " Station=" + locMac + " ERR=" + Ex.Message);
                        return false;
                    }
                }
                else
                {
                    // A known station is always moved to the reporting bridge, with no presence
                    // check like the one in the local table, and then touched.
                    if (loc.StaIsNetPlug != br) loc.StaIsNetPlug = br;
                    loc.Touch();
                }
            }
            return true;
        }
        public static bool SendGetRemoteBridgeV1_6()
        {
            return SendGetRemoteBridgeV1_5(HomePlugFields.MAC_BROADCAST);
        }

        /// <summary>
        /// Same frame layout as SendGetLocalBridgeV1_6. The operation fields come from
        /// GetRemoteBridgeFieldsV1_6 and the message id is GetRemoteBridgeTable.
        /// </summary>
        public static bool SendGetRemoteBridgeV1_6(System.Net.NetworkInformation.PhysicalAddress _macAddr)
        {
            byte[] buff = new byte[64];
            int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            byte mel = 0;
            int oper_len = 0;
            int offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            int offsetMMData = offsetVSByte + HomePlugFields.HOMEPLUG_MSGDATA_POS;

            buff[offsetMMData + TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.OPER_POS] = TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.OPER_GET;
            oper_len += (int)TeldeRel.HomePlugPacket.GetRemoteBridgeFieldsV1_6.OPER_LEN;

            /* Vendor Specific Part */
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MMEOUI_POS] = HomePlugFields.HOMEPLUG_MMEOUI[0];
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MMEOUI_POS + 1] = HomePlugFields.HOMEPLUG_MMEOUI[1];
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MMEOUI_POS + 2] = HomePlugFields.HOMEPLUG_MMEOUI[2];
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MID_POS] = HomePlugFields.HOMEPLUG_DIRECTION_REQUEST;
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MID_POS] += (byte)HomePlugMID.GetRemoteBridgeTable;
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MSGDATALENGTH_POS] = (byte)(oper_len / 256);
            buff[offsetVSByte + HomePlugFields.HOMEPLUG_MSGDATALENGTH_POS + 1] = (byte)(oper_len % 256);
            mel += (byte)(HomePlugFields.HOMEPLUG_MMEOUI_LEN + HomePlugFields.HOMEPLUG_MID_LEN);

            /* Homeplug part */
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x01;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecific;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = mel;
            hpPacketLength += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mel + oper_len + HomePlugFields.HOMEPLUG_MSGDATALENGTH_LEN;

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, hpPacketLength);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendGetRemoteBridgeV1_6 error :" + ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The request form is accepted and ignored.
        /// </summary>
        public bool DecodeReadNekMemoryRequestV1_5()
        {
            return true;
        }

        /// <summary>
        /// Handles the reply to SendReadNekMemoryV1_5. If the echoed memory address is NEK_OFFSET,
        /// the NEK_LEN bytes of data become a HomePlug14M85M NEK, the matching segment is found or
        /// created, and the sender is recorded as a HomePlug85M root of that segment.
        /// </summary>
        public bool DecodeReadNekMemoryResponseV1_5()
        {
            byte[] MacAddr;
            NetPlug nep;
            HomePlugKey key;
            Segment seg;

            // Both the MELEN announced in the frame and the received MacLength, including the MME
            // header, must cover the minimal response plus the key. If either falls short, the
            // frame counts as short and true is returned.
            if ((MELEN < HomePlugPacket.ReadNekFieldsV1_5.MME_MINRES_LEN + HomePlugPacket.ReadNekFieldsV1_5.NEK_LEN) ||
                MacLength < HomePlugFields.HOMEPLUG_MMEHEADER_LEN + HomePlugPacket.ReadNekFieldsV1_5.MME_MINRES_LEN + HomePlugPacket.ReadNekFieldsV1_5.NEK_LEN)
            {
                PacketTropCourt++;
                erreur = true;
                return true;
            }
            byte[] memaddr = new byte[(int)HomePlugPacket.ReadNekFieldsV1_5.MEMADDR_LEN];
            Array.Copy(data, MMEoffset + HomePlugPacket.ReadNekFieldsV1_5.MEMADDR_POS, memaddr, 0, (int)HomePlugPacket.ReadNekFieldsV1_5.MEMADDR_LEN);
            // A reply for any other memory address returns false and is not counted as an error.
            if (!SoftPlugComp.CompareBytes(memaddr, HomePlugPacket.ReadNekFieldsV1_5.NEK_OFFSET))
            {
                return false;
            }

            MacAddr = SrcMacAddr;
            nep = SoftPlug.NetPlugs.GetNetPlugByMacAddr(MacAddr);
            // If the sender is not a known NetPlug, true is returned and no segment is created.
            if (nep == null) return true;
            byte[] nek = new byte[(int)HomePlugPacket.ReadNekFieldsV1_5.NEK_LEN];
            Array.Copy(data, MMEoffset + HomePlugPacket.ReadNekFieldsV1_5.DATA_POS, nek, 0, (int)HomePlugPacket.ReadNekFieldsV1_5.NEK_LEN);
            key = new HomePlugKey(nek, HomePlugKeyType.HomePlug14M85M_NEK);
            // The segment is looked up by the key. When none is found, a HomePlug14M85M segment is
            // built from the key with a null first argument and added to SoftPlug.Segments.
            seg = SoftPlug.Segments.GetSegmentByNEK(key);
            if (seg == null)
            {
                try
                {
                    seg = new Segment(null, SegmentType.HomePlug14M85M, key);
                    if (seg != null)
                    {
                        SoftPlug.Segments.Add(seg);
                    }
                }
                catch (Exception Ex)
                {
                    // If segment creation fails, the error is logged and false is returned. The
                    // NetPlug is left unchanged.
                    SoftPlugLogger.Info("DecodeLocalParameters: NetPlug=" + MacAddr + " ERR=" + Ex.Message);
                    return false;
                }
            }
            // Each property is written only when it differs from the new value, and the plug is
            // then touched.
            if (!nep.NetPlugIsRoot) nep.NetPlugIsRoot = true;
            if (nep.NetPlugProtocol != HomePlugProtocol.HomePlug85M) nep.NetPlugProtocol = HomePlugProtocol.HomePlug85M;
            if (nep.NetPlugIsSegment != seg) nep.NetPlugIsSegment = seg;
            nep.Touch();
            return true;
        }
        /// <summary>
        /// Asks a plug for NEK_LEN bytes at NEK_OFFSET through a ReadMemory request of type
        /// VendorSpecificFromHost. DecodeReadNekMemoryResponseV1_5 accepts the reply only if this
        /// same address comes back.
        /// </summary>
        public static bool SendReadNekMemoryV1_5(System.Net.NetworkInformation.PhysicalAddress _macAddr)
        {
            byte[] buff = new byte[64];
            int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            byte mel = 0;
            int offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

            /* Vendor Specific Part */
            buff[offsetVSByte + HomePlugPacket.ReadNekFieldsV1_5.MID_POS] = (byte)HomePlugMID.ReadMemory;
            Array.Copy(HomePlugPacket.ReadNekFieldsV1_5.NEK_OFFSET, 0, buff, offsetVSByte + HomePlugPacket.ReadNekFieldsV1_5.MEMADDR_POS, (int)HomePlugPacket.ReadNekFieldsV1_5.MEMADDR_LEN);
            // The read length is a single byte holding NEK_LEN.
            buff[offsetVSByte + HomePlugPacket.ReadNekFieldsV1_5.MEMREAD_LENGTH_POS] =
                HomePlugPacket.ReadNekFieldsV1_5.NEK_LEN;
            mel += HomePlugPacket.ReadNekFieldsV1_5.MME_REQ_LEN;

            /* Homeplug part */
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x01;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecificFromHost;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = mel;
            // The frame length is the MAC header + MME header + the fixed MME_REQ_LEN. There is no
            // separate payload length here.
            hpPacketLength += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mel;

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, hpPacketLength);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendReadNekMemory error :" + ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Requests the NEK as module data: a LoaderGetModuleData message of type BootRom carrying
        /// NEK_MODULEID, NEK_READOFFSET and a two-byte NEK_READLEN. Here offsetMMData equals
        /// offsetVSByte, so every BootRomFieldsV1_6 position is counted from the start of the
        /// vendor entry.
        /// </summary>
        public static bool SendReadNekMemoryV1_6(System.Net.NetworkInformation.PhysicalAddress _macAddr)
        {
            byte[] buff = new byte[64];
            int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            byte mel = 0;
            int oper_len = 0;
            int offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            int offsetMMData = offsetVSByte;

            Array.Copy(HomePlugPacket.BootRomFieldsV1_6.NEK_MODULEID, 0, buff, offsetMMData + HomePlugPacket.BootRomFieldsV1_6.REQ_MODULEID_POS, (int)HomePlugPacket.BootRomFieldsV1_6.REQ_MODULEID_LEN);
            Array.Copy(HomePlugPacket.BootRomFieldsV1_6.NEK_READOFFSET, 0, buff, offsetMMData + HomePlugPacket.BootRomFieldsV1_6.REQ_OFFSET_POS, (int)HomePlugPacket.BootRomFieldsV1_6.REQ_OFFSET_LEN);
            // The read length is stored high byte first, the same way as the message length below
            // it.
            buff[offsetMMData + HomePlugPacket.BootRomFieldsV1_6.REQ_LENGTH_POS] = (byte)(HomePlugPacket.BootRomFieldsV1_6.NEK_READLEN / 256);
            buff[offsetMMData + HomePlugPacket.BootRomFieldsV1_6.REQ_LENGTH_POS + 1] = (byte)(HomePlugPacket.BootRomFieldsV1_6.NEK_READLEN % 256);

            buff[offsetMMData + HomePlugPacket.BootRomFieldsV1_6.MSGLENGTH_POS] = (byte)(HomePlugPacket.BootRomFieldsV1_6.READ_REQ_LEN / 256);
            buff[offsetMMData + HomePlugPacket.BootRomFieldsV1_6.MSGLENGTH_POS + 1] = (byte)(HomePlugPacket.BootRomFieldsV1_6.READ_REQ_LEN % 256);
            // oper_len includes the message length field itself, so the frame length is the MAC
            // header + MME header + MME_LEN + READ_REQ_LEN + MSGLENGTH_LEN.
            oper_len += HomePlugPacket.BootRomFieldsV1_6.READ_REQ_LEN + HomePlugPacket.BootRomFieldsV1_6.MSGLENGTH_LEN;


            buff[offsetVSByte + HomePlugPacket.BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderGetModuleData;
            mel = HomePlugPacket.BootRomFieldsV1_6.MME_LEN;

            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x01;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = mel;
            hpPacketLength += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + mel + oper_len;

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, hpPacketLength);
                // Successful sends are logged too, with the target address.
                SoftPlugLogger.Info("SendReadNekMemoryV1_6 : macAddr=" + _macAddr);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendReadNekMemoryV1_6 error :" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The request form is accepted and ignored.
        /// </summary>
        public bool DecodeSetNetworkEncryptionKey()
        {
            return true;
        }

        /// <summary>
        /// A key confirmation must carry an empty MME. Any other MELEN is counted as
        /// PacketIncoherent and ignored. Otherwise the sending NetPlug is marked active and
        /// touched.
        /// </summary>
        public bool DecodeConfirmNetworkEncryptionKey()
        {
            NetPlug nep;

            if (MELEN != 0)
            {
                PacketIncoherent++;
                return true;
            }
            nep = SoftPlug.NetPlugs.GetNetPlugByMacAddr(SrcMacAddr);
            if (nep == null) return true;
            nep.NetPlugActive = true;
            nep.Touch();
            return true;
        }

        /// <summary>
        /// Sends one frame holding two MMEs. The first is SetNetworkEncryptionKey with EKS NEK and
        /// the segment NEK. The second is SetTransmitCharacteristics with REQ_SET1_SAVE and
        /// transmit EKS NEK. The plug's NetPlugSegment and its SegNEK must be non-null.
        /// </summary>
        public static bool SendSetLocalNetworkEncryptionKey14M(NetPlug _netPlug)
        {
            byte[] buff = new byte[64];
            int offsetVSByte;
            int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN + SetNetworkEncryption14MFields.REQ_2MME_LEN;

            offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x02;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.SetNetworkEncryptionKey;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = SetNetworkEncryption14MFields.REQ_MELEN1;
            // In this two-entry layout the EKS byte sits at the very start of the vendor entry.
            // The NEK and the second MME follow at their REQ_* positions.
            buff[offsetVSByte] = SetNetworkEncryption14MFields.REQ_EKS_NEK;
            Array.Copy(_netPlug.NetPlugSegment.SegNEK.Keyx, 0, buff, offsetVSByte + SetNetworkEncryption14MFields.REQ_NEK_POS, SetNetworkEncryption14MFields.REQ_NEK_LEN);
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_MEHDR2_POS] = (byte)HomePlugMETYPE.SetTransmitCharacteristics;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_MELEN2_POS] = SetNetworkEncryption14MFields.REQ_MELEN2;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_SET0_POS] = SetNetworkEncryption14MFields.REQ_SET0;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_SET1_POS] = SetNetworkEncryption14MFields.REQ_SET1_SAVE;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_TEKS_POS] = SetNetworkEncryption14MFields.REQ_TXEKS_NEK;
            System.Diagnostics.Debug.WriteLine("SendSetLocalNetworkEncryptionKey14M netplug=" + _netPlug.NetPlugMacAddress.ToString());
            byte[] saddr = _netPlug.NetPlugMacAddress.GetAddressBytes();
            // A plug configured as CPL14MUSB is addressed by broadcast instead of by its own MAC.
            if (_netPlug.NetPlugCfgType == NetPlugType.CPL14MUSB) saddr = NetPacketFields.MAC_BROADCAST.GetAddressBytes();
            try
            {
                NetIf.NetIfSendPacket(saddr, HomePlugFields.HOMEPLUG_MTYPE, buff, hpPacketLength);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendLocalSetEncryptionKey14M :" + ex.Message);
                return false;
            }
            // After a successful send, the result is that of SendSetLocalParameters. A failed send
            // returns false without calling it.
            return SendSetLocalParameters();
        }

        /// <summary>
        /// Runs five sends in a fixed order. The root gets the remote's DEK (no save, transmit with
        /// DEK), then the remote gets the NEK, then the root goes back to transmitting with the
        /// NEK, its own DEK is restored, and it is sent the NEK again. Three 100 ms sleeps block
        /// the calling thread. The remote's frame goes out only while the root is set to the DEK.
        /// </summary>
        static bool SendSetRemoteNetworkEncryptionKey14M(NetPlug _netPlug, NetPlug _rootNetPlug)
        {
            bool ret = false;
            try
            {
                SendSetRootNetworkEncryptionField14M(_rootNetPlug, _netPlug.NetPlugDEK);
                System.Threading.Thread.Sleep(100);
                SendSetRemoteNetworkEncryptionField14M(_netPlug);
                SendSetTransmitCharacteristics14M(_rootNetPlug);
                System.Threading.Thread.Sleep(100);
                SendRestoreLocalDek14M(_rootNetPlug);
                System.Threading.Thread.Sleep(100);
                SendSetLocalNetworkEncryptionKey14M(_rootNetPlug);
                // The individual sends' results are not checked. ret is false only when one of
                // them throws.
                ret = true;
            }
            catch (Exception Ex)
            {
                SoftPlugLogger.Info("SendSetRemoteNetworkEncryptionKey14M netPlug=" + _netPlug + " root=" + _rootNetPlug + " trap=" + Ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Builds the same two-MME frame as SendSetLocalNetworkEncryptionKey14M, but with EKS DEK,
        /// the given DEK, REQ_SET1_NOSAVE and transmit EKS DEK. It is always sent to the root's own
        /// MAC.
        /// </summary>
        static bool SendSetRootNetworkEncryptionField14M(NetPlug _rootNetPlug, HomePlugKey _dek)
        {
            byte[] buff = new byte[64];
            int offsetVSByte;
            int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN + SetNetworkEncryption14MFields.REQ_2MME_LEN;

            offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x02;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.SetNetworkEncryptionKey;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = SetNetworkEncryption14MFields.REQ_MELEN1;
            buff[offsetVSByte] = SetNetworkEncryption14MFields.REQ_EKS_DEK;
            Array.Copy(_dek.Keyx, 0, buff, offsetVSByte + SetNetworkEncryption14MFields.REQ_NEK_POS, SetNetworkEncryption14MFields.REQ_NEK_LEN);
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_MEHDR2_POS] = (byte)HomePlugMETYPE.SetTransmitCharacteristics;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_MELEN2_POS] = SetNetworkEncryption14MFields.REQ_MELEN2;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_SET0_POS] = SetNetworkEncryption14MFields.REQ_SET0;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_SET1_POS] = SetNetworkEncryption14MFields.REQ_SET1_NOSAVE;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_TEKS_POS] = SetNetworkEncryption14MFields.REQ_TXEKS_DEK;
            try
            {
                NetIf.NetIfSendPacket(_rootNetPlug.NetPlugMacAddress.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, hpPacketLength);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendSetRootNetworkEncryptionField14M :" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Single-entry frame (REQ_1MME_LEN) carrying EKS NEK and the segment NEK, sent to the
        /// remote plug's MAC. The remote's NetPlugSegment.SegNEK must be non-null.
        /// </summary>
        static bool SendSetRemoteNetworkEncryptionField14M(NetPlug _netPlug)
        {
            byte[] buff = new byte[64];
            int offsetVSByte;
            int hpPacketLength = HomePlugFields.HOMEPLUG_MACHEADER_LEN + SetNetworkEncryption14MFields.REQ_1MME_LEN;

            offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x01;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.SetNetworkEncryptionKey;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = SetNetworkEncryption14MFields.REQ_MELEN1;
            buff[offsetVSByte] = SetNetworkEncryption14MFields.REQ_EKS_NEK;
            Array.Copy(_netPlug.NetPlugSegment.SegNEK.Keyx, 0, buff, offsetVSByte + SetNetworkEncryption14MFields.REQ_NEK_POS, SetNetworkEncryption14MFields.REQ_NEK_LEN);
            try
            {
                NetIf.NetIfSendPacket(_netPlug.NetPlugMacAddress.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, hpPacketLength);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendSetRemoteNetworkEncryptionField14M :" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Même trame qu'une seule entrée de SetNetworkEncryption14M : le DEK propre de la root,
        /// remis en place après l'envoi de la clé à une distante. Sans DEK connu, rien à remettre.
        /// </summary>
        static bool SendRestoreLocalDek14M(NetPlug _rootNetPlug)
        {
            if (_rootNetPlug.NetPlugDEK == null)
                return false;
            byte[] buff = new byte[64];
            int offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x01;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.SetNetworkEncryptionKey;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = SetNetworkEncryption14MFields.REQ_MELEN1;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ_EKS_POS] = SetNetworkEncryption14MFields.REQ_EKS_DEK;
            Array.Copy(_rootNetPlug.NetPlugDEK.Keyx, 0, buff, offsetVSByte + SetNetworkEncryption14MFields.REQ_NEK_POS, SetNetworkEncryption14MFields.REQ_NEK_LEN);
            try
            {
                // Same single-entry size as SendSetRemoteNetworkEncryptionField14M, but this frame
                // carries the root's own DEK under EKS DEK.
                NetIf.NetIfSendPacket(_rootNetPlug.NetPlugMacAddress.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, HomePlugFields.HOMEPLUG_MACHEADER_LEN + SetNetworkEncryption14MFields.REQ_1MME_LEN);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendRestoreLocalDek14M :" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// La seconde entrée de SetNetworkEncryption14M envoyée seule : la root émet de nouveau
        /// avec la NEK, sans sauvegarde.
        /// </summary>
        static bool SendSetTransmitCharacteristics14M(NetPlug _rootNetPlug)
        {
            // The REQ2_* positions place the transmit fields for an entry that stands alone. When
            // this entry follows the key entry, the REQ_SET0_POS family is used instead.
            byte[] buff = new byte[64];
            int offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x01;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.SetTransmitCharacteristics;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = SetNetworkEncryption14MFields.REQ_MELEN2;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ2_SET0_POS] = SetNetworkEncryption14MFields.REQ_SET0;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ2_SET1_POS] = SetNetworkEncryption14MFields.REQ_SET1_NOSAVE;
            buff[offsetVSByte + SetNetworkEncryption14MFields.REQ2_TEKS_POS] = SetNetworkEncryption14MFields.REQ_TXEKS_NEK;
            try
            {
                NetIf.NetIfSendPacket(_rootNetPlug.NetPlugMacAddress.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, HomePlugFields.HOMEPLUG_MACHEADER_LEN + SetNetworkEncryption14MFields.REQ2_1MME_LEN);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendSetTransmitCharacteristics14M :" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// NEK du segment vers une 85M locale : une entrée SetNetworkEncryptionKey (EKS NEK + clé).
        /// </summary>
        static bool SendSetLocalNetworkEncryptionKey85M(NetPlug _netPlug)
        {
            byte[] buff = new byte[64];
            int offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x01;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.SetNetworkEncryptionKey;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = SetLocalNetworkEncryption85MFields.REQ_MELEN;
            buff[offsetVSByte + SetLocalNetworkEncryption85MFields.REQ_EKS_POS] = SetLocalNetworkEncryption85MFields.REQ_EKS_NEK;
            Array.Copy(_netPlug.NetPlugSegment.SegNEK.Keyx, 0, buff, offsetVSByte + SetLocalNetworkEncryption85MFields.REQ_NEK_POS, SetLocalNetworkEncryption85MFields.REQ_NEK_LEN);
            try
            {
                // The length is the MAC header + REQ_MME_LEN. Unlike the 14M local path, no
                // transmit-characteristics entry follows and SendSetLocalParameters is not called.
                NetIf.NetIfSendPacket(_netPlug.NetPlugMacAddress.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, HomePlugFields.HOMEPLUG_MACHEADER_LEN + SetLocalNetworkEncryption85MFields.REQ_MME_LEN);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendSetLocalNetworkEncryptionKey85M :" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// NEK du segment vers une 85M distante : une entrée (MID, EKS DEK, DEK de la distante)
        /// suivie de la trame SetNetworkEncryptionKey (EKS NEK + clé) que la root lui transmet
        /// chiffrée par ce DEK.
        /// </summary>
        static bool SendSetRemoteNetworkEncryptionKey85M(NetPlug _netPlug)
        {
            // One buffer holds the outer vendor entry and, after it, a complete inner frame: the
            // MTYPE bytes, then its own MCTRL, METYPE, MELEN, EKS and NEK. REQ_MME_LEN must cover
            // both parts inside 64 bytes. The frame is addressed to the remote plug's own MAC.
            byte[] buff = new byte[64];
            int offsetVSByte = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 0x01;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecificFromHost;
            buff[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = SetRemoteNetworkEncryption85MFields.REQ1_MELEN;
            buff[offsetVSByte + SetRemoteNetworkEncryption85MFields.REQ1_MID_POS] = SetRemoteNetworkEncryption85MFields.REQ1_MID;
            buff[offsetVSByte + SetRemoteNetworkEncryption85MFields.REQ1_EKS_POS] = SetRemoteNetworkEncryption85MFields.REQ1_EKS_DEK;
            Array.Copy(_netPlug.NetPlugDEK.Keyx, 0, buff, offsetVSByte + SetRemoteNetworkEncryption85MFields.REQ1_DEK_POS, SetRemoteNetworkEncryption85MFields.REQ1_DEK_LEN);
            // HOMEPLUG_MTYPE is copied in as raw bytes for the inner frame, and it is also passed
            // as the ether type of the outer send.
            Array.Copy(HomePlugFields.HOMEPLUG_MTYPE, 0, buff, offsetVSByte + SetRemoteNetworkEncryption85MFields.REQ2_MTYPE_POS, SetRemoteNetworkEncryption85MFields.REQ2_MTYPE_LEN);
            buff[offsetVSByte + SetRemoteNetworkEncryption85MFields.REQ2_MCTRL_POS] = 0x01;
            buff[offsetVSByte + SetRemoteNetworkEncryption85MFields.REQ2_MEHDR_POS] = (byte)HomePlugMETYPE.SetNetworkEncryptionKey;
            buff[offsetVSByte + SetRemoteNetworkEncryption85MFields.REQ2_MELEN_POS] = SetRemoteNetworkEncryption85MFields.REQ2_MELEN;
            buff[offsetVSByte + SetRemoteNetworkEncryption85MFields.REQ2_EKS_POS] = SetRemoteNetworkEncryption85MFields.REQ2_EKS_NEK;
            Array.Copy(_netPlug.NetPlugSegment.SegNEK.Keyx, 0, buff, offsetVSByte + SetRemoteNetworkEncryption85MFields.REQ2_NEK_POS, SetRemoteNetworkEncryption85MFields.REQ2_NEK_LEN);
            try
            {
                NetIf.NetIfSendPacket(_netPlug.NetPlugMacAddress.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, buff, HomePlugFields.HOMEPLUG_MACHEADER_LEN + SetRemoteNetworkEncryption85MFields.REQ_MME_LEN);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendSetRemoteNetworkEncryptionKey85M :" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pousse la NEK du segment de la NetPlug : la root la reçoit directement, une distante
        /// par la root du segment avec son DEK. false quand rien n'a pu être envoyé (pas de NEK,
        /// distante sans DEK ou sans root).
        /// </summary>
        public static bool SetNetworkEncryptionKey(NetPlug _netPlug)
        {
            Segment seg = _netPlug.NetPlugSegment;
            if (seg == null || seg.SegType != SegmentType.HomePlug14M85M || seg.SegNEK == null)
                return false;
            // For a root, HomePlug85M gets the single key entry. Any other protocol gets the 14M
            // two-entry frame followed by SendSetLocalParameters.
            if (_netPlug.NetPlugIsRoot)
            {
                if (_netPlug.NetPlugProtocol == HomePlugProtocol.HomePlug85M)
                    return SendSetLocalNetworkEncryptionKey85M(_netPlug);
                return SendSetLocalNetworkEncryptionKey14M(_netPlug);
            }
            // The root comes from the segment's SegRoot. The 85M remote path does not use it, but
            // it still has to be non-null.
            NetPlug root = seg.SegRoot;
            if (_netPlug.NetPlugDEK == null || root == null)
                return false;
            if (_netPlug.NetPlugProtocol == HomePlugProtocol.HomePlug85M)
                return SendSetRemoteNetworkEncryptionKey85M(_netPlug);
            return SendSetRemoteNetworkEncryptionKey14M(_netPlug, root);
        }

        /// <summary>
        /// Pousse la NEK du segment à toutes ses NetPlugs configurées : les distantes d'abord, la
        /// root en dernier pour qu'elle les joigne encore. false si l'une n'a pas pu la recevoir.
        /// </summary>
        public static bool ActiverSegment(Segment _segment)
        {
            bool ret = true;
            NetPlug root = null;
            // Plugs returned for the segment are filtered again by NetPlugCfgSegment, and those
            // configured for another segment are skipped.
            foreach (NetPlug np in SoftPlug.NetPlugs.GetNetPlugsBySegment(_segment))
            {
                if (np.NetPlugCfgSegment != _segment)
                    continue;
                // Roots are not sent to inside the loop. If several are found, only the last one
                // is kept for the final send.
                if (np.NetPlugIsRoot)
                    root = np;
                else if (!SetNetworkEncryptionKey(np))
                    ret = false;
            }
            // When no root is found, only the remotes are sent to. A segment with no matching
            // plugs returns true.
            if (root != null && !SetNetworkEncryptionKey(root))
                ret = false;
            return ret;
        }
    }
}
