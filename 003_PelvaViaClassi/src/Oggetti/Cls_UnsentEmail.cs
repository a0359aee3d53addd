using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using Rebex.Mail;

namespace PelvaVia.Classi.Oggetti
{
    /// <summary>
    /// A mail still waiting in the OUTSMTP folder. The files there are the queue: each has its
    /// OutgoingEmail row (Cls_OutgoingMail) until sent, and a row whose sending failed keeps the
    /// cause in LastError.
    /// </summary>
    public class Cls_UnsentEmail
    {
        #region PROPERTIES

        private Cls_OutgoingMail _outgoingmail;

        public Cls_OutgoingMail outgoingmail
        {
            get { return _outgoingmail; }
            set { _outgoingmail = value; }
        }

        private MailMessage _message;

        public MailMessage message
        {
            get { return _message; }
            set { _message = value; }
        }

        private static string CartellaOUTSMTP
        {
            get { return Globale.PercorsoVELMERIX + "\\OUTSMTP"; }
        }

        #endregion

        public Cls_UnsentEmail(Cls_OutgoingMail outMail, MailMessage msg)
        {
            _outgoingmail = outMail;
            _message = msg;
        }

        #region PUBLIC STATIC METODI

        /// <summary>
        /// Mail files waiting in OUTSMTP, with or without a recorded error; the report takes the
        /// ones with an error from the OutgoingEmail list and counts the rest as in the directory.
        /// </summary>
        public static int Count()
        {
            try
            {
                if (Directory.Exists(CartellaOUTSMTP))
                {
                    return Directory.GetFiles(CartellaOUTSMTP, "*.eml").Length;
                }
            }
            catch (Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message, 111, Err.GetType().ToString());
            }
            return 0;
        }

        /// <summary>
        /// The mails sent from this mailbox that wait in OUTSMTP with no error recorded; those
        /// with an error are reported by the report message instead. Never null.
        /// </summary>
        public static List<Cls_UnsentEmail> GetUnsentEmailWithoutError(string mailbox)
        {
            List<Cls_UnsentEmail> lista = new List<Cls_UnsentEmail>();

            try
            {
                DataTable dt = Cls_OutgoingMail.GetTable(-1);

                foreach (DataRow dr in dt.Rows)
                {
                    Cls_OutgoingMail outMail = new Cls_OutgoingMail();
                    outMail.SelectMailUscita(dr);

                    string nomefile = CartellaOUTSMTP + "\\" + outMail.filename;
                    if (outMail.lasterror != "" || !File.Exists(nomefile))
                    {
                        continue;
                    }

                    MailMessage msg = new MailMessage();
                    msg.Load(nomefile);

                    // The row's From may hold a display name too, so the message's own sender
                    // is compared.
                    foreach (Rebex.Mime.Headers.MailAddress addr in msg.From)
                    {
                        if (string.Equals(addr.Address, mailbox, StringComparison.OrdinalIgnoreCase))
                        {
                            lista.Add(new Cls_UnsentEmail(outMail, msg));
                            break;
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message, 111, Err.GetType().ToString());
            }

            return lista;
        }

        #endregion
    }
}
