/*
 * Runs a callback once after a delay using a Windows Forms timer, whose ticks arrive on the UI
 * thread.
 */
using System.Windows.Forms;

namespace PassKeeper.Gui
{
    public static class Timer
    {
        public static void SetTimeOut(int millisec, TimeOutDelegate timeOut)
        {
            var timer = new System.Windows.Forms.Timer();
            timer.Tick += (sender, args) =>
            {
                // Disabling first stops the tick from repeating; the timer is disposed after the
                // callback returns.
                timer.Enabled = false;
                timeOut();
                timer.Dispose();
            };
            timer.Interval = millisec;
            timer.Enabled = true;
        }
    }
}
