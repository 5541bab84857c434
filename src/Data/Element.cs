using System.Xml;

namespace PassKeeper.Data
{
    /// <summary>
    /// A part of a database that reads and writes itself as an Xml element. The Data classes set
    /// Parent: an account's parent is its AccountCollection, a sub-collection's is its Account.
    /// </summary>
    public abstract class Element
    {
        private readonly Database _ownerDatabase;
        private Element _parent;

        protected Element(Database owner)
        {
            _ownerDatabase = owner;
        }

        public Database OwnerDatabase
        {
            get
            {
                return _ownerDatabase;
            }
        }

        public Element Parent
        {
            get
            {
                return _parent;
            }
            internal set
            {
                _parent = value;
            }
        }

        public abstract string TagName
        {
            get;
        }

        public abstract void Serialize(XmlElement elem);

        public abstract void Deserialize(XmlElement elem);

        protected internal abstract Element Clone(Database ownerDatabase);
    }
}
