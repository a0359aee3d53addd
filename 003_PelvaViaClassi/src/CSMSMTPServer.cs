using System;
using System.Data;
using System.IO;

namespace PelvaVia.Classi
{
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    using Rebex.Mail;

    using PelvaVia.Classi.Oggetti;

    /// <summary>
    /// The local SMTP service. Mail clients on this machine hand their mail over on port
    /// Globale.SMTPSrv, where SMTPProcessor queues it in OUTSMTP; a timer sends what is queued
    /// there through the sender's account, or the global SMTP settings when the account has no
    /// SMTP server. A mail that fails keeps its file and its row, with the cause in LastError, and
    /// is tried again only at the next Start.
    /// </summary>
    public class CSMSMTPServer
    {
        #region Private

        private const int INTERVALLO_INVIO = 5000;

        private TcpListener _listener;
        private Thread _threadAscolto;
        private Timer _timerInvio;
        private int _lastIDread = -1;
        private bool _attivo = false;
        private readonly object _lockInvio = new object();

        #endregion

        /// <summary>
        /// Returns false, with the cause in the error log, when the port cannot be opened.
        /// </summary>
        public bool Start()
        {
            try
            {
                // Loopback only: an open relay sending with the user's accounts must not be
                // reachable from other machines.
                _listener = new TcpListener(IPAddress.Loopback, Globale.SMTPSrv);
                _listener.Start();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore("SMTP Server: can't listen on port " + Globale.SMTPSrv.ToString() + ". " + ex.Message, 502);
                return false;
            }

            _attivo = true;
            _lastIDread = -1;

            _threadAscolto = new Thread(Ascolta);
            _threadAscolto.IsBackground = true;
            _threadAscolto.Start();

            // Armed only once assigned: a first pass that ran before would find no timer to arm again.
            _timerInvio = new Timer(InviaCoda, null, Timeout.Infinite, Timeout.Infinite);
            _timerInvio.Change(0, Timeout.Infinite);
            return true;
        }

        public void Stop()
        {
            lock (_lockInvio)
            {
                if (!_attivo)
                {
                    return;
                }
                _attivo = false;
                _timerInvio.Dispose();
            }
            // Makes the waiting AcceptSocket throw, which ends the listening thread.
            _listener.Stop();
        }

        private void Ascolta()
        {
            while (_attivo)
            {
                Socket socket;
                try
                {
                    socket = _listener.AcceptSocket();
                }
                catch (Exception)
                {
                    break;
                }

                Thread sessione = new Thread(new SMTPProcessor(socket).Process);
                sessione.IsBackground = true;
                sessione.Start();
            }
        }

        private void InviaCoda(object state)
        {
            try
            {
                InviaPosta();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore("SMTP Server: " + ex.Message, 503, ex.GetType().ToString());
            }

            // One-shot timer armed again after each pass, so passes never overlap.
            lock (_lockInvio)
            {
                if (_attivo)
                {
                    _timerInvio.Change(INTERVALLO_INVIO, Timeout.Infinite);
                }
            }
        }

        private void InviaPosta()
        {
            DataTable dt = Cls_OutgoingMail.GetTable(_lastIDread);

            foreach (DataRow dr in dt.Rows)
            {
                if (!_attivo)
                {
                    return;
                }

                Cls_OutgoingMail outMail = new Cls_OutgoingMail();
                outMail.SelectMailUscita(dr);
                if (outMail.outgoingmail_id > _lastIDread)
                {
                    _lastIDread = outMail.outgoingmail_id;
                }

                string nomefile = Globale.PercorsoVELMERIX + "\\OUTSMTP\\" + outMail.filename;
                try
                {
                    MailMessage msg = new MailMessage();
                    msg.Load(nomefile);

                    // A sender without an account of its own leaves smtpserver empty, and
                    // SMTP_SendMail then uses the global settings.
                    Cls_MyeMail myem = new Cls_MyeMail();
                    if (msg.From.Count > 0)
                    {
                        myem.getEmail(msg.From[0].Address);
                    }

                    Funzioni.SMTP_SendMail(msg, outMail.emailtype, myem);

                    outMail.DeleteMailUscita();
                    File.Delete(nomefile);
                }
                catch (Exception ex)
                {
                    outMail.lasterror = ex.Message;
                    outMail.UpdateMailUscita();
                }
            }
        }
    }
}
