#region Using
// PRQA S 1050 EOF // do not warn on extern of DLL
// PRQA S 3209 EOF // do no require a const for external structure field access
// PRQA S 3670 EOF // do not warn on recursive functions 
// PRQA S 3275 EOF // do not warn for suspisious comparison (former enum values)
// PRQA S 3229 EOF // do not warn for function may become static, disabled for more code to be prepared for G3
using System;
using System.Text;
using System.Diagnostics;
using System.Net.NetworkInformation;

using SoftPlugNetIf;


using SelroNor;
using SoftPlugMib;


#endregion

namespace TeldeRel
{
    // PRQA S 3701 L1
    public partial class HomePlugPacket : NetPacket
    {
        #region private fields

        /// <summary>
        /// Decodes bootloader replies carried in HomePlug management frames and builds the matching
        /// bootloader requests. On receive, DecodeBootRom checks the MME and message lengths, reads
        /// the message id and dispatches to one decoder per reply type. Each decoder checks body
        /// length, status and source address through CheckMacAddr, then stores its result in last*
        /// fields declared elsewhere in the partial class. When a packet is recognised but
        /// rejected, the decoder sets erreur and still returns true; false means an unhandled
        /// message id or a failed segment creation. On send, each static method fills a zeroed
        /// buffer with the MME header, the bootloader header and the request body, then passes the
        /// used length to NetIf.NetIfSendPacket, returning false only if that call throws.
        /// </summary>
        byte MCTRL;
        byte MEHDR;
        byte MELEN;


        /// <summary>
        /// Message id read by DecodeBootRom at MMEoffset + MID_POS; its value selects the decoder.
        /// </summary>
        byte MID;

        byte direction;
        /// <summary>
        /// Raw received frame. Every decoder reads from it at offsets relative to MMEoffset, so
        /// data and MMEoffset must describe the same packet before DecodeBootRom runs.
        /// </summary>
        byte[] data;

        int MMEoffset;
        /// <summary>
        /// Length of the bootloader message body, read as two bytes by DecodeBootRom. It bounds how
        /// many bytes each decoder treats as payload.
        /// </summary>
        int MSGDATALENGTH;

        /// <summary>
        /// Set when a packet is recognised as a bootloader reply but cannot be used; decoders set
        /// it and still return true.
        /// </summary>
        bool erreur;

        static delegateFirmwareUpgradeVersIhmShowProgress dIhmShowProgress = null;
        #endregion


        // PRQA S 2006,2066 L1        
        // A la réception, on essaye de comprendre le paquet.
        #region Receive

        public bool DecodeBootRom()
        {
            // Both guards run before any bootloader header byte is read. MELEN must cover MME_LEN,
            // and the frame must hold the MME header plus the bootloader header. A too-short
            // packet is counted in PacketTropCourt and reported as recognised.
            if ((MELEN < BootRomFieldsV1_6.MME_LEN)
               || (MacLength < HomePlugFields.HOMEPLUG_MMEHEADER_LEN + BootRomFieldsV1_6.HEADER_LEN))
            {
                PacketTropCourt++;
                erreur = true;
                return true; // paquet reconnu, mais on sait pas le décoder
            }

            MID = data[MMEoffset + BootRomFieldsV1_6.MID_POS];


            // The high byte comes first: bytes 0x01 then 0x20 give 1 * 0x100 + 0x20 = 288.
            MSGDATALENGTH = data[MMEoffset + BootRomFieldsV1_6.MSGLENGTH_POS] * 0x100 + data[MMEoffset + BootRomFieldsV1_6.MSGLENGTH_POS + 1];
            // The declared body must fit inside data. For example, if MMEoffset + HEADER_LEN were
            // 30 and data held 40 bytes, a length of 10 passes and 11 is rejected. Without this
            // guard, the decoders' Array.Copy calls could read past the buffer.
            if (MMEoffset + BootRomFieldsV1_6.HEADER_LEN + MSGDATALENGTH > data.Length)
            {
                PacketTropCourt++;
                erreur = true;
                return true; // paquet reconnu, mais on sait pas le décoder
            }

            // Only these five message ids have decoders. Any other id skips the switch and returns
            // false, so the packet counts as not recognised and erreur is left unchanged.
            switch ((HomePlugMID)MID)
            {
                case (HomePlugMID.LoaderGetDeviceVersion):
                    return DecodeLoaderGetDeviceVersion();
                case (HomePlugMID.LoaderGetModuleData):
                    return DecodeLoaderGetModuleData();
                case (HomePlugMID.LoaderReadNvmData):
                    return DecodeLoaderReadNvmData();
                case (HomePlugMID.LoaderReadMemory):
                    return DecodeLoaderReadMemory();
                case (HomePlugMID.LoaderCommitModules):
                    return DecodeLoaderCommitModules();
            }

            return false;
        }

        /// <summary>
        /// Returns false only when three things hold: the address matches neither
        /// MAC_DEFAULT_STATION nor MAC_LOCAL_MANAGEMENT, netPlugUpgraded is set, and the address
        /// differs from netPlugUpgraded's address. With no plug under upgrade, every source address
        /// is accepted.
        /// </summary>
        private bool CheckMacAddr(byte[] _macAddr)
        {
            if (!SelroNor.SoftPlugComp.CompareBytes(_macAddr, HomePlugFields.MAC_DEFAULT_STATION.GetAddressBytes()) &&
                !SelroNor.SoftPlugComp.CompareBytes(_macAddr, HomePlugFields.MAC_LOCAL_MANAGEMENT.GetAddressBytes()))
            {
                if (netPlugUpgraded != null)
                {

                    if ((netPlugUpgraded != null)
                       && (!SelroNor.SoftPlugComp.CompareBytes(
                               _macAddr,
                               netPlugUpgraded.NetPlugMacAddress.GetAddressBytes())))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sur GetDeviceVersion
        /// </summary>
        public bool DecodeLoaderGetDeviceVersion()
        {
            // Start of the reply body, just past the bootloader header. Status and string
            // positions are relative to it.
            int dataOffset = MMEoffset + BootRomFieldsV1_6.MSGDATA_POS;


            // Thanks to short-circuit evaluation, the status byte is read only after the length
            // check shows the body is long enough to hold it.
            if ((MSGDATALENGTH < LoaderGetDeviceVersionFields.RSP_MIN_LEN) ||
                (data[dataOffset + LoaderGetDeviceVersionFields.RSP_STATUS_POS] != LoaderGetDeviceVersionFields.RSP_STATUS_OK))
            {
                erreur = true;
                return true;
            }

            if (!CheckMacAddr(SrcMacAddr))
            {
                erreur = true;
                return true;
            }

            // Only the first accepted version reply sets upgradeMacAddr. Later replies from other
            // accepted addresses leave it unchanged.
            if (upgradeMacAddr == null)
            {
                // PRQA S 3200 2
                upgradeMacAddr = new PhysicalAddress(SrcMacAddr);
                SoftPlugLogger.Info("DecodeLoaderGetDeviceVersion => UpgradeMacAddr=" + upgradeMacAddr);
            }

            // The string length is the body length minus the string position, clipped to the
            // buffer's capacity. For example, a 40-byte body with the string at position 4 gives
            // 36; a 32-byte buffer then keeps 32.
            lastDeviceVersionLength = MSGDATALENGTH - LoaderGetDeviceVersionFields.RSP_STRING_POS;
            if (lastDeviceVersionLength > lastDeviceVersionString.Length)
            {
                lastDeviceVersionLength = lastDeviceVersionString.Length; // PRQA S 3382
            }
            Array.Copy(data, dataOffset + LoaderGetDeviceVersionFields.RSP_STRING_POS, lastDeviceVersionString, 0, lastDeviceVersionLength);
            // The log decodes the whole lastDeviceVersionString buffer, not only
            // lastDeviceVersionLength bytes, so it shows whatever the buffer holds beyond the
            // copied part.
            SoftPlugLogger.Info("DecodeLoaderGetDeviceVersion Length=" + lastDeviceVersionLength + " String=" + Encoding.GetEncoding("UTF-8").GetString(lastDeviceVersionString));

            return true;

        }


        public bool DecodeLoaderReadNvmData()
        {
            // This decoder uses the same body offset as the version decoder, held as uint for the
            // unsigned field arithmetic below.
            uint dataOffset = (uint)MMEoffset + BootRomFieldsV1_6.MSGDATA_POS;

            if ((MSGDATALENGTH < LoaderReadNvmDataFields.RSP_MIN_LEN) ||
                (data[dataOffset + LoaderReadNvmDataFields.RSP_STATUS_POS] != LoaderReadNvmDataFields.RSP_STATUS_OK))
            {
                erreur = true;
                return true;
            }


            if (!CheckMacAddr(SrcMacAddr))
            {
                erreur = true;
                return true;
            }

            // lastReadNvmAddr and lastReadNvmLength are the address and length fields carried in
            // the reply. lastReadNvmDataLen, computed below, is how many data bytes were actually
            // kept.
            lastReadNvmAddr = HexEncoding.GetIntFromByte4MSB(data, dataOffset + LoaderReadNvmDataFields.RSP_ADDR_POS);
            lastReadNvmLength = HexEncoding.GetIntFromByte2MSB(data, dataOffset + LoaderReadNvmDataFields.RSP_LENGTH_POS);

            // Kept bytes are the body length minus the data position, capped at lastReadNvmData's
            // capacity. Any excess in the reply is dropped without an error.
            lastReadNvmDataLen = (uint)MSGDATALENGTH - LoaderReadNvmDataFields.RSP_DATA_POS;
            if (lastReadNvmDataLen > lastReadNvmData.Length)
            {
                lastReadNvmDataLen = (uint)lastReadNvmData.Length;
            }
            Array.Copy(data, dataOffset + LoaderReadNvmDataFields.RSP_DATA_POS, lastReadNvmData, 0, lastReadNvmDataLen);
            SoftPlugLogger.Info("DecodeLoaderReadNvmData Addr=" + lastReadNvmAddr.ToString("x8") + " Length=" + lastReadNvmLength + " LengthRead=" + lastReadNvmDataLen);

            return true;
        }

        /// <summary>
        /// Mirrors DecodeLoaderReadNvmData with the memory field layout, filling the
        /// lastReadMemory* fields instead.
        /// </summary>
        private bool DecodeLoaderReadMemory()
        {
            uint dataOffset = (uint)MMEoffset + BootRomFieldsV1_6.MSGDATA_POS;

            if ((MSGDATALENGTH < LoaderReadMemoryFields.RSP_MIN_LEN) ||
                (data[dataOffset + LoaderReadMemoryFields.RSP_STATUS_POS] != LoaderReadMemoryFields.RSP_STATUS_OK))
            {
                erreur = true;
                return true;
            }


            if (!CheckMacAddr(SrcMacAddr))
            {
                erreur = true;

                return true;
            }

            lastReadMemoryAddr = HexEncoding.GetIntFromByte4MSB(data, dataOffset + LoaderReadMemoryFields.RSP_ADDR_POS);
            lastReadMemoryLength = HexEncoding.GetIntFromByte2MSB(data, dataOffset + LoaderReadMemoryFields.RSP_LENGTH_POS);

            // Same capping rule as the NVM read: body length minus RSP_DATA_POS, limited to
            // lastReadMemoryData.Length.
            lastReadMemoryDataLen = (uint)MSGDATALENGTH - LoaderReadMemoryFields.RSP_DATA_POS;
            if (lastReadMemoryDataLen > lastReadMemoryData.Length)
            {
                lastReadMemoryDataLen = (uint)lastReadMemoryData.Length;
            }
            Array.Copy(data, dataOffset + LoaderReadMemoryFields.RSP_DATA_POS, lastReadMemoryData, 0, lastReadMemoryDataLen);
            SoftPlugLogger.Info("DecodeLoaderReadMemoryData Addr=" + lastReadMemoryAddr.ToString("x8") + " Length=" + lastReadMemoryLength + " LengthRead=" + lastReadMemoryDataLen);


            return true;
        }

        private bool DecodeLoaderCommitModules()
        {
            uint dataOffset = (uint)MMEoffset + BootRomFieldsV1_6.MSGDATA_POS;

            // Unlike the other decoders, this one does not compare the status byte with an OK
            // value. Whatever status the device returns is stored as the result, and only a short
            // body is rejected.
            if ((MSGDATALENGTH < LoaderCommitModulesFields.RSP_LEN))
            {
                erreur = true;
                return true;
            }

            if (!CheckMacAddr(SrcMacAddr))
            {
                erreur = true;
                return true;
            }

            lastCommitModulesStatus = data[dataOffset + LoaderCommitModulesFields.RSP_STATUS_POS];

            // The stored length is always the constant RSP_STATUS_LEN, whatever the body length
            // is.
            lastCommitModulesStatusLength = LoaderCommitModulesFields.RSP_STATUS_LEN;
            SoftPlugLogger.Info("DecodeLoaderCommitModules Status=" + lastCommitModulesStatus);


            return true;
        }


        /// <summary>
        /// Accepts the reply only if the body is long enough, the status is OK, the module id
        /// equals NEK_MODULEID and the read offset equals NEK_READOFFSET. These positions are added
        /// to MMEoffset directly, not to MMEoffset + MSGDATA_POS as in the other decoders.
        /// </summary>
        private bool DecodeLoaderGetModuleData()
        {
            if (MSGDATALENGTH < BootRomFieldsV1_6.READ_MINRES_LEN ||
                data[MMEoffset + BootRomFieldsV1_6.RSP_STATUS_POS] != BootRomFieldsV1_6.RSP_STATUS_OK


                || (!SoftPlugComp.CompareBytes(
                            data,
                            MMEoffset + BootRomFieldsV1_6.RSP_MODULEID_POS,
                            BootRomFieldsV1_6.NEK_MODULEID,
                            0,
                            (int)BootRomFieldsV1_6.RSP_MODULEID_LEN))
                || !SoftPlugComp.CompareBytes(
                        data,
                        MMEoffset + BootRomFieldsV1_6.RSP_OFFSET_POS,
                        BootRomFieldsV1_6.NEK_READOFFSET,
                        0,
                        (int)BootRomFieldsV1_6.RSP_OFFSET_LEN))
            {

                erreur = true;
                return true;
            }
            int dataOffset = MMEoffset + BootRomFieldsV1_6.RSP_DATA_POS;

            byte[] macAddr = SrcMacAddr;

            if (!CheckMacAddr(macAddr))
            {
                erreur = true;
                return true;
            }

            // A valid reply from a plug absent from SoftPlug.NetPlugs returns true without setting
            // erreur, and nothing is recorded.
            NetPlug np = SoftPlug.NetPlugs.GetNetPlugByMacAddr(macAddr);
            if (null == np)
            {
                return true;
            }

            // PRQA S 3384,3397 1
            byte[] nek = new byte[BootRomFieldsV1_6.RSP_READNEK_LEN];

            // Copies RSP_READNEK_LEN bytes of key material into a new array, so the key does not
            // share the receive buffer.
            Array.Copy(data, dataOffset + BootRomFieldsV1_6.RSP_READNEK_POS, nek, 0, BootRomFieldsV1_6.RSP_READNEK_LEN);
            // un nek signifie que l'on est root 
            HomePlugKey key = new HomePlugKey(nek, HomePlugKeyType.HomePlug14M85M_NEK);
            // on cherche le segment par le NEK 
            Segment seg = SoftPlug.Segments.GetSegmentByNEK(key);
            // Segments are looked up by NEK, so plugs reporting the same key end up on the same
            // segment. If creating or adding a new one throws, the method logs and returns false
            // and leaves the plug untouched.
            if (null == seg)
            {
                try
                {
                    // on crée un segment avec un netplugid aléatoire
                    seg = new Segment(
                        null,
                        SegmentType.HomePlug14M85M,
                        key);

                    if (null != seg)
                    {
                        SoftPlug.Segments.Add(seg);
                    }
                }
                catch (Exception e)
                {
                    SoftPlugLogger.Info("DecodeLoaderGetModuleData: NetPlug=" + macAddr + " NEK=" + key + " ERR=" + e.Message);
                    return false;

                }
            }
            // Each property is assigned only when its value differs, so unchanged plugs see no
            // setter calls. Touch still runs on every path that reaches the end.
            if (!np.NetPlugIsRoot)
            {
                np.NetPlugIsRoot = true;
            }
            if (np.NetPlugProtocol != HomePlugProtocol.HomePlug85M)
            {
                np.NetPlugProtocol = HomePlugProtocol.HomePlug85M;
            }
            if (np.NetPlugIsSegment != seg)
            {
                np.NetPlugIsSegment = seg;
            }

            np.Touch(); // PRQA S 3385
            return true;
        }

        #endregion
        // PRQA L:2006,2066,3670

        #region send

        private static bool SendResetSecondaryLoader(PhysicalAddress _macAddr)
        {
            // PRQA S 3200 3
            byte[] encapsulatedData = new byte[64];

            // The count starts with the MAC header length, but the header bytes are left zero
            // here. The destination and HOMEPLUG_MTYPE are passed to NetIfSendPacket as separate
            // arguments.
            int encapsulatedDataLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            // calcul de la lenght
            byte dataLength = 0;

            // Position of the MME entry, where the bootloader header begins.
            int dataStartPos = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

            // This request carries only the message id. It uses the VendorSpecificFromHost type
            // and, unlike the BootRom senders, does not add MSGLENGTH_LEN to the sent length.
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderResetToSecondaryLoader;
            dataLength += BootRomFieldsV1_6.MID_LEN;

            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecificFromHost;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = dataLength; // len

            // Sent length: MAC header + MME header + MID_LEN.
            encapsulatedDataLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + dataLength;

            try
            {
                // Any exception from the send is logged and turned into a false result; nothing is
                // retried.
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, encapsulatedData, encapsulatedDataLen);
                SoftPlugLogger.Info("SendResetSecondaryLoader: macAddr=" + _macAddr);
            }
            catch (Exception e)
            {
                SoftPlugLogger.Info("SendResetSecondaryLoader: macAddr=" + _macAddr + " error :" + e.Message);
                return false;
            }

            return true;
        }


        // PRQA S 3400 L1
        private static bool SendLoaderReset(PhysicalAddress _macAddr)
        {
            // PRQA S 3200 3
            byte[] encapsulatedData = new byte[64];

            int encapsulatedDataLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            byte dataLength = 0;
            int dataStartPos = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

            // The two bytes after the id are set to zero. The new array already holds zeros, so
            // these writes only make the layout explicit.
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderReset; //7F
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS + 1] = 0;
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS + 2] = 0;
            dataLength += BootRomFieldsV1_6.MID_LEN;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = dataLength;

            // MELEN counts only MID_LEN, but the sent length also adds MSGLENGTH_LEN, so the two
            // zeroed bytes after the id are transmitted too.
            encapsulatedDataLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + dataLength + (int)BootRomFieldsV1_6.MSGLENGTH_LEN;

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, encapsulatedData, encapsulatedDataLen);
                SoftPlugLogger.Info("SendLoaderResetV1_6 : macAddr=" + _macAddr);
            }
            catch (Exception e)
            {
                SoftPlugLogger.Info("SendLoaderResetV1_6 error :" + e.Message);
                return false;
            }

            return true;
        }


        // PRQA S 3400 L1
        private static bool SendStartFirmware(PhysicalAddress _macAddr)
        {
            // PRQA S 3200 3
            byte[] encapsulatedData = new byte[64];

            int encapsulatedDataLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            byte dataLength = 0;
            int dataStartPos = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

            // Same frame layout as SendLoaderReset, with the start-firmware message id.
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderStartFirmware;
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS + 1] = 0;
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS + 2] = 0;
            dataLength += BootRomFieldsV1_6.MID_LEN;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = dataLength;

            encapsulatedDataLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + dataLength + (int)BootRomFieldsV1_6.MSGLENGTH_LEN;

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, encapsulatedData, encapsulatedDataLen);
                SoftPlugLogger.Info("SendStartFirmware : macAddr=" + _macAddr);
            }
            catch (Exception e)
            {
                SoftPlugLogger.Info("SendStartFirmware error :" + e.Message);
                return false;
            }

            return true;
        }


        private static bool SendLoaderGetDeviceVersion(PhysicalAddress _macAddr)
        {
            // PRQA S 3200 3
            byte[] encapsulatedData = new byte[64];

            int encapsulatedDataLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            int dataStartPos;
            byte dataLength;

            dataLength = 0;
            dataStartPos = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

            // Same empty-body layout as SendLoaderReset; the reply is decoded by
            // DecodeLoaderGetDeviceVersion.
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderGetDeviceVersion;
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS + 1] = 0;
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS + 2] = 0;
            dataLength += BootRomFieldsV1_6.MID_LEN;

            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom;
            encapsulatedData[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = dataLength;

            encapsulatedDataLen += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + dataLength + (int)BootRomFieldsV1_6.MSGLENGTH_LEN;


            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, encapsulatedData, encapsulatedDataLen);
                SoftPlugLogger.Info("SendLoaderGetDeviceVersion: macAddr=" + _macAddr);
            }
            catch (Exception e)
            {
                SoftPlugLogger.Info("SendLoaderGetDeviceVersion: macAddr=" + _macAddr + " error :" + e.Message);
                return false;
            }

            return true;
        }


        // PRQA S 3212 6
        private static bool SendReadNvmData(PhysicalAddress _macAddr, uint _addr, uint _len)
        {
            // PRQA S 3200 3
            byte[] encapsulatedData = new byte[64];

            // This sender builds its frame in order: the MME header first, then the bootloader
            // header, then the request body, with dataStartPos advancing past each part.
            uint encapsulatedDataLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            uint dataStartPos = HomePlugFields.HOMEPLUG_MMEHEADER_POS;

            encapsulatedData[dataStartPos + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            encapsulatedData[dataStartPos + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom;

            // Here MELEN is the fixed MME_LEN rather than a count of the bytes written.
            encapsulatedData[dataStartPos + HomePlugFields.HOMEPLUG_MELEN_POS] = BootRomFieldsV1_6.MME_LEN;

            encapsulatedDataLen += HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            dataStartPos += HomePlugFields.HOMEPLUG_MMENTRY_POS;

            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderReadNvmData;
            // The message length is written as a high byte of zero and a low byte of REQ_LEN, the
            // fixed size of the address and length body.
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MSGLENGTH_POS] = 0;
            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MSGLENGTH_POS + 1] = LoaderReadNvmDataFields.REQ_LEN;

            encapsulatedDataLen += BootRomFieldsV1_6.HEADER_LEN;
            dataStartPos += BootRomFieldsV1_6.MSGDATA_POS;

            // The request body holds the NVM address and the number of bytes to read. The reply is
            // decoded by DecodeLoaderReadNvmData.
            HexEncoding.SetByte4FromIntMSB(encapsulatedData, dataStartPos + LoaderReadNvmDataFields.REQ_ADDR_POS, _addr);
            HexEncoding.SetByte2FromIntMSB(encapsulatedData, dataStartPos + LoaderReadNvmDataFields.REQ_LENGTH_POS, _len);

            encapsulatedDataLen += LoaderReadNvmDataFields.REQ_LEN;

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, encapsulatedData, (int)encapsulatedDataLen);
                SoftPlugLogger.Info("SendReadNvmData adr=" + _addr + " len=" + _len);

            }
            catch (Exception e)
            {
                SoftPlugLogger.Info("SendReadNvmData adr=" + _addr + " len=" + _len + " error :" + e.Message);
                return false;
            }

            return true;
        }

        // PRQA S 3480 L1
        private static bool SendWriteNvmData(PhysicalAddress _macAddr, uint _addr, byte[] _data, uint _dataOffset, uint _dataLen)
        {
            // PRQA S 3200 2
            byte[] encapsulatedData = new byte[64 + _dataLen];

            // The buffer is 64 bytes plus _dataLen so the payload fits after the headers. The
            // Array.Copy below sits outside the try block, so a range too large for _data throws
            // instead of returning false.
            uint encapsulatedDataLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            uint dataStartPos = HomePlugFields.HOMEPLUG_MMEHEADER_POS;

            encapsulatedData[dataStartPos + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            encapsulatedData[dataStartPos + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom;

            encapsulatedData[dataStartPos + HomePlugFields.HOMEPLUG_MELEN_POS] = BootRomFieldsV1_6.MME_LEN;

            encapsulatedDataLen += HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            dataStartPos += HomePlugFields.HOMEPLUG_MMENTRY_POS;

            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderWriteNvmData;
            // The message length covers the fixed request fields plus the payload. For example,
            // 256 data bytes give REQ_MIN_LEN + 256, written into two bytes.
            HexEncoding.SetByte2FromIntMSB(encapsulatedData, dataStartPos + BootRomFieldsV1_6.MSGLENGTH_POS, LoaderWriteNvmDataFields.REQ_MIN_LEN + _dataLen);

            encapsulatedDataLen += BootRomFieldsV1_6.HEADER_LEN;
            dataStartPos += BootRomFieldsV1_6.MSGDATA_POS;

            HexEncoding.SetByte4FromIntMSB(encapsulatedData, dataStartPos + LoaderWriteNvmDataFields.REQ_ADDR_POS, _addr);
            HexEncoding.SetByte2FromIntMSB(encapsulatedData, dataStartPos + LoaderWriteNvmDataFields.REQ_LENGTH_POS, _dataLen);
            // Copies _dataLen bytes from _data, starting at _dataOffset, into the request body.
            // Callers can therefore send successive slices of one image without making their own
            // copies.
            Array.Copy(_data, (int)_dataOffset, encapsulatedData, dataStartPos + LoaderWriteNvmDataFields.REQ_DATA_POS, (int)_dataLen);

            encapsulatedDataLen += LoaderWriteNvmDataFields.REQ_MIN_LEN + _dataLen;
            // Debug.WriteLine is compiled only when DEBUG is defined. A successful send is not
            // written to SoftPlugLogger.
            Debug.WriteLine("SendWriteNvmData: len=" + encapsulatedDataLen + " addr=" + _addr + " dataLen=" + _dataLen);
            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, encapsulatedData, (int)encapsulatedDataLen);
            }
            catch (Exception e)
            {
                SoftPlugLogger.Info("SendWriteNvmData error :" + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same layout and length rules as SendWriteNvmData, using the LoaderWriteMemory id and
        /// field positions.
        /// </summary>
        private static bool SendWriteMemory(PhysicalAddress _macAddr, uint _addr, byte[] _data, uint _dataOffset, uint _dataLen)
        {
            // PRQA S 3200 2
            byte[] encapsulatedData = new byte[64 + _dataLen];

            uint encapsulatedDataLen = HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            uint dataStartPos = HomePlugFields.HOMEPLUG_MMEHEADER_POS;

            encapsulatedData[dataStartPos + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1;
            encapsulatedData[dataStartPos + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom;

            encapsulatedData[dataStartPos + HomePlugFields.HOMEPLUG_MELEN_POS] = BootRomFieldsV1_6.MME_LEN;

            encapsulatedDataLen += HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            dataStartPos += HomePlugFields.HOMEPLUG_MMENTRY_POS;

            encapsulatedData[dataStartPos + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderWriteMemory;
            // The message length is REQ_MIN_LEN + _dataLen, matching the body bytes counted into
            // encapsulatedDataLen below.
            HexEncoding.SetByte2FromIntMSB(encapsulatedData, dataStartPos + BootRomFieldsV1_6.MSGLENGTH_POS, LoaderWriteMemoryFields.REQ_MIN_LEN + _dataLen);

            encapsulatedDataLen += BootRomFieldsV1_6.HEADER_LEN;
            dataStartPos += BootRomFieldsV1_6.MSGDATA_POS;

            HexEncoding.SetByte4FromIntMSB(encapsulatedData, dataStartPos + LoaderWriteMemoryFields.REQ_ADDR_POS, _addr);
            HexEncoding.SetByte2FromIntMSB(encapsulatedData, dataStartPos + LoaderWriteMemoryFields.REQ_LENGTH_POS, _dataLen);
            // As in SendWriteNvmData, this copy runs before the try block, so an invalid slice
            // propagates an exception rather than returning false.
            Array.Copy(_data, (int)_dataOffset, encapsulatedData, dataStartPos + LoaderWriteMemoryFields.REQ_DATA_POS, (int)_dataLen);

            encapsulatedDataLen += LoaderWriteMemoryFields.REQ_MIN_LEN + _dataLen;
            Debug.WriteLine("SendWriteMemory: len=" + encapsulatedDataLen + " addr=" + _addr + " dataLen=" + _dataLen);
            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, encapsulatedData, (int)encapsulatedDataLen);
            }
            catch (Exception e)
            {
                SoftPlugLogger.Info("SendWriteMemory error :" + e.Message);
                return false;
            }

            return true;
        }
        #endregion
    }
    // PRQA S 3880,3417 EOF // PRQA S 3212 EOF            
    // PRQA L:3209,3670,1050,3275,3701
}
