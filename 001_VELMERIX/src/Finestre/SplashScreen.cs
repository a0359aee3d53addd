using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using PelvaVia;
using PelvaVia.Classi;
using PelvaVia.Classi.Parametri;
using VELMERIX.Engine;

namespace VELMERIX.Finestre
{
    /// <summary>
    /// Finestra di avvio: legge le impostazioni e avvia i servizi di VELMERIX.
    /// </summary>
    public partial class SplashScreen : Form
    {
        #region Variabili

        private MyAppContext _myApp;
        private bool _caricato = false;

        /// <summary>
        /// MyAppContext waits on this before it closes the splash and goes on.
        /// </summary>
        public bool Caricato
        {
            get { return _caricato; }
        }

        #endregion

        public SplashScreen(MyAppContext myApp)
        {
            InitializeComponent();
            _myApp = myApp;
        }

        #region METODI PUBBLICI

        /// <summary>
        /// Legge le impostazioni e avvia il backup, il motore POP3, il servizio SMTP e FENLEVEL.
        /// </summary>
        public void LoadData()
        {
            this.Show();

            try
            {
                MostraStato("Reading settings...");
                Globale.ReadSettings(Application.ExecutablePath, Program.CurrentVersion);
                VELMERIXAnswers.LeggiRisposte();

                // The backup comes before the POP3 service: the first STAT can arrive as soon as
                // the engine listens, and it reads BackupAttivo.
                if (Globale.VELMERIXBackupInstalled)
                {
                    MostraStato("Connecting to the backup...");
                    _myApp.velmerixBackupEngine = new PelvaViaBackup.FENLEVEL();
                    Globale.BackupAttivo = _myApp.velmerixBackupEngine.CheckConnection();
                }

                // Connect also starts VELMERIX_Server, the downloader.
                MostraStato("Starting VELMERIX engine...");
                _myApp.velmerixEngine = new VELMERIXMotore(_myApp);
                string errConn = _myApp.velmerixEngine.Connect(true);
                if (errConn != "")
                {
                    VELMERIXErrori.AddErrore("Start VELMERIX Engine: " + errConn, 7001);
                }

                MostraStato("Starting SMTP service...");
                // Start listens for the mail client and sends the OUTSMTP queue; a port that
                // cannot be opened is in the error log.
                _myApp.SMTPServer = new CSMSMTPServer();
                _myApp.SMTPServer.Start();

                if (Globale.AutoLaunch)
                {
                    MostraStato("Starting FENLEVEL...");
                    try
                    {
                        // The path is written with "\\" (Globale); on Windows the Replace changes
                        // nothing, elsewhere mono needs the folder separator to find FENLEVEL's
                        // assemblies.
                        Process.Start(Globale.PercorsoFENLEVEL.Replace('\\', Path.DirectorySeparatorChar));
                    }
                    catch (Exception ex)
                    {
                        VELMERIXErrori.AddErrore(ex.Message + "\nCant start FENLEVEL " + Globale.PercorsoFENLEVEL, 7002);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed start still opens the program, so the settings can be mended from it;
                // the error reaches the error log.
                VELMERIXErrori.AddErrore(ex.Message + "\nLoadData", 7000, ex.GetType().ToString());
            }

            _caricato = true;
        }

        #endregion

        #region METODI PRIVATI

        private void MostraStato(string stato)
        {
            lblStato.Text = stato;
            lblStato.Refresh();
            Application.DoEvents();
        }

        #endregion
    }
}
