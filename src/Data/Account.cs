namespace PassKeeper.Data {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Xml;

    /// <summary>
    /// An account has a plaintext name and URI, four encrypted fields and a collection of
    /// sub-accounts. The encrypted fields are decoded on first access, not on load.
    /// </summary>
    public sealed class Account : Element {
        // Element name(s)
        private const string NameAttributeName = "Name";
        private const string UriAttributeName = "Uri";
        private const string EncryptedElementName = "Encrypted";
        private const string IVAttributeName = "IV";
        
        // Tag name
        internal const string ElementName = "Account";

        // Data fields
        private AccountCollection _accounts = null;

        // Plaintext fields.
        private string _name = null;
        private Uri _uri = null;

        // Encrypted fields
        private string _username = null;
        private string _password = null;
        private string _emailAddress = null;
        private string _remarks = null;

        // Some bookkeeping field.
        private bool _isDecrypted = false;
        /// <summary>
        /// While the account is still encrypted, or has not changed since it was decrypted, this
        /// Base64 text and _ivStr are written back unchanged, so saving does not re-encrypt.
        /// </summary>
        private string _encryptedStr = null;
        private string _ivStr = null;

        // Creates an instance with specified owner.
        internal Account(Database owner, string name)
            : base(owner) {
            Name = name;
            // There is no ciphertext to decode yet, so the fields are marked as already decrypted.
            _isDecrypted = true; // this one is entirely user-generated.
            _accounts = new AccountCollection(owner);
            _accounts.Parent = this;
        }

        // Creates an account from the specified Xml element.
        internal Account(Database owner, XmlElement elem)
            : base(owner) {
            _accounts = new AccountCollection(owner);
            _accounts.Parent = this;
            // Deserialize leaves the account encrypted, so opening a file does no decryption.
            Deserialize(elem);
        }

        // Forces a full decrypt.
        internal void EnsureDecrypted(bool releaseCache) {
            // Children are decrypted before this account. A failure in any sub-account stops the
            // whole call before this account's fields are touched.
            _accounts.EnsureDecrypted(releaseCache);
            EnsureSelfDecrypted(releaseCache);
        }

        protected internal override Element Clone(Database ownerDatabase) {
            if (ownerDatabase == null) {
                throw new ArgumentNullException("ownerDatabase");
            }

            // Force a decrypt, but don't release the encrypted cache.
            EnsureSelfDecrypted(false);

            // The clone is created without a parent. This keeps the Name setter from touching any
            // collection.
            Account result = new Account(ownerDatabase, _name);
            result._username = _username;
            result._password = _password;
            result._remarks = _remarks;
            result._emailAddress = _emailAddress;
            if (_uri != null) {
                // Un-deserialize in case the URL is relative and the new
                // owner database does not have the same Uri, if we don't do
                // this, exceptions will be thrown when the URI object is
                // constructed upon demand later.
                result._uri = new Uri(_uri.OriginalString, UriKind.Absolute);
            } else {
                result._uri = null;
            }

            // Clone the subsidiaries.
            result._accounts = (AccountCollection)_accounts.Clone(ownerDatabase);
            result._accounts.Parent = result;

            return result;
        }

        public override int GetHashCode() {
            // The hash uses only the name, so it agrees with the collection's name comparer. Two
            // accounts whose names differ only in ways that comparer ignores get the same hash.
            return AccountCollection.NameEqualityComparer.GetHashCode(_name);
        }

        public bool Remove() {
            AccountCollection accounts = Parent as AccountCollection;
            if (accounts != null) {
                // The account is removed by name from its parent, so the parent must still hold it
                // under its current _name.
                return accounts.Remove(_name);
            }

            return false;
        }

        public override void Deserialize(XmlElement elem) {
            // Extract name and Uri from attribute. Partially decrypt elem and
            // extract encrypted string and IV string value.
            if (elem == null) {
                throw new ArgumentNullException("elem");
            }

            // Get name attribute.
            string name = elem.GetAttribute(NameAttributeName);

            // Create account name.
            if (String.IsNullOrEmpty(name)) {
                throw new MissingAttributeException(elem.Name, NameAttributeName);
            }

            // Optional Uri attribute.
            Uri uri = null;
            string uriStr = elem.GetAttribute(UriAttributeName);
            if (!String.IsNullOrEmpty(uriStr)) {
                try {
                    uri = new Uri(uriStr, UriKind.Absolute);
                } catch (Exception ex) {
                    throw new AttributeParseException(elem.Name, UriAttributeName, ex);
                }
            }

            // Get data encryption parameters, IV and encrypted data.
            XmlElement encryptedElem = ParserUtil.GetSingleChild(elem,
                EncryptedElementName);

            string ivStr = encryptedElem.GetAttribute(IVAttributeName);
            if (String.IsNullOrEmpty(ivStr)) {
                throw new MissingAttributeException(encryptedElem.Name,
                    IVAttributeName);
            }

            string encryptedStr = encryptedElem.InnerText;
            if (String.IsNullOrEmpty(encryptedStr)) {
                throw new ElementParseException(encryptedElem.Name,
                    "Missing encrypted data.");
            }

            // Look for sub accounts. For simplicity, we only support a single
            // account substructure.
            XmlNodeList subAccounts = ParserUtil.GetChildren(elem, _accounts.TagName);
            // Only one sub-collection is allowed. With none, existing children are cleared, so
            // deserializing twice does not keep stale sub-accounts.
            if (subAccounts.Count == 1) {
                XmlElement accounts = (XmlElement)subAccounts[0];
                _accounts.Deserialize(accounts);
            } else if (subAccounts.Count == 0) {
                // Clear out any existing children.
                _accounts.Clear();
            } else {
                throw new ElementParseException(elem.Name, String.Format(
                    "At most one '{0}' child element allowed.", _accounts.TagName));
            }

            // Update the object here.
            _name = name;
            _uri = uri;
            _encryptedStr = encryptedStr;
            _ivStr = ivStr;
            // Any plaintext fields left over from before are stale from now on, and the next read
            // decrypts again.
            _isDecrypted = false;
        }

        public override void Serialize(XmlElement elem) {
            // Serialize into existing Xml tree rooted at elem.
            if (elem == null) {
                throw new ArgumentNullException("elem");
            }

            // Use canonical order of attributes in writing out.

            // Always write out name.
            elem.SetAttribute(NameAttributeName, _name);

            // Write out Uri if present.
            if (_uri != null) {
                elem.SetAttribute(UriAttributeName, _uri.OriginalString);
            }

            // Write out encrypted element.
            string ivStr = null;
            // This reuses the cached ciphertext when there is one. Otherwise it encrypts and fills
            // the cache.
            string encryptedStr = GetEncryptedContents(out ivStr);

            XmlElement encElem = elem.OwnerDocument.CreateElement(EncryptedElementName);
            encElem.InnerText = encryptedStr;
            encElem.SetAttribute(IVAttributeName, ivStr);
            elem.AppendChild(encElem);

            // Write out account heirarchy.
            XmlElement accountsElem = elem.OwnerDocument.CreateElement(_accounts.TagName);
            _accounts.Serialize(accountsElem);
            elem.AppendChild(accountsElem);
        }

        // Serialize the caching fields into the encrypted string member. If
        // encryptedStr value is non-null, no attempt is made to encrypt since
        // Decrypt must have been called for this value to be non-null. In this
        // case, the cached values are returned.
        private string GetEncryptedContents(out string ivStr) {
            // Use cached data if it was cached, i.e. Decrypt was called.
            if (_encryptedStr != null) {
                ivStr = _ivStr;
                return _encryptedStr;
            }

            // Create an UTF8 -encoded byte-array for the fields.
            string[] fields = new string[] {
                _username,
                _password,
                _emailAddress,
                _remarks
            };

            // Concatenate the data into a memory stream and then generate a
            // compact binary representation.
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < fields.Length; i++) {
                // A null field and an empty field both encode as length 0, and both decode back to
                // null.
                string val = fields[i] == null ? String.Empty : fields[i];

                // Encode into UTF-8 and compute the length.
                byte[] rawVal = Database.s_UTF8.GetBytes(val);

                // Write out length in LE.
                ms.Write(GetLEBytes(rawVal.Length), 0, 4);

                // Write out actual data only if length is non-zero.
                if (rawVal.Length != 0) {
                    ms.Write(rawVal, 0, rawVal.Length);
                }
            }

            // Copy the stream contents into an array and close the stream.
            byte[] plainBytes = ms.ToArray();
            ms.Close();

            // Encrypt the data and get the encrypted contents.
            byte[] ivBytes;
            byte[] encryptedBytes = OwnerDatabase.Encrypt(plainBytes, out ivBytes);

            // Clear out the private data array before releasing it.
            Array.Clear(plainBytes, 0, plainBytes.Length);

            // Store the encryption data and encoded string into the caching
            // fields and return the encoded string.
            _ivStr = ivStr = Convert.ToBase64String(ivBytes, Base64FormattingOptions.None);
            return _encryptedStr = Convert.ToBase64String(encryptedBytes, Base64FormattingOptions.InsertLineBreaks);
        }

        private int GetLEInt32(byte[] data, int index) {
            // This is the inverse of GetLEBytes. A length with the high bit set comes out
            // negative.
            return data[index] |
                (data[index + 1] << 8) |
                (data[index + 2] << 16) |
                (data[index + 3] << 24);
        }

        private byte[] GetLEBytes(int num) {
            return new byte[] {
                (byte)num,
                (byte)(num >> 8),
                (byte)(num >> 16),
                (byte)(num >> 24),
            };
        }

        // Decrypt encryptedStr and fill the other fields in this function.
        private void EnsureSelfDecrypted(bool releaseCache) {
            // Do nothing if previously been decrypted.
            if (_isDecrypted) {
                if (releaseCache) {
                    // Releasing the cache on an account that is already decrypted forces a fresh
                    // encryption on the next save.
                    _encryptedStr = null;
                    _ivStr = null;
                }
                return;
            }

            // Decode the two Base64 strings into IV and raw encrypted data.
            byte[] ivData = null;
            byte[] encryptedData = null;
            byte[] data = null;

            try {
                ivData = Convert.FromBase64String(_ivStr);
                encryptedData = Convert.FromBase64String(_encryptedStr);
            } catch (Exception ex) {
                // Wrap exception.
                throw new CipherException(false, ex);
            }

            // Decrypt the raw encrypted data into plaintext.
            data = OwnerDatabase.Decrypt(encryptedData, ivData);

            // Now, convert the plaintext data into the separate data fields.
            List<string> textFields = new List<string>(4);
            int remaining = data.Length;
            int index = 0;

            // Records are read until fewer than 4 bytes remain. Any trailing 1 to 3 bytes are
            // ignored.
            while (remaining >= 4) {
                int length = GetLEInt32(data, index);

                // Advance index and reduce remaining count.
                index += 4;
                remaining -= 4;

                // This check stops a length that runs past the end of the buffer.
                if (remaining < length) {
                    throw new CipherException(false, "Insufficient data");
                }

                if (length == 0) {
                    textFields.Add(null);
                } else {
                    string value = null;
                    try {
                        value = Database.s_UTF8.GetString(data, index, length);
                    } catch (Exception ex) {
                        throw new CipherException(false, ex);
                    }

                    // Consume data.
                    remaining -= length;
                    index += length;

                    // Finally add it to the list of fields.
                    textFields.Add(value);
                }
            }

            // Insist exactly 4 values have been extracted.
            if (textFields.Count != 4) {
                // The decoded data must hold exactly the four fields: username, password, e-mail
                // and remarks. Anything more or fewer means a wrong key or a damaged file.
                throw new CipherException(false, "Insufficient values");
            }

            // Clear out the decrypted data before releasing it. Even though we
            // like AES, but if RijandaelManaged has a bug or something, having
            // free access to this data by viewing memory page file may reveal
            // password information.
            Array.Clear(data, 0, data.Length);

            // Release memory if asked for.
            if (releaseCache) {
                _encryptedStr = null;
                _ivStr = null;
            }

            _username = textFields[0];
            _password = textFields[1];
            _emailAddress = textFields[2];
            _remarks = textFields[3];
            // This is set only after a successful parse. If the parse throws, the account stays
            // encrypted and its cache is kept.
            _isDecrypted = true;
        }

        public AccountCollection Accounts {
            get {
                return _accounts;
            }
        }

        public override string TagName {
            get {
                return ElementName;
            }
        }

        public string Name {
            get {
                return _name;
            }
            set {
                if (String.IsNullOrEmpty(value)) {
                    throw new ArgumentException("Cannot be null or empty.", "value");
                }

                if (Parent != null) {
                    // Take care to update the parent's state.
                    AccountCollection ac = (AccountCollection)Parent;

                    // The account is taken out under its old name and added back under the new
                    // one, so the collection's name key stays correct. If Add throws, for example
                    // on a duplicate name, the account goes back under its old name.
                    string oldName = _name;
                    ac.Remove(_name);
                    _name = value; // Update existing state.
                    try {
                        ac.Add(this);  // Try to add ourselves.
                    } catch {
                        _name = oldName;
                        ac.Add(this);
                        throw;
                    }
                } else {
                    // Update value.
                    _name = value;
                }
            }
        }

        public Uri Uri {
            get {
                return _uri;
            }
            set {
                // Only absolute URIs are stored. Serialize writes the OriginalString, and
                // Deserialize rebuilds it as an absolute URI.
                if ((value != null) && (!value.IsAbsoluteUri)) {
                    throw new ArgumentException("Relative URIs are not accepted.", "value");
                }

                _uri = value;
            }
        }

        public string Username {
            get {
                EnsureSelfDecrypted(false);
                return _username;
            }
            set {
                // Decrypt and release encrypted info.
                EnsureSelfDecrypted(true);
                _username = value;
            }
        }

        public string Password {
            get {
                EnsureSelfDecrypted(false);
                return _password;
            }
            set {
                // Decrypt and release encrypted info.
                EnsureSelfDecrypted(true);
                _password = value;
            }
        }

        public string EmailAddress {
            get {
                EnsureSelfDecrypted(false);
                return _emailAddress;
            }
            set {
                // Decrypt and release encrypted info.
                EnsureSelfDecrypted(true);
                _emailAddress = value;
            }
        }

        public string Remarks {
            get {
                EnsureSelfDecrypted(false);
                return _remarks;
            }
            set {
                // Decrypt and release encrypted info.
                EnsureSelfDecrypted(true);
                _remarks = value;
            }
        }
    }
}
