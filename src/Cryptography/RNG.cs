/*
 * Static wrapper around one RNGCryptoServiceProvider, created once in the static constructor and
 * shared by every caller. The offset and count overloads check the range first. They then fill a
 * temporary buffer of count bytes and copy it into the target slice, leaving the rest of the array
 * untouched.
 */
using System;
using System.Security.Cryptography;

namespace PassKeeper.Cryptography
{
    public static class RNG
    {
        private static readonly RandomNumberGenerator _rng;

        static RNG()
        {
            _rng = new RNGCryptoServiceProvider();
        }

        public static void GetBytes(byte[] data)
        {
            _rng.GetBytes(data);
        }

        public static void GetBytes(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "Cannot be negative.");
            }
            // Count can be zero, but it cannot exceed the whole array.
            if (count < 0 || count > data.Length)
            {
                throw new ArgumentException("Invalid value.", "count");
            }
            // Written as a subtraction so offset plus count cannot overflow. For example, length
            // 10, count 4 and offset 7 give 6 < 7, so the call throws.
            if (data.Length - count < offset)
            {
                throw new ArgumentException("Buffer is too small to hold data at the "
                    + "specified index.");
            }
            // A count of zero allocates nothing and leaves data unchanged.
            if (count > 0)
            {
                // The generator is called with a whole array, so a buffer of exactly count bytes
                // is filled and then copied into place.
                byte[] buf = new byte[count];
                _rng.GetBytes(buf);
                Buffer.BlockCopy(buf, 0, data, offset, count);
            }
        }

        public static void GetNonZeroBytes(byte[] data)
        {
            _rng.GetNonZeroBytes(data);
        }

        public static void GetNonZeroBytes(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "Cannot be negative.");
            }
            if (count < 0 || count > data.Length)
            {
                throw new ArgumentException("Invalid value.", "count");
            }
            if (data.Length - count < offset)
            {
                throw new ArgumentException("Buffer is too small to hold data at the "
                    + "specified index.");
            }
            // Same checks and temporary-buffer copy as GetBytes, but every copied byte is
            // non-zero.
            if (count > 0)
            {
                byte[] buf = new byte[count];
                _rng.GetNonZeroBytes(buf);
                Buffer.BlockCopy(buf, 0, data, offset, count);
            }
        }
    }
}
