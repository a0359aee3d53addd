/*
 * Runs a local POP3 server that a mail client logs into, checking each login against the mailbox's
 * own POP3 server and serving mail from a local container store. Connect creates the server on
 * first use, records the SPAM or NO-SPAM mode in the current-state record and starts the separate
 * VELMERIX_Server.exe process. Disconnect disposes the server, so the next Connect builds a new
 * one. The list handler adds generated notices, mail restored from the backup and the download
 * records to the container, may back mail up, and then lists every container head. Retrieve and
 * delete find a message by its number through those download records, and the certificate helpers
 * save attachments to TEMP and compare certificate files byte by byte.
 */
#region Using directives

using System;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Diagnostics;
using PelvaVia.Classi;
using PelvaVia.Classi.Oggetti;

using Mail = Rebex.Mail;
using Mime = Rebex.Mime;
using Net = Rebex.Net;
using Rebex.Mime.Headers;

#endregion

// Engine di VELMERIX.

namespace VELMERIX.Engine
{
	/// <summary>
	/// Holds one POP3 server and the state its event handlers share: the current protocol phase,
	/// the spam mode chosen at Connect and the handle of the started server process.
	/// </summary>
	public class VELMERIXMotore {
        private const long k_maxTimeout = 800000;
        private const int daysafterexpire = 15;

        /// <summary>
        /// Application context; the only part of it this class uses is its backup engine, in
        /// BackupEmail and RetrieveBackupEmail.
        /// </summary>
        private MyAppContext _myApp;

        /// <summary>
        /// Mail counters keyed by today's date as an OLE Automation day number. A new object
        /// replaces it at every session end, so counts from one session do not carry into the next.
        /// </summary>
        public Cls_EmailStats VELMERIXStats = new Cls_EmailStats(DateTime.Now.Date.ToOADate());

        #region "tipi"

        /// <summary>
        /// Protocol phase the handlers write to _StatoServer and StatoServer exposes read-only.
        /// This class assigns CONNECTED, DISCONNECTING, DISCONNECTED, DELETING_MESSAGE,
        /// RETRIEVING_INFO and VERIFYING.
        /// </summary>
        public enum StatoP3Server {
            CONNECTING,
            CONNECTED,
            DISCONNECTING,
            DISCONNECTED,
            READING_MESSAGE,
            DELETING_MESSAGE,
            RETRIEVING_INFO,
            VERIFYING
        }
        /// <summary>
        /// Kind of a file-backed message waiting to go into the container: the generated notices
        /// use REPORT, and mail restored from the backup uses BACKUP.
        /// </summary>
        public enum TipoMessaggioScaricato {
            SPAM,
            NORMAL,
            REPORT,
            WAIT,
            BACKUP
        }
        public enum TipoMessaggioTecnico {
            isUnspecified,       // inspecified
            isPostmaster,        // The e-mail came from server administrator
            isBlocked,           // certified manually blocked
            isPendingBlock,      // certified blocked until answer
            isPending,           // pending
            isPendingRequest,    // e-mail Certification Request
            isCertified,         // certified
            isException,         // e-mail dont need certification
            isCertifiedSite,     // sender from site certified
            isVELMERIXService,        // velmerix service via e-mail, returns mail to sender
            isInWaiting,         // mail In Waiting"
            isAuthorization      // e-mail from certified site with authorization request
        }

        /// <summary>
        /// Describes a message saved to an .eml file and waiting for AddMailToContainer to load it.
        /// An empty id means nothing was built, and the list handler checks id before loading any
        /// of the three generated notices. Generated and restored messages set originalAMsgNo to
        /// -1.
        /// </summary>
        public struct MessaggioScaricato {
            public string nomefile;
            public TipoMessaggioScaricato tipo;
            public long oSize;
            public int originalAMsgNo;
            public string id;
        }

        #endregion

        /// <summary>
        /// Starts as DISCONNECTED and is overwritten by the handlers as a session moves through
        /// verification, listing, deletion and end.
        /// </summary>
        private StatoP3Server _StatoServer = StatoP3Server.DISCONNECTED;

        /// <summary>
        /// Null until the first Connect and again after Disconnect; every use outside Connect and
        /// CreaPop3Server checks for null first.
        /// </summary>
        private Net.POP3.Server.POP3_Server _p3server;
        /// <summary>
        /// Handle of the external process started by AttivaVELMERIXServer, kept so that a later
        /// start can tell whether that process still runs.
        /// </summary>
        private Process _velmerixServer;
        /// <summary>
        /// Spam mode set by the last Connect. AttivaVELMERIXServer reads it to write the
        /// current-state record, so Connect must set it before the server is created.
        /// </summary>
        private bool _noSpamActive;

        #region "proprieta'"

        public StatoP3Server StatoServer {
            get  {return _StatoServer;}
        }
        public bool noSpamActive {
            get {return _noSpamActive;}
        }

        /// <summary>
        /// False both when no server exists (before the first Connect or after Disconnect) and when
        /// a server exists but is not enabled.
        /// </summary>
        public bool p3Active
        {
            get {
                if (_p3server == null) return false;
                return _p3server.Enabled;
            }
        }

        #endregion

        /// <summary>
        /// Only stores the context; the POP3 server is created lazily by the first Connect.
        /// </summary>
        public VELMERIXMotore(MyAppContext myApp) {
            _myApp = myApp;
        }

        // creazione degli oggetti

        private void CreaPop3Server() 
        {
            // generazione del server
            _p3server = new Net.POP3.Server.POP3_Server();
            // AuthUser validates a login, the message-list event builds the listing, GetMessage
            // and DeleteMessage act on one message by its number, and SessionEnd resets the
            // session state.
            _p3server.AuthUser += new Net.POP3.Server.AuthUserEventHandler(p3server_OnCheckUser);
            _p3server.DeleteMessage += new Net.POP3.Server.DeleteMessageHandler(p3server_OnDelete);
            _p3server.GetMessage += new Net.POP3.Server.GetMessageHandler(p3server_OnRetrieve);
            _p3server.GetMessgesList += new Net.POP3.Server.GetMessagesInfoHandler(p3server_OnStat);
            _p3server.SessionEnd += new EventHandler(p3server_SessionEnd);

            // Runs after the handlers are attached, so the spam mode is recorded and the external
            // process is started once for each server that is created.
            AttivaVELMERIXServer();
        }

        /// <summary>
        /// Finalizer: releases the POP3 server if one remains and removes the current-state record.
        /// </summary>
        ~VELMERIXMotore()
        {
            if (_p3server != null) _p3server.Dispose();
			DisattivaVELMERIXServer();
        }

		/// <summary>
		/// Only clears the current-state record; the external process is not stopped here.
		/// </summary>
		private void DisattivaVELMERIXServer()
		{
			Cls_CurrentState.DeleteCurrentState();
		}

        /// <summary>
        /// Replaces the current-state record: the old one is deleted first, and then a record
        /// holding "NO-SPAM" or "SPAM", taken from _noSpamActive, is inserted.
        /// </summary>
        private void AttivaVELMERIXServer() 
        {
            Cls_CurrentState.DeleteCurrentState();
            Cls_CurrentState state = new Cls_CurrentState();
            if (_noSpamActive) {
                state.currstate = "NO-SPAM";
            } else {
                state.currstate = "SPAM";
            }

            state.InsertCurrentState();

            // The separate server process is started when the POP3 server is created, unless the
            // one started before still runs: a second would download the same mailboxes beside it.
            // Path.Combine, not "\\": mono takes the folder of "dir\\X.exe" as dir's parent, and the
            // server then finds none of its assemblies.
            if (_velmerixServer == null || _velmerixServer.HasExited)
                _velmerixServer = Process.Start(Path.Combine(PelvaVia.Globale.PercorsoVELMERIX, "VELMERIX_Server.exe"));
        }

        /// <summary>
        /// POP3 STAT event
        /// </summary>
        private void p3server_OnStat(object sender, Net.POP3.Server.GetMessagesInfo_EventArgs e) 
        {
            // Any failure is rethrown with ", OnStat" appended to its message, so the error text
            // shows which request failed.
            try {
                Pop3_OnStat(ref e);
            } catch (Exception ex) {
                throw new Exception(ex.Message + ", OnStat", ex.InnerException);
            }
        }

        private void p3server_OnRetrieve(object sender, Net.POP3.Server.GetMessage_EventArgs e) 
        {
            try {
                StringBuilder message;
                message = Pop3_GetMessage(e);
                // An empty message leaves MessageData unset. Otherwise the text is turned back
                // into bytes with ISO-8859-1, which undoes the decoding in Pop3_GetMessage byte
                // for byte.
                if (message.Length > 0) {
                    e.MessageData = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(message.ToString());
                }
            } catch (Exception ex) {
                throw ex;
            }
        }

        private void p3server_SessionEnd(object sender, EventArgs e) 
        {
            try {
                // The sender is the ending session, which supplies the user name for the status
                // lines.
                Net.POP3.Server.POP3_Session session = (Net.POP3.Server.POP3_Session)sender;
                VELMERIXStatus.AddStatus("Disconnecting. " + session.UserName, VELMERIXStatus.TypeTipoRiga.FLAG_NAME);
                // Both states are set one after the other, so once this handler has run
                // StatoServer reads DISCONNECTED.
                _StatoServer = StatoP3Server.DISCONNECTING;
                _StatoServer=StatoP3Server.DISCONNECTED;
                VELMERIXStatus.AddStatus("Disconnected. " + session.UserName, VELMERIXStatus.TypeTipoRiga.FLAG_NAME);
                // Fresh counters for today's date. A failure anywhere in this handler is swallowed
                // and skips the steps after it.
                VELMERIXStats = new Cls_EmailStats(DateTime.Now.Date.ToOADate());
            } catch (Exception) {
            }
        }

        private void p3server_OnDelete(object sender, Net.POP3.Server.DeleteMessage_EventArgs e) 
        {
            try {
                int i;
                // MessageNr is the number the client sees in the listing; the download records map
                // it to a container entry, as in Pop3_GetMessage.
                i = e.Message.MessageNr;

                VELMERIXStatus.AddStatus("Deleting message (" + i.ToString() + ")", VELMERIXStatus.TypeTipoRiga.ELIMINA);
                _StatoServer = StatoP3Server.DELETING_MESSAGE;
                Cls_MyeMail myem = new Cls_MyeMail();
                myem.getEmail(e.UserName);

                int originalAMsgNo;
                Cls_DownloadMail dwnmail = new Cls_DownloadMail();
                Cls_MailContainer mail = new Cls_MailContainer();

                // The static lookup returns the container entry for this number and gives out the
                // original message number, which the instance lookup below uses to reach the
                // download record itself.
                mail = Cls_DownloadMail.SelectDownloadMail(e.Message.MessageNr, myem.pop3server, e.UserName, out originalAMsgNo);
                // The container entry is removed first and the download record second; if the
                // first delete throws, the download record stays.
                mail.DeleteMailContainer();

                dwnmail.SelectDownloadMail(originalAMsgNo);
                dwnmail.DeleteDownloadMail();
            } catch (Exception ex) {
                throw ex;
            }
        }

        private void p3server_OnCheckUser(object sender, Net.POP3.Server.AuthUser_EventArgs e) 
        {
            try {
                // Validated becomes the result of checking the credentials against the mailbox's
                // real POP3 server. On any exception the login is refused, and the exception is
                // still rethrown to the server.
                e.Validated = Pop3_CheckUser(e.UserName, e.PasswData);
            } catch (Exception ex) {
                e.Validated = false;
                throw ex;
            }
        }

        /// <summary>
        /// Si connette al pop3 server specificato e avvia il processo
        /// per elaborare le mail.
        /// Se noSpam == false il controllo del mittente e' sospeso.
        /// </summary>
        /// <returns></returns>
        public string Connect(bool noSpam) 
        {
            if (noSpam) {
                VELMERIXStatus.AddStatus("Start VELMERIX Engine - No Spam Active! -.", VELMERIXStatus.TypeTipoRiga.IMPORTANTE);
            } else {
                VELMERIXStatus.AddStatus("Start VELMERIX Engine - Without Spam Control -.", VELMERIXStatus.TypeTipoRiga.IMPORTANTE);
            }

            // Set before CreaPop3Server, because AttivaVELMERIXServer writes the state record from
            // this field.
            _noSpamActive = noSpam;
            string errConn = "";

            try {
                // Only the first Connect, or the first one after Disconnect, creates the server;
                // that is also when the external process starts and the state record is replaced.
                if (_p3server == null) {
                    CreaPop3Server();
                }

                // Updated on every Connect as well, because when the server already exists
                // CreaPop3Server is skipped and the record would keep the previous mode.
                Cls_CurrentState curstate = new Cls_CurrentState();
                if (noSpam) {
                    curstate.currstate = "NO-SPAM";
                } else {
                    curstate.currstate = "SPAM";
                }
                curstate.UpdateCurrentState();

                // The port is read from the global setting only when the server is enabled, so a
                // Connect on a running server keeps the port it already has.
                if (_p3server.Enabled == false) {
                    _p3server.Port = PelvaVia.Globale.Pop3Srv;
                    _p3server.Enabled = true;
                }
            } catch (Exception e) {
                // Errors are returned as text instead of thrown; an empty string means success.
                errConn = e.Message;
            }

            return errConn;
        }

        /// <summary>
        /// Si disconnette dal pop3 server.
        /// </summary>
        /// <returns></returns>
        public string Disconnect() 
        {
            VELMERIXStatus.AddStatus("Stop VELMERIX Engine.", VELMERIXStatus.TypeTipoRiga.OK);
            string errDisconn = "";

            try {
                // A server that exists but is disabled is neither disposed nor cleared, and the
                // next Connect enables it again.
                if (_p3server != null && _p3server.Enabled == true) {
                    _p3server.Enabled = false;
                    _p3server.Dispose();
                    // A disposed server cannot be enabled again: the next Connect creates a new one.
                    _p3server = null;
                }
            } catch (Exception e) {
                // As with Connect, an empty result means success.
                errDisconn = e.Message;
            }

            return errDisconn;
        }

        /// <summary>
        /// Elabora il Pop3 STAT, pertanto sullo stesso oggetto 
        /// effettua lo scarico delle mail e la crezione dei messaggi personalizzati.
        /// Al termine dello stat gli oggetti si disconnetteranno.
        /// </summary>
        private void Pop3_OnStat(ref Net.POP3.Server.GetMessagesInfo_EventArgs e) 
        {
            // Message count and byte total from the download records; they are used only in the
            // status line.
            int DOWNLOAD_MESS, DOWNLOADED_B;
            Cls_MyeMail myem = new Cls_MyeMail();
            // Looked up by the mailbox named in the request, whereas the retrieve and delete
            // handlers look up by user name.
            myem.getEmail(e.Mailbox);

            VELMERIXMotore.MessaggioScaricato rptMess;
            VELMERIXMotore.MessaggioScaricato unsentMess;

            // An unknown or unregistered mailbox gets only a warning mail. The report, unsent-mail
            // and backup steps run only for configured mailboxes.
            if (myem.pop3server == "" || myem.registered == false)
            {
                rptMess = NoPop3ServerMessage(e.Mailbox);
                if (rptMess.id != "") AddMailToContainer(rptMess, myem.pop3server, e.UserName, true);
            }
            else
            {
                List<string> SentMessIDs = new List<string>();

                _StatoServer = StatoP3Server.RETRIEVING_INFO;
                // viene richiesto l'invio del rapporto
                rptMess = ReportMessage(e.Mailbox, myem.pop3server);
                if (rptMess.id != "")
                {
                    AddMailToContainer(rptMess, myem.pop3server, e.UserName, true);
                }

                // Gathers the mailbox's unsent mail into one notice with the mails attached; the
                // id is empty when there is none.
                unsentMess = UnsentMessage(e.Mailbox, myem.pop3server);
                if (unsentMess.id != "")
                {
                    AddMailToContainer(unsentMess, myem.pop3server, e.UserName, true);
                } 

                // Restored mail is added to the container before the listing is built, so it
                // appears in this same session.
                if (PelvaVia.Globale.VELMERIXBackupInstalled) this.RetrieveBackupEmail(myem.pop3server, e);
            } //!if

            // viene creato
            Cls_DownloadMail.InsertDownloadMailFromPop(myem.pop3server, e.UserName);
            // Download records for this server and user are inserted just before this call; the
            // counts read here go only into the status line.
            Cls_DownloadMail.ParamsDownloadMail(myem.pop3server, e.UserName, out DOWNLOAD_MESS, out DOWNLOADED_B);

            // Backup runs on the container before the listing. A refused backup throws, which
            // makes the whole list request fail through p3server_OnStat.
            if (PelvaVia.Globale.BackupAttivo == true) BackupEmail(myem.pop3server, e.UserName, myem);

            // Every container head for this server and user is listed, generated notices included;
            // each row gives the message id and the byte size the client sees.
            DataTable MailContainers = Cls_MailContainer.SelectAllHead(myem.pop3server, e.UserName);

            // passa all'oggetto le mail del container
            foreach (DataRow DW in MailContainers.Rows)
            {
                // FileLength is parsed as an int, so a value that is not numeric or is too large
                // for an int throws and aborts the listing.
                e.Messages.AddMessage(DW["PopMessageID"].ToString(), int.Parse(DW["FileLength"].ToString()));
            }

            // The byte total is shown with digit grouping; for example, 1234567 appears as
            // 1,234,567 in a culture that uses commas.
            VELMERIXStatus.AddStatus("Status: " + DOWNLOAD_MESS.ToString() + " message(s). " + DOWNLOADED_B.ToString("##,##0") + " Byte(s).", VELMERIXStatus.TypeTipoRiga.INFO);
        }


        /// <summary>
        /// Backuppa la mail.
        /// </summary>
        private void BackupEmail(string popsrv, string uid, Cls_MyeMail myem) 
        {
            // Walks every container entry for the server and user, not only new ones; the two
            // flags decide which entries are sent to the backup.
            DataTable AllMail = Cls_MailContainer.SelectAll(popsrv, uid);
foreach (DataRow DR in AllMail.Rows)
{
 Cls_MailContainer _mail = new Cls_MailContainer(DR);

// isBackup marks a mail still to be backed up: it is cleared once the mail is in the backup.
if (_mail.nobackup == false && _mail.isbackup)
{
 // CheckBackup decides for each mail and account whether it goes to the backup. A mail it rejects
 // keeps isbackup set and is checked again at the next listing.
 if (Funzioni.CheckBackup(myem, _mail.emaildata) == true)
 {
  // A refused add throws and stops the loop. This entry and the entries not yet reached keep their
  // flag and are tried again at the next listing.
  if (!_myApp.velmerixBackupEngine.AddMail(_mail.emaildata))
  {
   throw new Exception("Can't backup received e-mail");
  }
  // The flag is cleared and saved only after the backup has accepted the mail, so a failure in
  // between leads to a repeated add, not a lost one.
  _mail.isbackup = false;
  _mail.UpdateMailContainer();
 }
}
}
        }

        /// <summary>
        /// Aggiunge la descrizione della mail scaricata al Container
        /// </summary>
        private void AddMailToContainer(VELMERIXMotore.MessaggioScaricato rptMess, string popsrv, string usname, bool nobkp) 
        {
            // Copies a message from its .eml file into a new container entry. isbackup false keeps
            // BackupEmail from sending it, and every caller in this class passes nobkp as true.
            Cls_MailContainer Mail = new Cls_MailContainer();
            Mail.emaildata = new Rebex.Mail.MailMessage();
            Mail.emaildata.Load(rptMess.nomefile);
            Mail.isbackup = false;
            Mail.isread = false;
            Mail.popmessageid = rptMess.id;
            Mail.popserver = popsrv;
            Mail.userid = usname;
            Mail.nobackup = nobkp;
            // The insert comes before the file is deleted, so a failed load or insert leaves the
            // .eml file in TEMP.
            Mail.InsertMailContainer();

            // elimino il file
            File.Delete(rptMess.nomefile);
        }


        /// <summary>
        /// Recupera le mail disponibili dal backup e le aggiunge al container.
        /// </summary>
        private void RetrieveBackupEmail(string popsrv, Net.POP3.Server.GetMessagesInfo_EventArgs e) 
        {
            try {
                // Checked here as well as by the caller: the method does nothing unless the backup
                // is active and its server answers.
                if (PelvaVia.Globale.BackupAttivo == false) return;

                // provo a controllare se il server e' disponibile
                if (!_myApp.velmerixBackupEngine.CheckConnection()) return;

                // Conta il numero di email disponibili nel backup
                if (PelvaViaBackup.Classi.Cls_Retrieve.GetCountRetrieveMail(e.Mailbox) != 0) {
                    // chiamata per recuperare le email.
                    DataTable rMail = PelvaViaBackup.Classi.Cls_Retrieve.GetRetrieveMails(e.Mailbox);

                    // Each row is one mail held in the backup for this mailbox. It is written to a
                    // temp .eml file, loaded into the container, and only then deleted from the
                    // backup, so a failed add leaves that mail in the backup.
                    foreach (DataRow DR in rMail.Rows) 
                    {
                        // A new GUID per mail gives both a unique temp file name and a unique
                        // listing id, for example file bkp_GUID.eml and id <bkp_GUID>.
                        Guid bkpId = Guid.NewGuid();
                        String tempMailPath;
                        MessaggioScaricato MessaggioBackup = new MessaggioScaricato();

                        // dati dal dataset
                        PelvaViaBackup.Classi.Cls_Retrieve Retrieve = new PelvaViaBackup.Classi.Cls_Retrieve(DR);
                        tempMailPath = PelvaVia.Globale.PercorsoVELMERIX + "\\TEMP\\bkp_" + bkpId.ToString() + ".eml";
                        Mail.MailMessage mailBackup = new Mail.MailMessage();
                        mailBackup = Retrieve.RetrieveMail();
                        mailBackup.Save(tempMailPath);
                        // popolo il record
                        MessaggioBackup.id = "<bkp_" + bkpId.ToString() + ">";
                        MessaggioBackup.nomefile = tempMailPath;
                        MessaggioBackup.originalAMsgNo = -1;
                        MessaggioBackup.oSize = PelvaVia.Classi.Funzioni.FileLength(tempMailPath);
                        MessaggioBackup.tipo = TipoMessaggioScaricato.BACKUP;

                        // aggiungo il messaggio al container.
                        this.AddMailToContainer(MessaggioBackup, popsrv, e.UserName, true);

                        // cancellazione della email.
                        Retrieve.DeleteMessage();
                    } // for
                }
                
            } catch (Exception ex) {
                // Any failure is logged with code 7015 and swallowed, so the list request
                // continues without the rest of the restored mail. Mails handled before the
                // failure stay in the container and are gone from the backup.
                PelvaVia.Classi.VELMERIXErrori.AddErrore(ex.Message + "\nCant retrieve backup e-mail.", 7015);
            }
        }


        /// <summary>
        /// Implementazione del pop3 GetMessage.
        /// questa funzione recupera la mail e la ritorna.
        /// </summary>
        private StringBuilder Pop3_GetMessage(Net.POP3.Server.GetMessage_EventArgs e)  {

            byte[] RIsposta;
            Cls_MailContainer Mail;
            int DownMessageNr;
            int OriginalAMsgNo;
            StringBuilder Contenuto = new StringBuilder();
            MemoryStream MessaggioEmail = new MemoryStream();

            // The number from the client's request, which the download records map to a container
            // entry, as in the delete handler.
            DownMessageNr = e.Message.MessageNr;

            Cls_MyeMail myem = new Cls_MyeMail();
            myem.getEmail(e.UserName);

            Mail = Cls_DownloadMail.SelectDownloadMail(DownMessageNr, myem.pop3server, e.UserName, out OriginalAMsgNo);
            // The whole message is serialized into memory.
            Mail.emaildata.Save(MessaggioEmail);
            // ToArray, not GetBuffer: the buffer's unused capacity reached the client as trailing zero bytes.
            RIsposta = MessaggioEmail.ToArray();

            string Msg;
            // ISO-8859-1 maps each byte to one character and back, so 8-bit content reaches the
            // client unchanged.
            System.Text.Encoding EncodeLatin1 = System.Text.Encoding.GetEncoding("iso-8859-1");
            // For example, byte 0xE9 becomes character U+00E9 here and turns back into 0xE9 in
            // p3server_OnRetrieve.
            Msg = EncodeLatin1.GetString(RIsposta);
            // Each "=\r\n.\r\n" (a soft line break followed by a line holding only a dot) is
            // rewritten as "=.\r\n": the text up to and including "=" is kept, and it resumes at
            // the dot. For example, "ab=\r\n.\r\ncd" becomes "ab=.\r\ncd", so the dot no longer
            // stands alone on a line, the form POP3 uses to end a multi-line reply. Each pass
            // shortens the text by two characters, and the rewritten spot no longer matches, so
            // the loop ends.
            while (Msg.IndexOf("=\r\n.\r\n") != -1) {
                int Indx = Msg.IndexOf("=\r\n.\r\n");
                Msg = Msg.Substring(0, Indx + 1) + Msg.Substring(Indx + 3);
            }

            Contenuto.Append(Msg);

            // The stream is closed once the text is built; the returned builder holds the content.
            MessaggioEmail.Close();
            MessaggioEmail.Dispose();

            return Contenuto;
        }

        /// <summary>
        /// Recupera l'informazione sul file sull'utente idmail.
        /// Se autenticato == false la password e' incorretta.
        /// </summary>
        private bool Pop3_CheckUser(string nomeutente, string password) {

            int p3ServerPort;
            string p3ServerName;
            string Ritorno;
            bool autenticato;
            VELMERIXClient p3ServerConnection = new VELMERIXClient();

            // Starts as true. Only an exception or a non-empty reply from the upstream server
            // turns it false, so a mailbox with no POP3 server configured is accepted with any
            // password.
            autenticato = true;

            VELMERIXStatus.AddStatus("Connected.. " + nomeutente, VELMERIXStatus.TypeTipoRiga.CONNESSO);
            VELMERIXStatus.AddStatus("Verifing username / password... " + nomeutente, VELMERIXStatus.TypeTipoRiga.INFO);
            _StatoServer = StatoP3Server.VERIFYING;


            Ritorno = "";


            try {
                // dati mail x connettermi
                Cls_MyeMail myem = new Cls_MyeMail();
                // An unknown user name gets a new mailbox record on the spot, and the check
                // continues with that record.
                if (myem.getEmail(nomeutente) == false) 
                {
                    myem = Cls_MyeMail.CreateNewEmail(nomeutente);
                }
                
                p3ServerName = myem.pop3server;
                // From here on, the stored user name replaces the one the client typed, both for
                // the upstream login and for the status lines.
                nomeutente = myem.username;
                p3ServerPort = myem.port;

                // There is no server to check against: the login is accepted and no password is
                // stored.
                if (myem.pop3server == "") // nessun pop3 server!
                {
                    _StatoServer = StatoP3Server.CONNECTED;

                    VELMERIXStatus.AddStatus("Verifing username / password... NO POP3 FOUND. " + nomeutente, VELMERIXStatus.TypeTipoRiga.INFO);
                }
                else
                {
                    // An empty reply means the upstream server accepted the user name and
                    // password. Any other text is an error message and makes the result false
                    // below.
                    Ritorno = p3ServerConnection.Connect(nomeutente, password, p3ServerName, p3ServerPort, myem.useSSL);
                    // Processes pending Windows Forms messages before the connection state is
                    // read.
                    System.Windows.Forms.Application.DoEvents();

                    // The upstream connection is disconnected only if it is still in the Sending
                    // state, and it is disposed in every case on this path.
                    if (p3ServerConnection.State() == Rebex.Net.Pop3State.Sending) 
                    {
                        p3ServerConnection.Disconnect();
                    }
                    p3ServerConnection.Dispose();

                    // A refused password is neither reported OK nor stored.
                    if (Ritorno == "")
                    {
                        _StatoServer = StatoP3Server.CONNECTED;
                        VELMERIXStatus.AddStatus("Verifing username / password... OK " + nomeutente, VELMERIXStatus.TypeTipoRiga.INFO);

                        // passwdStore
                        Cls_PopDownload pop = new Cls_PopDownload();
                        // Stores the password the upstream server has just accepted, together with
                        // the mailbox's server, user and recipient, as a download record with no
                        // error.
                        pop.myemail_id = myem.myEmail_id;
                        pop.popserver = myem.pop3server;
                        pop.password = password;
                        pop.recipient = myem.recipient;
                        pop.userid = myem.username;
                        pop.errormessage = "";
                        pop.InsertPopDownload();
                    }
                }

            } catch (ThreadAbortException) {
                // When the thread is aborted, the upstream connection is closed if it is still
                // sending, and the login is refused.
                if (p3ServerConnection.State() == Rebex.Net.Pop3State.Sending) {
                    p3ServerConnection.Disconnect();
                }
                autenticato = false;
            } catch (Exception e) {
                // Other failures are logged with code 9 and refuse the login. Ritorno is reset, so
                // the refusal comes from autenticato alone.
                VELMERIXErrori.AddErrore(e.Message + e.GetType().ToString(), 9);
                Ritorno = "";
                autenticato = false;
            }

            // gestire l'eccezione dell'autentificazione
            if (Ritorno != "") {
                // Any error text from the upstream login refuses it, even though no exception was
                // thrown.
                autenticato = false;
            }

            return autenticato;
        }

        /// <summary>
        /// Rimuove il certificato dalla mail e lo restituisce.
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        private bool RecuperaCertificato(Mail.MailMessage msg) {
            
            // Pulls every attachment with the configured certificate extension out of msg. Only
            // when exactly one is found is it recorded as a received certificate, with its sender
            // recorded as certified. With zero or several matches the result is false, but the
            // matching attachments are still removed from msg and stay as files in TEMP.
            List<string> fList = new List<string>();
            bool RIsp = false;

            this.EstraiAttachment(ref msg, ref fList, "*."+VELMERIX.Properties.Settings.Default.CertificateExtension);
            if (fList.Count == 1) 
            {
                int Ritorno;
                Cls_Certificate cert = new Cls_Certificate();
                // New ids come from named counters, one for certificates and one for certified
                // senders.
                cert.certificate_id = Funzioni.Contatore("Rec_Certificate");
                cert.description = "Received certificate";
                // The certificate date is the creation time of the extracted temp file, as an OLE
                // Automation date.
                cert.filedata = System.IO.File.GetCreationTime(fList[0]).ToOADate();
                cert.filename = System.IO.Path.GetFileName(fList[0]);
                cert.insertdate = DateTime.Now.ToOADate();
                Ritorno = cert.InsertCertificato_Rec();

                // The sender is recorded only if the certificate insert did not return -1. It is
                // taken from the first From address, split into user, host and full address, and
                // is stored with expiredate 0.
                if (Ritorno != -1) 
                {
                    Cls_CertifiedSender mittattend = new Cls_CertifiedSender();
                    mittattend.insertdate = DateTime.Now.ToOADate();
                    mittattend.active = true;
                    mittattend.address = msg.From[0].User;
                    mittattend.certificate_id = cert.certificate_id;
                    mittattend.certifiedsender_id = Funzioni.Contatore("Rec_CertifiedSenders");
                    mittattend.domain = msg.From[0].Host;
                    mittattend.extendedaddress = msg.From[0].Address;
                    mittattend.expiredate = 0;
                    Ritorno = mittattend.InsertMittenteAttendibile_Rec();
                }

                // The old copy is deleted first because File.Copy without overwrite throws when
                // the target exists, while File.Delete does not throw for a missing file.
                File.Delete(PelvaVia.Globale.PercorsoVELMERIX + "\\Rec_Certificate\\" + cert.filename);
                File.Copy(fList[0], PelvaVia.Globale.PercorsoVELMERIX + "\\Rec_Certificate\\" + cert.filename);

                // True unless the last insert returned -1, so either a failed certificate insert
                // or a failed sender insert gives false; the file is copied in both cases.
                RIsp = true;

                if (Ritorno == -1) {
                    RIsp = false;
                }
            }

            return RIsp;
        }

        private void DeleteFiles(List<string> fList) {
            // Deletes each listed path in order; a delete that throws leaves the later files in
            // place.
            for (int Indx = 0; Indx < fList.Count; Indx++) {
                File.Delete(fList[Indx]);
            }
        }


        /// <summary>
        /// Confronta il certificato registrato con quelli allegati alla mail.
        /// </summary>
        /// <param name="certif_id"></param>
        /// <returns></returns>
        private bool ConfrontaCertificati(int certif_id, ref Mail.MailMessage msg) 
        {
            string filename;
            Byte[] byte_reg;
            Byte[] byte_file;

            List<string> fList;

            bool RIsp;

            Cls_Certificate cert = new Cls_Certificate();

            fList = new List<string>();

            cert.GetCertificato(certif_id);

            // An id of -1 after the lookup means no certificate with this id exists.
            if (cert.certificate_id == -1) return false;

            // The attachment must carry exactly the registered file name plus the certificate
            // extension, compared without case and without surrounding spaces.
            filename = cert.filename + "."+VELMERIX.Properties.Settings.Default.CertificateExtension;

            // Matching attachments are saved to TEMP and removed from msg, and the caller sees
            // that removal through ref.
            this.EstraiAttachment(ref msg, ref fList, filename);

            // Placeholders only: LeggiFile replaces each array with the bytes of a file.
            byte_reg = new Byte[1];
            byte_file = new Byte[1];
            // The registered copy is read from the CERTIFICATE folder; if that file is missing,
            // the read throws out of this method.
            LeggiFile(PelvaVia.Globale.PercorsoVELMERIX + "\\CERTIFICATE\\" + filename, ref byte_reg);

            RIsp = false;
            // Stops at the first attachment that passes isCertificato and equals the registered
            // file byte for byte.
            for (int i = 0; i < fList.Count && RIsp == false; i++) 
            {

            string nomefile = fList[i];

                // verifica il necessario
                if (PelvaVia.Classi.Funzioni.isCertificato(nomefile, System.IO.Path.GetFileName(nomefile)))
                {
                    LeggiFile(nomefile, ref byte_file);

                    RIsp = this.ConfrontaFile(byte_reg, byte_file);
                }
            }

            return RIsp;
        }

        /// <summary>
        /// Confronta i file Quindi stabilisce se il file rappresenta o meno il certificato.
        /// </summary>
        /// <param name="file1"></param>
        /// <param name="file2"></param>
        /// <returns></returns>
        private bool ConfrontaFile(byte[] file1, byte[] file2) {

            // Arrays of different length differ at once: for {1,2} against {1,2,3} the upper
            // bounds are 1 and 2, so the result is false. Two empty arrays both have upper bound
            // -1, skip the loop and count as equal.
            if (file1.GetUpperBound(0) != file2.GetUpperBound(0)) {
                return false;
            }

            // The index runs to the upper bound inclusive, and the first differing byte returns
            // false.
            for (long i = 0; i <= file1.GetUpperBound(0); i++) {
                if (file1[i] != file2[i]) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Da un file ritorna il byte_array.
        /// </summary>
        /// <param name="nFile"></param>
        /// <param name="file1"></param>
        private void LeggiFile(string nFile, ref byte[] file1) {
            // Reads the whole file into a new array and replaces the caller's array through ref.
            file1 = File.ReadAllBytes(nFile);
        }


        private void EstraiAttachment(ref Rebex.Mail.MailMessage msg, ref List<string> fList) {

            string tempPath;

            tempPath = PelvaVia.Globale.PercorsoVELMERIX + "\\TEMP";
            // The caller's list is replaced, not appended to. Every attachment is saved to TEMP
            // and listed, and unlike the overload that takes a name, none is removed from msg.
            fList = new List<string>();

            foreach (Mail.Attachment ai in msg.Attachments) {
                // PercorsoAllegato throws on a name that would land outside TEMP, which ends the
                // loop with the earlier files already saved.
                string percorso = PercorsoAllegato(tempPath, ai.FileName);
                ai.Save(percorso);
                fList.Add(percorso);
            }

        }

        /// <summary>
        /// Restituisce il percorso del file dell'allegato all'interno della cartella indicata.
        /// </summary>
        private static string PercorsoAllegato(string tempPath, string nomeAllegato)
        {
            // Only the last part of the attachment name is kept; for example, a/b/c.txt gives
            // c.txt.
            string nome = Path.GetFileName(nomeAllegato);
            // The trailing separator makes the prefix test match only whole folder names. With
            // "C:\VELMERIX\TEMP\" as the base, "C:\VELMERIX\TEMP2\x" is rejected, which a bare "C:\VELMERIX\TEMP"
            // prefix would let through.
            string cartella = Path.GetFullPath(tempPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Rejects an empty name, such as one ending in a separator, and any name that resolves
            // outside the folder. For example, ".." survives GetFileName but points to the parent
            // folder, so the prefix test fails and an IOException is thrown.
            if (String.IsNullOrEmpty(nome) || !Path.GetFullPath(Path.Combine(cartella, nome)).StartsWith(cartella, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Invalid attachment file name: " + nomeAllegato);
            }
            // The returned path is built from tempPath as given, not from the normalized folder.
            return tempPath + "\\" + nome;
        }

        private void EstraiAttachment(ref Rebex.Mail.MailMessage msg, ref List<string> fList, string nomefile) {

            string tempPath;
           
            // Indices of the matched attachments in ascending order; they are removed from msg
            // after the scan.
            List<int> delList = new List<int>();

            try
            {
                tempPath = PelvaVia.Globale.PercorsoVELMERIX + "\\TEMP";
                fList = new List<string>();

                for (int i = 0; i < msg.Attachments.Count; i++)
                {
                    Mail.Attachment ai = msg.Attachments[i];
                    // A name whose part before the extension is "*" matches by extension, so with
                    // "*.xyz" an attachment named "a.XYZ" is taken. Any other name must match the
                    // whole file name; both sides are compared upper-cased and trimmed.
                    if (Path.GetFileNameWithoutExtension(nomefile) == "*")
                    {
                        if (Path.GetExtension(ai.FileName.ToUpper().Trim()) == Path.GetExtension(nomefile.ToUpper().Trim()))
                        {
                            string percorso = PercorsoAllegato(tempPath, ai.FileName);
                            ai.Save(percorso);
                            fList.Add(percorso);
                            delList.Add(i);
                        }
                    }
                    else
                    {
                        if (ai.FileName.ToUpper().Trim() == nomefile.ToUpper().Trim())
                        {
                            string percorso = PercorsoAllegato(tempPath, ai.FileName);
                            ai.Save(percorso);
                            fList.Add(percorso);
                            delList.Add(i);
                        }
                    }
                }

                while (delList.Count > 0)
                {
                    // From the last index back, so the removals do not shift the indices still to go.
                    msg.Attachments.RemoveAt(delList[delList.Count - 1]);
                    delList.RemoveAt(delList.Count - 1);
                }

            }
            catch (Exception ex)
            {
                // Failures are logged with code 60 and swallowed. fList keeps the files saved so
                // far, and a failure during the scan leaves msg unchanged, because removal starts
                // only after the scan.
                VELMERIXErrori.AddErrore("EstraiAttachment: " + ex.Message, 0060, ex.GetType().ToString());
            }

        }

		internal void Dispose()
		{
			// Releases the POP3 server if one exists. The current-state record is left as it is,
			// whereas the finalizer deletes it.
			if (_p3server != null) {
				_p3server.Dispose();
			}		
		}

        /// <summary>
        /// Crea un Messaggio contenete il rapporto.
        /// </summary>
        private VELMERIXMotore.MessaggioScaricato ReportMessage(string mailbox, string p3serv) {

            // Starts with an empty id, which becomes "REPORTMESSAGE" only when a section is
            // written; an empty id tells the caller there is nothing to load.
            VELMERIXMotore.MessaggioScaricato MessaggioRapporto = new VELMERIXMotore.MessaggioScaricato();
            MessaggioRapporto.id = "";
            MessaggioRapporto.originalAMsgNo = -1;

            try {
                // Reports are built only for the mailbox set as the report address.
                if (mailbox == PelvaVia.Globale.ReportMail) {
                    string nFile;
                    Cls_Report Rapporto = new Cls_Report();
                    Rapporto.SelectReport_Last();

                    // A report is due when the last report's send date plus ReportDays is not
                    // after now, both as OLE Automation day numbers. With sentdate 100.0 and
                    // ReportDays 7, a report is built from day 107.0 on.
                    if (!(Rapporto.sentdate + VELMERIX.Properties.Settings.Default.ReportDays > DateTime.Now.ToOADate())) {
                        // pronti per scrivere il messaggio..
                        Mail.MailMessage RptMsg = new Mail.MailMessage();

                        // genero un nome di file
                        nFile = PelvaVia.Globale.PercorsoVELMERIX + "\\TEMP\\" + p3serv + "(REPORTMESSAGE).eml";

                        //scrivo gli errori
                        if (VELMERIXErrori.getCount() > 0) {
                            // The header fields are filled by whichever section is written first.
                            if (MessaggioRapporto.id == "") {

                                MessaggioRapporto.id = "REPORTMESSAGE";
                                MessaggioRapporto.tipo = VELMERIXMotore.TipoMessaggioScaricato.REPORT;
                                MessaggioRapporto.oSize = 0;
                                MessaggioRapporto.nomefile = nFile;

                                RptMsg.Subject = "VELMERIX ADMIN - REPORT MESSAGE";
                                RptMsg.From.Add(new Mime.Headers.MailAddress("CSMADMIN", "CSMADMIN"));
                                RptMsg.To.Add(new Mime.Headers.MailAddress(mailbox));
                                RptMsg.Priority = Rebex.Mail.MailPriority.Normal;
                            }

                            MessaggioRapporto.originalAMsgNo = -1;
                            // The body lists each logged error as "n - (code) detail.", numbered
                            // from 1.
                            RptMsg.BodyText = "There are " + VELMERIXErrori.getCount().ToString() + " error\\s in the Error Log: ";
                            for (int i = 0; i < VELMERIXErrori.getCount(); i++) {
                                RptMsg.BodyText += "\n	" + (i + 1).ToString() + " - (" + VELMERIXErrori.getErrore(i).codice + ") " + VELMERIXErrori.getErrore(i).dettaglio + ".";
                            }
                            RptMsg.BodyText += "\n\n";
                        }

                        // scrivo le email non inviate.
                        if (Cls_UnsentEmail.Count() > 0) 
                        {
                            // Ids of the outgoing mails that have an error, gathered from the
                            // error table and then loaded again one by one for the body.
                            List<int> OutMailList = new List<int>();

                            // recupero i dati da outgoingmail
                            DataTable tabella = new DataTable();
                            tabella = Cls_OutgoingMail.GetTableError();

                            if (tabella != null && tabella.Rows.Count > 0)
                            {
                                foreach (DataRow DW in tabella.Rows)
                                {
                                    Cls_OutgoingMail Mail = new Cls_OutgoingMail();
                                    Mail.SelectMailUscita(DW);
                                    OutMailList.Add(Mail.outgoingmail_id);
                                }
                            }

                            // se ho espletato una query bene!
                            if (OutMailList.Count > 0) 
                            {
                                if (RptMsg == null) RptMsg = new Rebex.Mail.MailMessage();

                                if (MessaggioRapporto.id == "") 
                                {
                                    MessaggioRapporto.id = "REPORTMESSAGE";
                                    MessaggioRapporto.tipo = VELMERIXMotore.TipoMessaggioScaricato.REPORT;
                                    MessaggioRapporto.oSize = 0;
                                    MessaggioRapporto.nomefile = nFile;

                                    RptMsg.Subject = "VELMERIX ADMIN - REPORT MESSAGE";
                                    RptMsg.From.Add(new Mime.Headers.MailAddress("CSMADMIN", "CSMADMIN"));
                                    RptMsg.To.Add(new Mime.Headers.MailAddress(mailbox));
                                    RptMsg.Priority = Rebex.Mail.MailPriority.Normal;
                                }

                                MessaggioRapporto.originalAMsgNo = -1;
                                // The unsent section is appended with +=, so it follows any error
                                // section.
                                RptMsg.BodyText += "There are " + Cls_UnsentEmail.Count().ToString() + " unsent e-mail(s): ";

                                RptMsg.BodyText += "\nFrom Outgoing Mail List ";
                                for (int indx = 0; indx < OutMailList.Count; indx++) 
                                {
                                    Cls_OutgoingMail Mail = new Cls_OutgoingMail();
                                    Mail.GetMailUscita(OutMailList[indx]);
                                    RptMsg.BodyText += "\n	" + (indx + 1).ToString() + " - [" + System.IO.Path.GetFileName(Mail.filename) + "] Mail from: " + Mail.from + ", to: " + Mail.to + ", Date: " + DateTime.FromOADate(Mail.dttime).ToString() + ", Error: " + Mail.lasterror;
                                    // The outgoing mail's file from the OUTSMTP folder is attached
                                    // to the report.
                                    RptMsg.Attachments.Add(new Rebex.Mail.Attachment(PelvaVia.Globale.PercorsoVELMERIX + "\\OUTSMTP\\" + Mail.filename));
                                }

                                // Unsent mails beyond those with an outgoing-mail record are
                                // reported only as a count; for example, 5 unsent mails with 3
                                // records add a line with 2.
                                if (Cls_UnsentEmail.Count() - OutMailList.Count > 0) 
                                {
                                    RptMsg.BodyText += "\nIn the STMP directory; " + (Cls_UnsentEmail.Count() - OutMailList.Count).ToString();
                                }
                            }

                        }

                        // scrivo il messaggio
                        if (MessaggioRapporto.id != "") {
                            // The saved file gives oSize, and a report record with the current
                            // time is inserted, which restarts the ReportDays interval.
                            RptMsg.Save(nFile);
                            System.IO.FileStream fStrm = new System.IO.FileStream(nFile, System.IO.FileMode.Open);
                            MessaggioRapporto.oSize = fStrm.Length;
                            fStrm.Close();

                            // scrive l'oggetto report
                            Cls_Report report = new Cls_Report();
                            report.sentdate = System.DateTime.Now.ToOADate();
                            report.body = RptMsg.BodyText;
                            report.emailTo = RptMsg.To[0].Address;
                            report.title = "REPORT MESSAGE";
                            report.InsertReport();
                        }
                    }
                }
            } catch (Exception) {
                VELMERIXErrori.AddErrore("Cant create report message", 54);
                // No saved report: the caller must not load one.
                MessaggioRapporto.id = "";
            }

            return MessaggioRapporto;
        }

        /// <summary>
        /// Crea un Messaggio di errore se il pop3server non
        /// e' correttamente configurato.
        /// </summary>
        private VELMERIXMotore.MessaggioScaricato NoPop3ServerMessage(string mailbox) {

            VELMERIXMotore.MessaggioScaricato MessaggioErrore = new VELMERIXMotore.MessaggioScaricato();
            // The id is set before the try block and cleared when saving fails, so the caller
            // never loads a notice that was not saved.
            MessaggioErrore.id = "POP3MESSAGE";
            MessaggioErrore.originalAMsgNo = -1;

            try {
                string nFile;
                // The warning is built on every call; only a failure while building or saving it
                // yields an empty id.
                Mail.MailMessage ErrMsg = new Mail.MailMessage();

                ErrMsg.Subject = "VELMERIX ADMIN - POP3 MESSAGE";
                ErrMsg.From.Add(new Mime.Headers.MailAddress("CSMADMIN", "CSMADMIN"));
                ErrMsg.To.Add(new Mime.Headers.MailAddress(mailbox));
                ErrMsg.Priority = Rebex.Mail.MailPriority.Normal;

                //scrivo gli errori
                ErrMsg.BodyText = "Warning. Your e-mail is not configured or is not registered in the VELMERIX program.\nPlease use VELMERIX Wizard or open the Settings/Advanced in order to fill VELMERIX with all the needed information";

                // genero un nome di file
                nFile = PelvaVia.Globale.PercorsoVELMERIX + "\\TEMP\\" + Guid.NewGuid().ToString() + "(Pop3Message).eml";
                // The file name carries a new GUID, so two warnings never share a file.
                MessaggioErrore.nomefile = nFile;
                MessaggioErrore.tipo = VELMERIXMotore.TipoMessaggioScaricato.REPORT;

                // salvo il messaggio in nFile con tutti gli allegati
                ErrMsg.Save(nFile);
                // The size is read back from the saved file.
                System.IO.FileStream fStrm = new System.IO.FileStream(nFile, System.IO.FileMode.Open);
                MessaggioErrore.oSize = fStrm.Length;
                fStrm.Close();
            } catch (Exception) {
                // The failure is logged with code 54, the same code the report uses.
                VELMERIXErrori.AddErrore("Cant create pop3 message warning", 54);
                MessaggioErrore.id = "";
            }

            return MessaggioErrore;
        }


        /// <summary>
        /// Crea un Messaggio contenete le mail non inviate.
        /// </summary>
        private VELMERIXMotore.MessaggioScaricato UnsentMessage(string mailbox, string p3serv) 
        {
            // The id stays empty unless the mailbox has unsent mails without an error.
            VELMERIXMotore.MessaggioScaricato MessaggioRapporto = new VELMERIXMotore.MessaggioScaricato();
            MessaggioRapporto.id = "";
            MessaggioRapporto.originalAMsgNo = -1;

            try 
            {
                string nFile;
                List<Cls_UnsentEmail> unsentMails = new List<Cls_UnsentEmail>();

                // Only unsent mails of this mailbox that have no error are gathered.
                unsentMails = Cls_UnsentEmail.GetUnsentEmailWithoutError(mailbox);

                // pronti per scrivere il messaggio..

                if (unsentMails.Count > 0)
                {
                    Mail.MailMessage RptMsg = new Mail.MailMessage();

                    // genero un nome di file
                    nFile = PelvaVia.Globale.PercorsoVELMERIX + "\\TEMP\\" + p3serv + "(" + mailbox + "_UNSENTMESSAGE).eml";

                    // The file name combines the POP3 server and the mailbox, so each mailbox has
                    // its own file, reused at every listing and deleted once it is loaded.
                    MessaggioRapporto.id = "UNSENT MESSAGE";
                    MessaggioRapporto.tipo = VELMERIXMotore.TipoMessaggioScaricato.REPORT;
                    MessaggioRapporto.oSize = 0;
                    MessaggioRapporto.nomefile = nFile;

                    RptMsg.Subject = "VELMERIX ADMIN - UNSENT E-MAIL MESSAGE";
                    RptMsg.From.Add(new Mime.Headers.MailAddress("CSMADMIN", "CSMADMIN"));
                    RptMsg.To.Add(new Mime.Headers.MailAddress(mailbox));
                    RptMsg.Priority = Rebex.Mail.MailPriority.Normal;
                    RptMsg.BodyText = "The following email(s) have not been sent.";

                    foreach (Cls_UnsentEmail unsentMail in unsentMails)
                    {
                        RptMsg.BodyText += "\n	Subject: " + unsentMail.message.Subject + ".";
                        // Each unsent mail travels as an attached message, and its subject is
                        // listed in the body.
                        RptMsg.Attachments.Add(new Rebex.Mail.Attachment(unsentMail.message));
                    }

                    RptMsg.BodyText += "\n\nTry sending again later.";

                    // scrivo il messaggio
                    RptMsg.Save(nFile);
                    System.IO.FileStream fStrm = new System.IO.FileStream(nFile, System.IO.FileMode.Open);
                    MessaggioRapporto.oSize = fStrm.Length;
                    fStrm.Close();
                }
            } catch (Exception) {
                // The failure is logged with code 542.
                VELMERIXErrori.AddErrore("Cant create report message", 542);
            }

            return MessaggioRapporto;
        }

    }
}
