/*
 * Creates SHA-512 hash objects through the platform's name-based algorithm lookup and returns them
 * typed as this abstract class.
 */
using System.Security.Cryptography;

namespace PassKeeper.Cryptography
{
    public abstract class SHA512Hasher : SHA512
    {
        protected SHA512Hasher() { }

        public new static SHA512Hasher Create()
        {
            return Create(typeof (SHA512Hasher).FullName);
        }

        public new static SHA512Hasher Create(string name)
        {
            // The cast throws InvalidCastException if the name maps to an algorithm not derived
            // from this class.
            return (SHA512Hasher) SHA512.Create(name);
        }
    }
}
