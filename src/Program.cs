using System;
using System.Windows.Forms;

namespace PushAndPullSwitching
{
    /// <summary>
    /// Starts the message loop with the tray form; hooks depend on this loop to receive events.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new PushAndPullSwitching());
        }
    }
}
