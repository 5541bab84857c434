/*
 * Sealed exception for a required element that is absent, carrying only what ElementParseException
 * holds.
 */
using System;

namespace PassKeeper.Data
{
    public sealed class MissingElementException : ElementParseException
    {
        public MissingElementException(string elementName, string message, Exception innerException) : base(elementName, message, innerException) { }

        /// <summary>
        /// Overloads chain to the three-argument constructor with null for whatever is omitted.
        /// </summary>
        public MissingElementException(string elementName, string message) : this(elementName, message, null) { }

        public MissingElementException(string elementName) : this(elementName, null, null) { }

        public MissingElementException(string elementName, Exception innerException) : this(elementName, null, innerException) { }
    }
}
