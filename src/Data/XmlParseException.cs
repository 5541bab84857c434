using System.Xml;

namespace PassKeeper.Data
{
    /// <summary>
    /// ParseException that keeps the XmlException both as its inner exception and as a typed
    /// property. The single-argument constructors pass null for whichever part is missing.
    /// </summary>
    public class XmlParseException : ParseException
    {
        private readonly XmlException _xmlException;

        public XmlParseException(string message, XmlException xmlException)
            : base(message, xmlException)
        {
            _xmlException = xmlException;
        }

        public XmlParseException(string message)
            : this(message, null)
        {
        }

        public XmlParseException(XmlException xmlException)
            : this(null, xmlException)
        {
        }

        public XmlException XmlException
        {
            get
            {
                return _xmlException;
            }
        }
    }
}
