using System;
using System.Text;

namespace SelroNor
{
    //------------------------------------------
    // hexadecimal text and big/little endian fields
    //------------------------------------------
    public static class HexEncoding
    {
        /// <summary>
        /// Upper-case hex with no separator, the form of PhysicalAddress.ToString().
        /// </summary>
        public static string ToString(byte[] _bytes)
        {
            StringBuilder buf = new StringBuilder(_bytes.Length * 2);
            foreach (byte b in _bytes)
                buf.AppendFormat("{0:X02}", b);
            return buf.ToString();
        }

        /// <summary>
        /// Reads hex digits of either case; other characters are skipped and counted in
        /// _discarded, and an odd last digit is dropped and counted too.
        /// </summary>
        public static byte[] GetBytes(string _hex, out int _discarded)
        {
            StringBuilder digits = new StringBuilder(_hex.Length);
            _discarded = 0;
            foreach (char c in _hex)
            {
                if (Uri.IsHexDigit(c))
                    digits.Append(c);
                else
                    _discarded++;
            }
            if (digits.Length % 2 != 0)
            {
                digits.Length--;
                _discarded++;
            }
            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
            return bytes;
        }

        public static uint GetIntFromByte2MSB(byte[] _b, uint _pos)
        {
            return (uint)(_b[_pos] << 8 | _b[_pos + 1]);
        }

        public static uint GetIntFromByte4MSB(byte[] _b, uint _pos)
        {
            return (uint)(_b[_pos] << 24 | _b[_pos + 1] << 16 | _b[_pos + 2] << 8 | _b[_pos + 3]);
        }

        public static uint GetIntFromByte4LSB(byte[] _b, uint _pos)
        {
            return (uint)(_b[_pos + 3] << 24 | _b[_pos + 2] << 16 | _b[_pos + 1] << 8 | _b[_pos]);
        }

        public static void SetByte2FromIntMSB(byte[] _b, uint _pos, uint _value)
        {
            _b[_pos] = (byte)(_value >> 8);
            _b[_pos + 1] = (byte)_value;
        }

        public static void SetByte4FromIntMSB(byte[] _b, uint _pos, uint _value)
        {
            _b[_pos] = (byte)(_value >> 24);
            _b[_pos + 1] = (byte)(_value >> 16);
            _b[_pos + 2] = (byte)(_value >> 8);
            _b[_pos + 3] = (byte)_value;
        }

        public static void SetByte4FromIntLSB(byte[] _b, uint _pos, uint _value)
        {
            for (int i = 0; i < 4; i++)
                _b[_pos + i] = (byte)(_value >> (8 * i));
        }

        /// <summary>
        /// Complement of the XOR of the 32-bit little-endian words in _len bytes from _pos
        /// (trailing bytes left out).
        /// </summary>
        public static uint Checksum32LSB(byte[] _b, uint _pos, uint _len)
        {
            uint checksum = 0;
            for (uint i = 0; i + 4 <= _len; i += 4)
                checksum ^= GetIntFromByte4LSB(_b, _pos + i);
            return ~checksum;
        }
    }
}
