/*
 * Checks three settings helpers: how the default database file name resolves to a full path, what
 * FormatResourceString returns for an unknown message id, and the length rule of the database
 * password pattern.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PassKeeper.Properties;
using Xunit;

namespace PassKeeper.Tests
{
    public class SettingsTests
    {
        // Set Default stores a bare name for a file in the executable's folder, else a full path.
        [Fact]
        public void DefaultDatabaseFullPathResolvesBareNamesInExecutableFolder()
        {
            Settings settings = new Settings();
            // A new Settings has no default file, so the full path is empty rather than the
            // executable's folder.
            Assert.Equal(String.Empty, settings.DefaultDatabaseFullPath);
            settings.DefaultDatabaseFileName = "db.xml";
            Assert.Equal(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "db.xml"),
                settings.DefaultDatabaseFullPath);
            string elsewhere = Path.Combine(Path.GetTempPath(), "db.xml");
            settings.DefaultDatabaseFileName = elsewhere;
            Assert.Equal(elsewhere, settings.DefaultDatabaseFullPath);
        }

        // A message id missing from the resources is shown as itself.
        [Fact]
        public void MissingResourceStringFallsBackToItsId()
        {
            Assert.Equal("No_Such_Message", Gui.Util.FormatResourceString("No_Such_Message", 1));
        }

        [Theory]
        [InlineData("1234", false)]
        [InlineData("12345", true)]
        [InlineData("12345678901234567890", true)]
        [InlineData("123456789012345678901", false)]
        public void DatabasePasswordValidatorAcceptsFiveToTwentyCharacters(string password, bool valid)
        {
            // The cases at 4, 5, 20 and 21 characters show that, for these digit strings, the
            // whole input must match, so only lengths 5 through 20 pass.
            Assert.Equal(valid, Settings.DatabasePasswordValidator.IsMatch(password));
        }
    }
}
