/*
 * Checks AESManaged transforms against RijndaelManaged at a 128-bit block size, reuse of one
 * transform across many messages, streamed decryption, the rejection of a wrong key, damaged or
 * short cipher text and an unsupported mode, and SHA512ManagedHasher against a known digest.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PassKeeper.Cryptography;
using Xunit;

namespace PassKeeper.Tests
{
    public class CryptographyTests
    {
        /// <summary>
        /// A 128-bit block turns Rijndael into AES, with the same key, IV, mode and padding as aes.
        /// </summary>
        private static RijndaelManaged Reference(AESManaged aes)
        {
            RijndaelManaged r = new RijndaelManaged();
            r.BlockSize = 128;
            // Matches the full-block CFB of AESManagedTransform. A narrower feedback would give
            // different CFB cipher text.
            r.FeedbackSize = 128;
            r.Mode = aes.Mode;
            r.Padding = aes.Padding;
            r.Key = aes.Key;
            r.IV = aes.IV;
            return r;
        }

        // What Program.cipherTest checks: one transform of each kind reused across messages
        // whose lengths cross block boundaries, at every key size.
        [Theory]
        [InlineData(CipherMode.ECB, PaddingMode.PKCS7)]
        [InlineData(CipherMode.CBC, PaddingMode.PKCS7)]
        [InlineData(CipherMode.CFB, PaddingMode.PKCS7)]
        [InlineData(CipherMode.ECB, PaddingMode.ANSIX923)]
        [InlineData(CipherMode.CBC, PaddingMode.ANSIX923)]
        [InlineData(CipherMode.CFB, PaddingMode.ANSIX923)]
        [InlineData(CipherMode.CBC, PaddingMode.Zeros)]
        public void MatchesRijndaelAndReusesTransforms(CipherMode mode, PaddingMode padding)
        {
            foreach (int keySize in new[] { 128, 192, 256 })
            {
                using (AESManaged aes = new AESManaged { KeySize = keySize, Mode = mode, Padding = padding })
                {
                    aes.GenerateKey();
                    aes.GenerateIV();
                    using (RijndaelManaged r = Reference(aes))
                    using (ICryptoTransform enc = aes.CreateEncryptor())
                    using (ICryptoTransform dec = aes.CreateDecryptor())
                    using (ICryptoTransform refEnc = r.CreateEncryptor())
                    using (ICryptoTransform refDec = r.CreateDecryptor())
                    {
                        // Lengths 0 to 48 cover the empty message, partial blocks and the exact
                        // 16, 32 and 48 boundaries. Under PKCS7, for example, 16 bytes encrypt to
                        // 32.
                        for (int len = 0; len <= 48; ++len)
                        {
                            byte[] plain = Enumerable.Range(1, len).Select(i => (byte)(i * 7)).ToArray();
                            // enc and dec serve every length, so any chaining state left over from
                            // the previous message would change this cipher text.
                            byte[] cipher = enc.TransformFinalBlock(plain, 0, len);
                            Assert.Equal(refEnc.TransformFinalBlock(plain, 0, len), cipher);
                            // The result is compared with the reference rather than with plain,
                            // because Zeros padding is not stripped on decryption.
                            Assert.Equal(refDec.TransformFinalBlock(cipher, 0, cipher.Length),
                                dec.TransformFinalBlock(cipher, 0, cipher.Length));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ISO10126 filler bytes change from call to call, so these cases are checked only by round
        /// trip. Zeros is absent because DecryptFinal leaves its zero bytes in place.
        /// </summary>
        [Theory]
        [InlineData(CipherMode.OFB, PaddingMode.PKCS7)]
        [InlineData(CipherMode.OFB, PaddingMode.ISO10126)]
        [InlineData(CipherMode.CBC, PaddingMode.ISO10126)]
        [InlineData(CipherMode.CFB, PaddingMode.ANSIX923)]
        public void RoundTripsWithOneTransformPerDirection(CipherMode mode, PaddingMode padding)
        {
            using (AESManaged aes = new AESManaged { Mode = mode, Padding = padding })
            using (ICryptoTransform enc = aes.CreateEncryptor())
            using (ICryptoTransform dec = aes.CreateDecryptor())
            {
                for (int len = 0; len <= 48; ++len)
                {
                    byte[] plain = Enumerable.Range(0, len).Select(i => (byte)(255 - i)).ToArray();
                    byte[] cipher = enc.TransformFinalBlock(plain, 0, len);
                    Assert.Equal(plain, dec.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }

        // CryptoStream hands whole blocks to TransformBlock; the padded last block must be held
        // back until TransformFinalBlock.
        [Fact]
        public void StreamedDecryptionHoldsLastBlockUntilFinal()
        {
            // 50 bytes, which is three whole blocks plus 2.
            byte[] plain = Encoding.ASCII.GetBytes("four blocks of text and a partial one at the end!!");
            using (AESManaged aes = new AESManaged())
            {
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                MemoryStream output = new MemoryStream();
                using (CryptoStream cs = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    // The first write is exactly one block, so decryption passes through more than
                    // one TransformBlock call before the stream is closed.
                    cs.Write(cipher, 0, 16);
                    cs.Write(cipher, 16, cipher.Length - 16);
                }
                Assert.Equal(plain, output.ToArray());
            }
        }

        [Fact]
        public void DecryptionRejectsWrongKeyDamageAndBadInput()
        {
            byte[] key = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
            byte[] otherKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            byte[] iv = new byte[16];
            // 22 bytes, so under PKCS7 the cipher text is 32 bytes.
            byte[] plain = Encoding.ASCII.GetBytes("user\0pass\0mail\0remarks");
            using (AESManaged aes = new AESManaged { Padding = PaddingMode.PKCS7 })
            {
                byte[] cipher = aes.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);
                Assert.Throws<CryptographicException>(
                    () => aes.CreateDecryptor(otherKey, iv).TransformFinalBlock(cipher, 0, cipher.Length));

                // Changing the last cipher byte changes the decrypted padding.
                cipher[cipher.Length - 1] ^= 0x55;
                Assert.Throws<CryptographicException>(
                    () => aes.CreateDecryptor(key, iv).TransformFinalBlock(cipher, 0, cipher.Length));
                // 31 bytes is not a whole number of blocks.
                Assert.Throws<CryptographicException>(
                    () => aes.CreateDecryptor(key, iv).TransformFinalBlock(cipher, 0, cipher.Length - 1));
                // CTS is rejected by the constructor's mode check before the key or IV is used.
                Assert.Throws<CryptographicException>(
                    () => new AESManagedTransform(false, PaddingMode.PKCS7, CipherMode.CTS, key, iv));
            }
        }

        [Fact]
        public void Sha512HasherMatchesStandardVector()
        {
            using (SHA512ManagedHasher hasher = new SHA512ManagedHasher())
            {
                // The expected value is the known SHA-512 digest of "abc". BitConverter writes
                // dash-separated uppercase pairs, so the dashes are removed and the text is
                // lowercased.
                Assert.Equal(
                    "ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a"
                    + "2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f",
                    BitConverter.ToString(hasher.ComputeHash(Encoding.ASCII.GetBytes("abc")))
                        .Replace("-", "").ToLowerInvariant());
            }
        }
    }
}
