/*
 * Starts the Windows Forms server. It builds an Access (ACE OLEDB) connection string for
 * data\VELMERIXServer.accdb beside the executable and reads the settings. It then copies that
 * string and the provider name into static fields of four classes. Finally it runs an application
 * context built from the command-line arguments.
 */
using System;
using PelvaVia.Classi.Oggetti;
using System.Windows.Forms;
using System.IO;
using static PelvaVia.Classi.Funzioni;

namespace VELMERIX_Server
{
    static class Program
    {
        public const PelvaVia.Classi.Funzioni.ProgramVersion CurrentVersion = PelvaVia.Classi.Funzioni.ProgramVersion.VELMERIX_ServerVersion;
        
        /// <summary>
        /// Punto di ingresso principale dell'applicazione.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            Application.EnableVisualStyles();
            // This has to run before any window is created, or Windows Forms throws.
            Application.SetCompatibleTextRenderingDefault(false);

            string AppPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            // The data folder is resolved from the executable's own directory, so an exe in X:\App
            // reads X:\App\data\VELMERIXServer.accdb.
            Properties.Settings.Default.ServerDataSource = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + AppPath + "\\data\\VELMERIXServer.accdb";

            PelvaVia.Globale.ReadSettings(Application.ExecutablePath, ProgramVersion.VELMERIX_ServerVersion);
            Cls_PopDownload.cString = Properties.Settings.Default.ServerDataSource;
            Cls_PopDownload.pvName = Properties.Settings.Default.ProviderName;

            Cls_DownloadMail.cString = Properties.Settings.Default.ServerDataSource;
            Cls_DownloadMail.pvName = Properties.Settings.Default.ProviderName;

            Cls_MailContainer.cString = Properties.Settings.Default.ServerDataSource;
            Cls_MailContainer.pvName = Properties.Settings.Default.ProviderName;

            PelvaVia.Classi.VELMERIXErrori.cString = Properties.Settings.Default.ServerDataSource;
            PelvaVia.Classi.VELMERIXErrori.pvName = Properties.Settings.Default.ProviderName;

            MyAppContext cMyAppContext = new MyAppContext(args);
            // Application.Run blocks until the context ends the message loop.
            Application.Run(cMyAppContext);
        }
    }
}
