using System;
using System.Windows.Forms;

namespace nexus_eipo
{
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
            // frmConsole is the main window; the app ends when it closes.
            Application.Run(new frmConsole());
        }
    }
}
