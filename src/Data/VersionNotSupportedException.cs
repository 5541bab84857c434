using System;

namespace PassKeeper.Data
{
    /// <summary>
    /// ParseException that names the unsupported version string. The overloads chain to the
    /// three-argument constructor with null for an absent message or inner exception, and Version
    /// returns the string as given.
    /// </summary>
    public sealed class VersionNotSupportedException : ParseException
    {
        private readonly string _version;

        public VersionNotSupportedException(string version, string message,
            Exception innerException)
            : base(message, innerException)
        {
            _version = version;
        }

        public VersionNotSupportedException(string version, Exception innerException)
            : this(version, null, innerException)
        {
        }

        public VersionNotSupportedException(string version, string message)
            : this(version, message, null)
        {
        }

        public VersionNotSupportedException(string version)
            : this(version, null, null)
        {
        }

        public string Version
        {
            get
            {
                return _version;
            }
        }
    }
}
