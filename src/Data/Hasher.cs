/*
 * Element that records which hash algorithm a database uses, written as the enum name in the Name
 * attribute. It owns a HashAlgorithm built from that type, which is rebuilt on Deserialize and
 * released on Dispose. CreateKeyedHasher returns a new HMAC that matches the type. Clone makes a
 * fresh Hasher of the same type for another database.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using PassKeeper.Cryptography;

namespace PassKeeper.Data
{
    /* Compatibility Note:

       1. When adding new hashers, must make sure basic/advanced
       Gui.Main.LoadDb can gracefully handle new hashers.
       
       2. Serialization should be generic enough so that new hashers can be added
       WITHOUT modification.
    */

    public sealed class Hasher : Element, IDisposable
    {
        private const string HasherElementName = "Hasher";
        private const string NameAttributeName = "Name";

        private HashAlgorithm _hashAlgo;
        private HasherType _hasherType;

        internal Hasher(Database owner, HasherType hasherType)
            : base(owner)
        {
            _hasherType = hasherType;
            _hashAlgo = Create(hasherType);
        }

        /// <summary>
        /// Only SHA512 is mapped. Any other value throws ArgumentException, which also makes the
        /// constructor throw.
        /// </summary>
        private static HashAlgorithm Create(HasherType hasherType)
        {
            switch (hasherType)
            {
                case HasherType.SHA512:
                    return new SHA512ManagedHasher();
                // add new hasher types here.

                default:
                    throw new ArgumentException("Unknown hasher type.", "hasherType");
            }
        }

        public void Dispose()
        {
            _hashAlgo.Dispose();
        }

        public override void Deserialize(XmlElement elem)
        {
            if (elem == null)
            {
                throw new ArgumentNullException("elem");
            }
            HasherType hasherType;
            HashAlgorithm newHashAlgo = null;
            string typeAttrVal = elem.GetAttribute(NameAttributeName);
            if (string.IsNullOrEmpty(typeAttrVal))
            {
                throw new MissingAttributeException(elem.Name, NameAttributeName);
            }
            try
            {
                // Matching is case-sensitive, so "sha512" is rejected. Enum.Parse also accepts
                // numeric strings that name no member, and Create below then throws
                // ArgumentException for them.
                hasherType = (HasherType)Enum.Parse(
                    typeof(HasherType), typeAttrVal, false);
            }
            catch (Exception ex)
            {
                throw new AttributeParseException(elem.Name, NameAttributeName, ex);
            }
            // The new algorithm is built before the old one is disposed, so a failure leaves the
            // current algorithm and type in place.
            newHashAlgo = Create(hasherType);
            _hashAlgo.Dispose();
            _hashAlgo = newHashAlgo;
            _hasherType = hasherType;
        }

        public override void Serialize(XmlElement elem)
        {
            if (elem == null)
            {
                throw new ArgumentNullException("elem");
            }
            // The attribute holds the enum member name, the same form that Deserialize parses
            // back.
            elem.SetAttribute(NameAttributeName, Enum.GetName(typeof(HasherType), _hasherType));
        }

        /// <summary>
        /// Returns a new instance on each call, and the caller must dispose it. HMACSHA512's
        /// parameterless constructor picks a random key, so the caller sets Key to get a repeatable
        /// result.
        /// </summary>
        public KeyedHashAlgorithm CreateKeyedHasher()
        {
            switch (_hasherType)
            {
                case HasherType.SHA512:
                    return new HMACSHA512();
                // add new hasher types here.

                default:
                    throw new Exception("Unrecognized hasher type.");
            }
        }

        protected internal override Element Clone(Database ownerDatabase)
        {
            Hasher clone = new Hasher(ownerDatabase, _hasherType);
            return clone;
        }

        public override string TagName
        {
            get
            {
                return HasherElementName;
            }
        }
    }
}
