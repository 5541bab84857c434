/*
 * Exception for a parse failure at a named element, sitting between ParseException and the
 * attribute and missing-element exceptions.
 */
using System;

namespace PassKeeper.Data
{
    public class ElementParseException : ParseException
    {
        private readonly string _elementName;

        /// <summary>
        /// Message and inner exception go to ParseException; only the element name is kept here.
        /// </summary>
        public ElementParseException(string elementName, string message, Exception innerException) : base(message, innerException)
        {
            _elementName = elementName;
        }

        public ElementParseException(string elementName, string message) : this(elementName, message, null) { }

        public ElementParseException(string elementName) : this(elementName, null, null) { }

        public ElementParseException(string elementName, Exception innerException) : this(elementName, null, innerException) { }

        public string ElementName
        {
            // Empty names read back as null, like AttributeName.
            get { return string.IsNullOrEmpty(_elementName) ? null : _elementName; }
        }
    }
}
