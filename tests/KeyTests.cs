/*
 * Checks HomePlugKey's passphrase-to-key derivation for each key type against fixed byte values,
 * along with the passphrase rules and how keys compare and print.
 */
using System;
using SoftPlugMib;
using Xunit;

namespace Tests
{
    public class KeyTests
    {
        /// <summary>
        /// Lowercase hex with no separators, the same form KeyxToString gives in
        /// KeysCompareByTypeAndBytes.
        /// </summary>
        static string Hex(byte[] _b)
        {
            return BitConverter.ToString(_b).Replace("-", "").ToLower();
        }

        [Fact]
        public void PassphrasesGiveTheHomePlugKeys()
        {
            // The HomePlug and HomePlugAV passphrases must yield the library's default key bytes
            // for the 85M NEK and the AV NMK.
            Assert.Equal(HomePlugKeyFields.DEFAULT_KEYX, new HomePlugKey("HomePlug", HomePlugKeyType.HomePlug14M85M_NEK).Keyx);
            Assert.Equal(HomePlugKeyFields.AV_DEFAULT_KEYX, new HomePlugKey("HomePlugAV", HomePlugKeyType.HomePlugAV_NMK).Keyx);
            // DEK goes through the NEK code; DAK through the AV code with its own salt.
            Assert.Equal("fb2f39af5544473d", Hex(new HomePlugKey("Secret-1", HomePlugKeyType.HomePlug14M85M_DEK).Keyx));
            Assert.Equal("689f074b8b0275a2710b0b5779ad1630", Hex(new HomePlugKey("HomePlugAV", HomePlugKeyType.HomePlugAV_DAK).Keyx));
            Assert.Equal("87d351204b4bbf722f506539a2159816", Hex(new HomePlugKey("Secret-AV-1", HomePlugKeyType.HomePlugAV_NMK).Keyx));
        }

        [Fact]
        public void BadPassphrasesAreRefused()
        {
            // Three letters are too short and a non-ASCII letter is refused. AV keys are 16 bytes,
            // so an 8-byte array is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => new HomePlugKey("abc", HomePlugKeyType.HomePlug14M85M_NEK));
            Assert.Throws<ArgumentOutOfRangeException>(() => new HomePlugKey("abcé", HomePlugKeyType.HomePlugAV_NMK));
            Assert.Throws<ArgumentException>(() => new HomePlugKey(new byte[8], HomePlugKeyType.HomePlugAV_NMK));
        }

        [Fact]
        public void KeysCompareByTypeAndBytes()
        {
            // Built from bytes, the key still reports the passphrase "HomePlug". sameKey needs the
            // same bytes and the same type, so the same passphrase as a DEK does not match.
            HomePlugKey nek = new HomePlugKey(HomePlugKeyFields.DEFAULT_KEYX, HomePlugKeyType.HomePlug14M85M_NEK);
            Assert.Equal("HomePlug", nek.Key);
            Assert.True(nek.sameKey(new HomePlugKey("HomePlug", HomePlugKeyType.HomePlug14M85M_NEK)));
            Assert.False(nek.sameKey(new HomePlugKey("HomePlug", HomePlugKeyType.HomePlug14M85M_DEK)));
            Assert.Equal("46d613e0f84a764c", nek.KeyxToString);
            // The uppercase, colon-separated form of the same bytes.
            Assert.Equal("46:D6:13:E0:F8:4A:76:4C", nek.KeyxToString2);
            HomePlugKey dek = new HomePlugKey("Secret-1", HomePlugKeyType.HomePlug14M85M_DEK);
            Assert.True(new HomePlugKey(dek.Keyx, HomePlugKeyType.HomePlug14M85M_DEK).sameKey(dek));
        }
    }
}
