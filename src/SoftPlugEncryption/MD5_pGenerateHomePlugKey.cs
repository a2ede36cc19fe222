using System;
using System.Security.Cryptography;

namespace SoftPlugEncryption
{
	 /// <summary>
	 /// HomePlug 1.0 key (NEK or DEK) from a passphrase: MD5 of passphrase then salt, the digest
	 /// rehashed to 1000 passes in all, each of the first 8 bytes set to odd parity.
	 /// </summary>
	 public class MD5_pGenerateHomePlugKey
	 {
		  static readonly byte[] HomePlugSalt = new byte[] { 0x08, 0x85, 0x6D, 0xAF, 0x7C, 0xF5, 0x81, 0x85 };

		  public byte[] MD5_GenerateHomePlugKey(byte[] password)
		  {
				byte[] salted = new byte[password.Length + HomePlugSalt.Length];
				Array.Copy(password, salted, password.Length);
				Array.Copy(HomePlugSalt, 0, salted, password.Length, HomePlugSalt.Length);

				byte[] digest;
				using (MD5 md5 = MD5.Create())
				{
					 digest = md5.ComputeHash(salted);
					 for (int i = 1; i < 1000; i++)
						  digest = md5.ComputeHash(digest);
				}

				for (int i = 0; i < 8; i++)
				{
					 // Low bit set so that the byte has an odd number of one bits.
					 int b = digest[i] & 0xFE;
					 int ones = 0;
					 for (int bit = b; bit != 0; bit >>= 1)
						  ones += bit & 1;
					 digest[i] = (byte)((ones % 2 == 0) ? b | 1 : b);
				}
				return digest;
		  }
	 }
}
