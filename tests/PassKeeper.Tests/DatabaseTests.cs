/*
 * Round-trips a sample account tree through Database.Save and Database.Load on a temporary file,
 * and checks that fields, renames, removals, moves and password changes survive a reload. Each
 * test first writes the file with SaveSample and then reopens it through Load, which passes true
 * so the signature check runs. The corruption tests pass false instead, so the parser rather than
 * the signature check reports the damage. xUnit builds a new class instance for each test, so
 * every test gets its own file path, and Dispose deletes that file afterwards.
 */
using System;
using System.IO;
using PassKeeper.Cryptography;
using PassKeeper.Data;
using Xunit;

namespace PassKeeper.Tests
{
    public class DatabaseTests : IDisposable
    {
        private const string Password = "secret1";
        /// <summary>
        /// The GUID name keeps repeated or parallel runs from sharing a file; the file does not
        /// exist until SaveSample writes it.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so the hasher clone test, which
            // never writes the file, still disposes cleanly.
            File.Delete(_file);
        }

        // Bank (every field) holding Mail, and Forum at the top, as Main's Add and Apply make them.
        private void SaveSample()
        {
            using (Database db = new Database(Password))
            {
                Account bank = db.CreateAccount("Bank");
                db.Accounts.Add(bank);
                bank.Uri = new Uri("https://bank.example.com/login");
                bank.Username = "jordan";
                bank.Password = "p4ss w\u00f6rd";
                bank.EmailAddress = "j@example.com";
                bank.Remarks = "line one\r\nline two";
                Account mail = db.CreateAccount("Mail");
                bank.Accounts.Add(mail);
                mail.Password = "m41l";
                db.Accounts.Add(db.CreateAccount("Forum"));
                db.Save(_file);
            }
        }

        /// <summary>
        /// True turns on the signature check, so a wrong password or an edited file fails here
        /// rather than on a later field read; the caller must dispose the returned Database.
        /// </summary>
        private Database Load(string password)
        {
            Database db = new Database(password);
            db.Load(_file, true);
            return db;
        }

        [Fact]
        public void NewDatabaseSavesAndLoadsEveryField()
        {
            SaveSample();
            using (Database db = Load(Password))
            {
                Assert.Equal(new[] { "Bank", "Forum" }, db.Accounts.Names);
                Account bank = db.Accounts["Bank"];
                Assert.Equal("https://bank.example.com/login", bank.Uri.OriginalString);
                Assert.Equal("jordan", bank.Username);
                Assert.Equal("p4ss w\u00f6rd", bank.Password);
                Assert.Equal("j@example.com", bank.EmailAddress);
                Assert.Equal("line one\r\nline two", bank.Remarks);
                // Reloading must rebuild the link from a child collection back to the account that
                // owns it.
                Assert.Same(bank, bank.Accounts.Parent);
                Assert.Equal("m41l", bank.Accounts["Mail"].Password);
                // Fields that were never set come back null rather than empty, both for a string
                // field and for Uri.
                Assert.Null(bank.Accounts["Mail"].Username);
                Assert.Null(db.Accounts["Forum"].Uri);
            }
        }

        [Fact]
        public void EditAndRenameAreSaved()
        {
            SaveSample();
            using (Database db = Load(Password))
            {
                Account bank = db.Accounts["Bank"];
                bank.Name = "Savings";
                bank.Password = "changed";
                // A clash with a sibling's name keeps the account under its old name.
                Account forum = db.Accounts["Forum"];
                Assert.Throws<ArgumentException>(() => forum.Name = "Savings");
                Assert.Same(forum, db.Accounts["Forum"]);
                db.Save(_file);
            }
            using (Database db = Load(Password))
            {
                // Savings now comes after Forum, although Bank was added before Forum, so Names
                // follows name order rather than the order accounts were added.
                Assert.Equal(new[] { "Forum", "Savings" }, db.Accounts.Names);
                Assert.Equal("changed", db.Accounts["Savings"].Password);
                // Only the edited fields change; Username and the child Mail carry over under the
                // new name.
                Assert.Equal("jordan", db.Accounts["Savings"].Username);
                Assert.Equal("m41l", db.Accounts["Savings"].Accounts["Mail"].Password);
            }
        }

        [Fact]
        public void RemovedAccountIsGoneAfterSave()
        {
            SaveSample();
            using (Database db = Load(Password))
            {
                Assert.True(db.Accounts["Bank"].Remove());
                db.Save(_file);
            }
            using (Database db = Load(Password))
            {
                Assert.Equal(new[] { "Forum" }, db.Accounts.Names);
            }
        }

        // The drag and drop takes the account from its parent, then adds it to the target.
        [Fact]
        public void MovedAccountKeepsItsFieldsUnderItsNewParent()
        {
            SaveSample();
            using (Database db = Load(Password))
            {
                Account mail = db.Accounts["Bank"].Accounts["Mail"];
                mail.Remove();
                // Remove clears the parent link before the account is added to Forum's collection.
                Assert.Null(mail.Parent);
                db.Accounts["Forum"].Accounts.Add(mail);
                db.Save(_file);
            }
            using (Database db = Load(Password))
            {
                // Bank's collection is empty, so the move left no copy behind.
                Assert.Equal(0, db.Accounts["Bank"].Accounts.Count);
                Assert.Equal("m41l", db.Accounts["Forum"].Accounts["Mail"].Password);
            }
        }

        [Fact]
        public void ChangedPasswordOpensAndOldOneFails()
        {
            SaveSample();
            using (Database db = Load(Password))
            {
                // The new password takes effect in the file written by Save; a checked load with
                // the old password then fails as InvalidSignature rather than as a cipher error.
                db.SetPassword("newpass9");
                db.Save(_file);
            }
            using (Database db = Load("newpass9"))
            {
                Assert.Equal("jordan", db.Accounts["Bank"].Username);
            }
            // Load throws before it returns, so there is no Database left to dispose here.
            SignatureVerificationException ex = Assert.Throws<SignatureVerificationException>(() => Load(Password));
            Assert.Equal(SignatureVerificationFailureReason.InvalidSignature, ex.Reason);
        }

        /// <summary>
        /// Overwrites the temporary file with the given text and expects a checked load to fail for
        /// the given reason.
        /// </summary>
        private void AssertRejected(string content, SignatureVerificationFailureReason reason)
        {
            File.WriteAllText(_file, content);
            Assert.Equal(reason, Assert.Throws<SignatureVerificationException>(() => Load(Password)).Reason);
        }

        [Fact]
        public void SignatureCheckRejectsEditedFiles()
        {
            SaveSample();
            string saved = File.ReadAllText(_file);
            // start and length cover the whole first Signature element, from its opening tag
            // through its closing tag, so it can be removed or copied as one block; for example,
            // if "<Signature " starts at 500 and "</Signature>" at 900, then length is 900 + 12 -
            // 500 = 412.
            int start = saved.IndexOf("<Signature ");
            int length = saved.IndexOf("</Signature>") + "</Signature>".Length - start;
            // Changing one attribute value breaks the signature, removing the element makes it
            // missing, and inserting a copy just before the original makes two.
            AssertRejected(saved.Replace("Name=\"Forum\"", "Name=\"Forum2\""),
                SignatureVerificationFailureReason.InvalidSignature);
            AssertRejected(saved.Remove(start, length), SignatureVerificationFailureReason.MissingSignature);
            AssertRejected(saved.Insert(start, saved.Substring(start, length)),
                SignatureVerificationFailureReason.MultipleSignature);
        }

        /// <summary>
        /// Each case makes one text replacement in a saved file. A cut-off start tag gives
        /// malformed XML, and a changed version marker is refused. Renaming Forum to Bank clashes
        /// with its sibling, and renaming the Name attribute leaves it missing.
        /// </summary>
        [Theory]
        [InlineData("<Accounts>", "<Accounts", typeof(XmlParseException))]
        [InlineData("Version1_0", "Version9_9", typeof(VersionNotSupportedException))]
        [InlineData("Name=\"Forum\"", "Name=\"Bank\"", typeof(ElementParseException))]
        [InlineData("Name=\"Forum\"", "Title=\"Forum\"", typeof(MissingAttributeException))]
        public void CorruptedFilesFailAsParseExceptions(string find, string replace, Type expected)
        {
            SaveSample();
            File.WriteAllText(_file, File.ReadAllText(_file).Replace(find, replace));
            using (Database db = new Database(Password))
            {
                // ThrowsAny accepts any subclass of ParseException, and IsType then pins the exact
                // type; Assert.Throws would demand the base type itself.
                ParseException ex = Assert.ThrowsAny<ParseException>(() => db.Load(_file, false));
                Assert.IsType(expected, ex);
            }
        }

        [Fact]
        public void ClonedHasherBelongsToTheGivenDatabase()
        {
            using (Database source = new Database(Password))
            using (Database target = new Database(Password))
            {
                // The clone must report the database passed to Clone as its owner, not the one it
                // was made from.
                Element clone = new Hasher(source, HasherType.SHA512).Clone(target);
                Assert.Same(target, clone.OwnerDatabase);
            }
        }

        // Without the signature check a wrong password is found when a field is first read.
        [Fact]
        public void UncheckedLoadWithWrongPasswordFailsOnFirstRead()
        {
            SaveSample();
            using (Database db = new Database("wrong password"))
            {
                db.Load(_file, false);
                Assert.Throws<CipherException>(() => db.Accounts["Bank"].Username);
            }
        }
    }
}
