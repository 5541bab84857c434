using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using PassKeeper.Cryptography;

namespace PassKeeper.Data
{
    /// <summary>
    /// The account tree of one file. Account fields are encrypted with AES under a key derived
    /// from the password, and the whole document carries an HMAC signature under a second key
    /// derived from the same password.
    /// </summary>
    public sealed class Database : IDisposable
    {
        private const string RootElementName = "PassKeeper";
        private const string VersionAttributeName = "Version";
        private const string SignatureElementName = "Signature";

        // no byte order mark, and invalid bytes throw.
        internal static readonly UTF8Encoding s_UTF8 = new UTF8Encoding(false, true);

        private readonly Hasher _hasher;
        private readonly AccountCollection _accounts;
        private byte[] _cipherKey;
        private byte[] _signatureKey;

        public Database(string password)
        {
            _hasher = new Hasher(this, HasherType.SHA512);
            _accounts = new AccountCollection(this);
            DeriveKeys(password);
        }

        // the AES key comes first from the password, the signature key after it, so
        // the two never share bytes.
        private void DeriveKeys(string password)
        {
            ClearKeys();
            using (PKDeriveBytes db = new PKDeriveBytes(s_UTF8.GetBytes(password),
                PKDeriveBytes.DefaultIterationCount))
            {
                _cipherKey = db.GetBytes(32);
                _signatureKey = db.GetBytes(64);
            }
        }

        private void ClearKeys()
        {
            if (_cipherKey != null)
            {
                Array.Clear(_cipherKey, 0, _cipherKey.Length);
                Array.Clear(_signatureKey, 0, _signatureKey.Length);
            }
        }

        public void Dispose()
        {
            _hasher.Dispose();
            ClearKeys();
        }

        public AccountCollection Accounts
        {
            get
            {
                return _accounts;
            }
        }

        public Account CreateAccount(string name)
        {
            return new Account(this, name);
        }

        // decrypts every account with the old key before the new one replaces it, so the
        // next save encrypts and signs everything with the new password.
        public void SetPassword(string password)
        {
            _accounts.EnsureDecrypted(true);
            DeriveKeys(password);
        }

        internal byte[] Encrypt(byte[] plain, out byte[] iv)
        {
            using (AESManaged aes = new AESManaged())
            {
                aes.GenerateIV();
                iv = aes.IV;
            }
            return Transform(true, plain, iv);
        }

        internal byte[] Decrypt(byte[] data, byte[] iv)
        {
            return Transform(false, data, iv);
        }

        // AESManaged in its default mode and padding.
        private byte[] Transform(bool encrypting, byte[] data, byte[] iv)
        {
            try
            {
                using (AESManaged aes = new AESManaged())
                using (ICryptoTransform xform = encrypting
                    ? aes.CreateEncryptor(_cipherKey, iv) : aes.CreateDecryptor(_cipherKey, iv))
                {
                    return xform.TransformFinalBlock(data, 0, data.Length);
                }
            }
            catch (CryptographicException ex)
            {
                throw new CipherException(encrypting, ex);
            }
        }

        private KeyedHashAlgorithm CreateKeyedHasher()
        {
            KeyedHashAlgorithm hmac = _hasher.CreateKeyedHasher();
            hmac.Key = _signatureKey;
            return hmac;
        }

        public void Save(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(RootElementName);
            root.SetAttribute(VersionAttributeName,
                Enum.GetName(typeof(DatabaseVersion), DatabaseVersion.Version1_0));
            doc.AppendChild(root);

            XmlElement hasherElem = doc.CreateElement(_hasher.TagName);
            _hasher.Serialize(hasherElem);
            root.AppendChild(hasherElem);

            XmlElement accountsElem = doc.CreateElement(_accounts.TagName);
            _accounts.Serialize(accountsElem);
            root.AppendChild(accountsElem);

            // enveloped signature over the whole document.
            SignedXml signedXml = new SignedXml(doc);
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            using (KeyedHashAlgorithm hmac = CreateKeyedHasher())
            {
                signedXml.ComputeSignature(hmac);
            }
            root.AppendChild(doc.ImportNode(signedXml.GetXml(), true));

            // the encrypted text holds line breaks: written as entities, they are read back
            // exactly as they were signed.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                doc.Save(writer);
            }
        }

        public void Load(string fileName, bool verifySignature)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(fileName);
            }
            catch (XmlException ex)
            {
                throw new XmlParseException(ex);
            }

            XmlElement root = doc.DocumentElement;
            string version = root.GetAttribute(VersionAttributeName);
            if (String.IsNullOrEmpty(version) || !Enum.IsDefined(typeof(DatabaseVersion), version))
            {
                throw new VersionNotSupportedException(version);
            }

            // the hasher named in the file checks the signature.
            _hasher.Deserialize(ParserUtil.GetSingleChild(root, _hasher.TagName));
            if (verifySignature)
            {
                VerifySignature(doc);
            }

            // accounts stay encrypted until a field is read.
            _accounts.Deserialize(ParserUtil.GetSingleChild(root, _accounts.TagName));
        }

        private void VerifySignature(XmlDocument doc)
        {
            XmlNodeList signatures = doc.GetElementsByTagName(SignatureElementName,
                SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count == 0)
            {
                throw new SignatureVerificationException(
                    SignatureVerificationFailureReason.MissingSignature);
            }
            if (signatures.Count > 1)
            {
                throw new SignatureVerificationException(
                    SignatureVerificationFailureReason.MultipleSignature);
            }

            bool valid = false;
            SignedXml signedXml = new SignedXml(doc);
            using (KeyedHashAlgorithm hmac = CreateKeyedHasher())
            {
                try
                {
                    signedXml.LoadXml((XmlElement)signatures[0]);
                    valid = signedXml.CheckSignature(hmac);
                }
                catch (CryptographicException)
                {
                    // a signature edited past reading.
                }
            }
            if (!valid)
            {
                throw new SignatureVerificationException(
                    SignatureVerificationFailureReason.InvalidSignature);
            }
        }
    }
}
