using System;
using System.Windows.Forms;

namespace MegatuneII
{
    static class Program
    {
        /// <summary>
        /// The main window; ApplFile and MsDatabase read the settings through it, so it is set
        /// before the message loop starts and FormMain_Load runs.
        /// </summary>
        internal static FormMain formMain;

        [STAThread]
        static void Main()
        {
            formMain = new FormMain();
            Application.Run(formMain);
        }
    }
}
