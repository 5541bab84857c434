/*
 * Holds the accounts of one Database in a SortedList keyed by name with ordinal comparison, so
 * enumeration, Names and Serialize all follow ordinal name order. An account can be added only if
 * it has the same owner database and no parent yet. The collection sets Parent when adding and
 * clears it when removing or clearing. Deserialize builds a replacement list from the Account
 * children and swaps it in only when every child parses with a unique name. Clone copies each
 * account into another database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace PassKeeper.Data
{
    [DebuggerDisplay("Count = {Count}")]
    public sealed class AccountCollection : Element, IEnumerable<Account>
    {
        internal const string ElementName = "Accounts";

        /// <summary>
        /// Not readonly because Deserialize replaces the whole list.
        /// </summary>
        private SortedList<string, Account> _dict;

        /// <summary>
        /// Ordinal comparison makes "a" and "A" distinct names and sorts by character code, so "B"
        /// comes before "a".
        /// </summary>
        public static IComparer<string> NameComparer
        {
            get
            {
                return StringComparer.Ordinal;
            }
        }

        public static IEqualityComparer<string> NameEqualityComparer
        {
            get
            {
                return StringComparer.Ordinal;
            }
        }

        internal AccountCollection(Database owner)
            : base(owner)
        {
            _dict = new SortedList<string, Account>(NameComparer);
        }

        protected internal override Element Clone(Database ownerDatabase)
        {
            if (ownerDatabase == null)
            {
                throw new ArgumentNullException("ownerDatabase");
            }

            AccountCollection clone = new AccountCollection(ownerDatabase);
            foreach (Account account in _dict.Values)
            {
                // Each account is cloned against the new owner, so Add's owner-database and
                // no-parent checks apply to the copy.
                clone.Add((Account)account.Clone(ownerDatabase));
            }
            return clone;
        }

        public bool Contains(string name)
        {
            return _dict.ContainsKey(name);
        }

        public bool Remove(string name)
        {
            Account account;
            // The lookup comes first so the removed account's Parent can be cleared. An unknown
            // name returns false.
            if (_dict.TryGetValue(name, out account) && _dict.Remove(name))
            {
                account.Parent = null;
                return true;
            }
            return false;
        }

        public void Clear()
        {
            // Parents are detached before the list is emptied, so no removed account still points
            // at this collection.
            foreach (Account account in _dict.Values)
            {
                account.Parent = null;
            }
            _dict.Clear();
        }

        public void Add(Account account)
        {
            if (account == null)
            {
                throw new ArgumentNullException("account");
            }
            if (!object.ReferenceEquals(account.OwnerDatabase, OwnerDatabase))
            {
                throw new ArgumentException("Owner database mismatch.", "account");
            }
            if (account.Parent != null)
            {
                throw new ArgumentException("Already has a parent.", "account");
            }
            // A duplicate name throws here, before Parent is touched. If setting Parent throws,
            // the finally block removes the entry again, so the list and the account's parent stay
            // consistent.
            _dict.Add(account.Name, account);
            bool success = false;
            try
            {
                account.Parent = this;
                success = true;
            }
            finally
            {
                if (!success)
                {
                    _dict.Remove(account.Name);
                }
            }
        }

        public override void Deserialize(XmlElement elem)
        {
            if (elem == null)
            {
                throw new ArgumentNullException("elem");
            }

            // The new list reuses the same comparer, so it keeps ordinal order.
            SortedList<string, Account> newDict =
                new SortedList<string, Account>(_dict.Comparer);
            bool success = false;
            try
            {
                XmlNodeList children = ParserUtil.GetChildren(elem, "Account");
                foreach (XmlNode child in children)
                {
                    Account account = new Account(OwnerDatabase, (XmlElement)child);
                    // Checked explicitly so a duplicate reports the XML element name through
                    // ElementParseException instead of SortedList's ArgumentException.
                    if (newDict.ContainsKey(account.Name))
                    {
                        throw new ElementParseException(child.Name, "Duplicate name.");
                    }
                    newDict.Add(account.Name, account);
                    account.Parent = this;
                }
                success = true;
            }
            finally
            {
                // On failure, only the accounts parsed so far are detached. The old list has not
                // been touched yet, so the collection stays as it was.
                if (!success)
                {
                    foreach (Account account in newDict.Values)
                    {
                        account.Parent = null;
                    }
                }
            }
            // The old accounts lose their parent before the new list takes their place.
            Clear();
            _dict = newDict;
        }

        public override void Serialize(XmlElement elem)
        {
            if (elem == null)
            {
                throw new ArgumentNullException("elem");
            }
            foreach (Account account in _dict.Values)
            {
                // Children are appended in sorted name order, each under its own tag name.
                XmlElement child = elem.OwnerDocument.CreateElement(account.TagName);
                account.Serialize(child);
                elem.AppendChild(child);
            }
        }

        /// <summary>
        /// Each account is asked to decrypt, with the releaseCache flag passed through unchanged.
        /// </summary>
        internal void EnsureDecrypted(bool releaseCache)
        {
            foreach (Account account in _dict.Values)
            {
                account.EnsureDecrypted(releaseCache);
            }
        }

        public override string TagName
        {
            get
            {
                return ElementName;
            }
        }

        public int Count
        {
            get
            {
                return _dict.Count;
            }
        }

        public Account this[string name]
        {
            get
            {
                // An unknown name throws KeyNotFoundException.
                return _dict[name];
            }
        }

        public string[] Names
        {
            get
            {
                // Returns a sorted copy of the names, so changing the array does not affect the
                // collection.
                return new List<string>(_dict.Keys).ToArray();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _dict.Values.GetEnumerator();
        }

        IEnumerator<Account> IEnumerable<Account>.GetEnumerator()
        {
            return _dict.Values.GetEnumerator();
        }
    }
}
