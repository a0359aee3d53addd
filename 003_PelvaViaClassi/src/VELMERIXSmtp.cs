using Rebex.Mail;
using Rebex.Net;
using System;

using System.IO;
using System.Linq;

namespace PelvaVia.Classi
{
    /// <summary>
    /// Classe che contiene i metodi per spedire le mail SMTP.
    /// </summary>
    public class VELMERIXSmtp
    {
        const bool DEBUGMODE = false;
        private Smtp smtpClient;
        private string m_host;
        private string m_username;
        private int m_port;
        private string m_password;
        private TlsParameters m_params;
        private SmtpSecurity m_security;
        // True once this connection has logged in: a server refuses a second AUTH on a session.
        private bool m_logged;

        /// <summary>
        /// Rappresenta il tipo security
        /// </summary>
        public SmtpSecurity security
        {
            get { return m_security; }
            set { m_security = value; }
        }
        /// <summary>
        /// Rappresenta la password
        /// </summary>
        public string password
        {
            get { return m_password; }
            set { m_password = value; }
        }
        /// <summary>
        /// Rappresenta la porta
        /// </summary>
        public int port
        {
            get { return m_port; }
            set { m_port = value; }
        }
        /// <summary>
        /// Rappresenta il nome utente
        /// </summary>
        public string username
        {
            get { return m_username; }
            set { m_username = value; }
        }
        /// <summary>
        /// Rappresenta l'host
        /// </summary>
        public string host
        {
            get { return m_host; }
            set { m_host = value; }
        }

        /// <summary>
        /// The numeric values are only labels passed to the attachment code; types not listed in
        /// Spedisci, such as isMail, are sent with no image.
        /// </summary>
        public enum TipoMessaggio
        {
            isException = 22947654,
            isCertify = 62461356,
            isMail = 52367292,
            isRequestWeb = 54328875,
            isRequestFromSite = 76529402,
            isBlock = 94378780,
            isAuthorization = 48154302,
            isNothing = -1,
            // The names the server's analysis switches on. RECEIPT is the mail that brings a
            // certificate (SendMailToCertificate sends it as isCertify), REQUEST comes from the
            // site, WEBREQUEST is the reply pointing to the web request (CSMREPLY).
            RECEIPT = isCertify,
            AUTHORIZATION = isAuthorization,
            BLOCK = isBlock,
            WEBREQUEST = isRequestWeb,
            REQUEST = isRequestFromSite,
            EXCEPTION = isException,
            // No type above means these, and GetTipoMessaggio never returns them.
            CERTIFICATE = 0,
            TRIAL = 1,
        }

        /// <summary>
        /// Costruttore che imposta il client Smtp
        /// </summary>
        public VELMERIXSmtp()
        {
            smtpClient = new Smtp();
            // SMTPUTF8 is switched off so the client never offers that extension to the server,
            // whatever the defaults enable.
            smtpClient.EnabledExtensions = smtpClient.EnabledExtensions & ~SmtpExtensions.SmtpUtf8;
        }
        /// <summary>
        /// Distruttore
        /// </summary>
        ~VELMERIXSmtp()
        {
            if (smtpClient != null)
            {
                // Disconnect is attempted only while connected, so a client that never connected
                // is just disposed.
                if (smtpClient.State == SmtpState.Connected)
                {
                    // A link the server has already closed fails the QUIT; an exception on the
                    // finalizer thread would end the program.
                    try
                    {
                        smtpClient.Disconnect();
                    }
                    catch (Exception)
                    {
                    }
                }
                smtpClient.Dispose();
            }
        }

        /// <summary>
        /// Connette a uno smtp server sulla porta 25
        /// </summary>
        /// <param name="hst">Rappresenta il server</param>
        /// <param name="uname">Rappresenta il nome utente</param>
        /// <param name="pwd">Rappresenta la password</param>
        public void Connect(string hst, string uname, string pwd)
        {
            m_host = hst;
            m_username = uname;
            m_password = pwd;
            // The port is fixed at 25 here regardless of any earlier value of the port property.
            m_port = 25;
            m_params = new TlsParameters();
            // The expected certificate name is the host string exactly as given, so connecting by
            // IP or alias changes which name is matched.
            m_params.CommonName = hst;
            // "Secure" and "Explicit" both mean STARTTLS on the same port; any unknown or null
            // value falls back to an unencrypted connection.
            switch (Globale.SMTPSecurity)
            {
                case "Unsecure":
            m_security = SmtpSecurity.Unsecure;
                    break;
                case "Secure":
                    m_security = SmtpSecurity.Explicit;
                    break;
                case "Explicit":
                    m_security = SmtpSecurity.Explicit;
                    break;
                case "Implicit":
                    m_security = SmtpSecurity.Implicit;
                    break;
                default:
                    m_security = SmtpSecurity.Unsecure;
                    break;
            }
            Connect(false);
        }

        /// <summary>
        /// Connette a uno Smtp Server con il port
        /// </summary>
        /// <param name="hst">Rappresenta il nome server</param>
        /// <param name="uname">Rappresenta il nome utente</param>
        /// <param name="pwd">Rappresenta la password</param>
        /// <param name="prt">Rappresenta il port</param>
        public void Connect(string hst, string uname, string pwd, int prt)
        {
            m_host = hst;
            m_username = uname;
            m_password = pwd;
            m_port = prt;
            m_params = new TlsParameters();
            m_params.CommonName = hst;
            switch (Globale.SMTPSecurity)
            {
                case "Unsecure":
                    m_security = SmtpSecurity.Unsecure;
                    break;
                case "Secure":
                    m_security = SmtpSecurity.Explicit;
                    break;
                case "Explicit":
                    m_security = SmtpSecurity.Explicit;
                    break;
                case "Implicit":
                    m_security = SmtpSecurity.Implicit;
                    break;
                default:
                    m_security = SmtpSecurity.Unsecure;
                    break;
            }
            Connect(false);

        }

        /// <summary>
        /// Connette il server con i parametri
        /// </summary>
        /// <param name="hst">Rappresenta il nome server</param>
        /// <param name="uname">Rappresenta il nome utente</param>
        /// <param name="pwd">Rappresenta la password</param>
        /// <param name="prt">Rappresenta il port </param>
        /// <param name="secs">Rappresenta il tipo di connessione</param>
        /// <param name="useSSL">Vero se usa il ssl</param>
        public void Connect(string hst, string uname, string pwd, int prt, string secs, bool useSSL)
        {
            m_host = hst;
            m_username = uname;
            m_password = pwd;
            m_port = prt;
            m_params = new TlsParameters();
            m_params.CommonName = hst;

            // The security mode comes from the argument here instead of the global setting, with
            // the same mapping and the same unencrypted fallback.
            switch(secs)
            {
              case "Unsecure":
                  m_security = SmtpSecurity.Unsecure;
            break;
              case "Secure":
                  m_security = SmtpSecurity.Explicit;
                break;
                case "Explicit":
                    m_security = SmtpSecurity.Explicit;
                    break;
                case "Implicit":
                    m_security = SmtpSecurity.Implicit;
                    break;
                default:
                    m_security = SmtpSecurity.Unsecure;
                    break;

            }
            Connect(useSSL);
        }
        /// <summary>
        /// Connette il server
        /// </summary>
        /// <param name="hst">Rappresenta il nome server</param>
        /// <param name="uname">Rappresenta il nome utente</param>
        /// <param name="pwd">Rappresenta la password</param>
        /// <param name="prt">Rappresenta il port</param>
        /// <param name="secs">Rappresenta il tipo di conessione</param>
        public void Connect(string hst, string uname, string pwd, int prt, SmtpSecurity secs)
        {
            m_host = hst;
            m_username = uname;
            m_password = pwd;
            m_port = prt;
            m_params = new TlsParameters();
            m_params.CommonName = hst;
            m_security = secs;
            Connect(false);
        }

        /// <summary>
        /// Usato per connettere con le variabili di istanza con i tipi di connessione
        /// </summary>
        /// <param name="useSSL">Usato per utilizzare il TLS</param>
        private void Connect(bool useSSL)
        {
            m_logged = false;
            // With useSSL true the TLS parameters are not passed, so the CommonName set from the
            // host name is not applied to this connection.
            if (useSSL)
            {
                // Null parameters leave certificate checking to the library defaults for the
                // chosen security mode.
                smtpClient.Connect(m_host, m_port, null, m_security);
            }
            else
            {

                smtpClient.Connect(m_host, m_port, m_params, m_security);
            }
        }

        /// <summary>
        /// Usato per inviare un messaggio con il tipo di autenticazione indicato
        /// </summary>
        /// <param name="msg">Rappresenta il messaggio</param>
        /// <param name="tpe">Rappresenta il tipo di messaggio</param>
        /// <param name="smtpauto">Rappresenta il tipo di autenticazione</param>
        public void SendMail(MailMessage msg, TipoMessaggio tpe, string smtpauto)
        {
            // Login runs only when a user name is set, once per connection; a null user name is
            // not equal to "" and still leads to a login attempt.
            if (m_username != "" && !m_logged)
            {
                // Any unrecognised method name, including null, falls back to automatic
                // negotiation.
                switch (smtpauto)
                {
                    case "Auto":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Auto);
                        break;
                    case "CramMD5":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.CramMd5);
                        break;
                    case "DigestMD5":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.DigestMd5);
                        break;
                    case "Login":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Login);
                        break;
                    case "Ntlm":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Ntlm);
                        break;
                    case "Plain":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Plain);
                        break;
                    default:
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Auto);
                        break;
                }
                m_logged = true;
            }
            Spedisci(msg, tpe);
        }

        public void SendMail(MailMessage msg, TipoMessaggio tpe)
        {
            // Takes the login method from the global setting instead of an argument.
            SendMail(msg, tpe, Globale.SMTPAuthentication);
        }

        /// <summary>
        /// Spedisce la mail
        /// </summary>
        /// <param name="msg">Rappresenta il messaggio che inviare</param>
        private void Spedisci(MailMessage msg, TipoMessaggio tpe)
        {
            string percorso = "";
            bool ret;
            string displayCode;
            switch (tpe)
            {
                case TipoMessaggio.isException: //Exception che arriva dal sito
                case TipoMessaggio.isCertify: // La mail che richiede la certificazione
                case TipoMessaggio.isRequestFromSite:
                case TipoMessaggio.isBlock: // Mail di blocco mittente
                case TipoMessaggio.isRequestWeb:
                    // The image is always written to the same fixed file, so two sends running at
                    // once on this path would overwrite or delete each other's attachment.
                    percorso = Globale.PercorsoVELMERIX + "\\OUTSMTP\\001.BMP";
                    // Needs a MessageId and at least one From address; a message with an empty
                    // From list throws here before anything is sent.
                    displayCode = Funzioni.CodexAttachment(tpe, msg.MessageId.Id, msg.From[0].Address);
                    ret = Funzioni.GenerateBMP(percorso, displayCode);
                    if (ret == false)
                    {
                        // Nothing has been attached or sent yet when this is thrown, so the
                        // message is left unchanged.
                        throw new Exception("Cant send e-mail. Cause: Cant create BMP File");
                    }
                    break;
                default: //Un messaggio normale viene spedito senza modificare il body
                    break;
            }

            if (percorso != "")
            {
                // The attachment is added to the caller's message, so sending the same message
                // object again of a system type adds a second image.
                Attachment allegato = new Attachment(percorso);
                msg.Attachments.Add(allegato);
            }
            // A lone recipient with no '@' is dropped before sending, leaving To empty; with two
            // or more recipients no entry is checked.
            if (msg.To.Count == 1 && msg.To[0].Address.IndexOf('@') == -1) msg.To.RemoveAt(0);
            smtpClient.Send(msg);
            // The file is deleted only after Send returns; if Send throws, the image stays on disk
            // and the attachment stays in the message.
            if (percorso != "")
            {
                File.Delete(percorso);
            }
        }

        /// <summary>
        /// Spedisce un email
        /// </summary>
        /// <param name="from">Rappresenta il mittente</param>
        /// <param name="to">Rappresenta il destinatario</param>
        /// <param name="subject">Rappresenta l'oggetto</param>
        /// <param name="body">Rappresena il corpo</param>
        public void SendMail(string from, string to, string subject, string body,TipoMessaggio tpe)
        {
            // Login happens before the addresses are parsed, so a malformed from or to address
            // fails after the session has already authenticated.
            MailMessage msg = new MailMessage();
            if (m_username != "" && !m_logged)
            {
                switch (Globale.SMTPAuthentication)
                {
                    case "Auto":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Auto);
                        break;
                    case "CramMD5":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.CramMd5);
                        break;
                    case "DigestMD5":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.DigestMd5);
                        break;
                    case "Login":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Login);
                        break;
                    case "Ntlm":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Ntlm);
                        break;
                    case "Plain":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Plain);
                        break;
                    default:
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Auto);
                        break;
                }
                m_logged = true;
            }

            msg.From.Add(new Rebex.Mime.Headers.MailAddress(from));

            msg.To.Add(new Rebex.Mime.Headers.MailAddress(to));
            msg.Subject = subject;

            msg.BodyText = body;

            Spedisci(msg, tpe);
        }		/// <summary>
        /// Spedisce un email
        /// </summary>
        /// <param name="from">Rappresenta il mittente</param>
        /// <param name="to">Rappresenta il destinatario</param>
        /// <param name="msg">Rappresenta il messaggio</param>
        /// <param name="tpe">Rappresenta il tipo di messaggio</param>
        public void SendMail(string from, string to, Rebex.Mail.MailMessage msg, TipoMessaggio tpe)
        {
            // Existing senders and recipients of the passed message are replaced, so the caller's
            // message object is changed.
            msg.From.Clear();
            msg.From.Add(new Rebex.Mime.Headers.MailAddress(from));

            msg.To.Clear();
            msg.To.Add(new Rebex.Mime.Headers.MailAddress(to));

            if (m_username != "" && !m_logged)
            {
                switch (Globale.SMTPAuthentication)
                {
                    case "Auto":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Auto);
                        break;
                    case "CramMD5":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.CramMd5);
                        break;
                    case "DigestMD5":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.DigestMd5);
                        break;
                    case "Login":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Login);
                        break;
                    case "Ntlm":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Ntlm);
                        break;
                    case "Plain":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Plain);
                        break;
                    default:
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Auto);
                        break;
                }
                m_logged = true;
            }
            Spedisci(msg, tpe);
        }

        public void SendMail(string to, Rebex.Mail.MailMessage msg, TipoMessaggio tpe)
        {
            // Only the recipients are replaced; the sender of the passed message is kept as it is.
            msg.To.Clear();
            msg.To.Add(new Rebex.Mime.Headers.MailAddress(to));

            if (m_username != "" && !m_logged)
            {
                switch (Globale.SMTPAuthentication)
                {
                    case "Auto":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Auto);
                        break;
                    case "CramMD5":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.CramMd5);
                        break;
                    case "DigestMD5":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.DigestMd5);
                        break;
                    case "Login":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Login);
                        break;
                    case "Ntlm":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Ntlm);
                        break;
                    case "Plain":
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Plain);
                        break;
                    default:
                        smtpClient.Login(m_username, m_password, SmtpAuthentication.Auto);
                        break;
                }
                m_logged = true;
            }
            Spedisci(msg, tpe);
        }

        public void Dispose()
        {
            // The client is disposed without disconnecting first, unlike the finalizer.
            smtpClient.Dispose();
        }

        public void Disconnect()
        {
            smtpClient.Disconnect();
        }
    }
}
