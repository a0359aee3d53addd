using System;
using System.Data;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

using Rebex;
using Rebex.Net;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;
using Rebex.Security.Certificates;

using VELMERIX_Server.Properties;
using PelvaVia;
using PelvaVia.Classi;
using PelvaVia.Classi.Oggetti;

using DataLayer;

using SteganografiaBMP;

namespace VELMERIX_Server
{
    /// <summary>
    /// Each instance owns one timer, and the constructor starts polling at once, so creating the
    /// object is enough to begin work. OnDispose is invoked directly, so a handler must be attached
    /// before the first tick, five seconds after construction.
    /// </summary>
    public class TSRServer
    {
        #region Constant Declaration

        /// <summary>
        /// Number of minutes a run may hold _isChecking before a later tick clears the flag so that
        /// another run can start.
        /// </summary>
        private const int MINUTESAFTERLOCK = 15; //tolleranza di blocco applicazione
        /// <summary>
        /// Timer period. Ticks that arrive during a run are not queued; the _isChecking test in
        /// CheckStatus turns them into a timeout check.
        /// </summary>
        private const int MILLISECONDSOFCHECK = 15000; //ogni quanto viene fatto il check dei messaggi
        /// <summary>
        /// Delay before the first tick after construction.
        /// </summary>
        private const int MILLISECONDSOFSTART = 5000; // dopo quanto viene eseguito il primo controllo della posta

        #endregion

        #region Attribute Declaration

        /// <summary>
        /// Raised with this instance as sender when CheckEnable finds the state table empty or no
        /// other VELMERIX process, and when noSpamActive finds a row count other than one.
        /// </summary>
        public event OnDisposeEventHandler OnDispose;

        /// <summary>
        /// Stop disposes this timer and sets it to null; after that no new ticks are scheduled.
        /// </summary>
        private Timer _tmCheck = null; //timer di controllo
        private TimerCallback _tmDelegateCheck = null; //delegate del timer

        /// <summary>
        /// Sequence number for the MESSAGEnnnnnn.eml files written when a spam copy is forwarded.
        /// Each run seeds it from the day's sentmail count plus one, and each forwarded copy
        /// increments it.
        /// </summary>
        private int _SessionNSpam; //conta numero di spam
        /// <summary>
        /// Set for the whole of a run so that overlapping ticks skip the download. It is cleared at
        /// the end of the run, or by a later tick once the timeout has passed.
        /// </summary>
        private bool _isChecking; //rappresenta lo stato di elaborazione
        /// <summary>
        /// Start time of the current run. Later ticks read it to decide whether the busy flag has
        /// been held too long.
        /// </summary>
        private DateTime _startCheck; //data e oggra di inizio elaborazione
        public static ReaderWriterLock Lock = new ReaderWriterLock();
        #endregion
        /// <summary>
        /// Schedules the first check after 5 s and then one every 15 s, so the object starts
        /// working as soon as it is built.
        /// </summary>
        public TSRServer()
        {
            _tmDelegateCheck = new TimerCallback(CheckStatus);
            _tmCheck = new Timer(_tmDelegateCheck, true, MILLISECONDSOFSTART, MILLISECONDSOFCHECK);
        }

        /// <summary>
        /// Runs on a thread-pool thread for each tick. If no run is in progress, it claims the
        /// flag, asks CheckEnable whether to continue and downloads mail. If a run is in progress,
        /// it only measures how long that run has lasted. Example: for a run started at 10:00 and
        /// still busy, the tick at 10:15 clears the flag, so the next tick can start a new run.
        /// </summary>
        public void CheckStatus(object stateInfo)
        {
            if (_isChecking == false)
            {
                // The flag is set before CheckEnable so that ticks arriving while the database
                // query runs skip this pass.
                _isChecking = true;

                // When CheckEnable returns false the flag stays set, but by then Stop has already
                // disposed the timer.
                if (CheckEnable())
                {
                    // Recorded only when a download really starts, so the timeout is measured from
                    // the download and not from a skipped check.
                    _startCheck = DateTime.Now;

                    try
                    {
                        DownloadEmail();
                    }
                    catch (Exception ex)
                    {
                        // Left on the timer's thread, the error would end the program with the flag set.
                        VELMERIXErrori.AddErrore("DownloadEmail, Cause: " + ex.Message, 99993);
                    }

                    // Reached whether DownloadEmail succeeded or failed, because the catch above
                    // handles every exception.
                    _isChecking = false;
                }
            }
            else
            {
                // Elapsed time of the run that still holds the flag.
                TimeSpan diffTime = DateTime.Now.Subtract(_startCheck);
                // TimeSpan.Minutes is the minutes component of the span, in the range 0 to 59, not
                // the total number of minutes.
                if (diffTime.Minutes >= MINUTESAFTERLOCK)
                {
                    // Clearing the flag lets the next tick start a fresh run even if the earlier
                    // one is still executing.
                    _isChecking = false;
                }
            }
        }

        #region Other private functions

        /// <summary>
        /// Decides whether polling continues. If CurrentState has rows and another VELMERIX process
        /// is running, it returns true. If there are no rows or no such process, it stops the
        /// timer, raises OnDispose and returns false. A database error is logged and answered with
        /// true, so a failed query does not end the service.
        /// </summary>
        private bool CheckEnable()
        {
            DataTable dt;

            try
            {
                // Passes the provider and data source from settings explicitly, whereas
                // noSpamActive uses the one-argument CommandSql constructor.
                CommandSql cmd = new CommandSql("SELECT * FROM [CurrentState]", Settings.Default.ProviderName, VELMERIX_Server.Properties.Settings.Default.ServerDataSource);
                dt = cmd.ExecuteSelect();

                // Any row count above zero counts as enabled here; only noSpamActive reads the
                // contents of the rows.
                if (dt.Rows.Count > 0)
                {
                    // Checked only when the table has rows. A missing companion process is handled
                    // the same way as an empty table.
                    if (VELMERIX_isAlreadyOpen() == false)
                    {
                        // Stop runs before OnDispose, so the handler is called with the timer
                        // already gone.
                        this.Stop();
                        OnDispose(this, new EventArgs());
                        return false;
                    }

                    return true;
                }
                else
                {
                    this.Stop();
                    OnDispose(this, new EventArgs());
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Returning true keeps the timer running and lets DownloadEmail go ahead on this
                // tick.
                VELMERIXErrori.AddErrore("CheckStatus, Cause: " + ex.Message, 99991);
                return true;
            }
        }

        /// <summary>
        /// Returns true when at least one process named VELMERIX, other than the current process,
        /// exists.
        /// </summary>
        private bool VELMERIX_isAlreadyOpen()
        {
            // Started by VELMERIX under mono, this process bears the runtime's name, VELMERIX's too:
            // it is not VELMERIX.
            int questo = Process.GetCurrentProcess().Id;
            Process[] processi = Array.FindAll(Process.GetProcessesByName("VELMERIX"), p => p.Id != questo);


            // GetUpperBound(0) is -1 for an empty array, so this test is true for one or more
            // matches.
            if (processi.GetUpperBound(0) >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Disposes the timer only once; a second call finds the field null and only forces a
        /// garbage collection.
        /// </summary>
        private void Stop()
        {
            if (_tmCheck != null)
            {
                _tmCheck.Dispose();
                _tmCheck = null;
            }

            GC.Collect();
        }

        /// <summary>
        /// Returns true only when CurrentState has exactly one row whose first column is exactly
        /// NO-SPAM. Any other row count raises OnDispose without stopping the timer and returns
        /// false, and a query error is logged and also gives false. The database is read on every
        /// call: once per message in ProcessEmail and again for each RISERVATO reply.
        /// </summary>
        private bool noSpamActive()
        {
            DataTable mydt;
            try
            {
                CommandSql cmd = new CommandSql("SELECT * FROM [CurrentState]");
                mydt = cmd.ExecuteSelect();


                if (mydt.Rows.Count == 1)
                {
                    // The comparison is ordinal and case-sensitive, so a value such as no-spam
                    // does not match.
                    if (mydt.Rows[0][0].ToString() == "NO-SPAM")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                OnDispose(this, new EventArgs());
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore("noSpamActive, Cause: " + ex.Message, 99992);
            }


            return false;
        }

        /// <summary>
        /// Handles one polling run. It reads all download requests, creates fresh statistics for
        /// today, seeds the spam file counter and processes each request in turn. The answer
        /// templates are loaded once per run, and only when there is at least one request. The
        /// statistics are saved only when at least one request existed and every request finished
        /// without throwing.
        /// </summary>
        private void DownloadEmail()
        {
            DataTable mydt;

            mydt = Cls_PopDownload.SelectAll();

            // The statistics object is keyed by today's OLE automation date. The counters
            // increased during the run are written back by UpdateStatisticheMail.
            VELMERIXStats = new Cls_EmailStats(DateTime.Today.ToOADate());
            // Example: with sentmail at 41, the first spam copy forwarded in this run is saved as
            // MESSAGE000042.eml.
            _SessionNSpam = VELMERIXStats.sentmail + 1;



            if (mydt.Rows.Count > 0)
            {
                //parsing risposte
                PelvaVia.Classi.Parametri.VELMERIXAnswers.LeggiRisposte();

                foreach (DataRow rw in mydt.Rows)
                {
                    // Each row becomes a request object that carries the mailbox id, the
                    // recipient, the POP3 server and the client used below.
                    Cls_PopDownload popdl = new Cls_PopDownload();
                    popdl.SelectPopDownload(rw);
                    try
                    {
                        // An exception still propagates after the finally block runs, so it leaves
                        // this loop, skips UpdateStatisticheMail and reaches the catch in
                        // CheckStatus.
                        DownloadEmail(popdl);
                    }
                    finally
                    {
                        // A failed run too ends its session and drops its request, as a refused connection
                        // does: the client's next login asks again, the next check reaches the others.
                        popdl.Pop3Disconnect();
                        popdl.DeletePopDownload();
                    }

                }

                // Saved once after all requests, so the counts from every mailbox in the run go
                // into one update.
                VELMERIXStats.UpdateStatisticheMail();
            }
        }

        /// <summary>
        /// Public, and replaced at the start of each run. Every counter update in this class goes
        /// through it, so it must exist before any message is processed.
        /// </summary>
        public Cls_EmailStats VELMERIXStats;

        /// <summary>
        /// Outcome record for one message. It holds the path of its .eml file, its verdict, its
        /// size in bytes, its POP3 number (-1 for messages not taken from the server) and its
        /// Message-ID, which is empty when the header is absent. On report and reminder records an
        /// empty id means that no message was created.
        /// </summary>
        public struct MessaggioScaricato
        {
            #region Attribute Declaration
            public string nomefile;
            public TipoMessaggioScaricato tipo;
            public long oSize;
            public int originalAMsgNo;
            public string id;

            #endregion

        }

        /// <summary>
        /// Verdict for a downloaded message. NORMAL is stored in the mail container, and WAIT keeps
        /// its spooled file for the waiting list. In the POP3 loop every other value has its file
        /// deleted. REPORT marks generated report and reminder messages.
        /// </summary>
        public enum TipoMessaggioScaricato
        {
            SPAM = 0,
            NORMAL = 1,
            REPORT = 2,
            WAIT = 3,
            BACKUP = 4,
        }

        /// <summary>
        /// Finer classification set by VELMERIXAnalyse. IncrementaStats maps each value to accepted
        /// or rejected and to one statistics counter.
        /// </summary>
        public enum TipoMessaggioTecnico
        {
            isUnspecified = 0,
            isPostmaster = 1,
            isBlocked = 2,
            isPendingBlock = 3, //in pending e oltre la soglia
            isPending = 4,
            isPendingRequest = 5, //in attesa di richiesta
            isCertified = 6, //mittente attendibile
            isException = 7, //eccezione
            isCertifiedSite = 8, //richiesta sito certificato di un mittente noto
            isVELMERIXService = 9,
            isInWaiting = 10,
            isAuthorization = 11
        }

        /// <summary>
        /// Handles one download request from start to finish. It loads the owning account,
        /// connects, retrieves and classifies every message and deletes them all from the server.
        /// Then it adds report and reminder messages and releases this recipient's waiting-list
        /// mails that are due. It returns false only when the connection fails; exceptions are not
        /// caught here and pass to the caller.
        /// </summary>
        private bool DownloadEmail(Cls_PopDownload popdl)
        {
            #region Variabile Declaration

            int Pop3Count;
            int Pop3Size;
            bool Postino;

            List<MessaggioScaricato> allmail = new List<MessaggioScaricato>();
            List<MessaggioScaricato> mailnote = new List<MessaggioScaricato>();
            List<MailMessage> MessaggiSpam;
            List<string> DestinatariRisposta;
            string[] PostinoMsgInfo;
            DateTime insertDate;
            DateTime expireDate;

            MessaggioScaricato OneMail;
            Cls_MyeMail Utente = new Cls_MyeMail();

            #endregion

            // Postino is true only for TRIAL contracts and is passed on as ProcessEmail's isTrial
            // argument.
            Postino = true;

            Utente.getEmail(popdl.myemail_id);
            // Account dates are stored as OLE automation dates, counted in days.
            insertDate = DateTime.FromOADate(Utente.insertdate);
            expireDate = DateTime.FromOADate(Utente.expiredate);

            if (Utente.contracttype != "TRIAL")
            {
                Postino = false;
            }

            MessaggiSpam = new List<MailMessage>();
            DestinatariRisposta = new List<string>();

            #region Connessione pop del recipient ----------------------------------

            // When the connection is refused, nothing else runs for this mailbox: no report, no
            // reminder and no waiting-list release.
            if (!(popdl.Pop3Connect()))
            {
                return false;
            }

            #endregion


            // Both outputs stay 0 unless the client reports Connected, in which case the message
            // loop does not run.
            Pop3_Stat(popdl, out Pop3Count, out Pop3Size);

            if (Pop3Count > 0)
            {
                Pop3_MessageList(popdl, out PostinoMsgInfo);


                // POP3 numbers start at 1, so message AMsgNo + 1 is fetched. Example: with 3
                // messages, server numbers 1, 2 and 3 are read in order.
                for (int AMsgNo = 0; AMsgNo < Pop3Count; AMsgNo++)
                {
                    OneMail = Pop3_Retrieve(popdl, AMsgNo + 1, ref MessaggiSpam, ref DestinatariRisposta, insertDate, expireDate, Postino, popdl.recipient);
                    allmail.Add(OneMail);

                    if (OneMail.tipo == TipoMessaggioScaricato.NORMAL)
                    {
                        mailnote.Add(OneMail); //lista per il report
                        // Stored right away; InsertMailContainer also deletes the spooled file.
                        InsertMailContainer(popdl, OneMail);
                    }
                    else
                    {
                        // WAIT files stay in TEMP because the waiting-list entry refers to them by
                        // file name.
                        if (OneMail.tipo != TipoMessaggioScaricato.WAIT)
                        {
                            File.Delete(OneMail.nomefile);
                        }
                    }
                }

                // Every message is deleted, whatever its verdict. allmail[i] lines up with message
                // i because the loop above added exactly one entry per message, and a failed
                // delete throws out of this method.
                for (int i = 0; i < Pop3Count; i++)
                {
                    Pop3_DeleteMessage(popdl, allmail[i].originalAMsgNo);
                }
            }

            // Only the configured report mailbox gets a report; an empty id means none was built.
            MessaggioScaricato orpt = ReportMessage(popdl, popdl.recipient);
            if (orpt.id != "")
            {
                allmail.Add(orpt);
                mailnote.Add(orpt); //lista per il report
                InsertMailContainer(popdl, orpt);
            }

            // Negative spans also pass this test, so reminders are considered from 30 days before
            // expiry and at any point after it. RemindMessage decides whether the current band has
            // already been served.
            TimeSpan sp = expireDate.Subtract(DateTime.Now);
            if (sp.Days <= 30)
            {
                orpt = new MessaggioScaricato();
                orpt = this.RemindMessage(popdl, popdl.recipient, expireDate);
                if (orpt.id != "")
                {
                    allmail.Add(orpt);
                    mailnote.Add(orpt); //lista per il report
                    InsertMailContainer(popdl, orpt);
                }
            }


            //code based on waiting list
            List<Cls_WaitingMail> waitingMailList = new List<Cls_WaitingMail>();
            // Reads every unprocessed waiting mail, not only this recipient's; the recipient
            // filter is applied further down.
            DataTable wl = Cls_WaitingMail.GetAllWaitingMailNotProcessed();

            foreach (DataRow r in wl.Rows)
            {
                Cls_WaitingMail wm = new Cls_WaitingMail();
                wm.SelectWaitingMail(r);
                waitingMailList.Add(wm);
            }

            foreach (Cls_WaitingMail wm in waitingMailList)
            {
                // Age of the waiting entry, taken from its OLE timestamp.
                TimeSpan sStamp = DateTime.Now.Subtract(DateTime.FromOADate(wm.dttime));

                // Compared with the recipient of the account loaded through Cls_MyeMail.
                if (wm.to == Utente.recipient)
                {
                    // An entry is handled when its action is anything other than WAIT, or when it
                    // has waited at least Globale.WaitDays. Example: with WaitDays set to 3, a
                    // WAIT entry from four days ago is released for analysis again.
                    if ((wm.emailtype != Cls_WaitingMail.ActionType.WAIT) || (sStamp.Days >= Globale.WaitDays))
                    {
                        MailMessage msg = new MailMessage();
                        string nomefile;
                        string nomefilecompleto;

                        nomefile = wm.filename;
                        // The same TEMP path under which the POP3 loop saved the file.
                        nomefilecompleto = Globale.PercorsoVELMERIX + @"\TEMP\" + nomefile;

                        if (File.Exists(nomefilecompleto))
                        {
                            MessaggioScaricato Temp;

                            msg.Load(nomefilecompleto);

                            // The SEND action skips analysis entirely and counts the message as
                            // accepted through the exception counter.
                            if (wm.emailtype == Cls_WaitingMail.ActionType.SEND)
                            {
                                //messaggio da eliminare dalla WL perchè cosentito dall'utente
                                Temp = new MessaggioScaricato();

                                Temp.nomefile = nomefilecompleto;
                                Temp.tipo = TipoMessaggioScaricato.NORMAL;
                                Temp.originalAMsgNo = -1;
                                if (msg.MessageId != null)
                                {
                                    Temp.id = msg.MessageId.Id;
                                }
                                else
                                {
                                    Temp.id = "";
                                }
                                IncrementaStats(TipoMessaggioTecnico.isException);
                            }
                            else
                            {
                                // Any other action sends the message through ProcessEmail again
                                // with WaitSpam false, so an unknown sender can no longer be
                                // parked and meets the blocking rules. AMsgNo -1 marks it as not
                                // coming from the server.
                                bool sendSpam = true;
                                sendSpam = false;

                                Temp = this.ProcessEmail(msg, nomefile, nomefilecompleto, false, -1, ref MessaggiSpam, sendSpam, Postino, popdl.recipient);
                                // Saved back because the analysis and the footer may have changed
                                // the subject, headers and attachments.
                                msg.Save(nomefilecompleto);
                            }

                            // The size is read from the file on disk after the save.
                            FileStream FS = System.IO.File.Open(nomefilecompleto, FileMode.Open);
                            Temp.oSize = FS.Length;
                            FS.Close();
                            FS.Dispose();

                            if (Temp.tipo == TipoMessaggioScaricato.NORMAL)
                            {
                                InsertMailContainer(popdl, Temp);
                            }
                            else
                            {
                                // Files that do not pass are deleted here, because the waiting
                                // entry is removed below in any case.
                                File.Delete(Temp.nomefile);
                            }
                        }
                        else
                        {
                            // A missing file is logged, and the entry is still deleted below.
                            VELMERIXErrori.AddErrore("Parsing Waiting List. File not found: " + nomefile, 1001);
                        }

                        // Deleted in both branches, so each due entry is handled at most once.
                        wm.DeleteWaitingMail();
                    }
                }
            }

            // The caller also disconnects, in its finally block, after this returns.
            popdl.Pop3Disconnect();

            return true;
        }

        /// <summary>
        /// Builds a license reminder for recpt at most once per band of whole days before expiry: 6
        /// to 30, 1 to 5, and 0 or fewer. If the last reminder and the present fall in the same
        /// band, no message is built and the id stays empty. Otherwise the message is saved to
        /// TEMP, its size is read and the sending is recorded with Cls_Remind.
        /// </summary>
        private MessaggioScaricato RemindMessage(Cls_PopDownload popdl, string recpt, DateTime expDate)
        {
            #region Variabile Declaration

            MessaggioScaricato OneMail;
            Rebex.Mail.MailMessage msg;

            DateTime lastRemind;

            string nomefile;
            string nomefilecompleto;

            #endregion

            OneMail = new MessaggioScaricato();
            OneMail.id = "";
            OneMail.originalAMsgNo = -1;

            try
            {
                Cls_Remind rmd;

                rmd = new Cls_Remind();
                rmd.SelectRemind_Last(recpt);

                TimeSpan timeLeft;
                timeLeft = expDate.Subtract(DateTime.Now);

                // When the lookup returns id -1, the band checks are skipped and a reminder is
                // always built.
                if (rmd.remind_id != -1)
                {
                    //legge lastRemind
                    lastRemind = DateTime.FromOADate(rmd.sentdate);

                    //controlla data last remind
                    TimeSpan diffTime;
                    // Days between the last reminder and expiry, which shows which band that
                    // reminder belonged to.
                    diffTime = expDate.Subtract(lastRemind);

                    // Example: expiry is 4 days away and the last reminder went out 1 day ago, so
                    // diffTime is 5 days. Both values fall in the 1-to-5 band, so no new reminder
                    // is made.
                    if ((diffTime.Days <= 5) && (diffTime.Days > 0))
                    {
                        if ((timeLeft.Days <= 5) && (timeLeft.Days > 0))
                        {
                            return OneMail;
                        }
                    }

                    if ((diffTime.Days <= 30) && (diffTime.Days > 5))
                    {
                        if ((timeLeft.Days <= 30) && (timeLeft.Days > 5))
                        {
                            return OneMail;
                        }
                    }

                    if (diffTime.Days <= 0)
                    {
                        if (timeLeft.Days <= 0)
                        {
                            return OneMail;
                        }
                    }
                }

                // Named after the recipient. InsertMailContainer deletes the file once the message
                // is stored.
                nomefile = recpt + "(REMINDMESSAGE).eml";
                nomefilecompleto = Globale.PercorsoVELMERIX + @"\TEMP\" + nomefile;
                msg = new MailMessage();

                OneMail.id = "REMINDMESSAGE";
                OneMail.tipo = TipoMessaggioScaricato.REPORT;
                OneMail.oSize = 0;
                OneMail.nomefile = nomefilecompleto;

                msg.Subject = "VELMERIX ADMIN - REMIND MESSAGE";
                msg.From.Add(new MailAddress("CSMADMIN", "CSMADMIN"));
                msg.To.Add(new MailAddress(recpt));
                msg.Priority = MailPriority.High;


                OneMail.originalAMsgNo = -1;

                // Negative ticks mean that the expiry date has already passed.
                if (timeLeft.Ticks < 0)
                {
                    msg.BodyText += "Your license is expired. This program will continue working for 15 days.";
                }
                else
                {
                    // Days is truncated, so adding 1 rounds partial days up: 2 days and 3 hours
                    // left is shown as 3 day(s).
                    msg.BodyText += "Your license is expiring in " + (Convert.ToString(timeLeft.Days + 1)).ToString() + " day(s).";
                }


                msg.Save(nomefilecompleto);
                FileStream FS;

                FS = new FileStream(nomefilecompleto, FileMode.Open);
                // The size is read from the saved file, and the stream is closed before
                // InsertMailContainer loads the file again.
                OneMail.oSize = FS.Length;
                FS.Close();

                Cls_Remind rmd2;
                rmd2 = new Cls_Remind();
                // Recording the send time now is what lets the next run see this band as already
                // served.
                rmd2.sentdate = DateTime.Now.ToOADate();
                rmd2.isSent = 1;
                rmd2.emailTo = recpt;
                rmd2.InsertRemind();

            }
            catch (Exception)
            {
                // The failure is logged, and the record built up to that point is returned.
                VELMERIXErrori.AddErrore("Cant create remind message", 94);
            }

            return OneMail;
        }

        /// <summary>
        /// Loads the saved .eml and stores it as an unread container entry for popdl.recipient,
        /// tagged with the POP3 server and the message id; isbackup is always set to true. The file
        /// is deleted afterwards, so callers must save the message to rptMess.nomefile first.
        /// </summary>
        private void InsertMailContainer(Cls_PopDownload popdl, MessaggioScaricato rptMess)
        {
            Cls_MailContainer container = new Cls_MailContainer();

            Rebex.Mail.MailMessage uMail = new MailMessage();

            uMail.Load(rptMess.nomefile);

            container.emaildata = uMail;
            container.isbackup = true;
            container.isread = false;
            container.popmessageid = rptMess.id;
            container.popserver = popdl.popserver;
            container.userid = popdl.recipient;
            container.InsertMailContainer();

            File.Delete(rptMess.nomefile);
        }

        #endregion

        #region Pop3 Functions

        /// <summary>
        /// Both outputs are 0 when not connected; the mailbox size is cast to int.
        /// </summary>
        private void Pop3_Stat(Cls_PopDownload popdl, out int oCount, out int oSize)
        {
            oCount = 0;
            oSize = 0;

            if (popdl.p3client.State() == Pop3State.Connected)
            {
                oCount = popdl.p3client.GetMessageCount();
                oSize = (int)popdl.p3client.GetMailboxSize();
            }
        }

        /// <summary>
        /// Builds one entry per message: its number, a space and the size the server reports for
        /// it.
        /// </summary>
        private void Pop3_MessageList(Cls_PopDownload popdl, out string[] msgList)
        {
            msgList = new string[popdl.p3client.GetMessageCount()];

            for (int AMsgNo = 1; AMsgNo <= popdl.p3client.GetMessageCount(); AMsgNo++)
            {
                msgList[AMsgNo - 1] = AMsgNo.ToString() + " " + popdl.p3client.GetMessageInfo(AMsgNo, Pop3ListFields.Size).Length.ToString();
            }
        }

        /// <summary>
        /// Fetches message AMsgNo, tags it with the X-VELMERIX-Account header for the mailbox and
        /// names its spool file from the host and a counter. It classifies the message through
        /// ProcessEmail using Globale.WaitSpam, then saves the possibly modified message. The size
        /// is taken from the server listing, not from the file.
        /// </summary>
        private MessaggioScaricato Pop3_Retrieve(Cls_PopDownload popdl, int AMsgNo, ref List<MailMessage> MessaggiSpam, ref List<string> DestinatariRisposta, DateTime insDate, DateTime expDate, bool Postino, string mailbox)
        {
            #region Variable Declaration

            string nomefile;
            string nomefilecompleto;

            MailMessage msg;
            MessaggioScaricato Temp;

            bool sendSpam = true;

            #endregion

            // Fetching leaves the message on the server; DownloadEmail deletes it later by its
            // number.
            msg = popdl.p3client.GetMailMessage(AMsgNo);

            //inserisci destinatario freetrial per report
            Funzioni.AddVELMERIXHeader(ref msg, "X-VELMERIX-Account", mailbox);

            //nome file spool download
            nomefile = popdl.p3client.host + "(" + Funzioni.Contatore("ReceivedEmail").ToString();
            // Example: host pop.local with counter value 17 gives the file name pop.local(17).eml.
            nomefile += ").eml";
            nomefilecompleto = Globale.PercorsoVELMERIX + @"\TEMP\" + nomefile;

            // Passed as ProcessEmail's isExpired argument, so the analysis is never skipped on
            // this path.
            sendSpam = false;

            // Counted before classification, so every retrieved message counts as analysed.
            VELMERIXStats.analizedmail++;
            Temp = ProcessEmail(msg, nomefile, nomefilecompleto, Globale.WaitSpam, AMsgNo, ref MessaggiSpam, sendSpam, Postino, mailbox);
            Temp.oSize = popdl.p3client.GetMessageInfo(AMsgNo, Pop3ListFields.Size).Length; //qusta serve dopo la delete !! la stat poprio non ce la fà

            Temp.nomefile = nomefilecompleto;
            // Saved after ProcessEmail so that the footer and header changes are on disk; the
            // caller then stores or deletes this file.
            msg.Save(nomefilecompleto);
            return Temp;
        }

        /// <summary>
        /// Classifies one message and marks it up. When isExpired is false and the NO-SPAM state is
        /// on, it runs VELMERIXAnalyse; otherwise it counts the message as accepted. A rejected
        /// message becomes WAIT if it was parked in the waiting list and SPAM otherwise, and is
        /// added to MessaggiSpam. A footer is inserted in every case.
        /// </summary>
        private MessaggioScaricato ProcessEmail(MailMessage msg, string nomefile, string nomefilecompleto, bool WaitSpam, int AMsgNo, ref List<MailMessage> MessaggiSpam, bool isExpired, bool isTrial, string mailbox)
        {
            #region Variable Declaration

            bool isOk = true;

            TipoMessaggioTecnico tipoTec = TipoMessaggioTecnico.isUnspecified;
            MessaggioScaricato Temp = new MessaggioScaricato();

            #endregion

            if (!(isExpired))
            {
                // With the NO-SPAM state off, messages pass unfiltered but are still counted.
                if (noSpamActive() == true)
                {
                    isOk = VELMERIXAnalyse(ref msg, ref tipoTec, nomefile, WaitSpam, mailbox);
                }
                else
                {
                    IncrementaStats(TipoMessaggioTecnico.isException);
                    isOk = true;
                }

            }
            else
            {
                IncrementaStats(TipoMessaggioTecnico.isException);
            }

            Temp.nomefile = nomefilecompleto;
            Temp.tipo = TipoMessaggioScaricato.NORMAL;
            Temp.originalAMsgNo = AMsgNo;
            // The id is empty when the message has no Message-ID header.
            if (msg.MessageId != null)
            {
                Temp.id = msg.MessageId.Id;
            }
            else
            {
                Temp.id = "";
            }

            if (isOk == false)
            {
                if (tipoTec == TipoMessaggioTecnico.isInWaiting)
                {
                    Temp.tipo = TipoMessaggioScaricato.WAIT;
                }
                else
                {
                    Temp.tipo = TipoMessaggioScaricato.SPAM;
                }
                Funzioni.InserisciFooter(ref msg, false, isExpired);
                MessaggiSpam.Add(msg);
            }
            else
            {
                Funzioni.InserisciFooter(ref msg, false, isExpired);
            }

            return Temp;
        }

        /// <summary>
        /// tramite questa funzione si analizza un messaggio: 
        /// identifica in primo luogo i messaggi non soggetti alle semplici regole di analisi (richieste TRIAL)
        /// </summary>
        private bool VELMERIXAnalyse(ref MailMessage msg, ref TipoMessaggioTecnico tipoTec, string nomefile, bool WaitSpam, string mailbox)
        {
            int cCheck;
            int nCertif = -1;
            int nException = -1;
            int nSender;

            bool Blocked;

            string aFile;

            List<string> fList = new List<string>();

            tipoTec = TipoMessaggioTecnico.isUnspecified;

            // Saves attachments named exactly 001.<certificate extension> to TEMP and removes them
            // from the message, replacing fList with their paths.
            EstraiAttachment(ref msg, ref fList, "001." + Properties.Settings.Default.CertificateExtension);

            // Each extracted file is loaded as an image that carries a code. A failure on one file
            // is logged, and the loop moves on to the next file.
            for (cCheck = 0; cCheck < fList.Count; cCheck++)
            {
                aFile = fList[cCheck];

                try
                {
                    BMPCrypt bc;

                    bc = new BMPCrypt();

                    bc.LoadImage(aFile);
                    string decodedCode;
                    try
                    {
                        // Disposed in the finally block so the image is released even if decoding
                        // throws, before the files are deleted below.
                        decodedCode = bc.DeCryptCode(108);
                    }
                    finally
                    {
                        bc.Dispose();
                    }

                    VELMERIXSmtp.TipoMessaggio xMsg;
                    // The decoded code and the message together decide which service type applies.
                    xMsg = Funzioni.GetTipoMessaggio(msg, decodedCode);

                    switch (xMsg)
                    {
                        case VELMERIXSmtp.TipoMessaggio.CERTIFICATE:
                            // The extracted file is attached again, because extraction removed it
                            // from the message.
                            msg.Attachments.Add(new Attachment(fList[cCheck]));
                            break;
                        case VELMERIXSmtp.TipoMessaggio.AUTHORIZATION:
                            msg.Subject = "VELMERIX AUTHORIZATION";


                            // Holds the result of applying the authorization; all attachments are
                            // removed afterwards either way.
                            bool check = PelvaVia.Classi.Funzioni.AutorizzaMail(msg.Attachments);

                            while (msg.Attachments.Count > 0)
                            {
                                msg.Attachments.RemoveAt(0);
                            }

                            if (!check) //messaggio di errato aggiornamento
                            {
                                msg.Subject = "VELMERIX AUTHORIZATION - INCORRECT FORMAT";
                                msg.BodyText = "ERROR DURING UPGRADING PROCESS. INCORRECT MAIL FORMAT.\nIf you have requested an authorization mail from VELMERIX contact them again in order to receive a correct authorization e-mail.";
                            }

                            tipoTec = TipoMessaggioTecnico.isAuthorization;
                            break;
                        case VELMERIXSmtp.TipoMessaggio.RECEIPT:
                            {
                                //inserisce certificato
                                if (RecuperaCertificato(msg) == true)
                                {

                                    tipoTec = TipoMessaggioTecnico.isVELMERIXService;
                                    msg.Subject = "VELMERIX Certificate - SAVED";
                                    if (msg.HasBodyText)
                                    {
                                        // The note is appended to each body that exists, plain
                                        // text and HTML alike.
                                        msg.BodyText += "\n\n---------------------------------------------------\nCertify attachment has been saved by VELMERIX program.";
                                    }
                                    if (msg.HasBodyHtml)
                                    {
                                        msg.BodyHtml += "<br /><br />---------------------------------------------------<br />Certify&nbspattachment&nbsphas&nbspbeen&nbspsaved&nbspby&nbspVELMERIX&nbspprogram.";
                                    }
                                }
                                break;
                            }
                        case VELMERIXSmtp.TipoMessaggio.BLOCK:
                            msg.Subject = "VELMERIX BLOCK";
                            tipoTec = TipoMessaggioTecnico.isVELMERIXService;
                            break;
                        case VELMERIXSmtp.TipoMessaggio.WEBREQUEST:
                            msg.Subject = "VELMERIX WEB REQUEST";
                            tipoTec = TipoMessaggioTecnico.isVELMERIXService;
                            break;
                        case VELMERIXSmtp.TipoMessaggio.REQUEST:
                            Cls_Sender scat;
                            int okq;

                            // A sender_id of 0 after the lookup is treated as not found. An
                            // unknown sender is inserted as REQUEST, a PENDING sender is moved to
                            // REQUEST, and a sender with any other status is left unchanged. The
                            // subject is given its prefix before it is stored.
                            scat = new Cls_Sender();
                            scat.SelectMittente(msg.From[0].Address.ToString());
                            msg.Subject = "VELMERIX REQUEST - " + msg.Subject;

                            if (scat.sender_id == 0)
                            {
                                scat.body = msg.BodyText;
                                scat.emailfrom = msg.From[0].Address.ToString();
                                scat.emailto = mailbox;
                                scat.sender_id = Funzioni.Contatore("mittenti");
                                scat.subject = msg.Subject;
                                scat.status = "REQUEST";
                                okq = scat.InsertMittente();
                                if (okq == -1)
                                {
                                    VELMERIXErrori.AddErrore("Can't Insert new sender.", 10);
                                }
                            }
                            else
                            {
                                if (scat.status == "PENDING")
                                {
                                    scat.body = msg.BodyText;
                                    scat.emailfrom = msg.From[0].Address.ToString();
                                    scat.emailto = mailbox;
                                    scat.subject = msg.Subject;
                                    scat.status = "REQUEST";
                                    okq = scat.UpdateMittente();
                                    if (okq == -1)
                                    {
                                        VELMERIXErrori.AddErrore("Can't update sender.", 10);
                                    }
                                }
                            }

                            // Counted as accepted whatever the outcome of the database writes.
                            tipoTec = TipoMessaggioTecnico.isCertifiedSite;
                            break;
                        case VELMERIXSmtp.TipoMessaggio.EXCEPTION:
                            msg.Subject = "VELMERIX EXCEPTION";
                            tipoTec = TipoMessaggioTecnico.isVELMERIXService;
                            break;
                        case VELMERIXSmtp.TipoMessaggio.TRIAL:
                            tipoTec = TipoMessaggioTecnico.isVELMERIXService;
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    VELMERIXErrori.AddErrore(ex.Message, 10, ex.GetType().ToString());
                }

            }

            // The extracted files are removed once every attachment has been decoded; DeleteFiles
            // states which entries it covers.
            DeleteFiles(fList);

            #region Mail Parsing

            // When no service code matched, the sender rules are tried in order: postmaster of the
            // mailbox's domain, the exception list, then a certified sender with a matching
            // certificate. The first rule that matches wins.
            if (tipoTec == TipoMessaggioTecnico.isUnspecified)
            {
                // Without a sender no rule can let the mail through and nobody can be answered.
                if (msg.From.Count == 0)
                {
                    // Counted as blocked through isUnspecified and rejected.
                    return IncrementaStats(tipoTec);
                }

                // The provider's notices (delivery failures) come from the postmaster of the mailbox's
                // own domain; a postmaster of any other domain is checked like any sender.
                if ((msg.From[0].User.ToLower() == "postmaster") && (msg.From[0].Host.ToLower() == mailbox.Substring(mailbox.IndexOf('@') + 1).ToLower()))
                {
                    tipoTec = TipoMessaggioTecnico.isCertified;
                    Funzioni.AddVELMERIXHeader(ref msg, "X-VELMERIX-MessageType", "postmaster");
                }

                if (tipoTec == TipoMessaggioTecnico.isUnspecified)
                {
                    // Any value other than -1 counts as a match on user, domain or full address.
                    nException = Cls_Exception.TrovaEccezione(msg.From[0].User, msg.From[0].Host, msg.From[0].Address);
                    if (nException != -1)
                    {
                        tipoTec = TipoMessaggioTecnico.isException;
                        Funzioni.AddVELMERIXHeader(ref msg, "X-VELMERIX-MessageType", "exception");
                    }
                }


                if (tipoTec == TipoMessaggioTecnico.isUnspecified)
                {
                    nCertif = Cls_CertifiedSender.TrovaMittenteAttendibile(msg.From[0].Address);
                    if (nCertif != -1)
                    {
                        #region Cerca mittenti attendibili

                        // nCertif is the certified sender; what is compared is its certificate.
                        Cls_CertifiedSender mittAtt = new Cls_CertifiedSender();
                        mittAtt.SelectMittenteAttendibile(nCertif);
                        // When the certificate does not match, the verdict stays unspecified but
                        // nCertif stays set, which changes the handling and the reply chosen
                        // below.
                        if (ConfrontaCertificati(mittAtt.certificate_id, ref msg))
                        {
                            tipoTec = TipoMessaggioTecnico.isCertified;
                            Funzioni.AddVELMERIXHeader(ref msg, "X-VELMERIX-MessageType", "certified");
                        }

                        #endregion
                    }
                }
            }
            #endregion

            // If the verdict is still unspecified, the sender-status rules decide. With WaitSpam
            // off, the sender is challenged or blocked at once; with it on, a sender without a
            // blocking status is parked in the waiting list.
            if (tipoTec == TipoMessaggioTecnico.isUnspecified)
            {
                if (WaitSpam == false)
                {
                    Blocked = false;
                    // Only a certified sender whose certificate did not match reaches this point
                    // with nCertif set, and such a sender is not looked up in the sender table.
                    if ((nCertif == -1) && (nException == -1))
                    {
                        nSender = Cls_Sender.TrovaMittente(msg.From[0].Address);
                        if (nSender != -1)
                        {
                            Cls_Sender aSndr;
                            aSndr = new Cls_Sender();
                            aSndr.GetMittente(nSender);

                            switch (aSndr.status)
                            {
                                case "REQUEST":
                                    tipoTec = TipoMessaggioTecnico.isPendingRequest;
                                    break;
                                case "PENDING":
                                    // Example: with MaxTentativi set to 3, a PENDING sender with 2
                                    // attempts stays pending and moves to 3; the next message
                                    // finds 3 and is blocked.
                                    if (aSndr.attempts < Globale.MaxTentativi)
                                    {
                                        tipoTec = TipoMessaggioTecnico.isPending;

                                        aSndr.attempts++;
                                        aSndr.lastattempt = DateTime.Now.ToOADate();
                                        aSndr.UpdateMittente();
                                    }
                                    else
                                    {
                                        Blocked = true;
                                        tipoTec = TipoMessaggioTecnico.isPendingBlock;

                                        aSndr.attempts++;
                                        aSndr.lastattempt = DateTime.Now.ToOADate();
                                        aSndr.UpdateMittente();
                                    }
                                    break;
                                case "BLOCKED":
                                    tipoTec = TipoMessaggioTecnico.isBlocked;
                                    Blocked = true;
                                    aSndr.attempts++;
                                    aSndr.UpdateMittente();
                                    break;
                            }
                        }
                        else
                        {
                            // The first message from an unknown address creates a PENDING sender
                            // record for this mailbox.
                            Cls_Sender ds = new Cls_Sender();
                            ds.body = "";
                            ds.emailfrom = msg.From[0].Address.ToString();
                            ds.emailto = mailbox;
                            ds.sender_id = Funzioni.Contatore("mittenti");
                            ds.subject = "";
                            ds.status = "PENDING";

                            ds.InsertMittente();

                            tipoTec = TipoMessaggioTecnico.isPending;
                        }
                    }
                    //spediscili

                    if ((tipoTec == TipoMessaggioTecnico.isPending) || (tipoTec == TipoMessaggioTecnico.isPendingRequest) || (tipoTec == TipoMessaggioTecnico.isUnspecified))
                    {
                        string aId;
                        aId = "<NO ID>";
                        if (msg.MessageId != null)
                        {
                            aId = msg.MessageId.Id;
                        }

                        VELMERIXStatus.AddStatus("BLOCKED MESSAGE " + aId + ". SENDING TO SPAM.", VELMERIXStatus.TypeTipoRiga.WN);
                        // An empty SpamEmail setting turns off the spam copy.
                        if (Globale.SpamEmail != "")
                        {
                            VELMERIXReplyMessage(msg, Funzioni.TypeEmail.SPAM, mailbox);
                        }

                        // An unknown sender gets the RISERVATO answer, which carries a link; a
                        // certified sender whose certificate failed gets the BLOCCATO answer.
                        if (nCertif == -1)
                        {
                            if (!Blocked)
                            {
                                VELMERIXReplyMessage(msg, Funzioni.TypeEmail.RISERVATO, mailbox);
                            }
                        }
                        else
                        {
                            if (!Blocked)
                            {
                                VELMERIXReplyMessage(msg, Funzioni.TypeEmail.BLOCCATO, mailbox);
                            }
                        }
                    }
                }
                else
                {
                    // With WaitSpam on, only senders already over the attempt limit while PENDING,
                    // or BLOCKED, are blocked; attempts are not increased below the limit.
                    nSender = Cls_Sender.TrovaMittente(msg.From[0].Address);
                    if (nSender != -1)
                    {
                        Cls_Sender sndr;
                        sndr = new Cls_Sender();
                        sndr.GetMittente(nSender);

                        switch (sndr.status)
                        {
                            case "PENDING":
                                {
                                    if (sndr.attempts >= Globale.MaxTentativi)
                                    {
                                        Blocked = true;
                                        tipoTec = TipoMessaggioTecnico.isPendingBlock;
                                        sndr.attempts++;
                                        sndr.lastattempt = DateTime.Now.ToOADate();
                                        sndr.UpdateMittente();
                                    }
                                    break;
                                }
                            case "BLOCKED":
                                {
                                    tipoTec = TipoMessaggioTecnico.isBlocked;
                                    Blocked = true;
                                    sndr.attempts++;
                                    sndr.UpdateMittente();
                                    break;
                                }
                        }
                    }

                    //messaggio deve andare in waiting
                    if (tipoTec == TipoMessaggioTecnico.isUnspecified)
                    {
                        // The message is recorded with action WAIT under its spool file name, and
                        // the POP3 loop keeps that file in TEMP.
                        tipoTec = TipoMessaggioTecnico.isInWaiting;
                        Cls_WaitingMail wmail;

                        if (msg.MessageId == null)
                        {
                            wmail = new Cls_WaitingMail(Funzioni.Contatore("WaitingEmail"), "<NO ID>", nomefile, msg.From[0].Address, mailbox, Cls_WaitingMail.ActionType.WAIT, msg.Subject);
                        }
                        else
                        {

                            wmail = new Cls_WaitingMail(Funzioni.Contatore("WaitingEmail"), msg.MessageId.Id, nomefile, msg.From[0].Address, mailbox, Cls_WaitingMail.ActionType.WAIT, msg.Subject);
                        }

                        wmail.InsertWaitingMail();
                    }

                }
            }

            // Counts the verdict and returns whether it is accepted; ProcessEmail turns false into
            // WAIT or SPAM. isPendingRequest returns true, so such mail is delivered even though a
            // reply was sent.
            return IncrementaStats(tipoTec);
        }

        /// <summary>
        /// Logs the client's error and throws a new exception carrying the message number. That
        /// ends processing of this mailbox and, through DownloadEmail, the rest of the run.
        /// </summary>
        private void Pop3_DeleteMessage(Cls_PopDownload popdl, int AMsgNo)
        {
            try
            {
                popdl.p3client.Delete(AMsgNo);
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 8, ex.GetType().ToString());
                throw new Exception("Cannot delete message num " + AMsgNo.ToString());
            }
        }

        /// <summary>
        /// Builds a report only for the mailbox equal to Globale.ReportMail, and only once
        /// ReportDays have passed since the last report, comparing OLE dates in days. The body
        /// lists logged errors and unsent mails and attaches the files of failed outgoing mails. If
        /// neither section applies, the id stays empty and nothing is saved or recorded. Example:
        /// with ReportDays 7, a last report 6 days old blocks a new one, while one 7 days old
        /// allows it.
        /// </summary>
        private MessaggioScaricato ReportMessage(Cls_PopDownload popdl, string mailbox)
        {
            #region Variable Declaration
            MessaggioScaricato OneMail;
            #endregion

            OneMail = new MessaggioScaricato();

            OneMail.id = "";
            OneMail.originalAMsgNo = -1;


            try
            {

                Cls_Report rpt;


                if (mailbox == Globale.ReportMail)
                {
                    #region Variable Declaration

                    string nomefile;
                    string nomefilecompleto;

                    rpt = new Cls_Report();
                    rpt.SelectReport_Last();
                    #endregion

                    if (rpt.sentdate + Settings.Default.ReportDays <= DateTime.Now.ToOADate())
                    {
                        Rebex.Mail.MailMessage msg;
                        msg = new MailMessage();

                        nomefile = popdl.popserver + "(REPORTMESSAGE).eml";
                        nomefilecompleto = Globale.PercorsoVELMERIX + @"\TEMP\" + nomefile;

                        //errori
                        if (VELMERIXErrori.getCount() > 0)
                        {
                            // The header is set up only once, by whichever section needs the
                            // message first.
                            if (OneMail.id == "")
                            {
                                OneMail.id = "REPORTMESSAGE";
                                OneMail.tipo = TipoMessaggioScaricato.REPORT;
                                OneMail.oSize = 0;
                                OneMail.nomefile = nomefilecompleto;

                                msg.Subject = "VELMERIX ADMIN - REPORT MESSAGE";
                                msg.From.Add(new MailAddress("CSMADMIN", "CSMADMIN"));
                                msg.To.Add(new MailAddress(mailbox));
                                msg.Priority = MailPriority.High;

                            }



                            OneMail.originalAMsgNo = -1;

                            // Assigns rather than appends, so the error section starts the body.
                            msg.BodyText = "There are " + VELMERIXErrori.getCount().ToString() + " error\\s in the Error Log: ";

                            // Each line gives the index, the error code in parentheses and the
                            // detail.
                            for (int i = 0; i < VELMERIXErrori.getCount(); i++)
                            {
                                msg.BodyText += "\n\t" + (i + 1).ToString() + " - (" + VELMERIXErrori.getErrore(i).codice + ") " + VELMERIXErrori.getErrore(i).dettaglio + ".";
                            }

                            msg.BodyText += "\n\n";
                        }


                        //mail non inviate
                        if (Cls_UnsentEmail.Count() > 0)
                        {
                            List<int> em;
                            DataTable dtTmp;

                            Cls_OutgoingMail OutM;

                            em = new List<int>();
                            // Outgoing mails in error; their files are attached from the OUTSMTP
                            // folder below.
                            dtTmp = Cls_OutgoingMail.GetTableError();

                            if (dtTmp != null)
                            {
                                if (dtTmp.Rows.Count > 0)
                                {
                                    foreach (DataRow rw in dtTmp.Rows)
                                    {
                                        OutM = new Cls_OutgoingMail();
                                        OutM.SelectMailUscita(rw);
                                        em.Add(OutM.outgoingmail_id);
                                    }
                                }
                            }


                            if (em.Count > 0)
                            {
                                if (msg == null)
                                {
                                    msg = new MailMessage();
                                }

                                if (OneMail.id == "")
                                {
                                    OneMail.id = "REPORTMESSAGE";
                                    OneMail.tipo = TipoMessaggioScaricato.REPORT;
                                    OneMail.oSize = 0;
                                    OneMail.nomefile = nomefilecompleto;

                                    msg.Subject = "VELMERIX ADMIN - REPORT MESSAGE";
                                    msg.From.Add(new MailAddress("CSMADMIN", "CSMADMIN"));
                                    msg.To.Add(new MailAddress(mailbox));
                                    msg.Priority = MailPriority.High;

                                }



                                OneMail.originalAMsgNo = -1;

                                msg.BodyText += "There are " + Cls_UnsentEmail.Count().ToString() + " unsent e-mail(s): ";

                                //unsent from SMTP list
                                msg.BodyText += "\nFrom Outgoing Mail List ";

                                for (int i = 0; i < em.Count; i++)
                                {
                                    Cls_OutgoingMail outMail;
                                    outMail = new Cls_OutgoingMail();
                                    outMail.GetMailUscita(em[i]);

                                    msg.BodyText += "\n\t" + (i + 1).ToString() + " - [" + Path.GetFileName(outMail.filename) + "] Mail from: " + outMail.from + ", to: " + outMail.to + ", Date: " + DateTime.FromOADate(outMail.dttime) + ", Error: " + outMail.lasterror;
                                    msg.Attachments.Add(new Attachment(Globale.PercorsoVELMERIX + @"\OUTSMTP\" + outMail.filename));
                                }

                                // Unsent mails not in the outgoing list are reported only as a
                                // number; for example, 5 unsent with 3 listed prints 2.
                                if ((Cls_UnsentEmail.Count() - em.Count) > 0)
                                {
                                    msg.BodyText += "\nIn the STMP directory; " + (Cls_UnsentEmail.Count() - em.Count).ToString();
                                }

                            }
                        }


                        // The report is saved and recorded only when some section was written, so
                        // the interval keeps running from the last report actually built.
                        if (OneMail.id != "")
                        {
                            msg.Save(nomefilecompleto);

                            FileStream FS;

                            FS = new FileStream(nomefilecompleto, FileMode.Open);
                            OneMail.oSize = FS.Length;
                            FS.Close();

                            Cls_Report rpt2;
                            rpt2 = new Cls_Report();
                            rpt2.sentdate = DateTime.Now.ToOADate();
                            rpt2.body = msg.BodyText;
                            rpt2.emailTo = mailbox;
                            rpt2.title = "REPORT MESSAGE";
                            rpt2.InsertReport();

                        }
                    }
                }
            }
            catch (Exception)
            {
                VELMERIXErrori.AddErrore("Cant create report message", 54);
            }

            return OneMail;

        }

        /// <summary>
        /// Saves every attachment whose name passes PercorsoAllegato into TEMP and lists their
        /// paths; the attachments stay on the message.
        /// </summary>
        private void EstraiAttachment(ref MailMessage msg, ref List<string> fList)
        {
            string pathSave;
            pathSave = Globale.PercorsoVELMERIX + @"\TEMP";

            fList = new List<string>();

            foreach (Attachment allegato in msg.Attachments)
            {
                string percorsoAllegato = PercorsoAllegato(pathSave, allegato.FileName);
                if (percorsoAllegato == null)
                {
                    continue;
                }

                allegato.Save(percorsoAllegato);
                fList.Add(percorsoAllegato);
            }
        }

        /// <summary>
        /// Returns the TEMP path for an attachment, or null when the name has no file part, is made
        /// only of dots and spaces, or would resolve outside the folder. Only the last segment of
        /// the name is used, so ..\x.bmp becomes x.bmp. The folder comparison ignores case.
        /// </summary>
        private static string PercorsoAllegato(string pathSave, string nomeAllegato)
        {
            string nome = Path.GetFileName(nomeAllegato);
            if (string.IsNullOrEmpty(nome) || nome.Trim('.', ' ').Length == 0)
            {
                return null;
            }

            string percorso = pathSave + @"\" + nome;
            string cartella = Path.GetFullPath(pathSave).TrimEnd(Path.DirectorySeparatorChar);
            if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(percorso)), cartella, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return percorso;
        }

        /// <summary>
        /// Saves and removes the attachments that match nomefile. A pattern of the form *.ext
        /// matches by extension and any other name matches exactly, both ignoring case and
        /// surrounding spaces. The caller's list is replaced, and on an error it keeps the paths
        /// gathered so far.
        /// </summary>
        private void EstraiAttachment(ref MailMessage msg, ref List<string> fList, string nomefile)
        {
            try
            {
                string pathSave;

                List<int> iRemove = new List<int>();

                pathSave = Globale.PercorsoVELMERIX + @"\TEMP";

                fList = new List<string>();
                for (int i = 0; i < msg.Attachments.Count; i++)
                {
                    Attachment allegato = msg.Attachments[i];

                    if (Path.GetFileNameWithoutExtension(nomefile) == "*")
                    {
                        if (Path.GetExtension(allegato.FileName.ToUpper().Trim()) == Path.GetExtension(nomefile.ToUpper().Trim()))
                        {
                            string percorsoAllegato = PercorsoAllegato(pathSave, allegato.FileName);
                            if (percorsoAllegato != null)
                            {
                                allegato.Save(percorsoAllegato);
                                fList.Add(percorsoAllegato);
                                iRemove.Add(i);
                            }
                        }
                    }
                    else
                    {
                        if (allegato.FileName.ToUpper().Trim() == nomefile.ToUpper().Trim())
                        {
                            string percorsoAllegato = PercorsoAllegato(pathSave, allegato.FileName);
                            if (percorsoAllegato != null)
                            {
                                allegato.Save(percorsoAllegato);
                                fList.Add(percorsoAllegato);
                                iRemove.Add(i);
                            }
                        }
                    }
                }

                // Removes the highest index first so that lower indexes stay valid; with matches
                // at 0 and 2, index 2 is removed and then index 0.
                while (iRemove.Count > 0)
                {
                    msg.Attachments.RemoveAt(iRemove[iRemove.Count - 1]);
                    iRemove.RemoveAt(iRemove.Count - 1);
                }


            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore("EstraiAttachment: " + ex.Message, 60, ex.GetType().ToString());
            }
        }

        /// <summary>
        /// Sends one of three answers for a rejected message. BLOCCATO and RISERVATO reply to the
        /// sender from the mailbox using stored templates. SPAM forwards a summary and the message,
        /// without its attachments, to Globale.SpamEmail. The SPAM case removes msg's attachments
        /// in place, so the spool file saved later lacks them too.
        /// </summary>
        private void VELMERIXReplyMessage(MailMessage msg, Funzioni.TypeEmail tpMail, string mailbox)
        {

            string messId = "<NO ID>";
            if (msg.MessageId != null)
            {
                messId = msg.MessageId.Id;
            }


            string bSent;

            switch (tpMail)
            {
                case Funzioni.TypeEmail.BLOCCATO:
                    {
                        string aBody;
                        string aSubject;

                        PelvaVia.Classi.Parametri.VELMERIXAnswers.typeAnswer aRisp;

                        aRisp = PelvaVia.Classi.Parametri.VELMERIXAnswers.GetRisposta("BLOCCATO");
                        aSubject = aRisp.subject;
                        aBody = aRisp.body;
                        PelvaVia.Classi.VELMERIXStatus.AddStatus("BLOCKED MESSAGE " + messId + ". SENDING BACK.", PelvaVia.Classi.VELMERIXStatus.TypeTipoRiga.WN);
                        Funzioni.Local_SendMail(mailbox, msg.From[0].Address, aSubject, aBody, Funzioni.TypeEmail.BLOCCATO);
                        break;
                    }
                case Funzioni.TypeEmail.RISERVATO:
                    {
                        string aBody;
                        string aSubject;

                        Int32 numn;

                        PelvaVia.Classi.Parametri.VELMERIXAnswers.typeAnswer aRisp;

                        // Derives a key from the timestamp: year, month, day, hour, minute and
                        // second are added, taken mod 10, and 0 is mapped to 10, giving a range of
                        // 1 to 10. Example: parts that add up to 2015 give key 5; a total of 2020
                        // gives 0, which becomes 10.
                        bSent = DateTime.Now.ToString("yyyyMMddHHmmss");
                        numn = Convert.ToInt32(bSent.Substring(0, 4)) + Convert.ToInt32(bSent.Substring(4, 2)) + Convert.ToInt32(bSent.Substring(6, 2)) +
                                Convert.ToInt32(bSent.Substring(8, 2)) + Convert.ToInt32(bSent.Substring(10, 2)) + Convert.ToInt32(bSent.Substring(12, 2));

                        numn = numn % 10;
                        if (numn == 0)
                        {
                            numn = 10;
                        }

                        // The template depends on the NO-SPAM state, which means another database
                        // read.
                        if (noSpamActive())
                        {
                            aRisp = PelvaVia.Classi.Parametri.VELMERIXAnswers.GetRisposta("NONACCETTATO");
                        }
                        else
                        {
                            aRisp = PelvaVia.Classi.Parametri.VELMERIXAnswers.GetRisposta("RISERVA");
                        }
                       
                        aBody = aRisp.body;
                        aBody += "\n" + aRisp.website;
                        // The link carries both addresses encoded with that key, plus D, the plain
                        // timestamp the key was computed from.
                        aBody += "T=" + PelvaVia.Classi.Funzioni.Crypt(mailbox, numn);
                        aBody += "&F=" + PelvaVia.Classi.Funzioni.Crypt(msg.From[0].Address, numn);
                        aBody += "&D=" + bSent;

                        aSubject = aRisp.subject;
                        PelvaVia.Classi.VELMERIXStatus.AddStatus("BLOCKED MESSAGE " + messId + ". SENDING RESPONSE.", PelvaVia.Classi.VELMERIXStatus.TypeTipoRiga.WN);
                        Funzioni.Local_SendMail(mailbox, msg.From[0].Address, aSubject, aBody, Funzioni.TypeEmail.RISERVATO);
                        break;
                    }
                case Funzioni.TypeEmail.SPAM:
                    {
                        MailMessage SpamMsg;
                        SpamMsg = new MailMessage();
                        SpamMsg.From.Add(new Rebex.Mime.Headers.MailAddress(mailbox));
                        SpamMsg.To.Add(new Rebex.Mime.Headers.MailAddress(Globale.SpamEmail));
                        SpamMsg.Subject = "[VELMERIX-SPAM]";
                        SpamMsg.BodyText = "\tFrom : " + msg.From[0].DisplayName + " <" + msg.From[0].Address + ">";

                        SpamMsg.BodyText += "\n\tTo : ";
                        for (int i = 0; i < msg.To.Count; i++)
                        {
                            if (i != 0)
                            {
                                SpamMsg.BodyText += "\n\t\t";
                            }

                            SpamMsg.BodyText += msg.To[i].DisplayName + " <" + msg.To[i].Address + ">";
                        }

                        SpamMsg.BodyText += "\n\tObject : " + msg.Subject;
                        SpamMsg.BodyText += "\n\tAttachments : " + msg.Attachments.Count.ToString();
                        for (int i = 0; i < msg.Attachments.Count; i++)
                        {
                            SpamMsg.BodyText += "\n\t\t" + msg.Attachments[i].DisplayName + " <" + msg.Attachments[i].FileName + ">";
                        }

                        // Counted before the removal loop, because Count shrinks as attachments
                        // are removed.
                        int nAtt = msg.Attachments.Count;
                        for (int i = 0; i < nAtt; i++)
                        {
                            msg.Attachments.RemoveAt(0);
                        }

                        string allMsgF;

                        // Example: with _SessionNSpam at 42 the file is MESSAGE000042.eml, and the
                        // counter moves to 43.
                        allMsgF = "MESSAGE" + _SessionNSpam.ToString("000000") + ".eml";
                        _SessionNSpam++;
                        allMsgF = Globale.PercorsoVELMERIX + @"\TEMP\" + allMsgF;
                        msg.Save(allMsgF);

                        SpamMsg.Attachments.Add(new Attachment(allMsgF));

                        Funzioni.Local_SendMail(SpamMsg, Funzioni.TypeEmail.SPAM);
                        File.Delete(allMsgF);

                        break;
                    }
            }
        }

        /// <summary>
        /// Succeeds only when exactly one attachment with the certificate extension is found. It
        /// records that certificate and a certified sender for the From address, then copies the
        /// file into Rec_Certificate under its own name. It returns false if either insert returned
        /// -1; the file is copied even then.
        /// </summary>
        private bool RecuperaCertificato(MailMessage msg)
        {
            List<string> fList = new List<string>();
            bool tRec;

            tRec = false;

            EstraiAttachment(ref msg, ref fList, "*." + Settings.Default.CertificateExtension);

            if (fList.Count == 1)
            {
                int nRes;
                Cls_Certificate tCert;

                tCert = new Cls_Certificate();
                tCert.certificate_id = Funzioni.Contatore("Rec_Certificate");
                tCert.description = "Received certificate";
                tCert.filedata = File.GetCreationTime(fList[0]).ToOADate();
                tCert.filename = Path.GetFileName(fList[0]);
                tCert.insertdate = DateTime.Now.ToOADate();

                nRes = tCert.InsertCertificato_Rec();
                if (nRes != -1)
                {
                    Cls_CertifiedSender nsnd;

                    nsnd = new Cls_CertifiedSender();
                    nsnd.insertdate = DateTime.Now.ToOADate();
                    nsnd.active = true;
                    nsnd.address = msg.From[0].User;
                    nsnd.certificate_id = tCert.certificate_id;
                    nsnd.certifiedsender_id = Funzioni.Contatore("Rec_CertifiedSenders");
                    nsnd.domain = msg.From[0].Host;
                    nsnd.extendedaddress = msg.From[0].Address;
                    nsnd.expiredate = 0;
                    nRes = nsnd.InsertMittenteAttendibile_Rec();
                }

                // File.Delete does nothing when the file is absent, and deleting first lets
                // File.Copy succeed, since it does not overwrite an existing file.
                File.Delete(Globale.PercorsoVELMERIX + @"\Rec_Certificate\" + tCert.filename);
                File.Copy(fList[0], Globale.PercorsoVELMERIX + @"\Rec_Certificate\" + tCert.filename);

                tRec = true;

                if (nRes == -1)
                {
                    tRec = false;
                }
            }

            return tRec;
        }

        private void DeleteFiles(List<string> fList)
        {
            // Example: with three paths the first two are deleted; with one path none is.
            for (int i = 0; i < (fList.Count) - 1; i++) //ultimo è il certificato aggiunto
            {
                File.Delete(fList[i]);
            }

        }

        /// <summary>
        /// Looks up certificate certif_id and extracts the attachments named
        /// &lt;filename&gt;.&lt;extension&gt; from msg. Each one that Funzioni.isCertificato
        /// accepts is compared byte for byte with the stored copy in CERTIFICATE, stopping at the
        /// first match. The extracted files are deleted, and the matching attachments stay removed
        /// from msg.
        /// </summary>
        private bool ConfrontaCertificati(int certif_id, ref MailMessage msg)
        {
            string certName;

            byte[] file1; //certificato univoco
            byte[] file2;
            List<string> fList = new List<string>(); //lista dei certificati del messaggio
            bool xTrovato;

            Cls_Certificate c = new Cls_Certificate();
            c.GetCertificato(certif_id);

            // An id of -1 after the lookup means the certificate was not found, so no comparison
            // is possible.
            if (c.certificate_id == -1)
            {
                return false;
            }

            certName = c.filename + "." + Properties.Settings.Default.CertificateExtension;
            EstraiAttachment(ref msg, ref fList, certName);

            // These one-byte arrays are replaced by the arrays that LeggiFile reads.
            file1 = new byte[1];
            file2 = new byte[1];
            LeggiFile(Globale.PercorsoVELMERIX + @"\CERTIFICATE\" + certName, ref file1);
            xTrovato = false;


            for (int i = 0; ((xTrovato == false) && (i < fList.Count)); i++)
            {
                string nomeFile;
                string certTmp = fList[i];

                nomeFile = Path.GetFileName(certTmp);
                if (Funzioni.isCertificato(certTmp, nomeFile))
                {
                    LeggiFile(certTmp, ref file2);
                    xTrovato = ConfrontaFile(file1, file2);
                }
            }

            foreach (string certTmp in fList)
            {
                File.Delete(certTmp);
            }

            return xTrovato;
        }

        /// <summary>
        /// Compares lengths first, then each byte. Two empty arrays both have upper bound -1 and
        /// compare equal.
        /// </summary>
        private bool ConfrontaFile(byte[] file1, byte[] file2)
        {
            if (file1.GetUpperBound(0) != file2.GetUpperBound(0))
            {
                return false;
            }

            for (long i = 0; i <= file1.GetUpperBound(0); i++)
            {
                if (file1[i] != file2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the caller's array with the whole contents of the file; ReadAllBytes throws if
        /// the file is missing.
        /// </summary>
        private void LeggiFile(string nFile, ref byte[] file1)
        {
            file1 = File.ReadAllBytes(nFile);
        }

        /// <summary>
        /// Maps a verdict to accepted or rejected and increases one counter. Authorization,
        /// certified, certified-site, exception, postmaster and service verdicts count as accepted.
        /// Pending and pending-request count as unknown. Blocked, pending-block, unspecified and
        /// any other value count as blocked. isInWaiting changes no counter, and isPendingRequest
        /// is the only verdict counted as unknown yet accepted.
        /// </summary>
        private bool IncrementaStats(TipoMessaggioTecnico tp)
        {
            bool isAccettato;

            switch (tp)
            {
                case TipoMessaggioTecnico.isAuthorization:
                    isAccettato = true;
                    VELMERIXStats.acceptedmail++;
                    break;
                case TipoMessaggioTecnico.isBlocked:
                    isAccettato = false;
                    VELMERIXStats.blockedmail++;
                    break;
                case TipoMessaggioTecnico.isCertified:
                    isAccettato = true;
                    VELMERIXStats.acceptedmail++;
                    break;
                case TipoMessaggioTecnico.isCertifiedSite:
                    isAccettato = true;
                    VELMERIXStats.acceptedmail++;
                    break;
                case TipoMessaggioTecnico.isException:
                    isAccettato = true;
                    VELMERIXStats.acceptedmail++;
                    break;
                case TipoMessaggioTecnico.isPending:
                    isAccettato = false;
                    VELMERIXStats.unknownmail++;
                    break;
                case TipoMessaggioTecnico.isPendingBlock:
                    isAccettato = false;
                    VELMERIXStats.blockedmail++;
                    break;
                case TipoMessaggioTecnico.isPendingRequest:
                    isAccettato = true;
                    VELMERIXStats.unknownmail++;
                    break;
                case TipoMessaggioTecnico.isPostmaster:
                    isAccettato = true;
                    VELMERIXStats.acceptedmail++;
                    break;
                case TipoMessaggioTecnico.isUnspecified:
                    isAccettato = false;
                    VELMERIXStats.blockedmail++;
                    break;
                case TipoMessaggioTecnico.isVELMERIXService:
                    isAccettato = true;
                    VELMERIXStats.acceptedmail++;
                    break;
                case TipoMessaggioTecnico.isInWaiting:
                    isAccettato = false;
                    break;
                default:
                    isAccettato = false;
                    VELMERIXStats.blockedmail++; //è un errore di questo programma o in waiting list
                    break;
            }

            return isAccettato;

        }

        #endregion

        #region Local Events

        /// <summary>
        /// Signature of OnDispose handlers.
        /// </summary>
        public delegate void OnDisposeEventHandler(object sender, EventArgs e);

        #endregion

    }

}
