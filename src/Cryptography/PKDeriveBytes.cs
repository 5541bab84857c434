using System;
using System.Security.Cryptography;

namespace PassKeeper.Cryptography
{
    /// <summary>
    /// Wraps PBKDF2 with a salt taken from the password itself, so the same password and iteration
    /// count always yield the same key bytes.
    /// </summary>
    public sealed class PKDeriveBytes : DeriveBytes, IDisposable
    {
        private readonly Rfc2898DeriveBytes _db;

        // the default constructor of Rfc2898DeriveBytes->PBKDF2 will
        // automatically use 1000 iterations, but we use a different default.
        public static int DefaultIterationCount
        {
            get
            {
                // Changing this value changes every key derived with the default count.
                return 1999;
            }
        }

        // a hash of the password bytes is used as the salt. this will not introduce any
        // weaknesses if the password is generated using RNG. cryptographic
        // strength of the generated key depends on the strength of the password.
        public PKDeriveBytes(byte[] passwordBytes, int iterationCount)
        {
            if (passwordBytes == null)
            {
                throw new ArgumentNullException("passwordBytes");
            }
            // An empty password is rejected, as is a null one.
            if (passwordBytes.Length == 0)
            {
                throw new ArgumentException("Cannot be empty.", "passwordBytes");
            }
            if (iterationCount <= 0)
            {
                throw new ArgumentException("Must be positive.", "iterationCount");
            }
            // using SHA512 hash of password instead of ANSI encoding resolves this
            // little problem: if a user uses international characters like A with
            // an umlaut, he will get an exception: "Password contains characters
            // that could not be converted to ANSI using the default Encoding for
            // this platform." This can be a problem if the user tries to open the
            // database on a different machine with a different encoding.
            byte[] salt = new SHA512ManagedHasher().ComputeHash(passwordBytes);
            // The salt comes from the password bytes, so nothing besides the password has to be
            // kept to derive the key again.
            _db = new Rfc2898DeriveBytes(
                passwordBytes, salt, iterationCount);
        }

        public int IterationCount
        {
            get
            {
                return _db.IterationCount;
            }
            set
            {
                // Same rule as the constructor: the count must be at least 1.
                if (value <= 0)
                {
                    throw new ArgumentException("Must be positive.", "value");
                }
                _db.IterationCount = value;
            }
        }

        public override byte[] GetBytes(int cb)
        {
            // Successive calls continue the same output stream. Reset starts it over from the
            // first byte.
            return _db.GetBytes(cb);
        }

        public override void Reset()
        {
            _db.Reset();
        }

        /// <summary>
        /// Because IDisposable is listed again on this class, the interface maps to this method, so
        /// a using block also disposes the inner PBKDF2 instance.
        /// </summary>
        public new void Dispose()
        {
            _db.Dispose();
            base.Dispose();
        }
    }
}
