using System;
using System.Windows.Forms;
using static PelvaVia.Classi.Funzioni;

namespace FENLEVEL
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // These two calls must come before any form or control is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The backup database is reached with Globale's CurrentBackupServer, CurrentBackupUser
            // and CurrentBackupPassword, read here as the other programs read them.
            PelvaVia.Globale.ReadSettings(Application.ExecutablePath, ProgramVersion.Version2);

            Forms.Login login = new Forms.Login();
            if (login.ShowDialog() == DialogResult.OK)
                Application.Run(new Forms.MainForm(login.Utente));
        }
    }
}
