using System;
using System.Windows.Forms;

namespace PassKeeper.Gui
{
    internal static class ExceptionBox
    {
        // an error box with the exception's message, and under it what was being done.
        public static void Show(IWin32Window owner, string message, Exception ex)
        {
            MessageBox.Show(owner,
                ex.Message + Environment.NewLine + Environment.NewLine
                    + Util.FormatResourceString("Exception_Occurred", Environment.NewLine, message),
                Util.GetResourceString("Error_Message_Caption"),
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
