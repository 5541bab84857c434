using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PassKeeper.Properties
{
    internal sealed partial class Settings
    {
        // 5 to 20 characters, the numbers Main shows the user.
        public static readonly Regex DatabasePasswordValidator =
            new Regex(@"\A.{5,20}\z", RegexOptions.Singleline);

        // DefaultDatabaseFileName as a full path: a bare file name lies in the executable's
        // folder. Empty when there is no default.
        public string DefaultDatabaseFullPath
        {
            get
            {
                string fileName = DefaultDatabaseFileName;
                if (String.IsNullOrEmpty(fileName))
                {
                    return String.Empty;
                }
                return Path.GetFullPath(Path.Combine(
                    Path.GetDirectoryName(Application.ExecutablePath), fileName));
            }
        }
    }
}
