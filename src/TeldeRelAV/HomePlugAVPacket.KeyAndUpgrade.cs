using System;
using System.Net.NetworkInformation;
using System.Threading;

using SelroNor;
using SoftPlugMib;
using SoftPlugNetIf;

namespace TeldeRelAV
{
    public partial class HomePlugAVPacket : NetPacket
    {
        #region VS_SET_KEY (0xA050) : envoi du NMK

        /// <summary>
        /// The confirmation comes from the local adapter and does not name the adapter whose key
        /// was set: it is taken for the NetPlug of the last request.
        /// </summary>
        private static NetPlug netPlugCle = null;

        /// <summary>
        /// Sets the NMK of the NetPlug's segment on the NetPlug through the local adapter (request
        /// to MAC_DEFAULT_MANAGEMENT): the local one itself, or a remote one with its DAK. false
        /// when nothing could be sent: no AV key on its segment, or a remote without DAK or without
        /// a root in its segment.
        /// </summary>
        public static bool SendEncryptionKeyRequest(NetPlug _netPlug)
        {
            return SendEncryptionKeyRequest(_netPlug, false);
        }

        /// <summary>
        /// With _unicast the request goes to the root's own MAC address instead of the local
        /// management address.
        /// </summary>
        public static bool SendEncryptionKeyRequest(NetPlug _netPlug, bool _unicast)
        {
            Segment seg = _netPlug.NetPlugSegment;
            if (seg == null || seg.SegNEK == null || seg.SegNEK.KeyType != HomePlugKeyType.HomePlugAV_NMK)
                return false;

            NetPlug root = _netPlug.NetPlugIsRoot ? _netPlug : seg.SegRoot;
            if (root == null || (!_netPlug.NetPlugIsRoot && _netPlug.NetPlugDEK == null))
            {
                SoftPlugLogger.Info("SendEncryptionKeyRequest netPlug=" + _netPlug + " : pas de DAK ou pas de root");
                return false;
            }

            byte[] req = new byte[SetEncryptionKeyFields.REQ_LEN];
            req[SetEncryptionKeyFields.REQ_EKS_POS] = SetEncryptionKeyFields.EKS_NMK;
            Array.Copy(seg.SegNEK.Keyx, 0, req, SetEncryptionKeyFields.REQ_NMK_POS, HomePlugAVFields.NMK_SIZE);
            if (_netPlug.NetPlugIsRoot)
            {
                req[SetEncryptionKeyFields.REQ_PEKS_POS] = SetEncryptionKeyFields.PEKS_NONE;
            }
            else
            {
                // The local adapter sends the key to the remote one encrypted with its DAK.
                req[SetEncryptionKeyFields.REQ_PEKS_POS] = SetEncryptionKeyFields.PEKS_DAK;
                Array.Copy(_netPlug.NetPlugMacAddress.GetAddressBytes(), 0, req, SetEncryptionKeyFields.REQ_RDA_POS, HomePlugAVFields.MAC_SIZE);
                Array.Copy(_netPlug.NetPlugDEK.Keyx, 0, req, SetEncryptionKeyFields.REQ_DAK_POS, HomePlugAVFields.NMK_SIZE);
            }

            // NetPlugActive is set again only by the confirmation of this request.
            _netPlug.NetPlugActive = false;
            netPlugCle = _netPlug;
            SoftPlugLogger.Info("SendEncryptionKeyRequest netPlug=" + _netPlug + " root=" + root + " unicast=" + _unicast);
            return SendMME(_unicast ? root.NetPlugMacAddress : HomePlugAVFields.MAC_DEFAULT_MANAGEMENT, HomePlugAV_MMTYPE.SetEncryptionKey, req, req.Length);
        }

        /// <summary>
        /// The confirmation of the key request makes its NetPlug active.
        /// </summary>
        public bool DecodeSetEncryptionKeyConfirm()
        {
            if (TropCourt(SetEncryptionKeyFields.CNF_LEN))
                return true;
            NetPlug np = netPlugCle;
            netPlugCle = null;
            if (np == null)
                return true;
            if (data[payload + SetEncryptionKeyFields.CNF_STATUS_POS] != 0)
            {
                SoftPlugLogger.Info("DecodeSetEncryptionKeyConfirm netPlug=" + np + " : refusé, status=" + data[payload + SetEncryptionKeyFields.CNF_STATUS_POS]);
                return true;
            }
            np.NetPlugActive = true;
            SoftPlugLogger.Info("DecodeSetEncryptionKeyConfirm netPlug=" + np + " : actif");
            return true;
        }

        /// <summary>
        /// Pushes the segment's NMK to every NetPlug configured in it, the remote ones first and
        /// the roots last, since a root that changes its key first loses the remote ones still on
        /// the old key. Each push waits for its confirmation (at most 3 s) before the next one, so
        /// that each confirmation goes to its NetPlug.
        /// </summary>
        public static void ActiverSegment(Segment _segment)
        {
            foreach (bool roots in new bool[] { false, true })
            {
                foreach (NetPlug np in SoftPlug.NetPlugs.GetNetPlugsBySegment(_segment))
                {
                    if (np.NetPlugCfgSegment != _segment || np.NetPlugIsRoot != roots || !SendEncryptionKeyRequest(np))
                        continue;
                    for (int i = 0; i < 30 && !np.NetPlugActive; i++)
                        Thread.Sleep(100);
                }
            }
        }
        #endregion

        #region "UPGRADE"
        /// <summary>
        /// Confirmations of the adapter being upgraded, kept for FirmwareAV.Upgrader, which clears
        /// lastConfirmMMTYPE before each request and waits for it to become the request + 1.
        /// Shared by the whole process: one upgrade at a time.
        /// </summary>
        public static PhysicalAddress upgradeMacAddr = null;
        public static volatile int lastConfirmMMTYPE = 0;
        public static byte lastConfirmStatus = 0;
        public static uint lastConfirmOffset = 0;
        public static uint lastNvmSize = 0;
        public static string lastDeviceVersion = null;

        private bool DecodeUpgradeConfirm(HomePlugAV_MMTYPE _request)
        {
            if (upgradeMacAddr == null || !SoftPlugComp.CompareBytes(SrcMacAddr, upgradeMacAddr.GetAddressBytes()))
                return true;
            int len = UpgradeFields.CNF_STATUS_LEN;
            if (_request == HomePlugAV_MMTYPE.GetNvmParameters)
                len = UpgradeFields.NVM_CNF_LEN;
            else if (_request == HomePlugAV_MMTYPE.WriteModuleData)
                len = UpgradeFields.WR_CNF_LEN;
            if (TropCourt(len))
                return true;

            lastConfirmStatus = data[payload + UpgradeFields.CNF_STATUS_POS];
            if (_request == HomePlugAV_MMTYPE.GetNvmParameters)
                lastNvmSize = HexEncoding.GetIntFromByte4LSB(data, (uint)(payload + UpgradeFields.NVM_CNF_SIZE_POS));
            else if (_request == HomePlugAV_MMTYPE.WriteModuleData)
                lastConfirmOffset = HexEncoding.GetIntFromByte4LSB(data, (uint)(payload + UpgradeFields.WR_CNF_OFFSET_POS));
            // written last: the waiting thread then reads the fields above complete
            lastConfirmMMTYPE = (int)_request + HomePlugAVFields.MMTYPE_CNF;
            return true;
        }

        /// <summary>
        /// Send a Get NVM Parameters Request (the confirmation gives the NVM size)
        /// </summary>
        public static bool SendGetNvmParameters(PhysicalAddress _macAddr)
        {
            return SendMME(_macAddr, HomePlugAV_MMTYPE.GetNvmParameters, null, 0);
        }

        /// <summary>
        /// Send a Write Module Data Request: _dataLen bytes (1024 at most) of _data from
        /// _dataOffset, written at _dataOffset in the module, with their checksum.
        /// </summary>
        public static bool SendWriteModuleData(PhysicalAddress _macAddr, byte _moduleID, byte[] _data, int _dataOffset, int _dataLen)
        {
            byte[] req = new byte[UpgradeFields.WR_REQ_DATA_POS + _dataLen];
            req[UpgradeFields.WR_REQ_MODULEID_POS] = _moduleID;
            req[UpgradeFields.WR_REQ_LENGTH_POS] = (byte)(_dataLen & 0xFF);
            req[UpgradeFields.WR_REQ_LENGTH_POS + 1] = (byte)(_dataLen >> 8);
            HexEncoding.SetByte4FromIntLSB(req, UpgradeFields.WR_REQ_OFFSET_POS, (uint)_dataOffset);
            HexEncoding.SetByte4FromIntLSB(req, UpgradeFields.WR_REQ_CHECKSUM_POS, HexEncoding.Checksum32LSB(_data, (uint)_dataOffset, (uint)_dataLen));
            Array.Copy(_data, _dataOffset, req, UpgradeFields.WR_REQ_DATA_POS, _dataLen);
            return SendMME(_macAddr, HomePlugAV_MMTYPE.WriteModuleData, req, req.Length);
        }

        /// <summary>
        /// Send a Module NVM Request: the module written is committed to the NVM
        /// </summary>
        public static bool SendCommitModules(PhysicalAddress _macAddr, byte _moduleID)
        {
            return SendMME(_macAddr, HomePlugAV_MMTYPE.CommitModules, new byte[] { _moduleID }, 1);
        }

        /// <summary>
        /// Send a Reset Device Request: the adapter restarts on the firmware of its NVM
        /// </summary>
        public static bool SendResetDevice(PhysicalAddress _macAddr)
        {
            return SendMME(_macAddr, HomePlugAV_MMTYPE.ResetDevice, null, 0);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Positions in the message data, after the MMV/MMTYPE/OUI header; multi-byte numbers are
        /// little-endian.
        /// </summary>
        private struct GetDeviceVersionFields
        {
            // MSTATUS, MDEVICEID, MVERLENGTH, MVERSION (128 octets)
            public const int CNF_STATUS_POS = 0;
            public const int CNF_VERLENGTH_POS = 2;
            public const int CNF_VERSION_POS = 3;
        }

        private struct NetworkInfoFields
        {
            // NUMAVLNS, puis par réseau : NID (7), SNID, TEI, ROLE, CCO_MAC (6), CCO_TEI, NUMSTAS,
            // puis par station : MAC (6), TEI, BDA (6), AVGPHYDR_TX, AVGPHYDR_RX (Mbit/s)
            public const int CNF_NUMAVLNS_POS = 0;
            public const int CNF_NETWORKS_POS = 1;
            public const int NUMSTAS_POS = 17;
            public const int NETWORK_LEN = 18;
            public const int STATION_MAC_POS = 0;
            public const int STATION_AVGTX_POS = 13;
            public const int STATION_AVGRX_POS = 14;
            public const int STATION_LEN = 15;
        }

        private struct ReadModuleDataFields
        {
            // requête : MODULEID, MACCESS, MLENGTH (2), MOFFSET (4)
            public const int REQ_MODULEID_POS = 0;
            public const int REQ_LENGTH_POS = 2;
            public const int REQ_OFFSET_POS = 4;
            public const int REQ_LEN = 8;
            // confirmation : MSTATUS, 3 réservés, MODULEID, réservé, MLENGTH (2), MOFFSET (4),
            // CHKSUM (4), données
            public const int CNF_STATUS_POS = 0;
            public const int CNF_MODULEID_POS = 4;
            public const int CNF_LENGTH_POS = 6;
            public const int CNF_OFFSET_POS = 8;
            public const int CNF_DATA_POS = 16;
            // the NMK sits at 0x64 in the parameter block (PIB)
            public const byte MODULE_PIB = 0x02;
            public const uint PIB_NMK_OFFSET = 0x64;
        }

        private struct BridgingInfoFields
        {
            // BSF (station pont), BTEI, NBDA, puis NBDA adresses de 6 octets
            public const int CNF_BSF_POS = 0;
            public const int CNF_NBDA_POS = 2;
            public const int CNF_BDA_POS = 3;
        }

        private struct SetEncryptionKeyFields
        {
            // requête : EKS, NMK (16), PEKS, RDA (6), DAK (16) ; confirmation : MSTATUS
            public const int REQ_EKS_POS = 0;
            public const int REQ_NMK_POS = 1;
            public const int REQ_PEKS_POS = 17;
            public const int REQ_RDA_POS = 18;
            public const int REQ_DAK_POS = 24;
            public const int REQ_LEN = 40;
            public const byte EKS_NMK = 0x01;
            public const byte PEKS_DAK = 0x00;
            public const byte PEKS_NONE = 0x0F;
            public const int CNF_STATUS_POS = 0;
            public const int CNF_LEN = 1;
        }

        public struct UpgradeFields
        {
            // every confirmation starts with MSTATUS
            public const int CNF_STATUS_POS = 0;
            public const int CNF_STATUS_LEN = 1;
            // VS_GET_NVM : MSTATUS, NVRAMTYPE, NVRAMPAGE, NVRAMBLOCK, NVRAMSIZE (4 octets chacun)
            public const int NVM_CNF_SIZE_POS = 13;
            public const int NVM_CNF_LEN = 17;
            // VS_WR_MOD : requête MODULEID, MACCESS, MLENGTH (2), MOFFSET (4), MCHKSUM (4), données ;
            // confirmation MSTATUS, MODULEID, MACCESS, MLENGTH (2), MOFFSET (4)
            public const int WR_REQ_MODULEID_POS = 0;
            public const int WR_REQ_LENGTH_POS = 2;
            public const int WR_REQ_OFFSET_POS = 4;
            public const int WR_REQ_CHECKSUM_POS = 8;
            public const int WR_REQ_DATA_POS = 12;
            public const int WR_CNF_OFFSET_POS = 5;
            public const int WR_CNF_LEN = 9;
            public const int BLOCK_LEN = 1024;
            // module of the firmware image
            public const byte MODULE_MAC = 0x01;
        }
        #endregion
    }
}
