/*
 * ParseException subtype that records whether a cipher failure happened while encrypting (true) or
 * decrypting (false). Every constructor chains to the three-argument one, passing null for a
 * missing message or inner exception.
 */
using System;

namespace PassKeeper.Data
{
    // thrown when encrypting/decrypting
    public class CipherException : ParseException
    {
        private readonly bool _encrypting;

        public CipherException(bool encrypting, string message,
            Exception innerException)
            : base(message, innerException)
        {
            _encrypting = encrypting;
        }

        public CipherException(bool encrypting, Exception innerException)
            : this(encrypting, null, innerException)
        {
        }

        public CipherException(bool encrypting, string message)
            : this(encrypting, message, null)
        {
        }

        public CipherException(bool encrypting)
            : this(encrypting, null, null)
        {
        }

        public bool Encrypting
        {
            get
            {
                return _encrypting;
            }
        }
    }
}
