// HomePlug 1.0 / 85M side of the adapters' stand-in (see PlugSim.cs): answers the management
// frames (Ethernet type 0x887B) the program sends, from the state of the 14M and 85M adapters it
// plays, laid out as the program's decoders read them.
//  - Who answers: every adapter its parameters and statistics; the 85M adapters their device
//    description (local or remote); the local 85M its firmware version, NEK, channel capacities
//    and bridge tables (V1.5 forms for a 1.5 adapter); the local 14M its local parameters (EPROM
//    NEK), network statistics and bridging characteristics. A remote adapter is heard only while
//    its NEK is the NEK of a local adapter (the same network).
//  - Protocol version of an 85M adapter: from its firmware "...MAC-a-...": a >= 3 gives 1.8,
//    a = 2 gives 1.6, anything else 1.5.
//  - Keys: a key frame to a local adapter sets its NEK, or the DEK it uses for a remote and
//    whether it transmits with it; a remote takes a NEK only when it comes under its own DEK.
//    A NEK taken is confirmed from that adapter.
//  - Firmware upgrade: reset to the secondary loader puts an adapter in its loader, which answers
//    as 00:04:87:FE:11:01: its version, NVM reads (the MAC identity at 0x17C00 is made from the
//    adapter's MAC and keys), NVM and module writes, commit of the modules the request names
//    (each a line: the module IDs committed) and reset. After a commit naming the MAC image
//    module the firmware is the text at its start; a reset then leaves the loader.
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;
using static PlugSim.PlugSim;

namespace PlugSim
{
    public partial class Adapter
    {
        public HomePlugState Hp = new HomePlugState();
    }

    public class HomePlugState
    {
        public byte[] DekSlot;      // local: the DEK the host loaded to reach a remote
        public bool TxDek;          // local: sends to remotes under DekSlot instead of the NEK
        public bool Loader;         // running its loader (firmware upgrade)
        public bool Committed;      // modules committed since the loader started
        public byte[] Nvm;          // serial flash, made on first use
        public Dictionary<uint, byte[]> Modules = new Dictionary<uint, byte[]>();
    }

    public static partial class PlugSim
    {
        static partial void HomePlug(byte[] _frame)
        {
            HomePlugAdapters.Receive(_frame);
        }
    }

    /// <summary>The 14M and 85M adapters' answers (see the top of this file).</summary>
    static class HomePlugAdapters
    {
        static readonly PhysicalAddress Broadcast = PhysicalAddress.Parse("FFFFFFFFFFFF");
        static readonly PhysicalAddress LocalManagement = PhysicalAddress.Parse("000487FE1100");
        static readonly PhysicalAddress DefaultStation = PhysicalAddress.Parse("000487FE1101");
        static readonly byte[] Oui = { 0x00, 0x04, 0x87 };
        const int MacIdentity = 0x17C00;
        const uint MacImageModule = 0x100;
        /// <summary>Sources of the frames heard on the local side: the local adapters bridge them.</summary>
        static readonly List<PhysicalAddress> Hosts = new List<PhysicalAddress>();

        public static void Receive(byte[] _frame)
        {
            // a frame shorter than Ethernet's 60 bytes reads as if padded with zeros
            byte[] _f = new byte[Math.Max(60, _frame.Length)];
            Array.Copy(_frame, _f, _frame.Length);
            PhysicalAddress dst = new PhysicalAddress(Bytes(_f, 0, 6));
            PhysicalAddress host = new PhysicalAddress(Bytes(_f, 6, 6));
            if (!Hosts.Contains(host))
                Hosts.Add(host);
            bool key = _f[15] == 4 || _f[15] == 31 || (_f[15] == 18 && _f[17] == 1);
            foreach (Adapter a in Adapters.FindAll(x => x.Kind != "AV"))
            {
                bool to = a.Mac.Equals(dst) || (a.Hp.Loader && dst.Equals(DefaultStation)) || (a.Local && dst.Equals(LocalManagement));
                if (!to && !dst.Equals(Broadcast))
                    continue;
                if (a.Hp.Loader)
                {
                    if (_f[15] == 16)
                        Loader(a, host, _f);
                }
                else if (key)
                {
                    if (to || a.Local)
                        Key(a, host, _f);
                }
                else if (Heard(a))
                    Answer(a, to, host, _f);
            }
        }

        static bool Heard(Adapter _a)
        {
            return _a.Local || Adapters.Exists(l => l.Local && !l.Hp.Loader && Same(l.Nek, _a.Nek));
        }

        /// <summary>The remote adapters in a local adapter's network.</summary>
        static List<Adapter> Remotes(Adapter _local)
        {
            return Adapters.FindAll(r => !r.Local && r.Kind != "AV" && Same(r.Nek, _local.Nek));
        }

        static bool Same(byte[] _x, byte[] _y)
        {
            return _x != null && _y != null && ToHex(_x) == ToHex(_y);
        }

        static int Version(Adapter _a)
        {
            int i = _a.Firmware.IndexOf("MAC-");
            int major = 0;
            if (i >= 0)
                int.TryParse(_a.Firmware.Substring(i + 4).Split('-')[0], out major);
            return major >= 3 ? 0x0108 : major == 2 ? 0x0106 : 0x0105;
        }

        /// <summary>Channel capacity (bytes per 40 symbols) of a link to an adapter of this kind.</summary>
        static int Capacity(Adapter _a)
        {
            return _a.Kind == "85M" ? 2100 : 420;
        }

        static List<PhysicalAddress> Bridged(Adapter _a)
        {
            List<PhysicalAddress> l = _a.Stations.ConvertAll(s => s.Mac);
            if (_a.Local)
                l.AddRange(Hosts);
            return l;
        }

        /// <summary>One MME from the adapter to the host: MCTRL 1, MEHDR, MELEN, entry.</summary>
        static void Reply(Adapter _a, PhysicalAddress _host, int _mehdr, byte[] _entry)
        {
            byte[] f = Frame(_host, _a.Hp.Loader ? DefaultStation : _a.Mac, 0x887B, 17 + _entry.Length);
            f[14] = 1;
            f[15] = (byte)_mehdr;
            f[16] = (byte)Math.Min(255, _entry.Length);
            Array.Copy(_entry, 0, f, 17, _entry.Length);
            Send(f);
        }

        /// <summary>Bytes laid end to end: byte arrays, MACs, single bytes (int).</summary>
        static byte[] Cat(params object[] _parts)
        {
            List<byte> l = new List<byte>();
            foreach (object p in _parts)
            {
                if (p is byte[])
                    l.AddRange((byte[])p);
                else if (p is PhysicalAddress)
                    l.AddRange(((PhysicalAddress)p).GetAddressBytes());
                else
                    l.Add((byte)(int)p);
            }
            return l.ToArray();
        }

        static byte[] Be(uint _v, int _n)
        {
            byte[] b = new byte[_n];
            for (int i = 0; i < _n; i++)
                b[i] = (byte)(_v >> (8 * (_n - 1 - i)));
            return b;
        }

        static uint Be(byte[] _f, int _pos, int _n)
        {
            uint v = 0;
            for (int i = 0; i < _n; i++)
                v = v << 8 | _f[_pos + i];
            return v;
        }

        static byte[] Key8(byte[] _k)
        {
            return _k ?? new byte[8];
        }

        #region discovery
        static void Answer(Adapter _a, bool _to, PhysicalAddress _host, byte[] _f)
        {
            bool local85 = _a.Local && _a.Kind == "85M", local14 = _a.Local && _a.Kind == "14M";
            switch (_f[15])
            {
                case 2:     // vendor specific: OUI, MID (request: top bit clear)
                    if (_f.Length < 21 || ToHex(Bytes(_f, 17, 3)) != ToHex(Oui) || (_f[20] & 0x80) != 0)
                        return;
                    int mid = _f[20];
                    if (mid == 16 && _a.Kind == "85M")
                        Reply(_a, _host, 2, Cat(Oui, 0x90, _a.Local ? 0 : 1, 0x55, 0, Version(_a) >> 8, Version(_a) & 0xFF));
                    else if (mid == 24 && local85)
                        Capacities(_a, _host, _f[21] == 1);
                    else if (mid == 39 && local85)
                    {
                        List<PhysicalAddress> hosts = Bridged(_a);
                        byte[] data = Cat(0, hosts.Count);
                        foreach (PhysicalAddress h in hosts)
                            data = Cat(data, h, 0, 0);
                        Reply(_a, _host, 2, Cat(Oui, 0x80 | 39, Be((uint)data.Length, 2), data));
                    }
                    else if (mid == 66 && local85)
                    {
                        List<Adapter> remotes = Remotes(_a);
                        byte[] devices = new byte[0], entries = new byte[0];
                        int n = 0;
                        foreach (Adapter r in remotes)
                        {
                            devices = Cat(devices, new byte[6], r.Mac);
                            foreach (Station s in r.Stations)
                            {
                                entries = Cat(entries, new byte[6], s.Mac, r.Mac);
                                n++;
                            }
                        }
                        byte[] data = Cat(0, new byte[4], remotes.Count, n, devices, entries);
                        Reply(_a, _host, 2, Cat(Oui, 0x80 | 66, Be((uint)data.Length, 2), data));
                    }
                    break;
                case 7:     // parameters and statistics
                    Reply(_a, _host, 8, new byte[22]);
                    break;
                case 18:    // vendor specific from host: MID first
                    switch (_f[17])
                    {
                        case 32:
                            if (_a.Kind == "85M")
                                Reply(_a, _host, 19, Cat(32, Encoding.ASCII.GetBytes(_a.Firmware)));
                            break;
                        case 33:
                            if (local85 && Version(_a) == 0x0106)
                                Reply(_a, _host, 19, Cat(33, 0, 1, Bytes(Key8(_a.Nek), 0, 7)));
                            else if (local85)
                                Reply(_a, _host, 19, Cat(33, 1, Key8(_a.Nek)));
                            break;
                        case 39:
                            if (local85)
                            {
                                List<PhysicalAddress> hosts = Bridged(_a);
                                byte[] e = Cat(39, hosts.Count);
                                foreach (PhysicalAddress h in hosts)
                                    e = Cat(e, h);
                                Reply(_a, _host, 19, e);
                            }
                            break;
                        case 66:
                            if (local85)
                            {
                                byte[] e = new byte[0];
                                int n = 0;
                                foreach (Adapter r in Remotes(_a))
                                    foreach (Station s in r.Stations)
                                    {
                                        e = Cat(e, s.Mac, r.Mac);
                                        n++;
                                    }
                                Reply(_a, _host, 19, Cat(66, n, e));
                            }
                            break;
                        case 101:   // memory read: address, length; the NEK lives at 0x8000377C
                            if (local85)
                            {
                                byte[] data = Be(_f, 18, 4) == 0x8000377C ? Key8(_a.Nek) : new byte[_f[22]];
                                Reply(_a, _host, 19, Cat(101, Bytes(_f, 18, 4), data));
                            }
                            break;
                        case 103:   // reset to the secondary loader
                            if (_to && _a.Kind == "85M")
                            {
                                _a.Hp.Loader = true;
                                _a.Hp.Committed = false;
                                Log(_a.Mac + " loader");
                            }
                            break;
                    }
                    break;
                case 25:    // local parameters, read from EPROM: CTRL, MAC, DEK, EKS, NEK
                    if (local14 && _f[16] == 15 && _f[17] == 0)
                        Reply(_a, _host, 25, Cat(1, _a.Mac, Key8(_a.Dek), 1, Key8(_a.Nek), new byte[51 - 24]));
                    break;
                case 26:    // network statistics: a row per remote, its rate little-endian
                    if (local14 && (_f[17] & 0x80) != 0)
                    {
                        byte[] e = new byte[187];
                        int row = 0;
                        foreach (Adapter r in Remotes(_a))
                            if (row < 15)
                            {
                                int pos = 7 + 12 * row++;
                                Array.Copy(r.Mac.GetAddressBytes(), 0, e, pos, 6);
                                e[pos + 6] = (byte)Capacity(r);
                                e[pos + 7] = (byte)(Capacity(r) >> 8);
                            }
                        Reply(_a, _host, 26, e);
                    }
                    break;
                case 30:    // bridging characteristics: local hosts, or two remotes per index
                    if (local14)
                    {
                        int ctrl = _f[17];
                        byte[] e;
                        if ((ctrl & 0x80) == 0)
                        {
                            List<PhysicalAddress> hosts = Bridged(_a);
                            e = Cat(ctrl, hosts.Count);
                            foreach (PhysicalAddress h in hosts)
                                e = Cat(e, h);
                        }
                        else
                        {
                            List<Adapter> remotes = Remotes(_a);
                            e = Cat(ctrl);
                            for (int i = 2 * (ctrl & 0x0F); i < 2 * (ctrl & 0x0F) + 2; i++)
                            {
                                if (i >= remotes.Count)
                                {
                                    e = Cat(e, new byte[7]);
                                    continue;
                                }
                                e = Cat(e, remotes[i].Mac, remotes[i].Stations.Count);
                                foreach (Station s in remotes[i].Stations)
                                    e = Cat(e, s.Mac);
                            }
                            e = Cat(e, new byte[Math.Max(0, 15 - e.Length)]);
                        }
                        Reply(_a, _host, 30, e);
                    }
                    break;
            }
        }

        static void Capacities(Adapter _a, PhysicalAddress _host, bool _tx)
        {
            byte[] e = Cat(Oui, 0x80 | 24);
            foreach (Adapter r in Remotes(_a))
                e = Cat(e, r.Mac, Be((uint)Capacity(r), 2), _tx ? new byte[0] : new byte[6]);
            Reply(_a, _host, 2, e);
        }
        #endregion

        #region keys
        static void Key(Adapter _a, PhysicalAddress _host, byte[] _f)
        {
            if (_f[15] == 18)
            {
                // 85M remote: MID 1, EKS, the remote's DEK, then the frame to pass on under it:
                // type, MCTRL, MEHDR 4, MELEN, EKS 1, NEK
                if (Same(Bytes(_f, 19, 8), _a.Dek) && _f[30] == 4 && _f[32] == 1)
                    SetNek(_a, _host, Bytes(_f, 33, 8));
                else
                    Log(_a.Mac + " key refused");
                return;
            }
            if (!_a.Local)
            {
                // passed on by a local adapter under the key it transmits with
                if (_f[15] == 4 && _f[17] == 1 && Adapters.Exists(l => l.Local && Same(l.Hp.TxDek ? l.Hp.DekSlot : l.Nek, _a.Dek)))
                    SetNek(_a, _host, Bytes(_f, 18, 8));
                else
                    Log(_a.Mac + " key refused");
                return;
            }
            // MCTRL entries, each MEHDR, MELEN, data
            int pos = 15;
            for (int n = 0; n < _f[14] && pos + 2 < _f.Length; n++)
            {
                int type = _f[pos], e = pos + 2;
                if (type == 4 && _f[e] == 1)
                    SetNek(_a, _host, Bytes(_f, e + 1, 8));
                else if (type == 4)
                {
                    _a.Hp.DekSlot = Bytes(_f, e + 1, 8);
                    Log(_a.Mac + " dek slot " + ToHex(_a.Hp.DekSlot));
                }
                else if (type == 31 && _a.Hp.TxDek != (_f[e + 2] == 0))
                {
                    _a.Hp.TxDek = _f[e + 2] == 0;
                    Log(_a.Mac + " transmits under " + (_a.Hp.TxDek ? "dek slot" : "nek"));
                }
                pos = e + _f[pos + 1];
            }
        }

        static void SetNek(Adapter _a, PhysicalAddress _host, byte[] _nek)
        {
            if (!Same(_a.Nek, _nek))
            {
                _a.Nek = _nek;
                Log(_a.Mac + " nek " + ToHex(_nek));
            }
            Reply(_a, _host, 6, new byte[0]);
        }
        #endregion

        #region loader
        /// <summary>Boot ROM frame: MID, message length (2), message data.</summary>
        static void Loader(Adapter _a, PhysicalAddress _host, byte[] _f)
        {
            int mid = _f[17], d = 20;
            byte[] nvm = Nvm(_a);
            switch (mid)
            {
                case 1:     // device version
                    LoaderReply(_a, _host, mid, Cat(0, Encoding.ASCII.GetBytes(_a.Hp.Committed ? "INT5500 loader" : "INT5500 boot loader")));
                    break;
                case 21:    // NVM read: address, length
                    LoaderReply(_a, _host, mid, Cat(0, Bytes(_f, d, 6), Bytes(nvm, (int)Be(_f, d, 4), (int)Be(_f, d + 4, 2))));
                    break;
                case 22:    // NVM write: address, length, data
                    Array.Copy(_f, d + 6, nvm, (int)Be(_f, d, 4), (int)Be(_f, d + 4, 2));
                    LoaderReply(_a, _host, mid, Cat(0, Bytes(_f, d, 6)));
                    break;
                case 140:   // erase: address, size
                    for (uint i = Be(_f, d, 4); i < Be(_f, d, 4) + Be(_f, d + 4, 4) && i < nvm.Length; i++)
                        nvm[i] = 0xFF;
                    Log(_a.Mac + " nvm erased");
                    LoaderReply(_a, _host, mid, Cat(0, Bytes(_f, d, 8)));
                    break;
                case 142:   // NVM parameters
                    LoaderReply(_a, _host, mid, Cat(0, Bytes(_f, d, 16)));
                    break;
                case 129:   // module data: module, offset, length, data
                    uint id = Be(_f, d, 4), offset = Be(_f, d + 4, 4), len = Be(_f, d + 8, 2);
                    byte[] m;
                    if (!_a.Hp.Modules.TryGetValue(id, out m) || m.Length < offset + len)
                    {
                        byte[] grown = new byte[offset + len];
                        if (m != null)
                            Array.Copy(m, grown, Math.Min(m.Length, grown.Length));
                        _a.Hp.Modules[id] = m = grown;
                    }
                    Array.Copy(_f, d + 10, m, offset, len);
                    LoaderReply(_a, _host, mid, Cat(0, Bytes(_f, d, 8), Be((uint)m.Length, 4)));
                    break;
                case 130:   // commit of the written modules whose bits the mask holds
                    uint mask = Be(_f, d, 4);
                    _a.Hp.Committed = true;
                    List<uint> ids = new List<uint>(_a.Hp.Modules.Keys).FindAll(k => (k & mask) != 0);
                    ids.Sort();
                    Log(_a.Mac + " modules committed " + string.Join(" ", ids.ConvertAll(k => k.ToString("X"))));
                    byte[] image;
                    if ((mask & MacImageModule) != 0 && _a.Hp.Modules.TryGetValue(MacImageModule, out image))
                    {
                        int end = Array.IndexOf(image, (byte)0);
                        _a.Firmware = Encoding.ASCII.GetString(image, 0, end < 0 ? image.Length : end);
                        Log(_a.Mac + " firmware " + _a.Firmware);
                    }
                    LoaderReply(_a, _host, mid, Cat(0, Bytes(_f, d, 4)));
                    break;
                case 127:   // reset: the new firmware runs once modules are committed
                    if (_a.Hp.Committed)
                    {
                        _a.Hp.Loader = false;
                        _a.Hp.Modules.Clear();
                        Log(_a.Mac + " running");
                    }
                    break;
            }
        }

        static void LoaderReply(Adapter _a, PhysicalAddress _host, int _mid, byte[] _data)
        {
            Reply(_a, _host, 16, Cat(_mid, Be((uint)_data.Length, 2), _data));
        }

        /// <summary>
        /// 128 KiB of erased flash holding the MAC identity: version, size, MAC, default DEK and
        /// NEK, and at 0x7C the complement of the XOR of the 32-bit little-endian words before it.
        /// </summary>
        static byte[] Nvm(Adapter _a)
        {
            if (_a.Hp.Nvm != null)
                return _a.Hp.Nvm;
            _a.Hp.Nvm = new byte[0x20000];
            for (int i = 0; i < _a.Hp.Nvm.Length; i++)
                _a.Hp.Nvm[i] = 0xFF;
            byte[] id = new byte[0x80];
            id[0] = 1;
            id[4] = 0x80;
            Array.Copy(_a.Mac.GetAddressBytes(), 0, id, 0x05, 6);
            Array.Copy(Key8(_a.Dek), 0, id, 0x53, 8);
            id[0x5B] = 1;
            Array.Copy(Key8(_a.Nek), 0, id, 0x5C, 8);
            PlugSim.SetLe32(id, 0x7C, PlugSim.Checksum32(id, 0, 0x7C));
            Array.Copy(id, 0, _a.Hp.Nvm, MacIdentity, id.Length);
            return _a.Hp.Nvm;
        }
        #endregion
    }
}
