// Stand-in for the old capture library Tamir.IPLib (SharpPcap 1.x), which no registry serves.
// It keeps only the members that src/SoftPlugNetIf calls and hands the real work to
// SharpPcap 6.3.1 (kept under the alias sp6 so that its namespace does not hide the old
// class Tamir.IPLib.SharpPcap).
extern alias sp6;

using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Tamir.IPLib.Packets;
using LiveDevice = sp6::SharpPcap.ILiveDevice;
using Pcap = sp6::SharpPcap.Pcap;

namespace Tamir.IPLib
{
    public static class SharpPcap
    {
        /// <summary>Every capture device of the machine, each wrapped as a NetworkDevice.</summary>
        public static PcapDeviceList GetAllDevices()
        {
            PcapDeviceList list = new PcapDeviceList();
            foreach (LiveDevice dev in sp6::SharpPcap.CaptureDeviceList.New())
                list.Add(new NetworkDevice(dev));
            return list;
        }

        /// <summary>Text of the libpcap version.</summary>
        public static string Version
        {
            get { return Pcap.Version; }
        }
    }

    public static class Version
    {
        public static string GetVersionString()
        {
            // Gives the version of the SharpPcap library that does the work here, whereas
            // Tamir.IPLib reported its own version.
            return Pcap.SharpPcapVersion.ToString();
        }
    }

    public class PcapDeviceList : List<PcapDevice>
    {
    }

    public class PcapDevice
    {
        protected readonly LiveDevice dev;

        public PcapDevice(LiveDevice _dev)
        {
            dev = _dev;
        }

        public string PcapName
        {
            get { return dev.Name; }
        }

        public string PcapDescription
        {
            get { return dev.Description; }
        }

        public bool PcapOpened
        {
            get { return ((sp6::SharpPcap.LibPcap.PcapDevice)dev).Opened; }
        }

        public void PcapOpen(bool _promiscuous, int _readTimeout)
        {
            sp6::SharpPcap.CaptureDeviceExtensions.Open(dev,
                _promiscuous ? sp6::SharpPcap.DeviceModes.Promiscuous : sp6::SharpPcap.DeviceModes.None, _readTimeout);
        }

        public void PcapOpen()
        {
            PcapOpen(false, 1000);
        }

        public void PcapSetFilter(string _filter)
        {
            dev.Filter = _filter;
        }

        public void PcapSendPacket(byte[] _packet, int _length)
        {
            dev.SendPacket(new ReadOnlySpan<byte>(_packet, 0, _length));
        }

        /// <summary>The next captured frame, or null when none came before the read timeout.</summary>
        public Packet PcapGetNextPacket()
        {
            sp6::SharpPcap.PacketCapture e;
            sp6::SharpPcap.GetPacketStatus status = dev.GetNextPacket(out e);
            if (status == sp6::SharpPcap.GetPacketStatus.Error)
                throw new Exception(dev.LastError);
            if (status != sp6::SharpPcap.GetPacketStatus.PacketRead)
                return null;
            sp6::SharpPcap.RawCapture raw = e.GetPacket();
            PcapHeader header = new PcapHeader(raw.Timeval.Date.ToLocalTime(), raw.PacketLength);
            if (raw.Data.Length >= EthernetPacket.HEADER_LEN)
                return new EthernetPacket(raw.Data, header);
            return new Packet(raw.Data, header);
        }
    }

    public class NetworkDevice : PcapDevice
    {
        public NetworkDevice(LiveDevice _dev) : base(_dev)
        {
        }

        /// <summary>Hex text of the MAC address, null for a device without one.</summary>
        public string MacAddress
        {
            get { return dev.MacAddress == null ? null : dev.MacAddress.ToString(); }
        }

        public byte[] MacAddressBytes
        {
            get { return dev.MacAddress == null ? null : dev.MacAddress.GetAddressBytes(); }
        }

        /// <summary>First IPv4 address of the device, null when it has none.</summary>
        public string IpAddress
        {
            get
            {
                sp6::SharpPcap.LibPcap.LibPcapLiveDevice live = dev as sp6::SharpPcap.LibPcap.LibPcapLiveDevice;
                if (live == null)
                    return null;
                foreach (sp6::SharpPcap.LibPcap.PcapAddress a in live.Addresses)
                {
                    if (a.Addr != null && a.Addr.ipAddress != null && a.Addr.ipAddress.AddressFamily == AddressFamily.InterNetwork)
                        return a.Addr.ipAddress.ToString();
                }
                return null;
            }
        }
    }
}

namespace Tamir.IPLib.Packets
{
    public class PcapHeader
    {
        public PcapHeader(DateTime _date, int _packetLength)
        {
            Date = _date;
            PacketLength = _packetLength;
        }

        public DateTime Date { get; private set; }

        public int PacketLength { get; private set; }
    }

    public class Packet
    {
        public Packet(byte[] _bytes, PcapHeader _header)
        {
            Bytes = _bytes;
            PcapHeader = _header;
        }

        public byte[] Bytes { get; private set; }

        public PcapHeader PcapHeader { get; private set; }
    }

    public class EthernetPacket : Packet
    {
        public const int HEADER_LEN = 14;

        public EthernetPacket(byte[] _bytes, PcapHeader _header) : base(_bytes, _header)
        {
        }

        /// <summary>The bytes after the 14-byte Ethernet header.</summary>
        public byte[] EthernetData
        {
            get
            {
                byte[] data = new byte[Bytes.Length - HEADER_LEN];
                Array.Copy(Bytes, HEADER_LEN, data, 0, data.Length);
                return data;
            }
        }

        public string SourceHwAddress
        {
            get { return HwAddress(6); }
        }

        public string DestinationHwAddress
        {
            get { return HwAddress(0); }
        }

        public int EthernetProtocol
        {
            get { return (Bytes[12] << 8) | Bytes[13]; }
        }

        private string HwAddress(int _offset)
        {
            return BitConverter.ToString(Bytes, _offset, 6).Replace('-', ':').ToLower();
        }
    }
}
