/*
 * Holds the constants used to build and parse management frames: the type value in byte and int
 * form, the OUI bytes, the header-byte masks, the field lengths and the field offsets. The static
 * constructor derives most offsets as the previous position plus its length, so changing a length
 * moves every later field.
 */
using System.Security.Cryptography;
using System.Net.NetworkInformation;

using SelroNor;

namespace TeldeRel
{
	//------------------ homeplug globals -----------------
	public struct HomePlugFields {
		public static readonly byte[]	HOMEPLUG_MTYPE = {0x88, 0x7b};
		public static readonly int		HOMEPLUG_MTYPE_INT = 0x887B;
		public static readonly byte[]	HOMEPLUG_MMEOUI = {0, 4, 0x87};
		/// <summary>
		/// This mask and the next split one byte: the top three bits (0xE0) and the low five bits
		/// (0x1F).
		/// </summary>
		public static readonly byte		HOMEPLUG_MEV_MASK = 0xE0;
		public static readonly byte		HOMEPLUG_METYPE_MASK = 0x1F;
		/// <summary>
		/// This mask and the direction mask split one byte: the low seven bits, and the top bit,
		/// where 0x00 is a request and 0x80 a response.
		/// </summary>
		public static readonly byte		HOMEPLUG_MID_MASK = 0x7F;
		public static readonly byte		HOMEPLUG_DIRECTION_MASK = 0x80;
		public static readonly byte		HOMEPLUG_DIRECTION_REQUEST = 0x00;
		public static readonly byte		HOMEPLUG_DIRECTION_RESPONSE = 0x80;

		public static readonly byte		HOMEPLUG_MACHEADER_LEN = 14;
		/// <summary>
		/// Set in the static constructor to 1 + 1 + 1 = 3.
		/// </summary>
		public static readonly byte		HOMEPLUG_MMEHEADER_LEN;
		/// <summary>
		/// This equals HOMEPLUG_MACHEADER_LEN, so the management header starts directly after the
		/// 14-byte MAC header.
		/// </summary>
		public static readonly byte		HOMEPLUG_MMEHEADER_POS = 14;
		public static readonly byte		HOMEPLUG_MCTRL_LEN = 1;
		public static readonly byte		HOMEPLUG_MEHDR_LEN = 1;
		public static readonly byte		HOMEPLUG_MELEN_LEN = 1;
		public static readonly byte		HOMEPLUG_MMEOUI_LEN = 3;
		public static readonly byte		HOMEPLUG_MID_LEN = 1;
		public static readonly byte		HOMEPLUG_MSGDATALENGTH_LEN = 2;

		public static readonly byte		HOMEPLUG_MCTRL_POS = 0;
		public static readonly byte		HOMEPLUG_MEHDR_POS;
		public static readonly byte		HOMEPLUG_MELEN_POS;
		public static readonly byte		HOMEPLUG_MMENTRY_POS;
		public static readonly byte		HOMEPLUG_MMEOUI_POS = 0;
		public static readonly byte		HOMEPLUG_MID_POS;
		public static readonly byte		HOMEPLUG_MSGDATALENGTH_POS;
		public static readonly byte		HOMEPLUG_MSGDATA_POS;
		public static readonly PhysicalAddress	MAC_BROADCAST = new PhysicalAddress (new byte[6] {255, 255, 255, 255, 255, 255});
		public static readonly PhysicalAddress	MAC_LOCAL_MANAGEMENT = new PhysicalAddress (new byte[6] {0, 0x04, 0x87, 0xFE, 0x11, 0});
		public static readonly PhysicalAddress	MAC_DEFAULT_STATION = new PhysicalAddress (new byte[6] {0, 0x04, 0x87, 0xFE, 0x11, 0x01});
		public static readonly byte		MAC_SIZE = 6;
		public static readonly byte		ENCRYPTKEY_SIZE = 8;

		static HomePlugFields () {
			// Field initializers run before this body, so the lengths used here are already set.
			// For example: header byte at 0 + 1 = 1, length byte at 2, entry at 3.
			HOMEPLUG_MMEHEADER_LEN = (byte)(HOMEPLUG_MCTRL_LEN + HOMEPLUG_MEHDR_LEN + HOMEPLUG_MELEN_LEN);
			HOMEPLUG_MEHDR_POS = (byte)(HOMEPLUG_MCTRL_LEN + HOMEPLUG_MCTRL_POS);
			HOMEPLUG_MELEN_POS = (byte)(HOMEPLUG_MEHDR_LEN + HOMEPLUG_MEHDR_POS);
			HOMEPLUG_MMENTRY_POS = (byte)(HOMEPLUG_MELEN_LEN + HOMEPLUG_MELEN_POS);
			// This chain counts from the OUI at 0: ID at 3, data length at 4, data at 6.
			HOMEPLUG_MID_POS = (byte)(HOMEPLUG_MMEOUI_POS + HOMEPLUG_MMEOUI_LEN);
			HOMEPLUG_MSGDATALENGTH_POS = (byte)(HOMEPLUG_MID_POS + HOMEPLUG_MID_LEN);
			HOMEPLUG_MSGDATA_POS = (byte)(HOMEPLUG_MSGDATALENGTH_POS + HOMEPLUG_MSGDATALENGTH_LEN);
		}
	}
}
