using System;
using System.IO;
using System.Windows.Forms;

namespace SelviTec
{
    static class Program
    {
        /// <summary>
        /// Runs the main window, with the settings in the folder Ducker of the user's application data.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ducker")));
        }
    }
}
