/*
 * Exception for a parse failure tied to one attribute of a named element, adding the attribute
 * name to the element name kept by the base class.
 */
using System;

namespace PassKeeper.Data
{
    public class AttributeParseException : ElementParseException
    {
        private readonly string _attributeName;

        public AttributeParseException(string elementName, string attributeName, string message, Exception innerException) : base(elementName, message, innerException)
        {
            _attributeName = attributeName;
        }

        /// <summary>
        /// Each shorter constructor forwards to the four-argument one, passing null for the omitted
        /// message or inner exception.
        /// </summary>
        public AttributeParseException(string elementName, string attributeName, string message) : this(elementName, attributeName, message, null) { }

        public AttributeParseException(string elementName, string attributeName) : this(elementName, attributeName, null, null) { }

        public AttributeParseException(string elementName, string attributeName, Exception innerException) : this(elementName, attributeName, null, innerException) { }

        public string AttributeName
        {
            // An empty stored name reads back as null, so callers only need one null check.
            get { return string.IsNullOrEmpty(_attributeName) ? null : _attributeName; }
        }
    }
}
