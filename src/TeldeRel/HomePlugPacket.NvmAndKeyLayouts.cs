/*
 * Defines fixed byte offsets, lengths and constant values for MME payloads and on-device memory
 * structures, all as static members of private structs nested in the partial HomePlugPacket class.
 * Covered are bridge-table queries, NVM reads, encryption-setting requests, the flash address map,
 * the MAC identity block, the boot ROM and NVRAM headers, module IDs and config-block ranges. In
 * the const-based structs each position is computed from the previous position plus its length, so
 * changing one length shifts every later field. The file also declares an upgrade error code set,
 * a callback type and an empty HomePlug class.
 */
namespace TeldeRel
{
    using SoftPlugNetIf;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    public partial class HomePlugPacket : NetPacket
    {
        #region "GET LOCAL BRIDGE TABLE V1.6"
        /// <summary>
        /// Offsets count from the start of the MME payload. A request needs only the operation
        /// byte. A response adds an address count, followed by 8-byte address entries.
        /// </summary>
        private struct GetLocalBridgeFieldsV1_6
        {
            // Request MME
            public static readonly int MIN_REQ_LEN      = 1;
            public static readonly int OPER_POS         = 0;
            public static readonly byte OPER_LEN        = 1;
            /// <summary>
            /// OPER_GET is the only operation value defined for this request.
            /// </summary>
            public static readonly byte OPER_GET        = 0x00;

            // Response MME
            public static readonly int MIN_RSP_LEN      = 2;
            public static readonly byte NUM_ADDRESS_POS = 1;
            public static readonly byte NUM_ADDRESS_LEN = 1;
            /// <summary>
            /// With entries packed back to back, entry k starts at ADDR1_POS + k * ADDR1_LEN. For
            /// example, entry 2 starts at 2 + 16 = 18, and its MAC spans bytes 18 to 23.
            /// </summary>
            public static readonly byte ADDR1_POS       = 2;
            public static readonly byte ADDR1_LEN       = 8;

            // Address structure inside response MME
            public static readonly byte ADDR_MAC_POS    = 0x0;
            /// <summary>
            /// The MAC fills the first 6 bytes of each 8-byte entry. The last 2 bytes have no named
            /// field here.
            /// </summary>
            public static readonly byte ADDR_MAC_LEN    = 6;
        }
        #endregion

        #region "GET REMOTE BRIDGE TABLE V1.6"
        private struct GetRemoteBridgeFieldsV1_6
        {
            // Request MME
            public static readonly int MIN_REQ_LEN          = 1;
            public static readonly int OPER_POS             = 0;
            public static readonly byte OPER_LEN            = 1;
            public static readonly byte OPER_GET            = 0x00;
            /// <summary>
            /// The tick is 4 bytes at 1..4, right after the operation byte, while MIN_REQ_LEN
            /// counts only the operation byte; a request carrying the tick is 5 bytes.
            /// </summary>
            public static readonly byte CURRENT_TICK_LEN    = 4;
            public static readonly byte CURRENT_TICK_POS    = 1;


            // Response MME
            public static readonly int MIN_RSP_LEN          = 7;
            public static readonly byte NUM_DEVICES_POS     = 5;
            public static readonly byte NUM_DEVICES_LEN     = 1;
            public static readonly byte NUM_REMOTE_POS      = 6;
            public static readonly byte NUM_REMOTE_LEN      = 1;
            public static readonly byte DEV1_POS            = 7;
            public static readonly byte DEV1_LEN            = 12;

            // Device structure inside response MME
            public static readonly byte DEV_MAC_POS                 = 6;
            public static readonly byte DEV_MAC_LEN                 = 6;
            /// <summary>
            /// Each 18-byte remote record holds the bridged MAC at 6..11 and the bridging MAC at
            /// 12..17. Bytes 0 to 5 have no named field.
            /// </summary>
            public static readonly byte REMOTE1_LEN                 = 18;
            public static readonly byte REMOTE_BRIDGED_MAC_POS      = 6;
            public static readonly byte REMOTE_BRIDGED_MAC_LEN      = 6;
            public static readonly byte REMOTE_BRIDGING_MAC_POS     = 12;
            public static readonly byte REMOTE_BRIDGING_MAC_LEN     = 6;
        }
        #endregion

        #region "READ DATA FROM NVRAM V1.5"
        /// <summary>
        /// The 6-byte request holds a one-byte MID at 0, a 4-byte memory address at 1..4 and a
        /// one-byte read length at 5, so one read can ask for at most 255 bytes.
        /// </summary>
        private struct ReadNekFieldsV1_5
        {
            // Request MME
            public static readonly byte MME_REQ_LEN     = 6;
            public static readonly byte MID_LEN         = 1;
            public static readonly byte MID_POS         = 0x00;
            public static readonly byte MEMADDR_LEN     = 4;
            public static readonly byte MEMADDR_POS     = 1;
            public static readonly byte MEMREAD_LENGTH_POS = 5;
            public static readonly byte MEMREAD_LENGTH_LEN = 1;
            //Constante specification
            public static readonly byte [] NEK_OFFSET = { 0x80, 0x00, 0x37, 0x7c };
            public static readonly byte NEK_LEN     = 0x08;
            
            public static readonly byte [] NEK_OFFSETak = { 0x80, 0x00, 0x37, 0x00 };
            /// <summary>
            /// 0xf0 is 240 bytes, still within the one-byte read-length field. NEK_LEN asks for 8.
            /// </summary>
            public static readonly byte NEK_LENak   = 0xf0;

            // Response MME
            public static readonly byte MME_MINRES_LEN = 5;
            public static readonly byte DATA_POS        = 5;

        }
        #endregion

        #region "NVRAM FLASH MAP"
        /// <summary>
        /// MEMMAPLDR_BOOTROM, MEMMAPMAC_RAM and NVMMAP_BOOTROMHDR all hold zero, so a zero address
        /// alone does not tell which entry is meant.
        /// </summary>
        private struct FlashMap
        {
            public static readonly uint MEMMAPLDR_BOOTROM   = 0x00000000;   // SPI boot ROM
            public static readonly uint MEMMAPLDR_RAM       = 0x00010000;   // Loader work RAM
            public static readonly uint MEMMAPMAC_RAM       = 0x00000000;   // MAC work RAM
            public static readonly uint MEMMAPCOM_STICKYBITS= 0x70000338;   // Sticky bits
            public static readonly uint MEMMAPCOM_PACKETBUFF= 0x80000000;   // Packet buffer

            public static readonly uint NVMMAP_BOOTROMHDR   = 0x00000000;   // Boot ROM header
            /// <summary>
            /// With MACIdentity.LEN 0x80, this block spans 0x17c00 to 0x17c7f.
            /// </summary>
            public static readonly uint NVMMAP_MACIDENTITY  = 0x00017c00;   // MAC ID block
        }
        #endregion

        #region "MAC IDENTITY"
        /// <summary>
        /// Offsets are relative to the start of the block. Fields pack back to back except for gaps
        /// at 0x0b..0x10 and 0x66..0x6f, and the 4-byte CRC at 0x7C ends exactly at LEN 0x80.
        /// </summary>
        private struct MACIdentity
        {
            public static readonly uint LEN             = 0x80;     // MAC ID block length

            public static readonly byte VERSION_POS     = 0x00;     // Structural version number
            public static readonly byte VERSION_LEN     = 4;

            public static readonly byte SIZE_POS        = 0x04;     // Total length in bytes
            public static readonly byte SIZE_LEN        = 1;

            public static readonly byte STATIONADDRESS_POS      = 0x05;     // STA MAC address
            public static readonly byte STATIONADDRESS_LEN      = 6;

            public static readonly byte MANUFACTURERSTRINGLEN_POS = 0x11;
            public static readonly byte MANUFACTURERSTRINGLEN_LEN = 1;

            public static readonly byte PRODUCTSTRINGLEN_POS    = 0x12;
            public static readonly byte PRODUCTSTRINGLEN_LEN    = 1;

            /// <summary>
            /// The strings run from 0x13 for 63 bytes, to 0x51, and DEFAULTDEK follows directly at
            /// 0x53.
            /// </summary>
            public static readonly byte STRINGS_POS             = 0x13;
            public static readonly byte STRINGS_LEN             = 63;

            public static readonly byte DEFAULTDEK_POS          = 0x53;
            public static readonly byte DEFAULTDEK_LEN          = 8;

            /// <summary>
            /// This count byte sits between the DEK, which ends at 0x5a, and the 8-byte NEK at
            /// 0x5c..0x63.
            /// </summary>
            public static readonly byte DEFAULTNEKS_POS         = 0x5b;
            public static readonly byte DEFAULTNEKS_LEN         = 1;

            public static readonly byte DEFAULTNEK_POS          = 0x5c;
            public static readonly byte DEFAULTNEK_LEN          = 8;

            public static readonly byte MACCONTROL_POS          = 0x64;
            public static readonly byte MACCONTROL_LEN          = 2;

            public static readonly byte DATEANDTIME_POS         = 0x70;
            public static readonly byte DATEANDTIME_LEN         = 8;

            public static readonly byte SEQUENCENUMBER_POS      = 0x78;
            public static readonly byte SEQUENCENUMBER_LEN      = 4;

            public static readonly byte CRC_POS                 = 0x7C;
            public static readonly byte CRC_LEN                 = 4;
        }
        #endregion

        #region "BOOT ROM HEADER"
        /// <summary>
        /// Header fields are 4-byte words at 0 through 24. Bytes 28 to 39 have no named field, and
        /// the CRC word at 40 ends the 44-byte header.
        /// </summary>
        private struct BootROMHdr
        {
            public static readonly uint LEN                     = 44;

            public static readonly byte HdrTag_POS              = 0;
            public static readonly byte SoftLoaderEP_POS        = 4;
            public static readonly byte AppRAMAddr_POS          = 8;
            public static readonly byte SoftLoaderSize_POS      = 12;
            public static readonly byte SoftLoaderCRC_POS       = 16;
            public static readonly byte NVRAMHdlrAddr_POS       = 20;
            public static readonly byte MACIdAddr_POS           = 24;

            public static readonly byte BootRomHdrCRC_POS       = 40;
        }
        #endregion

        #region "NVRAM INFORMATION HEADER"
        /// <summary>
        /// Same pattern as the boot ROM header: 4-byte words from 0 to 48, bytes 52 to 59 unnamed,
        /// and the CRC word at 60 closing the 64-byte header.
        /// </summary>
        private struct NVRAMHdr
        {
            public static readonly uint LEN                     = 64;

            public static readonly byte HdrTag_POS              = 0;
            public static readonly byte SerialType_POS          = 4;
            public static readonly byte SerialPageSize_POS      = 8;
            public static readonly byte SerialBlockSize_POS     = 12;
            public static readonly byte SerialMemSize_POS       = 16;
            public static readonly byte MACImgAddr_POS          = 20;
            public static readonly byte MACImgSize_POS          = 24;
            public static readonly byte MACIdAddr_POS           = 28;
            public static readonly byte MACIdSize_POS           = 32;
            public static readonly byte MACConfAddr_POS         = 36;
            public static readonly byte MACConfSize_POS         = 40;
            public static readonly byte MACNVSTorageAddr_POS    = 44;
            public static readonly byte MACNVStorageSize_POS    = 48;

            public static readonly byte NVRAMHdrCRC_POS          = 60;
        }
        #endregion

        #region "LOADER FW UPGRADE"
        /// <summary>
        /// Each ID has one distinct bit set, so several can be combined with bitwise OR and tested
        /// apart with AND.
        /// </summary>
        private struct MME10_MODULEID
        {
            public static readonly uint MACID                   = 0x00000010;
            public static readonly uint MACPARAM                = 0x00000020;
            public static readonly uint MACNVPARAM              = 0x00000040;
            public static readonly uint MACOPTION               = 0x00000080;
            public static readonly uint MACIMAGE                = 0x00000100;
        }
        private struct CFGBLOCK
        {
            /// <summary>
            /// Inside the block, parameters occupy bytes 128 to 383 and options 448 to 959, leaving
            /// 384 to 447 unassigned.
            /// </summary>
            public static readonly uint MACPARAM_OFFSET         = 0x80;
            public static readonly uint MACPARAM_SIZE           = 256;
            public static readonly uint MACOPTION_OFFSET        = 448;
            public static readonly uint MACOPTION_SIZE          = 512;
        }
        #endregion
        #region "SET_LOCAL_NETWORK_ENCRYPTION 1.5"
        private struct SetLocalNetworkEncryption85MFields
        {
            // Request MME structure
            public const byte REQ_MME_LEN = 12;
            /// <summary>
            /// These are const fields, resolved at compile time, so REQ_MELEN can use lengths
            /// declared below it. It comes to 1 + 8 = 9: the EKS byte at 0 and the key at 1..8.
            /// </summary>
            public const byte REQ_MELEN = (REQ_EKS_LEN
                + REQ_NEK_LEN);

            public const byte REQ_EKS_LEN = 1;
            public const byte REQ_EKS_POS = 0;
            public const byte REQ_EKS_NEK = 0x01;
            public const byte REQ_EKS_DEK = 0x00;
            
            public const byte REQ_NEK_LEN = 8;
            public const byte REQ_NEK_POS = REQ_EKS_POS + REQ_EKS_LEN;
        }
        #endregion

        #region "SET_NETWORK ENCRYPTION 1.4"
        private struct SetNetworkEncryption14MFields
        {
            // Request MME structure
            public const byte REQ_1MME_LEN = 12;

            public const byte REQ2_1MME_LEN = 6;

            public const byte REQ_2MME_LEN = 17;
            public const byte REQ_MELEN1 = (REQ_EKS_LEN
                + REQ_NEK_LEN);

            public const byte REQ_EKS_LEN = 1;
            public const byte REQ_EKS_POS = 0;
            public const byte REQ_EKS_NEK = 0x01;
            public const byte REQ_EKS_DEK = 0x00;

            public const byte REQ_NEK_LEN = 8;
            public const byte REQ_NEK_POS = REQ_EKS_POS + REQ_EKS_LEN;

            public const byte REQ_MEHDR2_LEN = 1;
            /// <summary>
            /// Positions chain from the previous position plus length: key at 1..8, header byte at
            /// 9, length byte at 10, then SET0 at 11, SET1 at 12 and TEKS at 13. REQ_MELEN2 = 3
            /// counts those last three bytes.
            /// </summary>
            public const byte REQ_MEHDR2_POS = (REQ_NEK_POS + REQ_NEK_LEN);

            public const byte REQ_MELEN2_LEN = 1;
            public const byte REQ_MELEN2_POS = (REQ_MEHDR2_POS + REQ_MEHDR2_LEN);
            public const byte REQ_MELEN2 = (REQ_SET0_LEN + REQ_SET1_LEN + REQ_TEKS_LEN);

            public const byte REQ_SET0_LEN = 1;
            public const byte REQ_SET0_POS = (REQ_MELEN2_POS + REQ_MELEN2_LEN);
            /// <summary>
            /// The REQ2_ positions place the same three bytes at 0, 1 and 2, independent of the
            /// chained positions above.
            /// </summary>
            public const byte REQ2_SET0_POS = 0;
            public const byte REQ_SET0 = 0x58;
            
            public const byte REQ_SET1_LEN = 1;
            public const byte REQ_SET1_POS = (REQ_SET0_POS + REQ_SET0_LEN);
            public const byte REQ2_SET1_POS = 1;
            /// <summary>
            /// SAVE and NOSAVE differ only in the low bit.
            /// </summary>
            public const byte REQ_SET1_SAVE = 0x86;
            public const byte REQ_SET1_NOSAVE = 0x87;

            public const byte REQ_TEKS_LEN = 1;
            public const byte REQ_TEKS_POS = (REQ_SET1_POS + REQ_SET1_LEN);
            public const byte REQ2_TEKS_POS = 2;
            public const byte REQ_TXEKS_NEK = 0x01;
            public const byte REQ_TXEKS_DEK = 0x00;

            // Confirm MME structure
            public const byte CNF_LEN = 0;
        }
        #endregion

        #region "SET_REMOTE_NETWORK_ENCRYPTION 1.5"
        private struct SetRemoteNetworkEncryption85MFields
        {
            // Request MME structure

            public const byte REQ_MME_LEN = 27;
            /// <summary>
            /// The first element is 1 + 1 + 8 = 10 bytes: MID at 0, EKS at 1 and DEK at 2..9.
            /// </summary>
            public const byte REQ1_MELEN = REQ1_MID_LEN
                + REQ1_EKS_LEN
                + REQ1_DEK_LEN;

            public const byte REQ1_MID_LEN = 1;
            public const byte REQ1_MID_POS = 0;
            public const byte REQ1_MID = 0x01;

            public const byte REQ1_EKS_LEN = 1;
            public const byte REQ1_EKS_POS = REQ1_MID_POS
                + REQ1_MID_LEN;
            public const byte REQ1_EKS_DEK = 0x00;

            public const byte REQ1_DEK_LEN = 8;
            public const byte REQ1_DEK_POS = REQ1_EKS_POS
                + REQ1_EKS_LEN;

            public const byte REQ2_MTYPE_LEN = 2;
            /// <summary>
            /// This reuses the first element's 10-byte sum, so the 2-byte type is at 10..11,
            /// control at 12, header at 13, length at 14, EKS at 15 and the 8-byte NEK at 16..23,
            /// with REQ2_MELEN = 9.
            /// </summary>
            public const byte REQ2_MTYPE_POS = (REQ1_MID_LEN
                + REQ1_EKS_LEN
                + REQ1_DEK_LEN);

            public const byte REQ2_MCTRL_LEN = 1;
            public const byte REQ2_MCTRL_POS = (REQ2_MTYPE_POS
                + REQ2_MTYPE_LEN);

            public const byte REQ2_MEHDR_LEN = 1;
            public const byte REQ2_MEHDR_POS = (REQ2_MCTRL_POS
                + REQ2_MCTRL_LEN);

            public const byte REQ2_MELEN_LEN = 1;
            public const byte REQ2_MELEN_POS = (REQ2_MEHDR_POS
                + REQ2_MEHDR_LEN);
            public const byte REQ2_MELEN = (REQ2_EKS_LEN
                + REQ2_NEK_LEN);

            public const byte REQ2_EKS_LEN = 1;
            public const byte REQ2_EKS_POS = (REQ2_MELEN_POS
                + REQ2_MELEN_LEN);
            public const byte REQ2_EKS_NEK = 0x01;


            public const byte REQ2_NEK_LEN = 8;
            public const byte REQ2_NEK_POS = (REQ2_EKS_POS
                + REQ2_EKS_LEN);
        }
        #endregion

        #region "UPGRADE"
        /// <summary>
        /// No values are given explicitly, so members number from 0 (OK) upward in declaration
        /// order. Inserting or reordering a member changes the integer of every later member
        /// wherever codes are stored or compared as numbers.
        /// </summary>
        public enum UpgradeError
        {
            OK,
            UpgradeEnCours,
            SendResetSecondaryLoader,
            SendLoaderGetDeviceVersion,
            SendLoaderGetDeviceVersionResult,
            SendReadNvmData,
            SendReadNvmDataResult,
            ChecksumError,
            NotSupported,
            LoadAndBootInRAM,
            WriteAndBootInNVM,
            WriteMACModulesInNVM,
            Unknown,
        }
        #endregion

        #region "TYPES"
        /// <summary>
        /// Handlers receive a string and an int. Any method with that signature can be passed where
        /// this type is expected.
        /// </summary>
        public delegate void delegateFirmwareUpgradeVersIhmShowProgress(string _s, int _p);
        #endregion
    }

    /// <summary>
    /// It declares no members, so it holds no state and offers only what object provides.
    /// </summary>
    public class HomePlug
    {
    }

}
