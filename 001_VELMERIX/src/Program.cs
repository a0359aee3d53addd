using System;
using System.IO;
using System.Windows.Forms;
using PelvaVia.Classi;
using PelvaVia.Classi.Oggetti;
using static PelvaVia.Classi.Funzioni;
using VELMERIX.Properties;


namespace VELMERIX
{
    static class Program
    {
        public const ProgramVersion CurrentVersion = ProgramVersion.Version2;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // These two calls must come before any form or control is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (!isAlreadyOpen())
            {
                // The database path is built from the executable's folder, so the
                // data\VELMERIXServer.accdb file must sit beside the program, not the working
                // directory.
                string basePath = Path.GetDirectoryName(Application.ExecutablePath);
                string cString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + basePath + "\\data\\VELMERIXServer.accdb";

                // Every component gets its connection string and provider before the app context
                // is created, so they are set before anything in MyAppContext runs.
                Cls_PopDownload.cString = cString;
                Cls_PopDownload.pvName = Settings.Default.ProviderName;

                Cls_DownloadMail.cString = cString;
                Cls_DownloadMail.pvName = Settings.Default.ProviderName;

                Cls_MailContainer.cString = cString;
                Cls_MailContainer.pvName = Settings.Default.ProviderName;

                Cls_CurrentState.cString = cString;
                Cls_CurrentState.pvName = Settings.Default.ProviderName;

                VELMERIXErrori.cString = cString;
                VELMERIXErrori.pvName = Settings.Default.ProviderName;

                MyAppContext myAppContext = new MyAppContext(args);
                Application.Run(myAppContext);
            }
        }

        static bool isAlreadyOpen()
        {
            System.Diagnostics.Process[] processi = System.Diagnostics.Process.GetProcessesByName("VELMERIX");
            // GetProcessesByName includes this process, so an upper bound above zero means at
            // least two processes named "VELMERIX", this one and another copy. A single match gives
            // upper bound zero.
            if (processi.GetUpperBound(0) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
