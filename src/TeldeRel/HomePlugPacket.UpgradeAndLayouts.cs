/*
 * Upgrades the firmware of a local powerline device through its loader, and holds the byte offsets
 * used to build and read its management messages. UpgradeFirmware lets only one upgrade run at a
 * time, using netPlugUpgraded. It then calls UpgradeFirmwareEtapes, which restarts the device into
 * its secondary loader, polls for a loader version reply, reads and checks the MAC identity stored
 * in NVM, and hands headers cut from the loader image to WriteAndBootInNVM; WriteMACModulesInNVM
 * then writes and commits the MAC modules. Each Send call only sends a request: replies are
 * observed through static lastXxx fields, which each step zeroes before sending and then polls
 * with Thread.Sleep. upgradeMacAddr must be set by the time the version poll ends, because most
 * later requests are sent to it. The nested structs hold only static offsets and lengths of
 * message fields.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using SelroNor;
using SoftPlugNetIf;
using SoftPlugMib;

namespace TeldeRel
{
    public partial class HomePlugPacket : NetPacket
    {
        /// <summary>
        /// Builds a 131072-byte NVM image in memory, programs it through upgradeMacAddr, resets the
        /// loader, and succeeds only if a version reply arrives after the reset. It returns false
        /// at the first send that fails, so a failure after the erase leaves the device with an
        /// erased or partly written NVM.
        /// </summary>
        private static bool WriteAndBootInNVM(NetPlug _netPlug, byte[] _BRhdr, byte[] _NVRhdr, byte[] _ImgData, uint _ImgOffset, uint _ImgLen, byte[] _MACId)
        {
            // Every write request carries 1024 bytes, so the image takes 131072 / 1024 = 128
            // requests; the write loop has no shorter final block, so the image size must stay a
            // multiple of this value.
            uint blockSize = 1024;
            // Sized to the whole range that is erased and written below; bytes that no copy or
            // padding reaches keep the value 0 from allocation.
            byte[] nvmImage = new byte[131072];

            SoftPlugLogger.Info("WriteAndBootInNVM netPlug=" + _netPlug + " ImgOffset=" + _ImgOffset + " ImgLen=" + _ImgLen);

            // Build the NVM image: BootROM header, NVRAM header, soft loader, padding and MAC identity
            Array.Copy(_BRhdr, 0, nvmImage, 0, BootROMHdr.LEN);
            // Each destination comes from a 4-byte field of the BootROM header, so the header
            // decides where each part lands. An address too close to the end of the 131072-byte
            // buffer makes Array.Copy throw ArgumentException, which UpgradeFirmware reports as
            // Unknown.
            Array.Copy(_NVRhdr, 0, nvmImage, HexEncoding.GetIntFromByte4LSB(_BRhdr, BootROMHdr.NVRAMHdlrAddr_POS), NVRAMHdr.LEN);
            // The loader is read from _ImgData at _ImgOffset and placed at the entry-point
            // address. UpgradeFirmwareEtapes passes that same entry point as _ImgOffset, so the
            // loader keeps its file offset in the NVM image.
            Array.Copy(_ImgData, _ImgOffset, nvmImage, HexEncoding.GetIntFromByte4LSB(_BRhdr, BootROMHdr.SoftLoaderEP_POS), _ImgLen);

            uint serialMemSize = HexEncoding.GetIntFromByte4LSB(_NVRhdr, NVRAMHdr.SerialMemSize_POS);
            // Pads with 0xff from the end of the loader up to the serial memory size taken from
            // the NVRAM header. For example, an entry point of 0x1000 and a length of 0x6000 pad
            // bytes 0x7000 up to serialMemSize - 1. If serialMemSize is at or below the loader
            // end, nothing is padded.
            for (uint pos = HexEncoding.GetIntFromByte4LSB(_BRhdr, BootROMHdr.SoftLoaderEP_POS) + _ImgLen; pos < serialMemSize; pos++)
            {
                nvmImage[pos] = 0xff;
            }

            // Copied after the padding so that the 0xff fill cannot overwrite the identity; _MACId
            // is the identity read back from the device and checked against its CRC.
            Array.Copy(_MACId, 0, nvmImage, HexEncoding.GetIntFromByte4LSB(_BRhdr, BootROMHdr.MACIdAddr_POS), MACIdentity.LEN);

            // Sent to upgradeMacAddr, the address the loader answered from, not to the plug's own
            // address. The last argument equals both the image size and the erase range below.
            if (!SendSetNVMParameters(upgradeMacAddr, 3, 256, 32768, 131072))
                return false;
            Thread.Sleep(500);

            if (!SendEraseNVMSectors(upgradeMacAddr, 0, 131072))
                return false;
            // Fixed pauses give the loader time to carry out each command; the longest, 5 seconds,
            // follows the erase of the whole 131072-byte range.
            Thread.Sleep(5000);

            // The same offset is passed before and after nvmImage, so each block goes to the
            // position it holds in the buffer. The 10 ms pauses alone add about 1.3 seconds over
            // the 128 blocks.
            for (uint offset = 0; offset < 131072; offset += blockSize)
            {
                if (!SendWriteNvmData(upgradeMacAddr, offset, nvmImage, offset, blockSize))
                    return false;
                Thread.Sleep(10);
            }

            // This reset goes to the local management address rather than to upgradeMacAddr, and
            // the 4-second pause lets the newly written loader start before it is asked for its
            // version.
            if (!SendLoaderReset(HomePlugFields.MAC_LOCAL_MANAGEMENT))
                return false;
            Thread.Sleep(4000);

            // Wait for the device to answer with its version
            lastDeviceVersionLength = 0;
            // The length was cleared just before, so a reply from before the reset cannot count.
            // There are up to 3 rounds; each one asks both addresses and then waits up to 3
            // seconds, about 9 seconds in all before giving up.
            for (uint attempt = 0; attempt < 3 && lastDeviceVersionLength == 0; attempt++)
            {
                if (!SendLoaderGetDeviceVersion(HomePlugFields.MAC_LOCAL_MANAGEMENT))
                    return false;
                if (!SendLoaderGetDeviceVersion(_netPlug.NetPlugMacAddress))
                    return false;
                for (uint wait = 0; wait < 3 && lastDeviceVersionLength == 0; wait++)
                {
                    Thread.Sleep(1000);
                }
            }

            // A length still at 0 means no version reply came back after the reset, so the newly
            // booted loader is treated as not answering.
            if (lastDeviceVersionLength == 0)
            {
                SoftPlugLogger.Info("WriteAndBootInNVM: lastDeviceVersionLength==0");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the MAC image, MAC identity, MAC parameters and, when present, MAC options as
        /// loader modules, commits them in one request, resets the device, and succeeds only when
        /// the device is seen again. The commit status itself is only logged.
        /// </summary>
        private static bool WriteMACModulesInNVM(NetPlug _netPlug, byte[] _MACImgData, uint _MACImgLen, byte[] _MACConfData, uint _MACConfLen, byte[] _myMACIdentity)
        {
            // Module data goes out in chunks of 1024 bytes; the 2-byte length field of the
            // SetModuleData request allows up to 65535 bytes, so each chunk fits.
            uint blockSize = 1024;
            // Declared outside the loop because the remainder call reuses the offset at which the
            // full-chunk loop stopped.
            uint offset;

            // MAC image, full blocks then remainder
            for (offset = 0; offset < blockSize * (_MACImgLen / blockSize); offset += blockSize)
            {
                // The same offset is passed as the module offset and as the index into
                // _MACImgData, so the module receives the image byte for byte. For example,
                // _MACImgLen 2500 sends full chunks at 0 and 1024 and leaves offset at 2048.
                if (!SendSetModuleData(upgradeMacAddr, MME10_MODULEID.MACIMAGE, offset, _MACImgData, offset, blockSize))
                    return false;
                Thread.Sleep(10);
            }
            // Sends whatever is left after the full chunks, 2500 - 2048 = 452 bytes in the
            // example. When the length is an exact multiple of 1024, this call still goes out,
            // with a length of 0.
            if (!SendSetModuleData(upgradeMacAddr, MME10_MODULEID.MACIMAGE, offset, _MACImgData, offset, _MACImgLen - offset))
                return false;
            Thread.Sleep(200);

            // MAC identity
            if (!SendSetModuleData(upgradeMacAddr, MME10_MODULEID.MACID, 0, _myMACIdentity, 0, MACIdentity.LEN))
                return false;
            Thread.Sleep(200);

            // MAC parameters
            if (!SendSetModuleData(upgradeMacAddr, MME10_MODULEID.MACPARAM, 0, _MACConfData, CFGBLOCK.MACPARAM_OFFSET, CFGBLOCK.MACPARAM_SIZE))
                return false;
            Thread.Sleep(200);

            // MAC options, only if present in the configuration
            if (_MACConfLen > CFGBLOCK.MACOPTION_OFFSET)
            {
                // The options are read from _MACConfData at CFGBLOCK.MACOPTION_OFFSET, so whenever
                // the configuration is longer than that offset it must hold a full MACOPTION_SIZE
                // block from there.
                if (!SendSetModuleData(upgradeMacAddr, MME10_MODULEID.MACOPTION, 0, _MACConfData, CFGBLOCK.MACOPTION_OFFSET, CFGBLOCK.MACOPTION_SIZE))
                    return false;
                Thread.Sleep(200);
            }

            // Cleared so that the check below sees only a commit reply that arrives after this
            // point.
            lastCommitModulesStatusLength = 0;
            // The module IDs are combined with a bitwise OR, so each ID must be a distinct bit. The
            // options are committed when they were written above.
            if (!SendCommitModules(upgradeMacAddr, MME10_MODULEID.MACIMAGE | MME10_MODULEID.MACPARAM | MME10_MODULEID.MACID
                                   | (_MACConfLen > CFGBLOCK.MACOPTION_OFFSET ? MME10_MODULEID.MACOPTION : 0)))
                return false;
            // A single 6-second pause is the only wait for the commit reply; unlike the version
            // and NVM read steps, there is no polling loop here.
            Thread.Sleep(6000);

            // A missing or non-OK commit reply is logged but not returned as a failure. The method
            // still resets the device and judges success only by the device being seen again.
            if (lastCommitModulesStatusLength == 0 || lastCommitModulesStatus != LoaderCommitModulesFields.RSP_STATUS_OK)
            {
                SoftPlugLogger.Info("WriteMacModulesInNVM: Commit Status=" + lastCommitModulesStatus);
            }

            // This reset goes to upgradeMacAddr, whereas the reset in WriteAndBootInNVM goes to
            // the local management address.
            if (!SendLoaderReset(upgradeMacAddr))
                return false;
            Thread.Sleep(4000);

            // The device is back when it has been seen again
            DateTime lastSeen = _netPlug.NetPlugLastSeen;
            // NetPlugLastSeen was captured before this request, so any change to it means the
            // device answered afterwards. The loop waits at most 3 seconds, and DateTime.CompareTo
            // returns 0 while the two values are still equal.
            if (!SendGetDeviceDescription(_netPlug.NetPlugMacAddress))
                return false;
            for (uint wait = 0; wait < 3 && lastSeen.CompareTo(_netPlug.NetPlugLastSeen) == 0; wait++)
            {
                Thread.Sleep(1000);
            }
            return lastSeen.CompareTo(_netPlug.NetPlugLastSeen) != 0;
        }

        /// <summary>
        /// Mise à jour du firmware d'une NetPlug 85M locale par son chargeur : redémarrage sur le
        /// chargeur secondaire, version du chargeur (sa réponse fixe upgradeMacAddr), lecture de
        /// l'identité MAC en NVM, écriture du chargeur et de ses en-têtes en NVM, puis des modules
        /// MAC. Rend l'erreur de l'étape en échec ; la progression va au delegate de l'IHM.
        /// </summary>
        public static UpgradeError UpgradeFirmware(NetPlug _netPlug, byte[] _SFLD, int _SFLDLen, byte[] _MACImg, int _MACImgLen, byte[] _config, int _configLen, bool _mustBuildHeaders)
        {
            // A non-null netPlugUpgraded means another upgrade is running, so this call returns
            // UpgradeEnCours without changing any state.
            if (netPlugUpgraded != null)
                return UpgradeError.UpgradeEnCours;
            // These two fields are public and can be read while the upgrade runs. upgradeMacAddr
            // is cleared so that a value left by an earlier run cannot pass the check after the
            // version poll.
            netPlugUpgraded = _netPlug;
            netPlugUpgradeStart = DateTime.Now;
            upgradeMacAddr = null;
            // Any exception from the steps, such as an out-of-range header address in Array.Copy,
            // is logged and turned into UpgradeError.Unknown.
            try
            {
                UpgradeError err = UpgradeFirmwareEtapes(_netPlug, _SFLD, _SFLDLen, _MACImg, _MACImgLen, _config, _configLen, _mustBuildHeaders);
                SoftPlugLogger.Info("UpgradeFirmware netPlug=" + _netPlug + " : " + err);
                return err;
            }
            catch (Exception e)
            {
                SoftPlugLogger.Info("UpgradeFirmware netPlug=" + _netPlug, e);
                return UpgradeError.Unknown;
            }
            finally
            {
                // The finally block clears the guard and the address on every exit, so a later
                // call can start even after an exception.
                netPlugUpgraded = null;
                upgradeMacAddr = null;
            }
        }

        /// <summary>
        /// Runs the steps in order and returns the error of the first one that fails; each step's
        /// progress is reported before it starts. All waiting is Thread.Sleep on the calling
        /// thread, and the fixed pauses alone add up to more than 20 seconds.
        /// </summary>
        private static UpgradeError UpgradeFirmwareEtapes(NetPlug _netPlug, byte[] _SFLD, int _SFLDLen, byte[] _MACImg, int _MACImgLen, byte[] _config, int _configLen, bool _mustBuildHeaders)
        {
            ShowProgress("NetPlug.Upgrader.Progress.Chargeur", 0);
            // Sent to the plug's own address; the 1-second pause lets the secondary loader start
            // before it is asked for its version.
            if (!SendResetSecondaryLoader(_netPlug.NetPlugMacAddress))
                return UpgradeError.SendResetSecondaryLoader;
            Thread.Sleep(1000);

            // Le chargeur répond sur l'adresse de gestion locale ou sur celle de la NetPlug
            ShowProgress("NetPlug.Upgrader.Progress.Version", 10);
            // Cleared so that only a new reply ends the poll. There are up to 3 rounds; each sends
            // to both addresses and then waits up to 10 × 100 ms, about 3 seconds in all. If
            // either send fails, the upgrade ends at once.
            lastDeviceVersionLength = 0;
            for (uint attempt = 0; attempt < 3 && lastDeviceVersionLength == 0; attempt++)
            {
                if (!SendLoaderGetDeviceVersion(HomePlugFields.MAC_LOCAL_MANAGEMENT) || !SendLoaderGetDeviceVersion(_netPlug.NetPlugMacAddress))
                    return UpgradeError.SendLoaderGetDeviceVersion;
                for (uint wait = 0; wait < 10 && lastDeviceVersionLength == 0; wait++)
                    Thread.Sleep(100);
            }
            // Both a version reply and upgradeMacAddr are required, because most later loader
            // requests in this method and in the two write helpers go to upgradeMacAddr; this
            // method itself never assigns it.
            if (lastDeviceVersionLength == 0 || upgradeMacAddr == null)
                return UpgradeError.SendLoaderGetDeviceVersionResult;

            // Identité MAC (adresse, DEK et NEK par défaut) à réécrire avec le nouveau firmware
            ShowProgress("NetPlug.Upgrader.Progress.Identite", 20);
            // Cleared before the read request so the poll stops only on a new reply; the poll
            // waits up to 30 × 100 ms, about 3 seconds.
            lastReadNvmDataLen = 0;
            if (!SendReadNvmData(upgradeMacAddr, FlashMap.NVMMAP_MACIDENTITY, MACIdentity.LEN))
                return UpgradeError.SendReadNvmData;
            for (uint wait = 0; wait < 30 && lastReadNvmDataLen == 0; wait++)
                Thread.Sleep(100);
            // The reply must be for the MAC identity address and hold at least MACIdentity.LEN
            // bytes. A timeout leaves the length at 0, so it also fails here.
            if (lastReadNvmAddr != FlashMap.NVMMAP_MACIDENTITY || lastReadNvmDataLen < MACIdentity.LEN)
                return UpgradeError.SendReadNvmDataResult;
            // Copied out because lastReadNvmData is a shared static buffer; the checksum test and
            // both write helpers work on this private copy.
            byte[] macIdentity = new byte[MACIdentity.LEN];
            Array.Copy(lastReadNvmData, macIdentity, MACIdentity.LEN);
            // CRC : complément du XOR des mots de 32 bits (poids faible d'abord) qui le précèdent
            if (HexEncoding.Checksum32LSB(macIdentity, 0, MACIdentity.CRC_POS) != HexEncoding.GetIntFromByte4LSB(macIdentity, MACIdentity.CRC_POS))
                return UpgradeError.ChecksumError;

            // Les en-têtes BootROM et NVRAM sont lus dans l'image du chargeur : les construire
            // n'est pas prévu
            if (_mustBuildHeaders)
                return UpgradeError.NotSupported;

            // Both headers are cut from the loader image itself: the BootROM header from offset 0,
            // and the NVRAM header from the address that the BootROM header gives.
            ShowProgress("NetPlug.Upgrader.Progress.Nvm", 30);
            byte[] BRhdr = new byte[BootROMHdr.LEN];
            Array.Copy(_SFLD, BRhdr, BootROMHdr.LEN);
            byte[] NVRhdr = new byte[NVRAMHdr.LEN];
            // The NVRAM header address is read from BRhdr, so BRhdr must be filled before this
            // copy.
            Array.Copy(_SFLD, HexEncoding.GetIntFromByte4LSB(BRhdr, BootROMHdr.NVRAMHdlrAddr_POS), NVRhdr, 0, NVRAMHdr.LEN);
            // Entry point and size locate the loader inside _SFLD; WriteAndBootInNVM uses the same
            // entry point as its NVM address.
            uint loaderPos = HexEncoding.GetIntFromByte4LSB(BRhdr, BootROMHdr.SoftLoaderEP_POS);
            uint loaderLen = HexEncoding.GetIntFromByte4LSB(BRhdr, BootROMHdr.SoftLoaderSize_POS);
            if (!WriteAndBootInNVM(_netPlug, BRhdr, NVRhdr, _SFLD, loaderPos, loaderLen, macIdentity))
                return UpgradeError.WriteAndBootInNVM;

            ShowProgress("NetPlug.Upgrader.Progress.Modules", 60);
            // The int lengths are cast to uint, so a negative length would become a very large
            // value. _config supplies the MAC parameters and, when it is long enough, the MAC
            // options.
            if (!WriteMACModulesInNVM(_netPlug, _MACImg, (uint)_MACImgLen, _config, (uint)_configLen, macIdentity))
                return UpgradeError.WriteMACModulesInNVM;

            ShowProgress("NetPlug.Upgrader.Progress.Fin", 100);
            return UpgradeError.OK;
        }

        /// <summary>
        /// Logs every step, then passes the resource key and the percentage to the interface
        /// delegate when one is registered; with none registered, progress goes only to the log.
        /// </summary>
        private static void ShowProgress(string _key, int _pourcent)
        {
            SoftPlugLogger.Info("UpgradeFirmware " + _key + " " + _pourcent + "%");
            if (dIhmShowProgress != null)
                dIhmShowProgress(_key, _pourcent);
        }

        /// <summary>
        /// Replaces any earlier delegate instead of adding to it, so only one receiver gets
        /// progress; passing null stops the forwarding.
        /// </summary>
        public static void AddDelegateIhmShowProgress(delegateFirmwareUpgradeVersIhmShowProgress _d)
        {
            dIhmShowProgress = _d;
        }

        /// <summary>
        /// The upgrade steps test only lastDeviceVersionLength, and a non-zero value means a
        /// version reply arrived. The string buffer holds at most 1024 bytes.
        /// </summary>
        private static byte[] lastDeviceVersionString = new byte[1024];
        private static int lastDeviceVersionLength = 0;
        /// <summary>
        /// The address the loader answered from; it is null outside an upgrade, because
        /// UpgradeFirmware clears it before and after each run.
        /// </summary>
        private static PhysicalAddress upgradeMacAddr = null;
        /// <summary>
        /// lastReadNvmAddr, lastReadNvmDataLen and lastReadNvmData describe the latest NVM read
        /// reply. The identity step checks the address and the length before copying from the
        /// 1024-byte data buffer.
        /// </summary>
        private static uint lastReadNvmAddr = 0;
        private static uint lastReadNvmLength = 0;
        private static byte[] lastReadNvmData = new byte[1024];
        private static uint lastReadNvmDataLen = 0;
        private static uint lastReadMemoryAddr = 0;
        private static uint lastReadMemoryLength = 0;
        private static byte[] lastReadMemoryData = new byte[1024];
        private static uint lastReadMemoryDataLen = 0;
        /// <summary>
        /// The status of the last commit reply counts only when lastCommitModulesStatusLength is
        /// non-zero, and WriteMACModulesInNVM tests that length first.
        /// </summary>
        private static uint lastCommitModulesStatus = 0;
        private static uint lastCommitModulesStatusLength = 0;
        private static bool channelCapacitiesTxRequest = false;
        /// <summary>
        /// Non-null while UpgradeFirmware runs, and it is the guard that refuses a second upgrade.
        /// </summary>
        public static NetPlug netPlugUpgraded = null;
        /// <summary>
        /// Set at each start and never cleared at the end, so it keeps the start time of the latest
        /// upgrade.
        /// </summary>
        public static DateTime netPlugUpgradeStart = DateTime.MinValue;


        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BootRomFieldsV1_6
        {
            // MME for BootROM v1.*
            public static readonly byte MME_LEN = 1;
            /// <summary>
            /// A BootROM v1 message has a 3-byte header, a 1-byte MID and a 2-byte length, with
            /// data from offset 3. Request data is module ID (4), offset (4) and length (2), 10
            /// bytes, which matches READ_REQ_LEN. The response puts a status byte first, which
            /// shifts module ID, offset and size to 4, 8 and 12, gives 13 as the minimum, and
            /// starts data at 16.
            /// </summary>
            public static readonly byte HEADER_LEN = 0x3;
            public static readonly byte MID_POS = 0;
            public static readonly byte MID_LEN = 1;
            public static readonly byte MSGLENGTH_POS = 1;
            public static readonly byte MSGLENGTH_LEN = 2;
            public static readonly byte MSGDATA_POS = 3;
            public static readonly byte READ_REQ_LEN = 0xa;
            public static readonly byte READ_MINRES_LEN = 0xd;

            public static readonly byte REQ_MODULEID_POS = 3;
            public static readonly byte REQ_MODULEID_LEN = 4;
            public static readonly byte REQ_OFFSET_POS = 7;
            public static readonly byte REQ_OFFSET_LEN = 4;
            public static readonly byte REQ_LENGTH_POS = 11;
            public static readonly byte REQ_LENGTH_LEN = 2;

            public static readonly byte RSP_STATUS_POS = 3;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_MODULEID_POS = 4;
            public static readonly byte RSP_MODULEID_LEN = 4;
            public static readonly byte RSP_OFFSET_POS = 8;
            public static readonly byte RSP_OFFSET_LEN = 4;
            public static readonly byte RSP_SIZE_POS = 12;
            public static readonly byte RSP_SIZE_LEN = 4;
            public static readonly byte RSP_DATA_POS = 16;

            // NEK offset section identifier
            public static readonly byte[] NEK_MODULEID = { 0, 0, 1, 0 };
            public static readonly byte[] NEK_READOFFSET = { 0, 0, 0, 0 };
            public static readonly int NEK_READLEN = 0;
  
            public static readonly int RSP_READMAC_POS = 5;
            public static readonly int RSP_READMAC_LEN = 6;

            /// <summary>
            /// The data start 16 plus 0x4C gives position 92.
            /// </summary>
            public static readonly int RSP_READNEK_POS = 16 + 0x4C;
            public static readonly int RSP_READNEK_LEN = 8;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderGetDeviceVersionFields
        {
            /// <summary>
            /// Loader payload offsets count from 0. The version request has no payload; the reply
            /// is a status byte followed by the version string from offset 1, so a valid reply is
            /// at least 1 byte.
            /// </summary>
            public static readonly byte REQ_LEN = 0;
            public static readonly byte RSP_MIN_LEN = 1;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_STRING_POS = 1;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderReadNvmDataFields
        {
            /// <summary>
            /// The 6-byte request is a 4-byte address followed by a 2-byte length, which caps a
            /// single read at 65535 bytes. The reply repeats both after a status byte, so data
            /// starts at 1 + 4 + 2 = 7, which is also the minimum reply length.
            /// </summary>
            public static readonly byte REQ_LEN = 6;
            public static readonly byte REQ_ADDR_POS = 0;
            public static readonly byte REQ_ADDR_LEN = 4;
            public static readonly byte REQ_LENGTH_POS = 4;
            public static readonly byte REQ_LENGTH_LEN = 2;

            public static readonly byte RSP_MIN_LEN = 7;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_ADDR_POS = 1;
            public static readonly byte RSP_ADDR_LEN = 4;
            public static readonly byte RSP_LENGTH_POS = 5;
            public static readonly byte RSP_LENGTH_LEN = 2;
            public static readonly byte RSP_DATA_POS = 7;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderWriteNvmDataFields
        {
            /// <summary>
            /// The request has the same 6-byte address and length with the data after them, so a
            /// 1024-byte block needs 6 + 1024 bytes. The 7-byte reply is status, address and
            /// length, with no data.
            /// </summary>
            public static readonly byte REQ_MIN_LEN = 6;
            public static readonly byte REQ_ADDR_POS = 0;
            public static readonly byte REQ_ADDR_LEN = 4;
            public static readonly byte REQ_LENGTH_POS = 4;
            public static readonly byte REQ_LENGTH_LEN = 2;
            public static readonly byte REQ_DATA_POS = 6;

            public static readonly byte RSP_LEN = 7;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_ADDR_POS = 1;
            public static readonly byte RSP_ADDR_LEN = 4;
            public static readonly byte RSP_LENGTH_POS = 5;
            public static readonly byte RSP_LENGTH_LEN = 2;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderWriteMemoryFields
        {
            /// <summary>
            /// Same offsets and lengths as LoaderWriteNvmDataFields.
            /// </summary>
            public static readonly byte REQ_MIN_LEN = 6;
            public static readonly byte REQ_ADDR_POS = 0;
            public static readonly byte REQ_ADDR_LEN = 4;
            public static readonly byte REQ_LENGTH_POS = 4;
            public static readonly byte REQ_LENGTH_LEN = 2;
            public static readonly byte REQ_DATA_POS = 6;

            public static readonly byte RSP_LEN = 7;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_ADDR_POS = 1;
            public static readonly byte RSP_ADDR_LEN = 4;
            public static readonly byte RSP_LENGTH_POS = 5;
            public static readonly byte RSP_LENGTH_LEN = 2;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderReadMemoryFields
        {
            /// <summary>
            /// Same offsets and lengths as LoaderReadNvmDataFields.
            /// </summary>
            public static readonly byte REQ_LEN = 6;
            public static readonly byte REQ_ADDR_POS = 0;
            public static readonly byte REQ_ADDR_LEN = 4;
            public static readonly byte REQ_LENGTH_POS = 4;
            public static readonly byte REQ_LENGTH_LEN = 2;

            public static readonly byte RSP_MIN_LEN = 7;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_ADDR_POS = 1;
            public static readonly byte RSP_ADDR_LEN = 4;
            public static readonly byte RSP_LENGTH_POS = 5;
            public static readonly byte RSP_LENGTH_LEN = 2;
            public static readonly byte RSP_DATA_POS = 7;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderEraseNvmSectorsFields
        {
            /// <summary>
            /// Address and size are both 4 bytes, so one request can cover the whole 131072-byte
            /// range erased in WriteAndBootInNVM. The 9-byte reply is a status byte followed by the
            /// address and the size.
            /// </summary>
            public static readonly byte REQ_LEN = 8;
            public static readonly byte REQ_ADDR_POS = 0;
            public static readonly byte REQ_ADDR_LEN = 4;
            public static readonly byte REQ_SIZE_POS = 4;
            public static readonly byte REQ_SIZE_LEN = 4;

            public static readonly byte RSP_LEN = 9;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_ADDR_POS = 1;
            public static readonly byte RSP_ADDR_LEN = 4;
            public static readonly byte RSP_SIZE_POS = 5;
            public static readonly byte RSP_SIZE_LEN = 4;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderGetNvmParametersFields
        {
            public static readonly byte REQ_LEN = 0;
            /// <summary>
            /// There is no request payload; the 17-byte reply is a status byte followed by four
            /// 4-byte values at 1, 5, 9 and 13.
            /// </summary>
            public static readonly byte RSP_LEN = 17;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_NVM_TYPE_ID_POS = 1;
            public static readonly byte RSP_NVM_TYPE_ID_LEN = 4;
            public static readonly byte RSP_NVM_PAGE_SIZE_POS = 5;
            public static readonly byte RSP_NVM_PAGE_SIZE_LEN = 4;
            public static readonly byte RSP_NVM_BLOCK_SIZE_POS = 9;
            public static readonly byte RSP_NVM_BLOCK_SIZE_LEN = 4;
            public static readonly byte RSP_NVM_MEMORY_SIZE_POS = 13;
            public static readonly byte RSP_NVM_MEMORY_SIZE_LEN = 4;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderSetNvmParametersFields
        {
            /// <summary>
            /// The 16-byte request holds the same four 4-byte values at 0, 4, 8 and 12; the reply
            /// puts a status byte in front, which shifts each value by one and makes it 17 bytes.
            /// </summary>
            public static readonly byte REQ_LEN = 16;
            public static readonly byte REQ_NVM_TYPE_ID_POS = 0;
            public static readonly byte REQ_NVM_TYPE_ID_LEN = 4;
            public static readonly byte REQ_NVM_PAGE_SIZE_POS = 4;
            public static readonly byte REQ_NVM_PAGE_SIZE_LEN = 4;
            public static readonly byte REQ_NVM_BLOCK_SIZE_POS = 8;
            public static readonly byte REQ_NVM_BLOCK_SIZE_LEN = 4;
            public static readonly byte REQ_NVM_MEMORY_SIZE_POS = 12;
            public static readonly byte REQ_NVM_MEMORY_SIZE_LEN = 4;

            public static readonly byte RSP_LEN = 17;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_NVM_TYPE_ID_POS = 1;
            public static readonly byte RSP_NVM_TYPE_ID_LEN = 4;
            public static readonly byte RSP_NVM_PAGE_SIZE_POS = 5;
            public static readonly byte RSP_NVM_PAGE_SIZE_LEN = 4;
            public static readonly byte RSP_NVM_BLOCK_SIZE_POS = 9;
            public static readonly byte RSP_NVM_BLOCK_SIZE_LEN = 4;
            public static readonly byte RSP_NVM_MEMORY_SIZE_POS = 13;
            public static readonly byte RSP_NVM_MEMORY_SIZE_LEN = 4;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderSetModuleDataFields
        {
            /// <summary>
            /// The 10-byte request header is module ID, offset and a 2-byte length, with data from
            /// offset 10. The 13-byte reply is status, module ID, offset and module size.
            /// </summary>
            public static readonly byte REQ_MIN_LEN = 10;
            public static readonly byte REQ_MODULE_ID_POS = 0;
            public static readonly byte REQ_MODULE_ID_LEN = 4;
            public static readonly byte REQ_OFFSET_POS = 4;
            public static readonly byte REQ_OFFSET_LEN = 4;
            public static readonly byte REQ_LENGTH_POS = 8;
            public static readonly byte REQ_LENGTH_LEN = 2;
            public static readonly byte REQ_DATA_POS = 10;

            public static readonly byte RSP_LEN = 13;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_MODULE_ID_POS = 1;
            public static readonly byte RSP_MODULE_ID_LEN = 4;
            public static readonly byte RSP_OFFSET_POS = 5;
            public static readonly byte RSP_OFFSET_LEN = 4;
            public static readonly byte RSP_MODULESIZE_POS = 9;
            public static readonly byte RSP_MODULESIZE_LEN = 4;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LoaderCommitModulesFields
        {
            /// <summary>
            /// A single 4-byte field carries the OR of every module ID to commit, as built in
            /// WriteMACModulesInNVM; the 5-byte reply is a status byte followed by the IDs.
            /// </summary>
            public static readonly byte REQ_LEN = 4;
            public static readonly byte REQ_MODULE_IDS_POS = 0;
            public static readonly byte REQ_MODULE_IDS_LEN = 4;

            public static readonly byte RSP_LEN = 5;
            public static readonly byte RSP_STATUS_POS = 0;
            public static readonly byte RSP_STATUS_LEN = 1;
            public static readonly byte RSP_STATUS_OK = 0x0;
            public static readonly byte RSP_MODULE_IDS_POS = 1;
            public static readonly byte RSP_MODULE_IDS_LEN = 4;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetFirmwareVersionFields
        {
            public static readonly byte MME_REQ_LEN = 1;

            public static readonly byte MID_LEN = 1;
            public static readonly byte MID_POS = 0;

            public static readonly byte MME_RSP_MINLEN = 1;

            /// <summary>
            /// The request is the MID byte alone; the reply carries the version from offset 1,
            /// after the MID.
            /// </summary>
            public static readonly byte VERSION_POS = 1;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetDevDescrFields
        {
            public static readonly byte FLAGS_LEN = 1;
            public static readonly byte FLAGS_POS = 4;
            /// <summary>
            /// The flags byte at offset 4 carries two independent bits: bit 1 gives the protocol
            /// version and bit 0 the connection type. For example, 0x3 reads as new protocol and
            /// remote connection.
            /// </summary>
            public static readonly byte PROTOCOL_VERSION_FLAG_MASK = 0x2;          //protocol=0x0, data=0x2
            public static readonly byte PROTOCOL_VERSION_FLAG_OLD = 0x0;
            public static readonly byte PROTOCOL_VERSION_FLAG_NEW = 0x2;
            public static readonly byte CONNECTION_FLAG_MASK = 0x1;                  //local=0x0, remote=0x1
            public static readonly byte CONNECTION_FLAG_LOCAL = 0x0;
            public static readonly byte CONNECTION_FLAG_REMOTE = 0x1;

            public static readonly byte PROTOCOL_VERSION_LEN = 3;
            public static readonly byte PROTOCOL_VERSION_POS = 5;
            public static readonly byte[] PROTOCOL_VERSION_ID = { 0x55, 0x00 };
            /// <summary>
            /// Derived from PROTOCOL_VERSION_POS: 5 + 2 = 7 for major and 5 + 3 = 8 for minor.
            /// </summary>
            public static readonly byte PROTOCOL_VERSION_MAJOR_POS = (byte)(PROTOCOL_VERSION_POS + 2);
            public static readonly byte PROTOCOL_VERSION_MINOR_POS = (byte)(PROTOCOL_VERSION_POS + 3);
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetNEKV1_6Fields
        {
            // NEK request/confirm fields (start in MMData )
            public static readonly byte MID_POS = 0;
            public static readonly byte MID_LEN = 1;

            /// <summary>
            /// In this layout the select byte is at 2 and the key takes 7 bytes from 3, ending
            /// before 10.
            /// </summary>
            public static readonly byte NEK_SELECT_POS = 2;
            public static readonly byte NEK_SELECT_LEN = 1;

            public static readonly byte NEK_POS = 3;
            public static readonly byte NEK_LEN = 7;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetNEKV1_8Fields
        {
            // NEK request/confirm fields (start in MMData )
            public static readonly byte MID_POS = 0;
            public static readonly byte MID_LEN = 1;

            /// <summary>
            /// Here the select byte moves to 1 and the key takes 8 bytes from 2, also ending before
            /// 10, so the two NEK layouts cannot read each other's messages.
            /// </summary>
            public static readonly byte NEK_SELECT_POS = 1;
            public static readonly byte NEK_SELECT_LEN = 1;

            public static readonly byte NEK_POS = 2;
            public static readonly byte NEK_LEN = 8;
        }
        /// <summary>
        /// GetNetworkStats : PLC_NW_STATS.RET
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetNetStatsFields
        {
            // STATS_REQ fields
            // MME length is variable and depend on number of stations in the network
            // (ref. PLC_NW_STATS.REQ and PLC_NW_STATS_EXTENDED.REQ)
            public static readonly byte MME_MIN_LEN = 1;     // !!! Variable, minimum value
            /// <summary>
            /// 187 and 199 both fit in the byte type of these fields.
            /// </summary>
            public static readonly byte MME_BASIC_LEN = 30 * 6 + 7;
            public static readonly byte MME_EXTENDED_LEN = 31 * 6 + 13;

            public static readonly byte NETW_CTRL_POS = 0;
            public static readonly byte NETW_CTRL_LEN = 1;
            /// <summary>
            /// Bit 7 of the control byte: 0x80 means from host and 0 means to host, and both are
            /// tested with the same 0x80 mask.
            /// </summary>
            public static readonly byte NETW_CTRL_ACTION_MASK = (1 << 7);
            public static readonly byte NETW_CTRL_ACTION_FROM_HOST = (1 << 7);
            public static readonly byte NETW_CTRL_ACTION_TO_HOST = (0 << 7);

            // STATS_RET fields
            // MME total length: Min=7, Standard=187 (7+30*6), Extended=199 (13+31*6)

            // STRUCT NET_STATS for broadcast address (Only one)
            public static readonly byte BYTES40_ROBO_POS = 1;
            /// <summary>
            /// The three broadcast counters take 2 bytes each at 1, 3 and 5, ending exactly where
            /// the first station entry starts at 7.
            /// </summary>
            public static readonly byte BYTES40_ROBO_LEN = 2;
            public static readonly byte FAILS_ROBO_POS = 3;
            public static readonly byte FAILS_ROBO_LEN = 2;
            public static readonly byte DROPS_ROBO_POS = 5;
            public static readonly byte DROPS_ROBO_LEN = 2;

            // STRUCT NET_STATS for station addresses (From [0] to [29])
            public static readonly byte CANAL1_POS = 7;
            /// <summary>
            /// Each station entry is 12 bytes: a 6-byte address followed by three 2-byte counters
            /// at 6, 8 and 10, counted from the start of the entry.
            /// </summary>
            public static readonly byte CANAL1_LEN = 12;

            // STRUCT NET_STATS
            public static readonly byte NETW_DA_POS = 0;
            public static readonly byte NETW_DA_LEN = 6;

            public static readonly byte BYTES40_POS = 6;
            public static readonly byte BYTES40_LEN = 2;
            public static readonly byte FAILS_POS = 8;
            public static readonly byte FAILS_LEN = 2;
            public static readonly byte DROPS_POS = 10;
            public static readonly byte DROPS_LEN = 2;
        }

        /// <summary>
        /// Network Stats (Old protocol V1.5) : PLC_STATS.RET
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetParamStatsFields
        {
            // RET fields
            public static readonly byte MME_LEN = 22;
            /// <summary>
            /// Only the first two 2-byte counters of the 22-byte reply are mapped.
            /// </summary>
            public static readonly byte TXACK_POS = 0;
            public static readonly byte TXACK_LEN = 2;
            public static readonly byte TXNACK_POS = 2;
            public static readonly byte TXNACK_LEN = 2;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LocalParamFields
        {
            // RET fields (min length field)
            public static readonly byte MME_MIN_LEN = 6; // To avoid checking extended MME
            // Lengths of the extended-protocol packets
            public static readonly byte MME_EXTENDED_REQ_LEN = 15;
            public static readonly byte MME_EXTENDED_RSP_LEN = 51;

            // Set/request PLCL_PARAM in the remote station
            public static readonly byte CTRL_POS = 0;
            public static readonly byte CTRL_LEN = 1;
            // Control byte values sent in the request
            public static readonly byte CTRL_REQ_READ_EPROM = 0;     // Return parameters from EPROM 
            /// <summary>
            /// The same byte position carries request codes going out and result codes coming back,
            /// so value 1 means erase in a request but read from EPROM in a reply.
            /// </summary>
            public static readonly byte CTRL_REQ_INIT_EPROM = 1;     // Erase parameters in EPROM 
            public static readonly byte CTRL_REQ_STORE_MAC = 2;      // Store MAC address in EPROM 
            public static readonly byte CTRL_REQ_STORE_DEK = 3;      // Store DEK/EKS in EPROM
            public static readonly byte CTRL_REQ_RESET_DEVICE = 0xff; // Restart device
            // Control byte values sent in confirm
            public static readonly byte CTRL_RSP_ERR = 0;            // Error
            public static readonly byte CTRL_RSP_EPROM = 1;          // Read from EPROM
            public static readonly byte CTRL_RSP_RAM = 2;            // Read from RAM

            public static readonly byte MAC_POS = 1;
            public static readonly byte MAC_LEN = 6;
            /// <summary>
            /// Each position is chained from the field before it: DEK at 1 + 6 = 7, EKS at 7 + 8 =
            /// 15 and NEK at 15 + 1 = 16, so the NEK ends at byte 23.
            /// </summary>
            public static readonly byte DEK_POS = (byte)(MAC_POS + MAC_LEN);
            public static readonly byte DEK_LEN = 8;
            public static readonly byte EKS_POS = (byte)(DEK_POS + DEK_LEN);
            public static readonly byte EKS_LEN = 1;
            public static readonly byte NEK_POS = (byte)(EKS_POS + EKS_LEN);
            public static readonly byte NEK_LEN = 8;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetExtChannelCharFields
        {
            // WISHL_CHAR_REQ : Num_Stations
            // Request length is always 1
            public static readonly byte NUM_STATIONS_LEN = 1;
            /// <summary>
            /// The reply starts with a 6-byte address, so the first station record is at 6. Within
            /// a record, the 6-byte address is followed by the characteristic count at 6 and the
            /// first characteristic at 7, which starts with a type byte and then a length byte.
            /// </summary>
            public static readonly byte NUM_STATIONS_POS = 0;       // Num_Stations: Requested stations
            // Num_Stations standard values.
            public static readonly byte NUM_STATIONS_RETRIEVE_ALL = 0;    // 0x0 : Retrieve all existing stations

            // WISHL_CHAR_CNF : Station_Info_Type[]
            // Response length is at least 7: d_MacAddr + Num_Station_Char + 1 Station_Char
            public static readonly int STATION1_POS = 6;
            // Station address
            public static readonly int STA_ADDRESS_POS = 0;
            public static readonly int STA_ADDRESS_LEN = 6;
            // Station Number of characteristics
            public static readonly int STA_NUM_CHAR_POS = 6;
            public static readonly int STA_NUM_CHAR_LEN = 1;
            // Station Characteristic 0, Typelength
            public static readonly int STA_NUM_CHAR1_POS = 7;
            // STATION_CHAR_TYPE byte, type (7 bits)
            public static readonly int STA_NUM_CHAR_TYPE_POS = 0;
            public static readonly int STA_NUM_CHAR_TYPE_LEN = 1;
            // Station Char length
            public static readonly int STA_NUM_CHAR_LENGTH_POS = 1;
            public static readonly int STA_NUM_CHAR_LENGTH_LEN = 1;
            // Station Characteristic 0, ctype0 + clength0 + data (TLV)
            public static readonly int STA_NUM_CHAR_VALUE_POS = 1;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetChannelCapacitiesFields
        {
            // WIHL_CAP_CNF : d_MACaddr + Cap_Type + Num_Caps + n * Station_Capacity_Type

            // Channel capacities are the result combination of "Avaibalble bandwith" and "Link capacity"
            // measurements between every node in the network. The meausure is taken a given node (measuring node)
            // to another node (reference node). The capacity can be in TX (MAC address field is destination) 
            // or RX direction (MAC addres field is source).
            // In TX direction, the measuring node measures, i.e. capacity estimation of transmitter link respect to node reference
            // In RX direction, the measuring node measures, i.e capacity taken of receive link relative to node reference

            // Capacity Type definition
            public static readonly int DIRECTION_FLAG_POS = 4;
            /// <summary>
            /// The direction byte at 4 selects the record layout: 0 for RX records of 14 bytes, 1
            /// for TX records of 8 bytes.
            /// </summary>
            public static readonly int DIRECTION_FLAG_LEN = 1;
            // Available values            
            public static readonly int DIRECTION_FLAG_RX = 0;
            public static readonly int DIRECTION_FLAG_TX = 1;

            // STRUCT STATION_CAPACITY_TYPE 
            // Channel Capacities fields for RX direction (source MAC address is measured node)
            public static readonly int RX1_POS = 4;
            public static readonly int RX1_LEN = 14;
            // Channel Capacities fields for TX direction (destination MAC address is measured node)
            public static readonly int TX1_POS = 4;
            public static readonly int TX1_LEN = 8;

            // STRUCT STATION_CAPACITY_TYPE 
            // Channel Capacities fields for RX direction (source MAC address is measured node)
            public static readonly int RX_ADDRESS_POS = 0;
            public static readonly int RX_ADDRESS_LEN = 6;
            public static readonly int RX_BYTES_POS = 6;   // Page = 520 bytes
            public static readonly int RX_BYTES_LEN = 2;   // Page = 520 bytes
            // Channel Capacities fields for TX direction (destination MAC address is measured node)
            public static readonly int TX_ADDRESS_POS = 0;
            public static readonly int TX_ADDRESS_LEN = 6;
            /// <summary>
            /// In both directions a record starts with a 6-byte address and has its 2-byte count at
            /// 6; a TX record is exactly 6 + 2 = 8 bytes.
            /// </summary>
            public static readonly int TX_BYTES_POS = 6;
            public static readonly int TX_BYTES_LEN = 2;   // Page = 520 bytes
        }

        /// <summary>
        /// Message structures for the SET/GET and INITIATOR/RESPONDER CM_BRG_INFO.REQ/CONF and IND/RSP
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetBridgeCharFields
        {
            // BRG_CHAR_REQ length is 1 byte
            public static readonly byte MME_MIN_LEN = 1;           // Refer to section BODY / Header8
            // BRG_CHAR_IND length is at 14 bytes (1 bridge)
            public static readonly byte MME_MIN_REMOTE_LEN = 15;   // Refer to section BODY / Header8
            // BRG_CHAR_TO_HOST_IND length is at least 2 bytes (64 bridges)
            public static readonly byte MME_MIN_LOCAL_LEN = 2;     // Refer to section BODY / Header9

            /// <summary>
            /// 15 + 192 = 207, which still fits in the byte field.
            /// </summary>
            public static readonly byte MME_REMOTE_LEN = 15 + 192;   // Refer to section BODY / Header8 and BODY / Header10

            // Bridge control field : LEN=BRG_CHAR_REQ[25]=0x01 for local, remote, remote in third node (based on G3-BRG Spec) 
            public static readonly byte BRIDGE_CTRL_POS = 0;
            public static readonly byte BRIDGE_CTRL_LEN = 1;
            /// <summary>
            /// The control byte packs three fields: bit 7 for local or remote, bit 6 for get or
            /// set, and the low 4 bits for an index under mask 0x0f. For example, 0xC3 is a remote
            /// get at index 3.
            /// </summary>
            public static readonly byte BRIDGE_CTRL_TYPE_MASK = (1 << 7);             // 0x1 remote, 0x0 = local
            public static readonly byte BRIDGE_CTRL_TYPE_LOCAL = (0x0 << 7);          // BRG_CHAR_LOC_BRIDGE_REQ
            public static readonly byte BRIDGE_CTRL_TYPE_REMOTE = (0x1 << 7);         // BRG_CHAR_REM_BRIDGE_REQ
            public static readonly byte BRIDGE_CTRL_ACTION_MASK = (0x1 << 6);         // 0x1 = get, 0x0 = set
            public static readonly byte BRIDGE_CTRL_ACTION_GET = (0x1 << 6);          // BRG_CHAR_GET_BRIDGES
            public static readonly byte BRIDGE_CTRL_ACTION_SET = (0x0 << 6);          // BRG_CHAR_LOC_UCAST_BRIDGE_REQ
            public static readonly byte BRIDGE_CTRL_INDEX_MASK = (0xf << 0);          // Current index


            // STRUCT Bridged_Node_Type
            public static readonly byte BRIDGE1_POS = 1;                    // Bridge1_Type
            /// <summary>
            /// The first bridge record starts right after the control byte at 0.
            /// </summary>
            public static readonly byte BRIDGE1_MINLEN = 7;

            // For BRI_MAX = 64 bridges structures for the CM_BRG_INFO.IND / CM_BRG_INFO_TO_HOST.IND message (Service 11 - 26)
            // STRUCT Bridged_Node_Type
            public static readonly byte BRIDGE_DA_POS = 0;                  // DA
            public static readonly byte BRIDGE_DA_LEN = 6;
            /// <summary>
            /// DAS follows the 6-byte DA at 6 and HOST1 starts at 7, so one Bridged_Node_Type spans
            /// 13 bytes.
            /// </summary>
            public static readonly byte BRIDGE_DAS_POS = (byte)(BRIDGE_DA_POS + BRIDGE_DA_LEN);                // DAS
            public static readonly byte BRIDGE_DAS_LEN = 1;
            public static readonly byte BRIDGE_HOST1_POS = (byte)(BRIDGE_DAS_POS + BRIDGE_DAS_LEN);              // Host1 
            public static readonly byte BRIDGE_HOST1_LEN = 6;

            // For BRI_MAX = 64 bridges structures for the CM_BRG_INFO.IND message (Service 27)
            // STRUCT Bridge_Type
            public static readonly byte HOST_POS = 0;
            public static readonly byte HOST_LEN = 6;
            public static readonly byte LOC_DAS_POS = 1;
            public static readonly byte LOC_DAS_LEN = 1;
            public static readonly byte LOC_HOST1_POS = 2;
            public static readonly byte LOC_HOST1_LEN = 6;
        }

        /// <summary>
        /// Structures of BRIDGE_INFO.xxx messages version 1.5
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetLocalBridgeFieldsV1_5
        {
            public static readonly byte MME_MIN_LEN = 2;             // Refer to Section 6.2.4.3.2/14

            // STRUCT Bridged_Node_Type
            public static readonly byte MID_POS = 0;
            public static readonly byte MID_LEN = 1;
            /// <summary>
            /// Positions chain from the MID byte: DAS at 1 and the first 6-byte DA at 2, so a
            /// message holding one address needs 8 bytes.
            /// </summary>
            public static readonly byte DAS_POS = (byte)(MID_POS + MID_LEN);                // 0x1 : DAS, 0x0 : LCCO
            public static readonly byte DAS_LEN = 1;
            public static readonly byte DA1_POS = (byte)(DAS_POS + DAS_LEN);                // DA
            public static readonly byte DA1_LEN = 6;

            //  Additional description for BRIDGE_HOST_REMOTE_DA_LIST.xxx
            // MIR* - from Device to Host (Indication) -> nominal length=6
            // MIR - from Device to Host (Response) -> nominal lenght=6
            public static readonly byte DA_POS = 0;
            public static readonly byte DA_LEN = 6;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GetRemoteBridgeFieldsV1_5
        {
            public static readonly byte MME_MIN_LEN = 2;             // Refer to Section 6.2.4.5.2/14

            // STRUCT Bridged_Node_Type
            public static readonly byte MID_POS = 0;
            public static readonly byte MID_LEN = 1;
            public static readonly byte DAS_POS = (byte)(MID_POS + MID_LEN);                // 0x1 : DAS, 0x0 : LCCO
            public static readonly byte DAS_LEN = 1;
            public static readonly byte DA1_POS = (byte)(DAS_POS + DAS_LEN);                // DA
            /// <summary>
            /// Same chain as the local layout, but each entry is 12 bytes: a 6-byte host address at
            /// 0 and a 6-byte remote address at 6, which together fill DA1_LEN.
            /// </summary>
            public static readonly byte DA1_LEN = 12;

            // Additional description for BRIDGE_HOST_NETWORK_LIST.xxx
            // MBR* - from Device to Host (Indication) -> nominal length=12
            // MBR - from Device to Host (Response) -> nominal length=12
            // DAS POS
            // DA + Network POS
            public static readonly byte HOST_POS = 0;            // STRUCT BRIDGE_NODE_INFO_TYPE -> DA **HOST
            public static readonly byte HOST_LEN = 6;
            public static readonly byte REMOTE_POS = 6;          // STRUCT HOMEPLUG_GEN_TYPE -> NetMAC_Address **REMOTE
            public static readonly byte REMOTE_LEN = 6;
        }
    }
}
