/*
 * Concrete AES that hands its current padding and mode to AESManagedTransform for both directions,
 * and fills new keys and IVs from the shared RNG.
 */
using System;
using System.Security.Cryptography;

namespace PassKeeper.Cryptography
{
    public sealed class AESManaged : AES
    {
        public AESManaged()
        {
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new AESManagedTransform(true, Padding, Mode, rgbKey, rgbIV);
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new AESManagedTransform(false, Padding, Mode, rgbKey, rgbIV);
        }

        public override void GenerateIV()
        {
            // The old IV bytes are zeroed before the array is replaced, so they do not stay in
            // memory.
            if (IVValue != null)
            {
                Array.Clear(IVValue, 0, IVValue.Length);
            }
            // With the 128-bit block this is 16 bytes. The key below is 256 / 8 = 32 bytes by
            // default.
            IVValue = new byte[BlockSizeValue / 8];
            RNG.GetBytes(IVValue);
        }

        public override void GenerateKey()
        {
            if (KeyValue != null)
            {
                Array.Clear(KeyValue, 0, KeyValue.Length);
            }
            KeyValue = new byte[KeySizeValue / 8];
            RNG.GetBytes(KeyValue);
        }
    }
}
