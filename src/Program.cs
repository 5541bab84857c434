/*
 * Starts the Windows Forms application by running the Main form on an STA thread with visual
 * styles enabled. The other methods benchmark and cross-check AESManaged against RijndaelManaged
 * set to 128-bit blocks and feedback. perfTest times repeated encryption and decryption with
 * identical key, IV, mode and padding, and shows the times in milliseconds. cipherTest goes
 * through every combination of padding, key size and mode, encrypting inputs of 0 to 127 random
 * bytes plus a 256-byte ramp. It shows a coded message box for each mismatch and a final "ok".
 */
using System;
using System.Windows.Forms;
using PassKeeper.Gui;
using PassKeeper.Cryptography;
using System.Security.Cryptography;

namespace PassKeeper
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }

        private static double[] perfTest(int iteration, int datasize, SymmetricAlgorithm sa)
        {
            ICryptoTransform xform = sa.CreateEncryptor();
            byte[] data = new byte[datasize];
            RNG.GetBytes(data);

            // DateTime.Now has coarse resolution, so very short runs may measure as zero.
            DateTime start = DateTime.Now;
            for (int i = 0; i < iteration; ++i)
            {
                xform.TransformFinalBlock(data, 0, data.Length);
            }
            DateTime end = DateTime.Now;
            // One more encryption produces real ciphertext for the decryption loop, whose padding
            // check needs valid input.
            data = xform.TransformFinalBlock(data, 0, data.Length);
            xform.Dispose();
            TimeSpan delta = end - start;
            // A tick is 100 ns, so dividing by 10000 gives milliseconds. For example, 25,000,000
            // ticks give 2500 ms.
            double encTime = ((double)delta.Ticks) / 10000;

            // The parameterless CreateDecryptor uses the algorithm's current Key and IV, the same
            // ones the encryptor used.
            xform = sa.CreateDecryptor();
            start = DateTime.Now;
            for (int i = 0; i < iteration; ++i)
            {
                xform.TransformFinalBlock(data, 0, data.Length);
            }
            end = DateTime.Now;
            xform.Dispose();
            delta = end - start;
            double decTime = ((double)delta.Ticks) / 10000;

            return new double[] { encTime, decTime };
        }

        private static void perfTest(int iteration, int datasize, CipherMode mode, PaddingMode padding)
        {
            AESManaged aes = new AESManaged();

            RijndaelManaged r = new RijndaelManaged();
            // Block and feedback sizes are set to 128 bits to match AES, so both objects compute
            // the same cipher.
            r.BlockSize = 128;
            r.FeedbackSize = 128;

            aes.KeySize = r.KeySize = 256;
            aes.Mode = r.Mode = mode;
            aes.Padding = r.Padding = padding;

            // The key and IV are generated once by AESManaged and copied to Rijndael, so both
            // encrypt identical inputs.
            aes.GenerateIV();
            r.IV = aes.IV;

            aes.GenerateKey();
            r.Key = aes.Key;

            double[] aesResult = perfTest(iteration, datasize, aes);
            double[] rResult = perfTest(iteration, datasize, r);

            MessageBox.Show(string.Format(
                "cipher mode = {6}\r\npadding = {7}\r\n" +
                "Iteration Count = {0}\r\nData Size Bytes = {1}\r\n" +
                "\r\n" +
                "AES Encruyption Time = {2} millisec\r\n" +
                "AES Decruyption Time = {3} millisec\r\n" +
                "R Encruyption Time = {4} millisec\r\n" +
                "R Decruyption Time = {5} millisec\r\n",
                iteration, datasize, aesResult[0], aesResult[1], rResult[0], rResult[1],
                mode, padding));

            aes.Dispose();
            r.Dispose();
        }

        private static void cipherTest()
        {
            AESManaged a = new AESManaged();

            RijndaelManaged r = new RijndaelManaged();
            r.BlockSize = 128;
            r.FeedbackSize = 128;

            // Three paddings times three key sizes times four modes give 36 runs of 129 messages
            // each.
            test1(a, r, PaddingMode.ANSIX923);
            test1(a, r, PaddingMode.ISO10126);
            test1(a, r, PaddingMode.PKCS7);

            MessageBox.Show("ok");
            a.Dispose();
            r.Dispose();
        }

        private static void test1(AESManaged a, RijndaelManaged r, PaddingMode padding)
        {
            a.Padding = padding;
            r.Padding = padding;
            test(a, r, 128);
            test(a, r, 192);
            test(a, r, 256);
        }

        private static void test(AESManaged a, RijndaelManaged r, int keySize)
        {
            a.KeySize = keySize;
            r.KeySize = keySize;
            // A fresh key and IV are made for each key size and copied to Rijndael before the
            // modes are tried.
            a.GenerateKey();
            r.Key = a.Key;
            a.GenerateIV();
            r.IV = a.IV;

            test2(a, r, CipherMode.ECB);
            test2(a, r, CipherMode.CBC);
            test2(a, r, CipherMode.CFB);
            test2(a, r, CipherMode.OFB);
        }

        private static void test2(AESManaged a, RijndaelManaged r, CipherMode mode)
        {
            a.Mode = mode;
            r.Mode = mode;

            ICryptoTransform xforma1 = a.CreateEncryptor();
            ICryptoTransform xformd1 = a.CreateDecryptor();
            ICryptoTransform xforma2 = null;
            ICryptoTransform xformd2 = null;
            // RijndaelManaged does not support OFB, so for that mode only the AES round trip is
            // checked and ct2 reuses ct1.
            if (mode != CipherMode.OFB)
            {
                xformd2 = r.CreateDecryptor();
                xforma2 = r.CreateEncryptor();
            }
            for (int len = 0; len <= 128; ++len)
            {
                byte[] src = new byte[len];
                // The last pass swaps the 128-byte buffer for a 256-byte ramp of every byte value,
                // so the tested lengths are 0 to 127 and 256.
                if (len < 128)
                {
                    RNG.GetBytes(src);
                }
                else
                {
                    // test differences with all values.
                    src = new byte[256];
                    for (int val = 0; val < 256; ++val)
                    {
                        src[val] = (byte)val;
                    }
                }
                byte[] ct1 = xforma1.TransformFinalBlock(src, 0, src.Length);
                byte[] ct2 = ct1;
                if (mode != CipherMode.OFB)
                {
                    ct2 = xforma2.TransformFinalBlock(src, 0, src.Length);
                }
                // ISO10126 pads with random bytes, so two encryptions of the same data differ and
                // ciphertexts are not compared.
                if (a.Padding != PaddingMode.ISO10126)
                {
                    if (!Equals(ct1, ct2))
                    {
                        // Codes: 0 means the ciphertexts differ, 2 means the two decryptions
                        // disagree, and 1 means AES did not round-trip the source.
                        Notify(0, a, r, src.Length);
                    }
                }

                byte[] pt1 = xformd1.TransformFinalBlock(ct1, 0, ct1.Length);
                if (mode != CipherMode.OFB)
                {
                    byte[] pt2 = xformd2.TransformFinalBlock(ct2, 0, ct2.Length);
                    if (!Equals(pt1, pt2))
                    {
                        Notify(2, a, r, src.Length);
                    }
                }
                if (!Equals(src, pt1))
                {
                    Notify(1, a, r, src.Length);
                }
            }

            xforma1.Dispose();
            xformd1.Dispose();
            if (mode != CipherMode.OFB)
            {
                xforma2.Dispose();
                xformd2.Dispose();
            }
        }

        private static void Notify(int k, AESManaged a, RijndaelManaged r, int len)
        {
            MessageBox.Show(string.Format(
                "{4} \r\n\r\nkeysize = {0}\r\n" +
                    "padding = {1}\r\n" +
                    "mode = {2}\r\n" +
                    "len = {3}\r\n",
                a.KeySize, a.Padding, a.Mode, len, k));
        }

        /// <summary>
        /// Overload resolution picks this byte[] version over object.Equals inside the class. It
        /// returns true only when the lengths match and every byte is equal.
        /// </summary>
        private static bool Equals(byte[] a, byte[] b)
        {
            // Exactly one null argument returns false.
            if (a == null && b != null || a != null && b == null)
            {
                return false;
            }
            if (a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; ++i)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
