/*
 * Sealed exception for a required attribute absent from an element; it adds no state and only
 * passes names, message and inner exception to AttributeParseException.
 */
using System;

namespace PassKeeper.Data
{
    public sealed class MissingAttributeException : AttributeParseException
    {
        public MissingAttributeException(string elementName, string attributeName, string message, Exception innerException) : base(elementName, attributeName, message, innerException) { }

        /// <summary>
        /// Shorter overloads chain through the four-argument constructor with null for whatever is
        /// omitted.
        /// </summary>
        public MissingAttributeException(string elementName, string attributeName, string message) : this(elementName, attributeName, message, null) { }

        public MissingAttributeException(string elementName, string attributeName) : this(elementName, attributeName, null, null) { }

        public MissingAttributeException(string elementName, string attributeName, Exception innerException) : this(elementName, attributeName, null, innerException) { }
    }
}
