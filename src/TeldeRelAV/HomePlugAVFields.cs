using System.Net.NetworkInformation;

namespace TeldeRelAV
{
	//------------------ homeplug AV globals -----------------
	public struct HomePlugAVFields
	{
		/// <summary>
		/// The byte form must match the int below in network order: 0x88 then 0xE1.
		/// </summary>
		public static readonly byte[]	HOMEPLUGAV_MTYPE = {0x88, 0xE1};
		public static readonly int		HOMEPLUGAV_MTYPE_INT = 0x88E1;
		public static readonly byte[]	HOMEPLUGAV_OUI = {0x00, 0xB0, 0x52};
		public static readonly byte		HOMEPLUGAV_MMV = 0;

		/// <summary>
		/// Les positions sont relatives aux données Ethernet (après les 14 octets d'en-tête MAC) :
		/// MMV, puis MMTYPE en little-endian, puis l'OUI pour les messages constructeur.
		/// </summary>
		public static readonly byte		HOMEPLUGAV_MACHEADER_LEN = 14;
		public static readonly byte		HOMEPLUGAV_MMV_POS = 0;
		public static readonly byte		HOMEPLUGAV_MMTYPE_POS = 1;
		public static readonly byte		HOMEPLUGAV_OUI_POS = 3;
		public static readonly byte		HOMEPLUGAV_HEADER_LEN = 3;
		public static readonly byte		HOMEPLUGAV_VS_HEADER_LEN = 6;
		/// <summary>
		/// Trame minimale envoyée (60 octets sans la CRC), le reste est à zéro.
		/// </summary>
		public static readonly int		HOMEPLUGAV_MIN_FRAME_LEN = 60;

		/// <summary>
		/// The two low bits of MMTYPE: 0 request, 1 confirmation (request + 1).
		/// Codes 0xA000 to 0xBFFF are vendor messages and carry the OUI.
		/// </summary>
		public static readonly int		MMTYPE_MASK = 0x0003;
		public static readonly int		MMTYPE_REQ = 0x0000;
		public static readonly int		MMTYPE_CNF = 0x0001;
		public static readonly int		MMTYPE_VS_MIN = 0xA000;
		public static readonly int		MMTYPE_VS_MAX = 0xBFFF;

		/// <summary>
		/// Adresse de gestion locale : seul l'adaptateur branché sur ce PC répond à une trame
		/// envoyée à cette adresse. C'est aussi l'adresse MAC d'un adaptateur dont la MAC n'a
		/// jamais été programmée.
		/// </summary>
		public static readonly PhysicalAddress	MAC_DEFAULT_MANAGEMENT = new PhysicalAddress (new byte[6] {0x00, 0xB0, 0x52, 0x00, 0x00, 0x01});
		public static readonly PhysicalAddress	MAC_BROADCAST = new PhysicalAddress (new byte[6] {255, 255, 255, 255, 255, 255});
		public static readonly byte		MAC_SIZE = 6;
		public static readonly byte		NMK_SIZE = 16;
	}
}
