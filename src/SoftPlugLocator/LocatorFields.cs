/*
 * Fixes the byte layout of the discovery request and response messages exchanged on port 0x5168.
 * For each field a _POS constant gives its byte offset, a _LEN constant its width, and further
 * constants the values expected in it. Each offset equals the previous offset plus its width, so
 * the fields sit back to back with no gaps. The two messages share offsets from 0x10 onward but
 * order their first 16 bytes differently. The request carries the MAC first, while the response
 * carries the sender's IP and port first.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;

using Tamir.IPLib;

namespace SoftPlugLocator
{
    /// <summary>
    /// Holds only constants, so it is used through its type name and never needs an instance.
    /// </summary>
    public struct LocatorFields
    {
        public const int PORT = 0x5168;  // 20840

        #region REQ_DISCOVER;
        /// <summary>
        /// Equals the end of the last field: CMD_POS 0x19 (25) plus CMD_LEN 2 gives 27, so changing
        /// any field width must change this total too.
        /// </summary>
        public const int REQ_DISCOVER_LEN = 27;
        public const byte REQ_DISCOVER_SRC_POS = 0x00;
        public const byte REQ_DISCOVER_SRC_LEN = 0x02;
        /// <summary>
        /// The two-byte source field has three listed values here: 0x0100, 0x01 and 0x02.
        /// </summary>
        public const int REQ_DISCOVER_SRC_DISC = 0x0100;
        public const int REQ_DISCOVER_SRC_SRV = 0x01;
        public const int REQ_DISCOVER_SRC_CLI = 0x02;

        /// <summary>
        /// Follows the two-byte source field directly and covers bytes 2 to 7, so the destination
        /// field starts at 0x08.
        /// </summary>
        public const byte REQ_DISCOVER_MAC_POS = 0x02;
        public const byte REQ_DISCOVER_MAC_LEN = 0x06;

        public const byte REQ_DISCOVER_DST_POS = 0x08;
        public const byte REQ_DISCOVER_DST_LEN = 0x02;
        public const int REQ_DISCOVER_DST_SRV = 0x01;       // SoftPlugServer
        public const int REQ_DISCOVER_DST_CLI = 0x02;       // SoftPlugClient

        /// <summary>
        /// IP takes bytes 10 to 13 and the port bytes 14 to 15, which brings the layout to 0x10,
        /// where the sequence field begins.
        /// </summary>
        public const byte REQ_DISCOVER_IP_POS = 0x0A;
        public const byte REQ_DISCOVER_IP_LEN = 0x04;

        public const byte REQ_DISCOVER_PORT_POS = 0x0E;
        public const byte REQ_DISCOVER_PORT_LEN = 0x02;

        /// <summary>
        /// From here to the end, request and response use the same offsets, widths and expected
        /// values, except for the flag.
        /// </summary>
        public const byte REQ_DISCOVER_SEQ_POS = 0x10;
        public const byte REQ_DISCOVER_SEQ_LEN = 0x02;
        public const int REQ_DISCOVER_SEQ = 0x0100;

        public const byte REQ_DISCOVER_TYPE_POS = 0x12;
        public const byte REQ_DISCOVER_TYPE_LEN = 0x02;
        public const int REQ_DISCOVER_TYPE = 0xC001;

        /// <summary>
        /// The flag is a single byte, so CLASS begins at the odd offset 0x15 and CMD at 0x19.
        /// </summary>
        public const byte REQ_DISCOVER_FLAG_POS = 0x14;
        public const byte REQ_DISCOVER_FLAG_LEN = 0x01;
        /// <summary>
        /// A request expects 0x01 in the flag while a response expects 0x00, and this is the only
        /// expected value that differs between the two layouts.
        /// </summary>
        public const int REQ_DISCOVER_FLAG = 0x01;

        public const byte REQ_DISCOVER_CLASS_POS = 0x15;
        public const byte REQ_DISCOVER_CLASS_LEN = 0x04;
        public const int REQ_DISCOVER_CLASS = 0x00010001;

        public const byte REQ_DISCOVER_CMD_POS = 0x19;
        public const byte REQ_DISCOVER_CMD_LEN = 0x02;
        public const int REQ_DISCOVER_CMD_DISC = 0x01;

        #endregion REQ_DISCOVER;

        #region RSP_DISCOVER
        /// <summary>
        /// This is a minimum, not a fixed length: 27 bytes cover every field through CMD (0x19 +
        /// 2), and a response may be longer.
        /// </summary>
        public const int RSP_DISCOVER_MINLEN = 27;
        public const byte RSP_DISCOVER_SRC_POS = 0x00;
        public const byte RSP_DISCOVER_SRC_LEN = 0x02;
        public const int RSP_DISCOVER_SRC_SRV = 0x01;
        public const int RSP_DISCOVER_SRC_CLI = 0x02;

        /// <summary>
        /// In the response, bytes 2 to 7 hold IP and port, which is where the request puts its MAC.
        /// </summary>
        public const byte RSP_DISCOVER_IP_POS = 0x02;       // src
        public const byte RSP_DISCOVER_IP_LEN = 0x04;

        public const byte RSP_DISCOVER_PORT_POS = 0x06;     // src
        public const byte RSP_DISCOVER_PORT_LEN = 0x02;

        public const byte RSP_DISCOVER_DST_POS = 0x08;
        public const byte RSP_DISCOVER_DST_LEN = 0x02;
        public const int RSP_DISCOVER_DST_SRV = 0x01;
        public const int RSP_DISCOVER_DST_CLI = 0x02;

        /// <summary>
        /// The MAC moves to bytes 10 to 15 in the response, the range the request uses for IP and
        /// port.
        /// </summary>
        public const byte RSP_DISCOVER_MAC_POS = 0x0A;
        public const byte RSP_DISCOVER_MAC_LEN = 0x06;

        public const byte RSP_DISCOVER_SEQ_POS = 0x10;
        public const byte RSP_DISCOVER_SEQ_LEN = 0x02;
        public const int RSP_DISCOVER_SEQ = 0x0100;

        public const byte RSP_DISCOVER_TYPE_POS = 0x12;
        public const byte RSP_DISCOVER_TYPE_LEN = 0x02;
        public const int RSP_DISCOVER_TYPE = 0xC001;

        public const byte RSP_DISCOVER_FLAG_POS = 0x14;
        public const byte RSP_DISCOVER_FLAG_LEN = 0x01;
        public const int RSP_DISCOVER_FLAG = 0x00;

        public const byte RSP_DISCOVER_CLASS_POS = 0x15;
        public const byte RSP_DISCOVER_CLASS_LEN = 0x04;
        public const int RSP_DISCOVER_CLASS = 0x00010001;

        public const byte RSP_DISCOVER_CMD_POS = 0x19;
        public const byte RSP_DISCOVER_CMD_LEN = 0x02;
        public const int RSP_DISCOVER_CMD_DISC = 0x01;

        #endregion RSP_DISCOVER
    }

}
