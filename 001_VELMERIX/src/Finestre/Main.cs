using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PelvaVia.Classi;
using PelvaVia.Classi.Oggetti;
using VELMERIX.Engine;

namespace VELMERIX.Finestre
{
    /// <summary>
    /// The main window: engine state, start and stop, waiting requests, settings. Closing it ends
    /// VELMERIX.
    /// </summary>
    public partial class Main : Form
    {
        #region Variabili

        private MyAppContext _myApp;

        #endregion

        // The form is built before the splash has read the settings: nothing here may touch the
        // database or Globale.
        public Main(MyAppContext myApp)
        {
            InitializeComponent();
            _myApp = myApp;
        }

        #region METODI PUBBLICI

        /// <summary>
        /// Accounts without a POP3 server cannot download: the user is sent to the settings.
        /// </summary>
        public void CheckProblems()
        {
            if (Cls_MyeMail.CheckPop3())
            {
                MessageBox.Show("One or more e-mail accounts have no POP3 server.\nPlease complete them in the settings.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                ApriParametri();
            }
        }

        #endregion

        #region Eventi

        private void Main_VisibleChanged(object sender, EventArgs e)
        {
            tmrStato.Enabled = this.Visible;
            MostraStato();
        }

        private void tmrStato_Tick(object sender, EventArgs e)
        {
            MostraStato();
        }

        private void btnStartSpam_Click(object sender, EventArgs e)
        {
            AvviaMotore(true);
        }

        private void btnStartNoSpam_Click(object sender, EventArgs e)
        {
            AvviaMotore(false);
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (_myApp.velmerixEngine == null) return;

            string errore = _myApp.velmerixEngine.Disconnect();
            if (errore != "")
            {
                MessageBox.Show(errore, "VELMERIX", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            MostraStato();
        }

        private void btnWaiting_Click(object sender, EventArgs e)
        {
            WaitingRequest frm = new WaitingRequest();
            frm.ShowDialog();
            frm.Dispose();
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            ApriParametri();
        }

        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            tmrStato.Enabled = false;
            ChiudiVELMERIX();
        }

        #endregion

        #region METODI PRIVATI

        private void MostraStato()
        {
            if (_myApp.velmerixEngine == null)
            {
                lblStato.Text = "Engine: not started";
                return;
            }

            // StatoServer is the state of the mail client's session; p3Active says whether the
            // POP3 service is listening at all.
            VELMERIXMotore motore = _myApp.velmerixEngine;
            string stato;
            if (motore.p3Active)
            {
                stato = motore.noSpamActive ? "Engine: started, spam control active" : "Engine: started, without spam control";
            }
            else
            {
                stato = "Engine: stopped";
            }
            lblStato.Text = stato + " - session: " + motore.StatoServer.ToString();
        }

        private void AvviaMotore(bool noSpam)
        {
            if (_myApp.velmerixEngine == null)
            {
                _myApp.velmerixEngine = new VELMERIXMotore(_myApp);
            }

            string errore = _myApp.velmerixEngine.Connect(noSpam);
            if (errore != "")
            {
                MessageBox.Show(errore, "VELMERIX", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            MostraStato();
        }

        private void ApriParametri()
        {
            ParametriFrm frm = new ParametriFrm();
            frm.ShowDialog();
            frm.Dispose();
        }

        /// <summary>
        /// Stops the services and writes the logs. The current state is emptied last, because
        /// VELMERIX_Server ends when it finds it empty.
        /// </summary>
        private void ChiudiVELMERIX()
        {
            try
            {
                if (_myApp.velmerixEngine != null)
                {
                    _myApp.velmerixEngine.Disconnect();
                }
                if (_myApp.SMTPServer != null)
                {
                    _myApp.SMTPServer.Stop();
                }
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nClose", 7003, ex.GetType().ToString());
            }

            Cls_CurrentState.DeleteCurrentState();

            VELMERIXStatus.WriteStatusLog();

            // WriteErroreLog empties the list, so the errors are put back for SaveToDB.
            if (VELMERIXErrori.getCount() > 0)
            {
                List<VELMERIXErrori.typeErrore> errori = new List<VELMERIXErrori.typeErrore>();
                for (int i = 0; i < VELMERIXErrori.getCount(); i++)
                    errori.Add(VELMERIXErrori.getErrore(i));
                VELMERIXErrori.WriteErroreLog();
                errori.ForEach(VELMERIXErrori.AddErrore);
                try
                {
                    VELMERIXErrori.SaveToDB();
                }
                catch (Exception)
                {
                    // The errors are already in the log file.
                }
            }

            // Left to its finalizer, the tray icon is removed after the display has gone and the
            // program ends with an exception.
            if (_myApp.trayIcon != null)
            {
                _myApp.trayIcon.Visible = false;
                _myApp.trayIcon.Dispose();
            }
        }

        #endregion
    }
}
