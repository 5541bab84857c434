/*
 * Adapts SHA512Managed to the SHA512Hasher base: HashCore streams bytes into the inner object, and
 * HashFinal closes it with an empty final block before returning its Hash.
 */
using System.Security.Cryptography;

namespace PassKeeper.Cryptography
{
    // SHA-512, handed on to the framework's SHA512Managed.
    public sealed class SHA512ManagedHasher : SHA512Hasher
    {
        private readonly SHA512Managed _sha;

        public SHA512ManagedHasher()
        {
            _sha = new SHA512Managed();
        }

        public override void Initialize()
        {
            _sha.Initialize();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // A null output buffer makes the call hash the bytes without copying them out.
            _sha.TransformBlock(array, ibStart, cbSize, null, 0);
        }

        protected override byte[] HashFinal()
        {
            _sha.TransformFinalBlock(new byte[0], 0, 0);
            return _sha.Hash;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _sha.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
