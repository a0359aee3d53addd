using System;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using PelvaViaBackup.Classi;
using Rebex.Mail;

// Engine di backup: VELMERIX gli passa le e-mail scaricate, FENLEVEL le conserva.

namespace PelvaViaBackup
{
    public class FENLEVEL
    {
        #region METODI PUBBLICI

        /// <summary>
        /// True when the backup database answers; VELMERIX keeps the result in
        /// PelvaVia.Globale.BackupAttivo and skips the backup while it is false.
        /// </summary>
        public bool CheckConnection()
        {
            MSCODBC connDb = new MSCODBC();
            bool ret = false;

            try
            {
                connDb.connessione.Open();
                ret = true;
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nCheckConnection", 7010);
            }
            finally
            {
                connDb.connessione.Close();
                connDb.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Conserva la mail nel backup. False makes the caller stop the download, so the mail is
        /// not handed to the client without its copy.
        /// </summary>
        public bool AddMail(MailMessage msg)
        {
            Cls_BackupEmailLocal bkmail = new Cls_BackupEmailLocal();
            return bkmail.InsertEmail(msg) != -1;
        }

        #endregion
    }
}
