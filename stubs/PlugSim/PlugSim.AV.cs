// HomePlug AV side of the adapters' stand-in (see PlugSim.cs): plays the adapters of kind AV
// (nek = NMK, dek = DAK, 16 bytes each) and answers the AV management messages (type 0x88E1:
// MMV, MMTYPE little-endian, OUI 00:B0:52 for vendor messages, a request code + 1 is its
// confirmation), written from the message layouts:
//  - VS_SW_VER: firmware version; VS_NW_INFO: the adapters sharing its NMK, with the PHY rates of
//    the stand-in's powerline (or the adapter's own rate); VS_RD_MOD: its parameter block (MAC,
//    DAK, NMK at 0x64); CM_BRG_INFO: its stations;
//  - VS_SET_KEY: sets its own NMK, or a remote adapter's NMK when the DAK given is that adapter's;
//  - VS_GET_NVM, VS_WR_MOD (checksum checked), VS_MOD_NVM, VS_RS_DEV: an image written and
//    committed becomes its firmware at the reset; it then reports the "…-MAC-…" version the
//    image carries.
// An adapter answers a frame sent to broadcast, to its own MAC or, when local, to the local
// management address 00:B0:52:00:00:01; a remote adapter whose NMK differs from every local
// adapter's is in another network and answers nothing.
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;

namespace PlugSim
{
    public partial class Adapter
    {
        // image written by VS_WR_MOD, image committed to the NVM by VS_MOD_NVM
        public byte[] AvWritten;
        public byte[] AvNvm;
    }

    public static partial class PlugSim
    {
        static readonly PhysicalAddress AvLocalcast = PhysicalAddress.Parse("00B052000001");
        static readonly PhysicalAddress AvBroadcast = PhysicalAddress.Parse("FFFFFFFFFFFF");
        // The stand-in's powerline: every AV link has these average PHY rates (Mbit/s).
        const int AvRateTx = 98, AvRateRx = 87;
        const int AvNvmSize = 0x200000;

        static partial void HomePlugAV(byte[] _frame)
        {
            int mmtype = _frame[15] | _frame[16] << 8;
            if ((mmtype & 3) != 0)
                return;
            PhysicalAddress dst = new PhysicalAddress(Bytes(_frame, 0, 6));
            foreach (Adapter a in Adapters.ToArray())
                if (a.Kind == "AV" && AvReachable(a)
                    && (dst.Equals(AvBroadcast) || dst.Equals(a.Mac) || (a.Local && dst.Equals(AvLocalcast))))
                    AvAnswer(a, new PhysicalAddress(Bytes(_frame, 6, 6)), mmtype, _frame);
        }

        static bool AvReachable(Adapter _a)
        {
            return _a.Local || Adapters.Exists(l => l.Kind == "AV" && l.Local && ToHex(l.Nek) == ToHex(_a.Nek));
        }

        /// <summary>Request payload starts at 20 (vendor) or 17; the confirmation's likewise.</summary>
        static void AvAnswer(Adapter _a, PhysicalAddress _host, int _mmtype, byte[] _f)
        {
            byte[] r = null;
            int p = _mmtype >= 0xA000 ? 20 : 17;
            switch (_mmtype)
            {
                case 0xA000: // VS_SW_VER: MSTATUS, MDEVICEID, MVERLENGTH, MVERSION (128)
                    r = AvConfirm(_a, _host, _mmtype, 131);
                    r[21] = 1;
                    r[22] = (byte)(_a.Firmware.Length + 1);
                    Encoding.ASCII.GetBytes(_a.Firmware, 0, _a.Firmware.Length, r, 23);
                    break;
                case 0xA038: // VS_NW_INFO: one network and the adapters sharing its NMK
                    Adapter[] peers = Adapters.FindAll(o => o != _a && o.Kind == "AV" && ToHex(o.Nek) == ToHex(_a.Nek)).ToArray();
                    r = AvConfirm(_a, _host, _mmtype, 1 + 18 + 15 * peers.Length);
                    if (peers.Length == 0)
                        break;
                    r[20] = 1;
                    Array.Copy(_a.Nek, 0, r, 21, 7);
                    r[28] = 1;
                    r[29] = 1;
                    r[30] = 2;
                    Array.Copy(_a.Mac.GetAddressBytes(), 0, r, 31, 6);
                    r[37] = 1;
                    r[38] = (byte)peers.Length;
                    for (int i = 0; i < peers.Length; i++)
                    {
                        Array.Copy(peers[i].Mac.GetAddressBytes(), 0, r, 39 + 15 * i, 6);
                        r[45 + 15 * i] = (byte)(i + 2);
                        if (peers[i].Stations.Count > 0)
                            Array.Copy(peers[i].Stations[0].Mac.GetAddressBytes(), 0, r, 46 + 15 * i, 6);
                        r[52 + 15 * i] = (byte)(peers[i].Rate > 0 ? peers[i].Rate : AvRateTx);
                        r[53 + 15 * i] = (byte)(peers[i].Rate > 0 ? peers[i].Rate : AvRateRx);
                    }
                    break;
                case 0xA024: // VS_RD_MOD of the parameter block: MAC at 0x0C, DAK at 0x12, NMK at 0x64
                    byte[] pib = new byte[0x100];
                    Array.Copy(_a.Mac.GetAddressBytes(), 0, pib, 0x0C, 6);
                    if (_a.Dek != null)
                        Array.Copy(_a.Dek, 0, pib, 0x12, 16);
                    Array.Copy(_a.Nek, 0, pib, 0x64, 16);
                    int len = _f[p + 2] | _f[p + 3] << 8;
                    int offset = (int)Le32(_f, p + 4);
                    bool ok = _f[p] == 2 && offset + len <= pib.Length;
                    r = AvConfirm(_a, _host, _mmtype, 16 + (ok ? len : 0));
                    r[20] = (byte)(ok ? 0 : 0x10);
                    Array.Copy(_f, p, r, 24, 1);
                    Array.Copy(_f, p + 2, r, 26, 6);
                    if (ok)
                    {
                        Array.Copy(pib, offset, r, 36, len);
                        SetLe32(r, 32, Checksum32(pib, offset, len));
                    }
                    break;
                case 0x6020: // CM_BRG_INFO: BSF, BTEI, NBDA, BDA…
                    r = AvConfirm(_a, _host, _mmtype, 3 + 6 * _a.Stations.Count);
                    if (_a.Stations.Count == 0)
                        break;
                    r[17] = 1;
                    r[18] = 1;
                    r[19] = (byte)_a.Stations.Count;
                    for (int i = 0; i < _a.Stations.Count; i++)
                        Array.Copy(_a.Stations[i].Mac.GetAddressBytes(), 0, r, 20 + 6 * i, 6);
                    break;
                case 0xA050: // VS_SET_KEY: EKS, NMK, PEKS, RDA, DAK
                    Adapter target = _f[p + 17] == 0x0F ? _a : AdapterByMac(Bytes(_f, p + 18, 6));
                    bool taken = _f[p] == 1 && target != null && target.Kind == "AV"
                        && (target == _a || ToHex(target.Dek) == ToHex(Bytes(_f, p + 24, 16)));
                    r = AvConfirm(_a, _host, _mmtype, 1);
                    r[20] = (byte)(taken ? 0 : 1);
                    if (taken)
                    {
                        target.Nek = Bytes(_f, p + 1, 16);
                        Log("adapter " + target.Mac + " nmk " + ToHex(target.Nek));
                    }
                    break;
                case 0xA010: // VS_GET_NVM: MSTATUS, type, page, block, size
                    r = AvConfirm(_a, _host, _mmtype, 17);
                    SetLe32(r, 25, 0x100);
                    SetLe32(r, 29, 0x10000);
                    SetLe32(r, 33, AvNvmSize);
                    break;
                case 0xA020: // VS_WR_MOD: MODULEID, MACCESS, MLENGTH, MOFFSET, MCHKSUM, data
                    int wlen = _f[p + 2] | _f[p + 3] << 8;
                    int woffset = (int)Le32(_f, p + 4);
                    bool wok = _f[p] == 1 && wlen <= 1024 && woffset + wlen <= AvNvmSize && p + 12 + wlen <= _f.Length
                        && Checksum32(_f, p + 12, wlen) == Le32(_f, p + 8);
                    if (wok)
                    {
                        if (_a.AvWritten == null || _a.AvWritten.Length < woffset + wlen)
                            Array.Resize(ref _a.AvWritten, woffset + wlen);
                        Array.Copy(_f, p + 12, _a.AvWritten, woffset, wlen);
                    }
                    r = AvConfirm(_a, _host, _mmtype, 9);
                    r[20] = (byte)(wok ? 0 : 1);
                    Array.Copy(_f, p, r, 21, 8);
                    break;
                case 0xA028: // VS_MOD_NVM: the image written goes to the NVM
                    bool nvmOk = _f[p] == 1 && _a.AvWritten != null;
                    r = AvConfirm(_a, _host, _mmtype, 2);
                    r[20] = (byte)(nvmOk ? 0 : 1);
                    r[21] = _f[p];
                    if (nvmOk)
                    {
                        _a.AvNvm = _a.AvWritten;
                        _a.AvWritten = null;
                        Log("adapter " + _a.Mac + " nvm " + _a.AvNvm.Length + " bytes");
                    }
                    break;
                case 0xA01C: // VS_RS_DEV: restarts on the firmware of its NVM
                    r = AvConfirm(_a, _host, _mmtype, 1);
                    Send(r);
                    r = null;
                    Match m = _a.AvNvm == null ? Match.Empty : Regex.Match(Encoding.ASCII.GetString(_a.AvNvm), "[ -~]*-MAC-[ -~]*");
                    _a.AvNvm = null;
                    if (m.Success)
                    {
                        _a.Firmware = m.Value;
                        Log("adapter " + _a.Mac + " firmware " + _a.Firmware);
                    }
                    break;
            }
            if (r != null)
                Send(r);
        }

        /// <summary>The confirmation of _mmtype, from _a to _host, with _len bytes of payload.</summary>
        static byte[] AvConfirm(Adapter _a, PhysicalAddress _host, int _mmtype, int _len)
        {
            bool vendor = _mmtype >= 0xA000;
            byte[] r = Frame(_host, _a.Mac, 0x88E1, (vendor ? 20 : 17) + _len);
            r[15] = (byte)(_mmtype + 1);
            r[16] = (byte)(_mmtype >> 8);
            if (vendor)
            {
                r[17] = 0x00;
                r[18] = 0xB0;
                r[19] = 0x52;
            }
            return r;
        }

        static uint Le32(byte[] _b, int _pos)
        {
            return (uint)(_b[_pos] | _b[_pos + 1] << 8 | _b[_pos + 2] << 16 | _b[_pos + 3] << 24);
        }

        internal static void SetLe32(byte[] _b, int _pos, uint _v)
        {
            for (int i = 0; i < 4; i++)
                _b[_pos + i] = (byte)(_v >> 8 * i);
        }

        /// <summary>Complement of the XOR of the 32-bit little-endian words.</summary>
        internal static uint Checksum32(byte[] _b, int _pos, int _len)
        {
            uint c = 0;
            for (int i = 0; i + 4 <= _len; i += 4)
                c ^= Le32(_b, _pos + i);
            return ~c;
        }
    }
}
