/*
 * Builds and sends HomePlug boot-loader management frames (read memory, set NVM parameters, erase
 * NVM sectors, write module data, commit modules) plus a firmware-version request, and parses
 * received management frames. The constructor checks the frame is long enough for its header and
 * its declared MELEN, reads MCTRL, MEHDR and MELEN, and for vendor-specific frames checks the
 * three OUI bytes and splits the MID byte into message id and direction. Any failure bumps an
 * error counter, sets erreur and returns early, leaving the later fields at their defaults, which
 * is why Erreur should be read before DecodePacket. DecodePacket then routes on MEHDR and MID to
 * the matching decoder. Each sender fills a zeroed buffer at fixed offsets and hands NetIf the
 * byte count it has added up.
 */
using System;
using System.Text;
using SoftPlugNetIf;
using SelroNor;
using SoftPlugMib;
using System.Net.NetworkInformation;

namespace TeldeRel
{
  /// Repesents a packet containing a HomePlugAV Management Message
    public partial class HomePlugPacket : NetPacket
    {
        /************************************
         * definitions et variables privees *
         ************************************/

        /* statistiques sur les erreurs de reception */
        private int PacketTropCourt = 0;
        /// <summary>
        /// Counts vendor-specific frames whose three OUI bytes differ from HOMEPLUG_MMEOUI.
        /// </summary>
        private int PacketIncoherent = 0;

        /* vitesses max pour chaque mode */
        private double MAX_TRUE_RATE = 6;
        private double MAX_HP1_RATE = 12.357142857142858;
        private double MAX_TURBO_RATE = 66.95238095238095;

        /* vitesses virtuelles pour les wall-socks */
        private double MARKET_TURBO_RATE = 85;
        private double MARKET_HP1_RATE = 14;

        /** 
        * Send a ReadMemory request frame
        *
        * @param _macAddr mac address destination
        * @param _addr memory address to read
        * @param _dataLen data width to read
        */
		private static bool SendReadMemory(PhysicalAddress _macAddr, uint _addr, uint _dataLen)
		{
            // The 64 bytes cover the headers and request fields; _dataLen more bytes are added on
            // top, but no payload is copied here, so they stay zero.
            byte[] packet = new byte[64 + _dataLen];

            /* ------------------ */
            /* Mac Frame Header   */
            /* ------------------ */
            uint offset = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            /* -------------------- */
            /* Mme Frame Header     */
            /* -------------------- */
            uint MMEoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS;

            // Bytes not written here stay zero because the array is freshly allocated, so only
            // non-zero header fields need setting.
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1; /* MCTRL = 'Contention Priority' */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom; /* MEHDR = 16 for Intellon */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MELEN_POS] = BootRomFieldsV1_6.MME_LEN;
            offset += HomePlugFields.HOMEPLUG_MACHEADER_LEN; /* MAC header is 14 Bytes */

            /* ---------------------- */
            /* HomePlug Frame entry   */
            /* ---------------------- */
            MMEoffset += HomePlugFields.HOMEPLUG_MMENTRY_POS;

            packet[MMEoffset + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderReadMemory; /* MID = 0 (request) & 9 (read Memory) */
            // The message length field covers the fixed request fields plus the requested data
            // width, e.g. REQ_LEN + 16 for a 16-byte read.
            HexEncoding.SetByte2FromIntMSB(packet, MMEoffset + BootRomFieldsV1_6.MSGLENGTH_POS, LoaderReadMemoryFields.REQ_LEN + _dataLen);
            offset += BootRomFieldsV1_6.HEADER_LEN;

            /* ---------------------- */
            /* HomePlug Frame Payload */
            /* ---------------------- */
            MMEoffset += BootRomFieldsV1_6.MSGDATA_POS;

            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderReadMemoryFields.REQ_ADDR_POS, _addr);
            HexEncoding.SetByte2FromIntMSB(packet, MMEoffset + LoaderReadMemoryFields.REQ_LENGTH_POS, _dataLen);
            // The bytes sent are the sum of every constant added to offset above, not the buffer
            // length, so the buffer's spare tail is never put on the wire.
            offset += LoaderWriteMemoryFields.REQ_MIN_LEN;

            // Any exception from sending is caught and logged and turns into false; true only
            // means NetIfSendPacket returned without throwing, not that the device answered.
            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, packet, (int)offset);
                SoftPlugLogger.Info("SendReadMemory addr=" + _addr + " dataLen=" + _dataLen);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendReadMemory addr=" + _addr + " dataLen=" + _dataLen + " error :" + ex.Message);
                return false;
            }

            return true;
        }

        /** 
        * Send an SetNvmParameters request frame
        *
        * @param _macAddr mac address destination
        * @param _NVMType NVMType
        * @param _NVMPageSize NVMPageSize
        * @param _NVMBlockSize NVMBlockSize
        * @param _NVMMemSize NVMMemSize
        */
		private static bool SendSetNVMParameters(PhysicalAddress _macAddr, uint _NVMType, uint _NVMPageSize, uint _NVMBlockSize, uint _NVMMemSize)
		{
            // A fixed 64-byte buffer is enough here because every field is of fixed width and no
            // data is carried.
            byte[] packet = new byte[64];

            /* ------------------ */
            /* Mac Frame Header   */
            /* ------------------ */
            uint offset = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            /* -------------------- */
            /* Mme Frame Header     */
            /* -------------------- */
            uint MMEoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS;

            packet[MMEoffset + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1; /* MCTRL = 'Contention Priority' */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom; /* MEHDR = 16 for Intellon */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MELEN_POS] = BootRomFieldsV1_6.MME_LEN;
            offset += HomePlugFields.HOMEPLUG_MACHEADER_LEN; /* MAC header is 14 Bytes */

            /* ---------------------- */
            /* HomePlug Frame entry   */
            /* ---------------------- */
            MMEoffset += HomePlugFields.HOMEPLUG_MMENTRY_POS;

            packet[MMEoffset + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderSetNvmParameters; /* MID = 0 (request) & 0x8e (set Nvm parameters) */
            HexEncoding.SetByte2FromIntMSB(packet, MMEoffset + BootRomFieldsV1_6.MSGLENGTH_POS, LoaderSetNvmParametersFields.REQ_LEN);
            offset += BootRomFieldsV1_6.HEADER_LEN;

            /* ---------------------- */
            /* HomePlug Frame Payload */
            /* ---------------------- */
            MMEoffset += BootRomFieldsV1_6.MSGDATA_POS;
            // Four 4-byte parameters are written one after another at their own field positions;
            // what each value means is left to the caller.
            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderSetNvmParametersFields.REQ_NVM_TYPE_ID_POS, _NVMType);
            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderSetNvmParametersFields.REQ_NVM_PAGE_SIZE_POS, _NVMPageSize);
            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderSetNvmParametersFields.REQ_NVM_BLOCK_SIZE_POS, _NVMBlockSize);
            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderSetNvmParametersFields.REQ_NVM_MEMORY_SIZE_POS, _NVMMemSize);
            // REQ_LEN is added both to the message length field and to offset, so the two stay in
            // step.
            offset += LoaderSetNvmParametersFields.REQ_LEN;
            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, packet, (int)offset);
                SoftPlugLogger.Info("SendSetNvmParameters Type=" + _NVMType + " PageSize=" + _NVMPageSize + " BlockSize=" + _NVMBlockSize + " MemSize=" + _NVMMemSize);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendSetNvmParameters Type=" + _NVMType + " PageSize=" + _NVMPageSize + " BlockSize=" + _NVMBlockSize + " MemSize=" + _NVMMemSize + " error :" + ex.Message);
                return false;
            }
        
            return true;
        }

        /** 
        * Send an EraseNVMSectors request frame
        *
        * @param _macAddr mac address destination
        * @param _addr NVM address to erase (sectors)
        * @param _size size to erase (sectors)
        */
		private static bool SendEraseNVMSectors(PhysicalAddress _macAddr, uint _addr, uint _size)
		{
            // Same layout as the other loader requests, with two 4-byte fields in the data block.
            byte[] packet = new byte[64];

            /* ------------------ */
            /* Mac Frame Header   */
            /* ------------------ */
            uint offset = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            /* -------------------- */
            /* Mme Frame Header     */
            /* -------------------- */
            uint MMEoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS;

            packet[MMEoffset + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1; /* MCTRL = 'Contention Priority' */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom; /* MEHDR = 16 for Intellon */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MELEN_POS] = BootRomFieldsV1_6.MME_LEN;
            offset += HomePlugFields.HOMEPLUG_MACHEADER_LEN; /* MAC header is 14 Bytes */

            /* ---------------------- */
            /* HomePlug Frame entry   */
            /* ---------------------- */
            MMEoffset += HomePlugFields.HOMEPLUG_MMENTRY_POS;

            packet[MMEoffset + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderEraseNvmSectors; /* MID = 0 (request) & 0x8c (erase NVM sectors) */
            HexEncoding.SetByte2FromIntMSB(packet, MMEoffset + BootRomFieldsV1_6.MSGLENGTH_POS, LoaderEraseNvmSectorsFields.REQ_LEN);
            offset += BootRomFieldsV1_6.HEADER_LEN;

            /* ---------------------- */
            /* HomePlug Frame Payload */
            /* ---------------------- */
            MMEoffset += BootRomFieldsV1_6.MSGDATA_POS;

            // Address and size are passed through unchanged, in whatever unit the caller uses.
            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderEraseNvmSectorsFields.REQ_ADDR_POS, _addr);
            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderEraseNvmSectorsFields.REQ_SIZE_POS, _size);
            offset += LoaderEraseNvmSectorsFields.REQ_LEN;

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, packet, (int)offset);
                SoftPlugLogger.Info("SendEraseNVMSectors adr=" + _addr + " size=" + _size);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendEraseNVMSectors adr=" + _addr + " size=" + _size + " error :" + ex.Message);
                return false;
            }

            return true;
        }

        /** 
        * Send an SetModuleData request frame
        *
        * @param _macAddr mac address destination
        * @param _moduleID module identifier
        * @param _addr offset to write in the module
        * @param _data source buffer
        * @param _dataOffset offset in the source buffer
        * @param _dataLen size to write
        */
		private static bool SendSetModuleData(PhysicalAddress _macAddr, uint _moduleID, uint _addr, byte[] _data, uint _dataOffset, uint _dataLen)
		{
            // The buffer grows by _dataLen so the copied payload fits after the fixed request
            // fields.
            byte[] packet = new byte[64 + _dataLen];

            /* ------------------ */
            /* Mac Frame Header   */
            /* ------------------ */
            uint offset = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            /* -------------------- */
            /* Mme Frame Header     */
            /* -------------------- */
            uint MMEoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS;

            packet[MMEoffset + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1; /* MCTRL = 'Contention Priority' */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom; /* MEHDR = 16 for Intellon */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MELEN_POS] = BootRomFieldsV1_6.MME_LEN;
            offset += HomePlugFields.HOMEPLUG_MACHEADER_LEN; /* MAC header is 14 Bytes */

            /* ---------------------- */
            /* HomePlug Frame entry   */
            /* ---------------------- */
            MMEoffset += HomePlugFields.HOMEPLUG_MMENTRY_POS;

            packet[MMEoffset + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderSetModuleData; /* MID = 0 (request) & 0x81 (set module data) */
            // The message length is REQ_MIN_LEN plus the payload, e.g. REQ_MIN_LEN + 50 for a
            // 50-byte chunk.
            HexEncoding.SetByte2FromIntMSB(packet, MMEoffset + BootRomFieldsV1_6.MSGLENGTH_POS, LoaderSetModuleDataFields.REQ_MIN_LEN + _dataLen);
            offset += BootRomFieldsV1_6.HEADER_LEN;

            /* ---------------------- */
            /* HomePlug Frame Payload */
            /* ---------------------- */
            MMEoffset += BootRomFieldsV1_6.MSGDATA_POS;

            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderSetModuleDataFields.REQ_MODULE_ID_POS, _moduleID);
            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderSetModuleDataFields.REQ_OFFSET_POS, _addr);
            HexEncoding.SetByte2FromIntMSB(packet, MMEoffset + LoaderSetModuleDataFields.REQ_LENGTH_POS, _dataLen);
            // Copies _dataLen bytes starting at _dataOffset, e.g. offset 20 and length 50 take
            // source bytes 20 to 69; this copy sits outside the try block, so a range past the end
            // of _data throws to the caller instead of returning false.
            Array.Copy(_data, _dataOffset, packet, MMEoffset + LoaderSetModuleDataFields.REQ_DATA_POS, _dataLen);
            // The payload length is counted into offset here, unlike in SendReadMemory where only
            // fixed fields are counted.
            offset += LoaderSetModuleDataFields.REQ_MIN_LEN + _dataLen;
            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, packet, (int)offset);
                SoftPlugLogger.Info("SendSetModuleData moduleId=" + _moduleID + " addr=" + _addr + " dataLen=" + _dataLen);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendSetModuleData moduleId=" + _moduleID + " addr=" + _addr + " dataLen=" + _dataLen + " error :" + ex.Message);
                return false;
            }

            return true;
        }

        /** 
        * Send an CommitModules request frame
        *
        * @param _macAddr mac address destination
        * @param _moduleIDS modules to commit
        */
		private static bool SendCommitModules(PhysicalAddress _macAddr, uint _moduleIDS)
		{
            // Fixed-size request holding one 4-byte module identifier value.
            byte[] packet = new byte[64];

            /* ------------------ */
            /* Mac Frame Header   */
            /* ------------------ */
            uint offset = HomePlugFields.HOMEPLUG_MACHEADER_LEN;

            /* -------------------- */
            /* Mme Frame Header     */
            /* -------------------- */
            uint MMEoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS;

            packet[MMEoffset + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1; /* MCTRL = 'Contention Priority' */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.BootRom; /* MEHDR = 16 for Intellon */
            packet[MMEoffset + HomePlugFields.HOMEPLUG_MELEN_POS] = BootRomFieldsV1_6.MME_LEN;
            offset += HomePlugFields.HOMEPLUG_MACHEADER_LEN; /* MAC header is 14 Bytes */

            /* ---------------------- */
            /* HomePlug Frame entry   */
            /* ---------------------- */
            MMEoffset += HomePlugFields.HOMEPLUG_MMENTRY_POS;

            packet[MMEoffset + BootRomFieldsV1_6.MID_POS] = (byte)HomePlugMID.LoaderCommitModules; /* MID as request and 130 (commit modules) */
            HexEncoding.SetByte2FromIntMSB(packet, MMEoffset + BootRomFieldsV1_6.MSGLENGTH_POS, LoaderCommitModulesFields.REQ_LEN);
            offset += BootRomFieldsV1_6.HEADER_LEN;

            /* ---------------------- */
            /* HomePlug Frame Payload */
            /* ---------------------- */
            MMEoffset += BootRomFieldsV1_6.MSGDATA_POS;

            // _moduleIDS is written as a single 4-byte value, whatever it encodes.
            HexEncoding.SetByte4FromIntMSB(packet, MMEoffset + LoaderCommitModulesFields.REQ_MODULE_IDS_POS, _moduleIDS);
            offset += LoaderCommitModulesFields.REQ_LEN;

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, packet, (int)offset);
                SoftPlugLogger.Info("SendCommitModules moduleIDs=" + _moduleIDS);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendCommitModules moduleIDs=" + _moduleIDS + " error :" + ex.Message);
                return false;
            }

            return true;
        }

        /// Decode Intellon Get Firmware Version request
        public bool DecodeIntellonGetFirmwareVersionRequest()
        {
            // Accepts the request without reading any field; returning true tells DecodePacket the
            // frame was handled.
            return true;
        }

        /// Decode Intellon Get Firmware Version response
        public bool DecodeIntellonGetFirmwareVersionResponse()
        {
            // Both the MELEN the frame declares and the bytes actually received must reach the
            // minimum; a short frame is counted and flagged but still reported as handled.
            if (MELEN < GetFirmwareVersionFields.MME_RSP_MINLEN ||
                MacLength < (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + GetFirmwareVersionFields.MME_RSP_MINLEN))
            {
                PacketTropCourt ++;
                erreur = true;
                return true;
            }

            // MELEN counts the MID byte(s) and the text together, so the version text length is
            // MELEN minus MID_LEN, read from VERSION_POS.
            string version = null;
            try
            {
                // ASCII decoding turns any byte into a character, so only an index range past the
                // end of data makes this throw.
                version = Encoding.ASCII.GetString(data, MMEoffset + GetFirmwareVersionFields.VERSION_POS, MELEN - GetFirmwareVersionFields.MID_LEN);
            }
            catch (Exception ex)
            {
                // A decoding failure is logged and the frame is still reported as handled, with no
                // NetPlug update.
                SoftPlugLogger.Info("GetFirmwareVersion", ex);
                return true;
            }

            // Only a known plug that is root is updated; responses from unknown or non-root plugs
            // are dropped quietly.
            NetPlug netPlug = SoftPlug.NetPlugs.GetNetPlugByMacAddr(SrcMacAddr);
            if (netPlug == null)
                return true;

            if (!netPlug.NetPlugIsRoot)
                return true;

            // A root plug answering this request is marked as HomePlug85M whatever protocol it had
            // before.
            if (netPlug.NetPlugProtocol != HomePlugProtocol.HomePlug85M)
                netPlug.NetPlugProtocol = HomePlugProtocol.HomePlug85M;

            // The first version stored wins; later responses do not overwrite a non-null value.
            if (netPlug.NetPlugFirmwareVersion == null)
                netPlug.NetPlugFirmwareVersion = version;

            return true;
        }

        /** 
        * Send a GetFirmwareVersion request frame
        *
        * @param _macAddr mac address destination
        */
        public static bool SendGetFirmwareVersionRequest(PhysicalAddress _macAddr)
        {
            // Unlike the boot-loader senders, this one builds the entry first and the header
            // after, because MELEN must hold the entry length it has just counted.
            byte[] packet = new byte[64];
            int offset = HomePlugFields.HOMEPLUG_MACHEADER_LEN;
            byte MELength = 0;

            /* ---------------------- */
            /* HomePlug Frame entry   */
            /* ---------------------- */
            int MMEoffset = HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MMENTRY_POS;

            packet[MMEoffset + GetFirmwareVersionFields.MID_POS] = (byte)HomePlugMID.GetFirmwareVersion;
            // MELength adds up the entry bytes written so far, here only the MID.
            MELength = (byte)(MELength + GetFirmwareVersionFields.MID_LEN);

            /* -------------------- */
            /* Mme Frame Header     */
            /* -------------------- */
            packet[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MCTRL_POS] = 1; /* MCTRL = 'Contention Priority' */
            // Uses the host-to-device vendor type, the one DecodePacket reads back for requests
            // with a raw MID.
            packet[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MEHDR_POS] = (byte)HomePlugMETYPE.VendorSpecificFromHost;
            packet[HomePlugFields.HOMEPLUG_MMEHEADER_POS + HomePlugFields.HOMEPLUG_MELEN_POS] = MELength;
            // Bytes sent are MAC header plus MME header plus MELength, the same sum the receiver
            // checks against MacLength.
            offset += HomePlugFields.HOMEPLUG_MMEHEADER_LEN + MELength;

            try
            {
                NetIf.NetIfSendPacket(_macAddr.GetAddressBytes(), HomePlugFields.HOMEPLUG_MTYPE, packet, offset);
            }
            catch (Exception ex)
            {
                SoftPlugLogger.Info("SendGetFirmwareVersionRequest :", ex);
                return false;
            }

            return true;
        }

		/// Constructor. We save only the relevant fields of the packet.
		public HomePlugPacket(object _packet) : base(_packet)
		{
			// This first check makes sure the MCTRL, MEHDR and MELEN bytes can be indexed before
			// they are read.
			if (MacLength < HomePlugFields.HOMEPLUG_MMEHEADER_LEN)
			{
				PacketTropCourt ++;
				erreur = true;
				return;
			}

			// Field positions below are relative to EthernetData, so the MME header is read from
			// the start of data.
			data = EthernetData;

            // Decoders elsewhere index message fields from MMEoffset.
            MMEoffset = (int)HomePlugFields.HOMEPLUG_MMENTRY_POS;

            MCTRL = data[HomePlugFields.HOMEPLUG_MCTRL_POS];
			MEHDR = data[HomePlugFields.HOMEPLUG_MEHDR_POS];
			MELEN = data[HomePlugFields.HOMEPLUG_MELEN_POS];

			// A frame that claims more entry bytes than it carries is rejected, e.g. MELEN 30 with
			// only header plus 20 bytes present.
			if (MacLength <  (HomePlugFields.HOMEPLUG_MMEHEADER_LEN + MELEN))
			{
				PacketTropCourt ++;
				erreur = true;
				return;
			}

			// Only this type gets OUI, MID and direction parsed here; the from-host and to-host
			// types get their MID in DecodePacket.
			if (MEHDR.Equals((byte)HomePlugMETYPE.VendorSpecific)) /* vendor specific */
			{
				// All three OUI bytes must match; one wrong byte counts the frame as incoherent.
				if (data[MMEoffset + HomePlugFields.HOMEPLUG_MMEOUI_POS] != HomePlugFields.HOMEPLUG_MMEOUI[0] ||
				    data[MMEoffset + HomePlugFields.HOMEPLUG_MMEOUI_POS +1] != HomePlugFields.HOMEPLUG_MMEOUI[1] ||
				    data[MMEoffset + HomePlugFields.HOMEPLUG_MMEOUI_POS +2] != HomePlugFields.HOMEPLUG_MMEOUI[2])
				{
					PacketIncoherent ++;
					erreur = true;
					return;
				}

				// One byte holds both values: the MID mask keeps the message id and the direction
				// mask keeps the request/response bit.
				MID = (byte)(data[MMEoffset + HomePlugFields.HOMEPLUG_MID_POS] & HomePlugFields.HOMEPLUG_MID_MASK);
				direction = (byte)(data[MMEoffset + HomePlugFields.HOMEPLUG_MID_POS] & HomePlugFields.HOMEPLUG_DIRECTION_MASK);
			}

            // Logging only runs when the PACKET_RX bit is set in DebugLevel, and MID is printed
            // only when non-zero.
            if ((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.PACKET_RX) != 0)
                SoftPlugLogger.Dbg("RCV " + SrcMacAddrStr + ">" + DstMacAddrStr + " EthLen=" + EthernetLength + " MacLen=" + MacLength + " MCTRL=" + MCTRL + " MEHDR=" + MEHDR + " MELEN=" + MELEN +
                (MID > 0 ? " MID=" + MID + (direction == HomePlugFields.HOMEPLUG_DIRECTION_REQUEST ? " REQ": " RSP") : ""));
		}

		/// Useful to log relevant fields of the packet
		public override string ToString()
		{
			// Also used in DecodePacket's log for unrecognised messages.
			return 	"HomePlug " + SrcMacAddrStr + "=>" + DstMacAddrStr + " MacLen=" + MacLength + " MCTRL=" + MCTRL + " MEHDR=" + MEHDR + " MELEN=" + MELEN + " MID=" + MID + " Dir=" + direction;
		}

        /// <summary>
        /// Set by the constructor on short or incoherent frames and by the firmware-version
        /// decoder; when true, MEHDR, MID and data may never have been set.
        /// </summary>
        public bool Erreur
        {
            get
            {
                return this.erreur;
            }
        }
        
        /// Decode an HomePlug packet once the object has been built
        public bool DecodePacket()
        {
            // Each branch returns its decoder's own result; only combinations matched by no case
            // fall out of the switch to the log and false.
            switch((HomePlugMETYPE)MEHDR)
            {
		        case HomePlugMETYPE.VendorSpecific:
                    // MID and direction were set by the constructor for this type, and direction
                    // picks the request or response decoder.
                    switch ((HomePlugMID)MID)
                    {
                        case HomePlugMID.GetDeviceDescription:
                            if (direction == HomePlugFields.HOMEPLUG_DIRECTION_REQUEST)
                                return DecodeIntellonGetDeviceDescriptionRequest();
                            else
                                return DecodeIntellonGetDeviceDescriptionResponse();

                        case HomePlugMID.GetChannelCapacities:
                            if (direction == HomePlugFields.HOMEPLUG_DIRECTION_REQUEST)
                                return DecodeIntellonGetChannelCapacitiesRequest();
                            else
                                return DecodeIntellonGetChannelCapacitiesResponse();

                        case HomePlugMID.GetExtendedChannelCharacteristics:
                            if (direction == HomePlugFields.HOMEPLUG_DIRECTION_REQUEST)
                                return DecodeIntellonGetExtendedChannelCharacteristicsRequest();
                            else
                                return DecodeIntellonGetExtendedChannelCharacteristicsResponse();

                        case HomePlugMID.GetRemoteBridgeTable:
                            if (direction == HomePlugFields.HOMEPLUG_DIRECTION_REQUEST)
                                return DecodeIntellonGetRemoteBridgeRequestV1_6();
                            else
                                return DecodeIntellonGetRemoteBridgeResponseV1_6();

                        case HomePlugMID.GetLocalBridgeTable:
                            if (direction == HomePlugFields.HOMEPLUG_DIRECTION_REQUEST)
                                return DecodeIntellonGetLocalBridgeRequestV1_6();
                            else
                                return DecodeIntellonGetLocalBridgeResponseV1_6();

                        case HomePlugMID.GetNetworkEncryptionKey:
                            if (direction == HomePlugFields.HOMEPLUG_DIRECTION_REQUEST)
                                return DecodeIntellonGetNEKRequestV1_6();
                            else
                                return DecodeIntellonGetNEKResponseV1_6();
                    }
                    // An unlisted MID leaves the inner switch and reaches the unknown-message log.
                    break;
		        case HomePlugMETYPE.NetworkStatistics:
                   return DecodeNetworkStatistics();
		        case HomePlugMETYPE.NetworkEncryptionKeyConfirm:
                   return DecodeConfirmNetworkEncryptionKey();
		        case HomePlugMETYPE.ParametersAndStatisticsRequest:
                   return DecodeParametersStatisticsRequest();
		        case HomePlugMETYPE.ParametersAndStatisticsResponse:
                   return DecodeParametersStatisticsResponse();
		        case HomePlugMETYPE.BootRom:
                   return DecodeBootRom();
		        case HomePlugMETYPE.BridgingCharacteristics:
                   return DecodeBridgingCharacteristics();
		        case HomePlugMETYPE.SetLocalParameters:
                   return DecodeSetLocalParameters();
		        case HomePlugMETYPE.VendorSpecificFromHost:
                    // The constructor leaves MID unset for this type, so the raw entry byte is
                    // read here with no mask; the type alone marks it as a request.
                    MID = data[MMEoffset];
                    switch ((HomePlugMID)MID)
                    {
                        case HomePlugMID.GetFirmwareVersion:
                            return DecodeIntellonGetFirmwareVersionRequest();
                        case HomePlugMID.GetNetworkEncryptionKey:
                            // The key request uses the V1_6 decoder even on this path, while the
                            // bridge tables use V1_5.
                            return DecodeIntellonGetNEKRequestV1_6();
                        case HomePlugMID.GetLocalBridgeTable:
                            return DecodeIntellonGetLocalBridgeRequestV1_5();
                        case HomePlugMID.GetRemoteBridgeTable:
                            return DecodeIntellonGetRemoteBridgeRequestV1_5();
                        case HomePlugMID.ReadMemory:
                            return DecodeReadNekMemoryRequestV1_5();
                    }
                    break;
		        case HomePlugMETYPE.VendorSpecificToHost:
                    // Same raw MID read as for from-host frames; this type marks every message as
                    // a response.
                    MID = data[MMEoffset];
                    switch ((HomePlugMID)MID)
                    {
                        case HomePlugMID.GetFirmwareVersion:
                            return DecodeIntellonGetFirmwareVersionResponse();
                        case HomePlugMID.GetNetworkEncryptionKey:
                            return DecodeIntellonGetNEKResponseV1_6();
                        case HomePlugMID.GetLocalBridgeTable:
                            return DecodeIntellonGetLocalBridgeResponseV1_5();
                        case HomePlugMID.GetRemoteBridgeTable:
                            return DecodeIntellonGetRemoteBridgeResponseV1_5();
                        case HomePlugMID.ReadMemory:
                            return DecodeReadNekMemoryResponseV1_5();
                    }
                    break;
            }

            // error message
            SoftPlugLogger.Dbg("DecodePacket(" + ToString() + ") : Inconnu");

			// false only means no decoder matched the MEHDR/MID pair.
			return false;
		}

        /// Decode Intellon Get Device Description
        public bool DecodeIntellonGetDeviceDescriptionRequest()
        {
            PhysicalAddress pa = null;
    		// Security : check src mac address

            try
            {
                // Returns true when building the address throws, so the frame counts as handled
                // with nothing recorded.
                pa = new PhysicalAddress(SrcMacAddr);
            }
            catch
            {
                return true;
            }

    		// A request whose source is not one of this host's own addresses means another node is
    		// querying devices; its MAC and the time are kept for later display.
    		if (!SoftPlug.SoftPlugMacAddresses.Contains(pa))
    		{
    		    // on memorise les infos pour un affichage plus tard
                SoftPlug.AutreHomePlugAdminDate = DateTime.Now;
                SoftPlug.AutreHomePlugAdminMac = pa;
    		}

		    // Always true: the request is only watched, never answered here.
		    return true;
        }
    }
}
