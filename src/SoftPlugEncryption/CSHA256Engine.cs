/*
 * Computes SHA-256 in managed code and uses it to turn a secret into a 32-byte key by salting and
 * then rehashing. HashDAK and HashNMK differ only in the salt: each hashes the secret joined with
 * its salt, then hashes the 32-byte result 999 more times. Initialize, Update and Finish share the
 * instance's byte counter, chaining state, block buffer and result array. They must therefore run
 * in that order for each pass, and one engine cannot serve two hashes at once. Process compresses
 * one 64-byte block, keeping the working variables in state1 and addressing them by rotating
 * indices rather than moving values.
 */
using System;

namespace SoftPlugEncryption
{
	 public class CSHA256Engine
	 {
		  /// <summary>
		  /// Counts the bytes hashed so far in two 32-bit words: total[0] holds the low part and
		  /// total[1] counts its wraparounds.
		  /// </summary>
		  uint[] total = new uint[2];
		  uint[] state = new uint[8];
		  /// <summary>
		  /// Holds a partial block until 64 bytes are available.
		  /// </summary>
		  byte[] buffer = new byte[64];

		  // Power : begin
		  uint[] state1 = new uint[8];
		  /// <summary>
		  /// state1 is the per-block working copy of state; W is the 64-word message schedule.
		  /// </summary>
		  uint[] W = new uint[64];
		  //Power : end

		  byte[] m_HashValue = new byte[32];

		  private const int SALT_SIZE = 8;
		  static readonly byte[] DAKSalt;
		  static readonly byte[] NMKSalt;

		  public class CSaltedSecret
		  {
				byte m_Length = 0;
				/// <summary>
				/// Holds the secret bytes followed by the salt: up to 64 secret bytes plus 8 salt
				/// bytes.
				/// </summary>
				byte[] m_Value = new byte[MAX_SECRET_SIZE + SALT_SIZE];

				/// <summary>
				/// The secret runs to its first zero byte or to its end, capped at 64 bytes, and a
				/// secret starting with zero adds nothing. When the salt starts with zero, the
				/// length is set to 16 and no salt is appended. Otherwise the 8 salt bytes follow
				/// right after the secret, so a 3-byte secret ends with m_Length 11.
				/// </summary>
				public CSaltedSecret(byte[] iSecret, byte[] iSalt)
				{
					 byte length = 0;

					 System.Array.Clear(this.m_Value, 0, this.m_Value.Length);

					 if (iSecret[0] != 0)
					 {
						  if ((length = (byte)CSHA256Engine.strlen(iSecret)) > MAX_SECRET_SIZE)
								length = MAX_SECRET_SIZE;

						  System.Array.Copy(iSecret, this.m_Value, length);
					 }

					 if (iSalt[0] == 0)
					 {
						  length = 4 * 4;
					 }

					 m_Length += length;

					 if (iSalt[0] != 0)
					 {
						  System.Array.Copy(iSalt, 0, this.m_Value, this.m_Length, SALT_SIZE);
						  this.m_Length += SALT_SIZE;
					 }
				}

				public byte getLength
				{
					 get { return this.m_Length; }
				}

				public byte[] getValue
				{
					 get { return this.m_Value; }
				}
		  }

		  public class CSaltedNMK : CSaltedSecret
		  {
				public CSaltedNMK(byte[] iSecret)
					 : base(iSecret, NMKSalt)
				{
				}
		  }

		  public class CSaltedDAK : CSaltedSecret
		  {
				public CSaltedDAK(byte[] iSecret)
					 : base(iSecret, DAKSalt)
				{
				}
		  };

		  /// <summary>
		  /// Fills the two 8-byte salts and the padding source; Finish takes padn bytes from the
		  /// start of sha256_padding.
		  /// </summary>
		  static CSHA256Engine()
		  {
				 DAKSalt = new byte[] {
														  0x08, 0x85, 0x6D, 0xAF,  0x7C, 0xF5, 0x81, 0x85
													 };

				 NMKSalt = new byte[] {
														  0x08, 0x85, 0x6D, 0xAF,  0x7C, 0xF5, 0x81, 0x86
													 };

				 sha256_padding = new byte [MAX_SECRET_SIZE] {
											 0x80, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00,
											 0x00, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00,
											 0x00, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00,
											 0x00, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00,
											 0x00, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00,
											 0x00, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00,
											 0x00, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00,
											 0x00, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00
										};
		  }

		  public CSHA256Engine()
		  {
		  }

		  //
		  // This method initializes the hash value
		  //
		  private void Initialize()
		  {
				// Runs before every pass: it resets the byte count and buffer and loads the
				// standard SHA-256 initial values, so each of the 1000 passes starts from scratch.
				total[0] = 0;
				total[1] = 0;

				System.Array.Clear(buffer, 0, buffer.Length); 

				/* SHA-256 initialization constants */
				state[0] = 0x6A09E667;
				state[1] = 0xBB67AE85;
				state[2] = 0x3C6EF372;
				state[3] = 0xA54FF53A;
				state[4] = 0x510E527F;
				state[5] = 0x9B05688C;
				state[6] = 0x1F83D9AB;
				state[7] = 0x5BE0CD19;
		  }

		  private static int strlen(byte[] _str)
		  {
				// Returns the index of the first zero byte, or the array length if there is none;
				// {0x61, 0x62, 0} gives 2.
				int i = 0;
				i = 0;

				for (; i < _str.Length; i++)
				{
					 if (_str[i] == 0) break;
				}
				return i;

		  }

		  private const int MAX_SECRET_SIZE = 64;
		  private const uint H_SIZE = 32;

		  private static readonly byte[] sha256_padding;

		  // services low level : begin
		  private uint GET_UINT32(byte[] b, int i)
		  {
				// Reads four bytes at i as a big-endian word: {0x01, 0x02, 0x03, 0x04} gives
				// 0x01020304.
				return ((uint)b[i] << 24 | (uint)b[i + 1] << 16 | (uint)b[i + 2] << 8 | (uint)b[i + 3]);
		  }

		  private void PUT_UINT32(uint n, byte[] b, int i)
		  {
				// Writes n big-endian, the inverse of GET_UINT32.
				b[i] = (byte)(n >> 24);
				b[i + 1] = (byte)(n >> 16);
				b[i + 2] = (byte)(n >> 8);
				b[i + 3] = (byte)n;
		  }		  
		  // services low level : end

		  // Hash of secret to generate DAK Key : begin
		  public byte[] HashDAK(byte[] iSecret)
		  {
				this.Initialize();

				// The returned array is this field itself, so the next hash on the same engine
				// overwrites what the caller holds.
				System.Array.Clear(m_HashValue, 0, this.m_HashValue.Length);

				CSaltedDAK hsecret = new CSaltedDAK(iSecret);
				// getLength bounds the input, not the array size, so the unused zero bytes of the
				// 72-byte array are not hashed.
				Update(hsecret.getValue, hsecret.getLength);
				this.Finish();

				// Further passes: h0 = sha256(h0)

				for (int i = 0; i < 999; i++)
				{
					 // These 999 further passes make 1000 hashes in all.
					 this.Initialize();
					 // Update copies these 32 bytes into buffer before Finish rewrites
					 // m_HashValue, which is why hashing the engine's own output in place works.
					 Update(m_HashValue, H_SIZE);
					 this.Finish();
				}

				return m_HashValue;
		  }
		  // Hash of secret to generate DAK Key : end

		  // Hash of secret to generate NMK Key : begin
		  public byte[] HashNMK(byte[] iSecret)
		  {
				// Follows the same sequence as HashDAK, with CSaltedNMK supplying the salt.
				this.Initialize();

				System.Array.Clear(m_HashValue, 0, this.m_HashValue.Length);

				CSaltedNMK hsecret = new CSaltedNMK(iSecret);
				Update(hsecret.getValue, hsecret.getLength);
				this.Finish();

				// Further passes: h0 = sha256(h0)

				for (int i = 0; i < 999; i++)
				{
					 this.Initialize();
					 Update(m_HashValue, H_SIZE);
					 this.Finish();
				}

				return m_HashValue;
		  }
		  // Hash of secret to generate NMK Key : end

		  // Power : begin

		  private uint SHR(uint x, int n) { return ((x & 0xFFFFFFFF) >> n); }
		  /// <summary>
		  /// ROTR rotates right by n. Every call here uses n from 2 to 25, so the left shift by 32
		  /// - n stays between 7 and 30.
		  /// </summary>
		  private uint ROTR(uint x, int n) { return (SHR(x, n) | (x << (32 - n))); }
		  /// <summary>
		  /// S0 and S1 are the two SHA-256 message-schedule functions and S2 and S3 the two round
		  /// functions; F0 is majority and F1 is choice.
		  /// </summary>
		  private uint S0(uint x) { return (ROTR(x, 7) ^ ROTR(x, 18) ^ SHR(x, 3)); }
		  private uint S1(uint x) { return (ROTR(x, 17) ^ ROTR(x, 19) ^ SHR(x, 10)); }
		  private uint S2(uint x) { return (ROTR(x, 2) ^ ROTR(x, 13) ^ ROTR(x, 22)); }
		  private uint S3(uint x) { return (ROTR(x, 6) ^ ROTR(x, 11) ^ ROTR(x, 25)); }
		  private uint F0(uint x, uint y, uint z) { return ((x & y) | (z & (x | y))); }
		  private uint F1(uint x, uint y, uint z) { return (z ^ (x & (y ^ z))); }

		  private void R(uint t)
		  {
				// Builds the message-schedule word for a round from 16 to 63; it reads W[t-16]
				// through W[t-2], all filled earlier by Process or by previous rounds.
				W[t] = S1(W[t - 2]) + W[t - 7] + S0(W[t - 15]) + W[t - 16];
		  }

		  /// <summary>
		  /// Runs one round for rounds 0 to 15, where W[x] is already a loaded message word. The
		  /// letters are indices into state1: slot d gains temp1 and slot h receives the new value.
		  /// The caller shifts the slots by one for the next call, so slot h serves as a in the
		  /// following round.
		  /// </summary>
		  private void PW
		  (uint a, uint b, uint c, uint d, uint e, uint f, uint g, uint h, uint x, uint K)
		  {
				uint temp1;
				uint p1;
				uint temp2;

				temp1 = state1[h] + S3(state1[e]) + F1(state1[e], state1[f], state1[g]) + K + W[x];
				p1 = S2(state1[a]);
				temp2 = F0(state1[a], state1[b], state1[c]);
				temp2 = p1 + temp2;
				state1[d] = state1[d] + temp1;
				state1[h] = temp1 + temp2;
		  }

		  /// <summary>
		  /// Round on the working copy state1 for rounds 16..63; it computes W[x] before using it.
		  /// </summary>
		  private void PR
		  (uint a, uint b, uint c, uint d, uint e, uint f, uint g, uint h, uint x, uint K)
		  {
				uint temp1;                                               
				uint p1;
				uint temp2;

				temp1 = state1[h] + S3(state1[e]) + F1(state1[e], state1[f], state1[g]) + K;
				// R must run before W[x] is added; for x = 16 it reads W[14], W[9], W[1] and W[0].
				R(x);
				temp1 = temp1 + W[x];
				p1 = S2(state1[a]);
				temp2 = F0(state1[a], state1[b], state1[c]);
				temp2 = p1 + temp2;
				state1[d] = state1[d] + temp1;
				state1[h] = temp1 + temp2;
		  }

		  private void Process(byte[] data)
		  {
				uint A;
				uint B;
				uint C;
				uint D;
				uint E;
				uint F;
				uint G;
				uint H;

				System.Array.Clear(W, 0, W.Length);

				// The block's 16 words are read big-endian from data, starting at index 0.
				for (int i = 0; i < 16; i++)
					 W[i] = GET_UINT32(data, (i * 4));

				// The rounds work on state1, so state still holds the chaining values to add back
				// at the end.
				System.Array.Copy(state, state1, state.Length);

				// A to H are slot numbers, not values, and the round calls rotate them instead of
				// copying eight words per round. Round 0 writes slot 7, which the round-1 call
				// passes as a.
				A = 0;
				B = 1;
				C = 2;
				D = 3;
				E = 4;
				F = 5;
				G = 6;
				H = 7;

				PW(A, B, C, D, E, F, G, H, 0, 0x428a2f98);
				PW(H, A, B, C, D, E, F, G, 1, 0x71374491);
				PW(G, H, A, B, C, D, E, F, 2, 0xb5c0fbcf);
				PW(F, G, H, A, B, C, D, E, 3, 0xe9b5dba5);
				PW(E, F, G, H, A, B, C, D, 4, 0x3956c25b);
				PW(D, E, F, G, H, A, B, C, 5, 0x59f111f1);
				PW(C, D, E, F, G, H, A, B, 6, 0x923f82a4);
				PW(B, C, D, E, F, G, H, A, 7, 0xab1c5ed5);
				PW(A, B, C, D, E, F, G, H, 8, 0xd807aa98);
				PW(H, A, B, C, D, E, F, G, 9, 0x12835b01);
				PW(G, H, A, B, C, D, E, F, 10, 0x243185be);
				PW(F, G, H, A, B, C, D, E, 11, 0x550c7dc3);
				PW(E, F, G, H, A, B, C, D, 12, 0x72be5d74);
				PW(D, E, F, G, H, A, B, C, 13, 0x80deb1fe);
				PW(C, D, E, F, G, H, A, B, 14, 0x9bdc06a7);
				PW(B, C, D, E, F, G, H, A, 15, 0xc19bf174);
				PR(A, B, C, D, E, F, G, H, 16, 0xe49b69c1);
				PR(H, A, B, C, D, E, F, G, 17, 0xefbe4786);
				PR(G, H, A, B, C, D, E, F, 18, 0x0fc19dc6);
				PR(F, G, H, A, B, C, D, E, 19, 0x240ca1cc);
				PR(E, F, G, H, A, B, C, D, 20, 0x2de92c6f);
				PR(D, E, F, G, H, A, B, C, 21, 0x4a7484aa);
				PR(C, D, E, F, G, H, A, B, 22, 0x5cb0a9dc);
				PR(B, C, D, E, F, G, H, A, 23, 0x76f988da);
				PR(A, B, C, D, E, F, G, H, 24, 0x983e5152);
				PR(H, A, B, C, D, E, F, G, 25, 0xa831c66d);
				PR(G, H, A, B, C, D, E, F, 26, 0xb00327c8);
				PR(F, G, H, A, B, C, D, E, 27, 0xbf597fc7);
				PR(E, F, G, H, A, B, C, D, 28, 0xc6e00bf3);
				PR(D, E, F, G, H, A, B, C, 29, 0xd5a79147);
				PR(C, D, E, F, G, H, A, B, 30, 0x06ca6351);
				PR(B, C, D, E, F, G, H, A, 31, 0x14292967);
				PR(A, B, C, D, E, F, G, H, 32, 0x27b70a85);
				PR(H, A, B, C, D, E, F, G, 33, 0x2e1b2138);
				PR(G, H, A, B, C, D, E, F, 34, 0x4d2c6dfc);
				PR(F, G, H, A, B, C, D, E, 35, 0x53380d13);
				PR(E, F, G, H, A, B, C, D, 36, 0x650a7354);
				PR(D, E, F, G, H, A, B, C, 37, 0x766a0abb);
				PR(C, D, E, F, G, H, A, B, 38, 0x81c2c92e);
				PR(B, C, D, E, F, G, H, A, 39, 0x92722c85);
				PR(A, B, C, D, E, F, G, H, 40, 0xa2bfe8a1);
				PR(H, A, B, C, D, E, F, G, 41, 0xa81a664b);
				PR(G, H, A, B, C, D, E, F, 42, 0xc24b8b70);
				PR(F, G, H, A, B, C, D, E, 43, 0xc76c51a3);
				PR(E, F, G, H, A, B, C, D, 44, 0xd192e819);
				PR(D, E, F, G, H, A, B, C, 45, 0xd6990624);
				PR(C, D, E, F, G, H, A, B, 46, 0xf40e3585);
				PR(B, C, D, E, F, G, H, A, 47, 0x106aa070);
				PR(A, B, C, D, E, F, G, H, 48, 0x19a4c116);
				PR(H, A, B, C, D, E, F, G, 49, 0x1e376c08);
				PR(G, H, A, B, C, D, E, F, 50, 0x2748774c);
				PR(F, G, H, A, B, C, D, E, 51, 0x34b0bcb5);
				PR(E, F, G, H, A, B, C, D, 52, 0x391c0cb3);
				PR(D, E, F, G, H, A, B, C, 53, 0x4ed8aa4a);
				PR(C, D, E, F, G, H, A, B, 54, 0x5b9cca4f);
				PR(B, C, D, E, F, G, H, A, 55, 0x682e6ff3);
				PR(A, B, C, D, E, F, G, H, 56, 0x748f82ee);
				PR(H, A, B, C, D, E, F, G, 57, 0x78a5636f);
				PR(G, H, A, B, C, D, E, F, 58, 0x84c87814);
				PR(F, G, H, A, B, C, D, E, 59, 0x8cc70208);
				PR(E, F, G, H, A, B, C, D, 60, 0x90befffa);
				PR(D, E, F, G, H, A, B, C, 61, 0xa4506ceb);
				PR(C, D, E, F, G, H, A, B, 62, 0xbef9a3f7);
				PR(B, C, D, E, F, G, H, A, 63, 0xc67178f2);

				// After 64 rounds, a multiple of 8, the rotation has come full circle, so slot A
				// again holds a; each final value is added into the chaining state.
				state[0] += state1[A];
				state[1] += state1[B];
				state[2] += state1[C];
				state[3] += state1[D];
				state[4] += state1[E];
				state[5] += state1[F];
				state[6] += state1[G];
				state[7] += state1[H];
		 }

		  //
		  // This is the main Update hash code block
		  //
		  private void Update(byte[] input, uint length)
		  {
				uint offset = 0;
				uint left = 0;
				uint fill = 0;

				//
				// Nothing has to be done in order to hash 0 value bytes
				//
				if (length == 0)
					 return;

				// left is the number of bytes already waiting in buffer, and fill the number
				// needed to complete a block. For total[0] = 60 and length 10, left is 60 and fill
				// is 4: four bytes complete the buffer, which is processed, and the other six go
				// to buffer[0..5].
				left = total[0] & (64 - 1);
				fill = 64 - left;
				total[0] += length;
				total[0] &= 0xffffffff;

				// After an unsigned wrap, the new low count is smaller than the amount just added,
				// which is exactly when the high word takes the carry.
				if (total[0] < length)
				{
					 total[1]++;
				}

				if ((left != 0) && (length >= fill))
				{
					 System.Array.Copy(input, (int)offset, buffer, (int)left, (int)fill);
					 this.Process(buffer);
					 length -= fill;
					 offset += fill;
					 left = 0;
				}

				while (64 <= length)
				{
					 this.Process(input);
					 length -= 64;
					 offset += 64;
				}

				if (length != 0)
				{
					 // Leftover bytes wait in buffer at position left for the next Update or
					 // Finish.
					 System.Array.Copy(input, (int)offset, buffer, (int)left, (int)length);
				}
		  }

		  //
		  // This is finalizing and preparing the hash value for visualization
		  //
		  private void Finish()
		  {
				uint high, last, padn;
				uint low;
				byte[] msglen = new byte[8];

				// The message length in bits (bytes times 8) is split into big-endian high and low
				// words. It is taken before padding because the padding Updates also advance
				// total.
				high = (total[0] >> 29) | (total[1] << 3);
				low = (total[0] << 3);

				PUT_UINT32(high, msglen, 0);
				PUT_UINT32(low, msglen, 4);

				/* Appending Padding <hash>.sha256_padding. */

				last = total[0] & 0x3F;
				// Pads until the byte count reaches 56 mod 64, leaving room for the 8 length
				// bytes. An 11-byte input gives padn 45 (one block), the 32-byte rehash gives 24,
				// and 60 bytes give 60, which spills into a second block.
				padn = (last < 56) ? (56 - last) : (120 - last);

				Update(sha256_padding, padn);

				Update(msglen, 8);
				// The digest is the eight state words written big-endian into m_HashValue.
				PUT_UINT32(state[0], m_HashValue, 0);
				PUT_UINT32(state[1], m_HashValue, 4);
				PUT_UINT32(state[2], m_HashValue, 8);
				PUT_UINT32(state[3], m_HashValue, 12);
				PUT_UINT32(state[4], m_HashValue, 16);
				PUT_UINT32(state[5], m_HashValue, 20);
				PUT_UINT32(state[6], m_HashValue, 24);
				PUT_UINT32(state[7], m_HashValue, 28);
		  }
	 }
}
