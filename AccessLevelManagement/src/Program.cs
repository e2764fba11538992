/*
 * Entry point that sets the UI culture and runs the main form on a single-threaded apartment
 * thread.
 */
namespace AccessLevelManagement
{
    using System;
    using System.Windows.Forms;
    using System.Threading;
    using System.Globalization;
    using System.Resources;

    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Management of the form language
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);

            Application.EnableVisualStyles();
            // This must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
