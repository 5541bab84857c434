using System.Xml;

namespace PassKeeper.Data
{
    internal static class ParserUtil
    {
        // the one direct child element of that name
        public static XmlElement GetSingleChild(XmlElement elem, string name)
        {
            XmlNodeList children = GetChildren(elem, name);
            if (children.Count == 0)
            {
                throw new MissingElementException(name);
            }
            if (children.Count > 1)
            {
                throw new ElementParseException(name, "Only one element allowed.");
            }
            return (XmlElement)children[0];
        }

        // the direct child elements of that name
        public static XmlNodeList GetChildren(XmlElement elem, string name)
        {
            return elem.SelectNodes(name);
        }
    }
}
