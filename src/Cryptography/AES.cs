/*
 * Abstract AES base over SymmetricAlgorithm that fixes the legal key sizes at 128, 192 and 256
 * bits and the block size at 128. Its constructor sets the defaults to a 256-bit key, CBC mode and
 * ISO10126 padding. Create builds the algorithm by name through the SymmetricAlgorithm factory and
 * casts the result to AES, so a name mapped to a non-AES type throws InvalidCastException.
 */
using System;
using System.Security.Cryptography;

namespace PassKeeper.Cryptography
{
    public abstract class AES : SymmetricAlgorithm
    {
        private static readonly KeySizes[] s_legalKeySizes;
        private static readonly KeySizes[] s_legalBlockSizes;

        static AES()
        {
            // A minimum of 128, a maximum of 256 and a step of 64 allow exactly 128, 192 and 256.
            s_legalKeySizes = new KeySizes[]
                { new KeySizes(128, 256, 64) };
            s_legalBlockSizes = new KeySizes[]
                { new KeySizes(128, 128, 0) };
        }

        public static new AES Create()
        {
            return Create(typeof(AES).FullName);
        }

        public static new AES Create(string name)
        {
            return (AES)SymmetricAlgorithm.Create(name);
        }

        protected AES()
        {
            LegalKeySizesValue = s_legalKeySizes;
            LegalBlockSizesValue = s_legalBlockSizes;
            BlockSizeValue = FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.ISO10126;
        }

        public sealed override int FeedbackSize
        {
            get
            {
                return base.FeedbackSize;
            }
            set
            {
                // The setter accepts only 128, the value the constructor already set, so it never
                // changes the stored feedback size.
                if (value != 128)
                {
                    throw new ArgumentException(
                        "Must be the same as block size.", "value");
                }
            }
        }
    }
}
