/*
 * Entry point that sets the culture and runs the main window.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

namespace FractalImageCompression
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Invariant culture keeps the decimal point as '.' in text-format files and zoom
            // strings, whatever the user's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }
    }
}
