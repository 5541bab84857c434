/*
 * GUI helpers for looking up resource strings, formatting numbers with a shared read-only culture,
 * applying the system message-box font to a whole control tree, and opening a URL. Browse first
 * lets the shell open the URL. If that fails, it reads the registry's HTTP open command, splits it
 * into an executable and arguments, and starts it with the URL in place of %1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Globalization;
using PassKeeper.Properties;

namespace PassKeeper.Gui
{
    internal static class Util
    {
        private static CultureInfo s_cultureInfo;
        private static object s_lock = new object();

        static Util()
        {
            // A read-only copy keeps callers from changing the shared number format.
            s_cultureInfo = CultureInfo.ReadOnly(CultureInfo.CurrentUICulture);
            // Resource keys are matched case-sensitively.
            Resources.ResourceManager.IgnoreCase = false;
        }

        internal static string Format(int num)
        {
            return num.ToString(s_cultureInfo.NumberFormat);
        }

        internal static string GetResourceString(string id)
        {
            try
            {
                // A missing resource or any lookup exception returns the id itself, so the UI
                // shows the key instead of failing.
                return Resources.ResourceManager.GetString(id) ?? id;
            }
            catch
            {
                return id;
            }
        }

        internal static string FormatResourceString(string id, params object[] args)
        {
            return string.Format(GetResourceString(id), args);
        }

        internal static bool IsCultureInfoSupported(CultureInfo cultureInfo)
        {
            return false;
        }

        // thread-safe
        internal static CultureInfo CultureInfo
        {
            get
            {
                return s_cultureInfo;
            }
            // The lock serializes writers. Readers take the reference without locking, and a
            // reference read is atomic.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                lock (s_lock)
                {
                    s_cultureInfo = CultureInfo.ReadOnly(value);
                }
            }
        }

        private static void SetFontHelper(Control ctl)
        {
            // Depth-first: each child gets the font before its own children are visited.
            foreach (Control child in ctl.Controls)
            {
                child.Font = SystemFonts.MessageBoxFont;
                SetFontHelper(child);
            }
        }

        // recursively apply the message box font to 
        // a control or form and their children.
        internal static void SetFont(Control ctl)
        {
            if (ctl == null)
            {
                throw new ArgumentNullException("ctl");
            }
            ctl.Font = SystemFonts.MessageBoxFont;
            SetFontHelper(ctl);

            // Switching a container to font-based scaling and calling PerformAutoScale resizes its
            // layout for the new font.
            if (ctl is ContainerControl)
            {
                ((ContainerControl)ctl).AutoScaleMode = AutoScaleMode.Font;
                (ctl as ContainerControl).PerformAutoScale();
            }
        }

        // open the web browser with a link to the specified URL
        internal static bool Browse(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            if (!uri.IsAbsoluteUri)
            {
                throw new ArgumentException("Must be absolute.", "uri");
            }
            try
            {
                // A successful shell launch returns at once. Any exception falls through to the
                // registry command.
                Process.Start(uri.OriginalString);
                return true;
            }
            catch
            {
            }

            string command = GetDefaultBrowserCommand();
            if (!string.IsNullOrEmpty(command))
            {
                // parse command to get executable file and parameters
                string filename = null;
                string parameters = null;
                // A quoted command such as "a b.exe" %1 gives the filename a b.exe and the
                // parameters %1. Without a closing quote, filename stays null and nothing is
                // launched.
                if (command[0] == '"')
                {
                    int pos = command.IndexOf('"', 1);
                    if (pos >= 1)
                    {
                        filename = command.Substring(1, pos - 1);
                        parameters = command.Substring(pos + 1).Trim();
                    }
                }
                else
                {
                    // An unquoted command splits at the first space, so "a.exe %1" gives a.exe and
                    // %1. A command with no space is taken as the filename, with %1 as the only
                    // parameter.
                    int pos = command.IndexOf(' ');
                    if (pos >= 0)
                    {
                        filename = command.Substring(0, pos);
                        parameters = command.Substring(pos + 1).Trim();
                    }
                    else
                    {
                        filename = command;
                        parameters = "%1";
                    }
                }
                if (!string.IsNullOrEmpty(filename))
                {
                    // A command that does not point to an existing file returns false without
                    // trying to start it.
                    if (!File.Exists(filename))
                    {
                        return false;
                    }
                    // If the parameters contain no %1, the URL is not passed to the browser.
                    parameters = parameters.Replace("%1", uri.OriginalString);

                    try
                    {
                        Process.Start(filename, parameters);
                        return true;
                    }
                    catch
                    {
                    }
                }
            }

            return false;
        }

        private static string GetDefaultBrowserCommand()
        {
            RegistryKey key = null;
            try
            {
                // This reads the key's default value. A missing key or value causes an exception,
                // which the catch turns into null.
                key = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);
                return key.GetValue(null).ToString();
            }
            catch
            {
                return null;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }
    }
}
