// Stand-in for the HomePlug powerline adapters, which are a device. It plays, on the far end of
// the test network, the adapters named in its settings file (their MACs, kinds, keys, firmware
// and the stations behind them) and answers the program's frames from that state, written from
// the frame layouts, not with the program's own encoders or decoders. It also answers ARP and
// ping for its stations and announces them by ARP. Each change of state is printed on stdout.
//
//   mono PlugSim.exe <settings.xml> <interface>
//
// Settings: <PlugSim><Adapter mac="00B052000001" kind="14M|85M|AV" local="true"
//             firmware="…" dek="hex key" nek="hex key" rate="…"><Station mac="…" ip="…"/></Adapter></PlugSim>
// (14M/85M keys are 8 bytes, AV keys (DAK, NMK) 16 bytes; rate, optional, is the PHY rate in
// Mbit/s of an AV adapter's link.)
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml;
using SharpPcap;

namespace PlugSim
{
    public class Station
    {
        public PhysicalAddress Mac;
        public IPAddress Ip;
    }

    public partial class Adapter
    {
        public PhysicalAddress Mac;
        public string Kind;
        public bool Local;
        public string Firmware;
        public byte[] Dek;
        public byte[] Nek;
        public int Rate;
        public List<Station> Stations = new List<Station>();
    }

    public static partial class PlugSim
    {
        public static readonly List<Adapter> Adapters = new List<Adapter>();
        static ILiveDevice dev;
        static readonly object sendLock = new object();

        public static int Main(string[] _args)
        {
            if (_args.Length != 2)
            {
                Console.Error.WriteLine("usage: PlugSim.exe <settings.xml> <interface>");
                return 2;
            }
            Load(_args[0]);
            foreach (ILiveDevice d in CaptureDeviceList.New())
                if (d.Name == _args[1])
                    dev = d;
            if (dev == null)
            {
                Console.Error.WriteLine("no interface " + _args[1]);
                return 1;
            }
            dev.Open(DeviceModes.Promiscuous, 20);
            new Thread(Announce) { IsBackground = true }.Start();
            Log("ready " + Adapters.Count + " adapters on " + dev.Name);

            while (true)
            {
                PacketCapture e;
                GetPacketStatus status = dev.GetNextPacket(out e);
                if (status == GetPacketStatus.Error)
                    return 1;
                if (status != GetPacketStatus.PacketRead)
                    continue;
                byte[] f = e.GetPacket().Data;
                if (f.Length < 14 || Mine(Bytes(f, 6, 6)))
                    continue;
                try
                {
                    switch (f[12] << 8 | f[13])
                    {
                        case 0x887B: HomePlug(f); break;
                        case 0x88E1: HomePlugAV(f); break;
                        case 0x0806: Arp(f); break;
                        case 0x0800: Ping(f); break;
                    }
                }
                catch (Exception ex)
                {
                    Log("error " + ex.Message);
                }
            }
        }

        static partial void HomePlug(byte[] _frame);
        static partial void HomePlugAV(byte[] _frame);

        static void Load(string _file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(_file);
            foreach (XmlElement a in doc.DocumentElement.SelectNodes("Adapter"))
            {
                Adapter ad = new Adapter();
                ad.Mac = PhysicalAddress.Parse(a.GetAttribute("mac").ToUpper());
                ad.Kind = a.GetAttribute("kind");
                ad.Local = a.GetAttribute("local") == "true";
                ad.Firmware = a.GetAttribute("firmware");
                ad.Dek = Hex(a.GetAttribute("dek"));
                ad.Nek = Hex(a.GetAttribute("nek"));
                ad.Rate = a.HasAttribute("rate") ? int.Parse(a.GetAttribute("rate")) : 0;
                foreach (XmlElement s in a.SelectNodes("Station"))
                    ad.Stations.Add(new Station {
                        Mac = PhysicalAddress.Parse(s.GetAttribute("mac").ToUpper()),
                        Ip = s.HasAttribute("ip") ? IPAddress.Parse(s.GetAttribute("ip")) : null });
                Adapters.Add(ad);
            }
        }

        /// <summary>One line on stdout, for whoever runs the stand-in.</summary>
        public static void Log(string _line)
        {
            Console.WriteLine(_line);
            Console.Out.Flush();
        }

        public static void Send(byte[] _frame)
        {
            lock (sendLock)
                dev.SendPacket(_frame);
        }

        /// <summary>A zeroed frame of at least 60 bytes with its Ethernet header filled.</summary>
        public static byte[] Frame(PhysicalAddress _dst, PhysicalAddress _src, int _type, int _length)
        {
            byte[] f = new byte[Math.Max(60, _length)];
            Array.Copy(_dst.GetAddressBytes(), 0, f, 0, 6);
            Array.Copy(_src.GetAddressBytes(), 0, f, 6, 6);
            f[12] = (byte)(_type >> 8);
            f[13] = (byte)_type;
            return f;
        }

        public static byte[] Bytes(byte[] _b, int _pos, int _len)
        {
            byte[] r = new byte[_len];
            Array.Copy(_b, _pos, r, 0, _len);
            return r;
        }

        public static string ToHex(byte[] _b)
        {
            return _b == null ? "" : BitConverter.ToString(_b).Replace("-", "").ToLower();
        }

        static byte[] Hex(string _s)
        {
            if (string.IsNullOrEmpty(_s))
                return null;
            byte[] r = new byte[_s.Length / 2];
            for (int i = 0; i < r.Length; i++)
                r[i] = Convert.ToByte(_s.Substring(2 * i, 2), 16);
            return r;
        }

        public static Adapter AdapterByMac(byte[] _mac)
        {
            PhysicalAddress pa = new PhysicalAddress(_mac);
            return Adapters.Find(a => a.Mac.Equals(pa));
        }

        static bool Mine(byte[] _mac)
        {
            PhysicalAddress pa = new PhysicalAddress(_mac);
            return Adapters.Exists(a => a.Mac.Equals(pa) || a.Stations.Exists(s => s.Mac.Equals(pa)));
        }

        static Station StationByIp(byte[] _ip)
        {
            IPAddress ip = new IPAddress(_ip);
            foreach (Adapter a in Adapters)
                foreach (Station s in a.Stations)
                    if (ip.Equals(s.Ip))
                        return s;
            return null;
        }

        #region stations: ARP and ping
        static byte[] ArpFrame(PhysicalAddress _dst, Station _s, int _op, byte[] _targetMac, byte[] _targetIp)
        {
            byte[] f = Frame(_dst, _s.Mac, 0x0806, 42);
            byte[] head = { 0, 1, 8, 0, 6, 4, 0, (byte)_op };
            Array.Copy(head, 0, f, 14, 8);
            Array.Copy(_s.Mac.GetAddressBytes(), 0, f, 22, 6);
            Array.Copy(_s.Ip.GetAddressBytes(), 0, f, 28, 4);
            Array.Copy(_targetMac, 0, f, 32, 6);
            Array.Copy(_targetIp, 0, f, 38, 4);
            return f;
        }

        /// <summary>Every 2 s each station with an IP announces itself (gratuitous ARP).</summary>
        static void Announce()
        {
            PhysicalAddress bcast = new PhysicalAddress(new byte[] { 255, 255, 255, 255, 255, 255 });
            while (true)
            {
                foreach (Adapter a in Adapters.ToArray())
                    foreach (Station s in a.Stations)
                        if (s.Ip != null)
                            Send(ArpFrame(bcast, s, 1, new byte[6], s.Ip.GetAddressBytes()));
                Thread.Sleep(2000);
            }
        }

        static void Arp(byte[] _f)
        {
            Station s = StationByIp(Bytes(_f, 38, 4));
            if (s != null && _f[21] == 1)
                Send(ArpFrame(new PhysicalAddress(Bytes(_f, 6, 6)), s, 2, Bytes(_f, 22, 6), Bytes(_f, 28, 4)));
        }

        static void Ping(byte[] _f)
        {
            int ihl = (_f[14] & 0x0F) * 4;
            Station s = StationByIp(Bytes(_f, 30, 4));
            if (s == null || _f[23] != 1 || _f[14 + ihl] != 8)
                return;
            int len = _f[16] << 8 | _f[17];
            byte[] r = Frame(new PhysicalAddress(Bytes(_f, 6, 6)), s.Mac, 0x0800, 14 + len);
            Array.Copy(_f, 14, r, 14, len);
            Array.Copy(_f, 30, r, 26, 4);
            Array.Copy(_f, 26, r, 30, 4);
            r[14 + ihl] = 0;
            Checksum(r, 14, ihl, 24);
            Checksum(r, 14 + ihl, len - ihl, 14 + ihl + 2);
            Send(r);
        }

        static void Checksum(byte[] _b, int _pos, int _len, int _at)
        {
            _b[_at] = 0;
            _b[_at + 1] = 0;
            uint sum = 0;
            for (int i = 0; i < _len; i += 2)
                sum += (uint)(_b[_pos + i] << 8 | (i + 1 < _len ? _b[_pos + i + 1] : 0));
            while (sum >> 16 != 0)
                sum = (sum & 0xFFFF) + (sum >> 16);
            _b[_at] = (byte)(~sum >> 8);
            _b[_at + 1] = (byte)~sum;
        }
        #endregion
    }
}
