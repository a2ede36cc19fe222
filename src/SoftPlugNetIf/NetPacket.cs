/*
 * Wraps a frame taken from the capture library and exposes its Ethernet fields: addresses, type,
 * payload, lengths and capture time. NetIf.NetIfGetNextPacket builds one for each received frame
 * and may set DevIndex. The address getters read the raw frame bytes, while the typed getters cast
 * the held packet to EthernetPacket. With no wrapped packet the getters fall back to 0, an empty
 * string or null.
 */
using System;
using System.Net.NetworkInformation;
using Tamir.IPLib;
using Tamir.IPLib.Packets; 

namespace SoftPlugNetIf
{
    /// <summary>
    /// Frame layout constants: the destination is at bytes 0 to 5, the source at 6 to 11 and the
    /// two-byte type at 12 and 13, which gives the 14-byte header. NetIfSendPacket writes the same
    /// offsets.
    /// </summary>
    public struct NetPacketFields
    {
        public const int MAC_ADDR_LEN = 6;
        public const int MAC_HEADER_LEN = 14;
        public static readonly PhysicalAddress MAC_BROADCAST = new PhysicalAddress( new Byte[] {0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF} );
    }

    // Classe pour décrire le SoftPlugPacket
    public class NetPacket
    {
        #region private variables

        /// <summary>
        /// Copies of the source and destination addresses, built on first read and then returned as
        /// the same array each time, so a caller that edits the array changes what later reads see.
        /// </summary>
        private byte[] macSrcAddr;
        private byte[] macDstAddr;
        private Packet packet=null;
        private int devIndex;

        #endregion

        /// <summary>
        /// Only a Packet is kept; any other object, or null, leaves the wrapper empty so the
        /// getters return their defaults.
        /// </summary>
        public NetPacket(Object _packet)
        {
            if (_packet is Packet)
            {
                this.packet = (Packet)_packet;
                // Index 0 is the default; NetIfGetNextPacket replaces it with the device's
                // position in its list only when exactly one device is in use.
                devIndex = 0; 
            }
        }
       

        public Object LowLevelPacket
        {
            get
            {
                return this.packet;
            }
        }

        public int DevIndex
        {
            get
            {
                return this.devIndex;
            }
            set
            {
                this.devIndex = value;
            }

        }

        /// <summary>
        /// Longueur totale du paquet Ethernet y compris la CRC
        /// </summary>
        public int EthernetLength
        {
            get
            {
                if (this.packet != null)
                    return packet.PcapHeader.PacketLength;
                else
                    return 0;
            }
        }


        /// <summary>
        /// Longueur du paquet MAC
        /// </summary>
        public int MacLength
        {
            get
            {
                // The payload after the 14-byte header is read through EthernetPacket, so a held
                // packet of another Packet type makes this cast throw InvalidCastException.
                if (this.packet != null)
                    return ((EthernetPacket)packet).EthernetData.Length;
                else
                    return 0;
            } 
        }


        /// <summary>
        /// Source address as array of bytes
        /// length 6
        /// </summary>
        public byte[] SrcMacAddr
        {
            get
            {
                if (this.packet != null)
                {
                    if (this.macSrcAddr == null)
                    {
                        this.macSrcAddr = new Byte[NetPacketFields.MAC_ADDR_LEN];
                        for (int i = 0; i < NetPacketFields.MAC_ADDR_LEN; i++)
                        {
                            // Source bytes start at offset 6: for a frame beginning FF FF FF FF FF
                            // FF 00 11 22 33 44 55, bytes 6 to 11 give 00 11 22 33 44 55.
                            this.macSrcAddr[i] = this.packet.Bytes[NetPacketFields.MAC_ADDR_LEN+i];
                        }
                    }
                } 
                // Without a packet the field is never filled, so null comes back.
                return this.macSrcAddr; 
            }
        }


             
        /// <summary>
        /// Source address, string display type
        /// </summary>
        public string SrcMacAddrStr
        {
            get
            {
                if (this.packet != null)
                {
                    return ((EthernetPacket)this.packet).SourceHwAddress;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Destination address, as array of bytes
        /// length 6
        /// </summary>
        public byte[] DstMacAddr
        {
            get
            {
                if (this.packet != null)
                {
                    if (this.macDstAddr == null)
                    {
                        this.macDstAddr = new Byte[NetPacketFields.MAC_ADDR_LEN];
                        for (int i = 0; i < NetPacketFields.MAC_ADDR_LEN; i++)
                        {
                            this.macDstAddr[i] = this.packet.Bytes[i];
                        }
                    }
                } 
                return this.macDstAddr; 
            }
        }
          

        /// <summary>
        /// Destination address, string display type
        /// </summary>
        public string DstMacAddrStr
        {
            get
            {
                if (this.packet != null)
                {
                    return ((EthernetPacket)this.packet).DestinationHwAddress;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Type de paquet
        /// </summary>
        public int EthernetProtocol
        {
            get
            {
                if (this.packet != null)
                    return ((EthernetPacket)this.packet).EthernetProtocol;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Ethernet Packet as array of bytes
        /// Include Ethernet,MAC and Data
        /// </summary>		
        public byte[] Bytes
        {
            get
            {
                if (this.packet != null)
                    return this.packet.Bytes;
                else
                    return null;
            }
        }       

        /// <summary>
        /// uniquement les données du Packet Ethernet
        /// </summary>
        public byte[] EthernetData
        {
            get
            {
                if (this.packet != null)
                    return ((EthernetPacket)this.packet).EthernetData;
                else
                    return null;
            }
        }

        /// <summary>
        /// date et heure du packet
        /// </summary>
        public DateTime HeaderDate
        {
            get
            {
                return this.packet.PcapHeader.Date;
            }
        
        }

    }
}
