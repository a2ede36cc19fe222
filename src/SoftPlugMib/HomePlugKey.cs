using System.Text;
using System;
using SoftPlugEncryption;
using System.Runtime.InteropServices;

namespace SoftPlugMib
{
	/// <summary>
	/// HomePlug constants
	/// </summary>
	public struct HomePlugKeyFields
	{
		/// <summary>
		/// Cleartext names of the default keys. The byte constructor reports them as Key when the
		/// raw bytes match.
		/// </summary>
		public static readonly string DEFAULT_KEY = "HomePlug";

		public static readonly byte[] DEFAULT_KEYX = new byte[] { 
			(byte)'F', (byte)0xD6, 
			(byte)0x13, (byte)0xE0, (byte)0xF8, (byte)'J', (byte)'v', (byte)'L' };

		public static readonly byte NEK_LEN = 8;

		public static readonly string AV_DEFAULT_KEY = "HomePlugAV";

		public static readonly byte[] AV_DEFAULT_KEYX = new byte[] { 
			(byte)'P', (byte)0xD3, (byte)0xE4, (byte)0x93, (byte)'?', (byte)0x85, (byte)'[', 
			(byte)'p', (byte)'@', (byte)'x', (byte)'M', (byte)0xF8, (byte)0x15, (byte)0xAA, 
			(byte)0x8D, (byte)0xB7 
		};

		public static readonly byte AV_NMK_LEN = 16;
	}

    /** HomePlugKey encapsulation of keyx = NID ou NMK (key is optional) 
     * 
     * keyx NID length =8 length or : 
     * keyx NMK length =16 length
     * 
     * calculate digest md5 (NID - 8 bytes) OR calculate Secure Hash Algorithm SHA-256 (NMK - 16 bytes)
     * from key parameter to array digest digest
     */
	public class HomePlugKey
	{
        private string key;
        private byte[] keyx;
		private HomePlugKeyType keyType;

        /// <summary>
        /// Produces the SHA256 engine
        /// </summary>
        [DllImport("HomePlugEncrypt.dll", EntryPoint = "CSHA256Engine_New")]
        public static extern IntPtr AV_CSHA256Engine();
        /// <summary>
        /// Destroys the memmory of the SHA256
        /// </summary>
        [DllImport("HomePlugEncrypt.dll", EntryPoint = "mDelete")]
        public static extern void AV_Delete(IntPtr _engine);
        /// <summary>
        /// Produces the NMK from the SHA256
        /// </summary>
        [DllImport("HomePlugEncrypt.dll", EntryPoint = "mHashNMK")]
        public static extern IntPtr AV_HashNMK(IntPtr _engine, IntPtr _iSecret);
        /// <summary>
        /// Produces the DAK from the SHA256
        /// </summary>
        [DllImport("HomePlugEncrypt.dll", EntryPoint = "mHashDAK")]
        public static extern IntPtr AV_HashDAK(IntPtr _engine, IntPtr _iSecret);


        public HomePlugKey(string _key, HomePlugKeyType _type)
        {
            byte[] _keyx = null;

			if (_key == null)
				throw new ArgumentNullException();
			// The passphrase must be 4 to 24 characters, each from space to DEL (0x20 to 0x7F).
			if (_key.Length < 4 || _key.Length > 24)
				throw new ArgumentOutOfRangeException("key", "must be between 4 and 24 bytes");

			char[] chars = _key.ToCharArray();
			for (int i = 0; i < chars.Length; i++) {
				if (chars[i] < ' ' || chars[i] > '\x7f')
					throw new ArgumentOutOfRangeException("key", "Characters must be in the range ASCII[32] until ASCII[127]");
			}

			if (_type == HomePlugKeyType.HomePlug14M85M_NEK || _type == HomePlugKeyType.HomePlug14M85M_DEK)
			{
				byte[] passphraseBytes = System.Text.Encoding.ASCII.GetBytes(_key);

				// Nouvelle méthode type MD5
				SoftPlugEncryption.MD5_pGenerateHomePlugKey pGenerateHomePlugKey =
					new SoftPlugEncryption.MD5_pGenerateHomePlugKey();

				// Only the first NEK_LEN (8) bytes of the digest become the key.
				byte[] digest = pGenerateHomePlugKey.MD5_GenerateHomePlugKey(passphraseBytes);
                _keyx = new Byte[HomePlugKeyFields.NEK_LEN];
                Array.Copy(digest, 0, _keyx, 0, HomePlugKeyFields.NEK_LEN);
			}
			else
			{
				// The buffer is zero-filled, so a passphrase of at most 24 bytes is always
				// followed by NUL bytes, where the engine's secret ends.
				byte[] paddedPassphrase = new Byte[65];
				CSHA256Engine sha256 = new CSHA256Engine();
				byte[] passphraseBytes = System.Text.Encoding.ASCII.GetBytes(_key);
				Array.Clear(paddedPassphrase, 0, paddedPassphrase.Length);
				Array.Copy(passphraseBytes, 0, paddedPassphrase, 0, passphraseBytes.Length);
                byte[] nmk;
                if (_type == HomePlugKeyType.HomePlugAV_NMK)
                	nmk = sha256.HashNMK(paddedPassphrase);
                else
                	nmk = sha256.HashDAK(paddedPassphrase);
                // The first 16 bytes of the 32-byte digest are the key.
                _keyx=new Byte[HomePlugKeyFields.AV_NMK_LEN];
                Array.Copy(nmk, _keyx, _keyx.Length);
			}

			this.key = _key;
			this.keyx = _keyx;
			this.keyType = _type;
		}

		/// <summary>
		/// With raw bytes the cleartext is known only for the default keys; otherwise Key is null.
		/// A 14M/85M NEK or DEK is 8 bytes, an AV key 16.
		/// </summary>
		public HomePlugKey(byte[] _keyx, HomePlugKeyType _type)
		{
            string key = null;

			if (_keyx == null) {
				throw new ArgumentNullException(); 
			}

            int expectedBytes;
			if (_type == HomePlugKeyType.HomePlug14M85M_NEK || _type == HomePlugKeyType.HomePlug14M85M_DEK) {
                expectedBytes = HomePlugKeyFields.NEK_LEN;
				if (SelroNor.SoftPlugComp.CompareBytes(_keyx, HomePlugKeyFields.DEFAULT_KEYX)) {
					key = HomePlugKeyFields.DEFAULT_KEY;
				}
			} else {
				expectedBytes = HomePlugKeyFields.AV_NMK_LEN;
				if (SelroNor.SoftPlugComp.CompareBytes(_keyx, HomePlugKeyFields.AV_DEFAULT_KEYX)) {
					key = HomePlugKeyFields.AV_DEFAULT_KEY;
				}
			}
            if (_keyx.Length != expectedBytes) {
                throw new ArgumentException("must be " + expectedBytes + " bytes");
            }

			this.key = key;
			this.keyx = _keyx;
			this.keyType = _type;
		}	

		/// <summary>
		/// Cleartext key
		/// </summary>
		public string Key
		{
			get { return this.key; }
		}

		/// <summary>
		/// binary of the key
		/// </summary>
		public byte[] Keyx
		{
			get { return this.keyx; }
		}

		/// <summary>
		/// the type of the key : NID or NMK
		/// </summary>
		public HomePlugKeyType KeyType
		{
			get { return this.keyType; }
		}

		public string KeyxToString
		{
			get {
				StringBuilder buf = new StringBuilder();
				for (int i = 0; i < this.keyx.Length; i++) {
					// Lowercase hex with no separators, e.g. {0x0A, 0x1B} gives "0a1b".
					buf.AppendFormat("{0:x02}", keyx[i]);
				}
				return buf.ToString();
			}
		}

		public string KeyxToString2
		{
			get {
				StringBuilder buf = new StringBuilder();
				// Uppercase, colon-separated, e.g. "0A:1B". Indexing keyx[0] needs at least one
				// byte.
				buf.AppendFormat("{0:X02}", keyx[0]);
				for (int i = 1; i < this.keyx.Length; i++) {
					buf.AppendFormat(":{0:X02}", keyx[i]);
				}
				return buf.ToString();
			}
		}

		public override string ToString()
		{
            StringBuilder buf = new StringBuilder((key==null?"":key) + " [");
            for (int i = 0; i < this.keyx.Length; i++)
            {
                // Every byte is followed by a colon, e.g. "HomePlug [0a:1b:]".
                buf.AppendFormat("{0:x02}:", keyx[i]);
            }
            buf.Append("]");
			return buf.ToString();
		}

        public bool sameKey(HomePlugKey _nek)
        {
			if (_nek == null) {
				return false;
			}
			// Keys of different types never match, even when their bytes are equal.
			if (this.KeyType != _nek.KeyType) {
				return false;
			}
			if (this.keyx.Length != _nek.Keyx.Length) {
				return false;
			}
			for (int i = 0; i < this.keyx.Length; i++) {
				if (this.keyx[i] != _nek.Keyx[i]){
                    return false;
                }
            }
			return true;
        }

		public bool sameKey(HomePlugKey _nek, int _len)
		{
			if (_nek == null) {
				return false;
			}
			if (this.KeyType != _nek.KeyType) {
				return false;
			}
			if (this.keyx.Length != _nek.Keyx.Length) {
				return false;
			}
			// Prefix comparison; a _len longer than the key compares the whole key.
			if (_len > this.keyx.Length) {
				_len = this.keyx.Length;
			}
			return SelroNor.SoftPlugComp.CompareBytes(this.keyx, 0, _nek.Keyx, 0, _len);
		}
	}
}
