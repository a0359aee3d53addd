/*
 * Stores a MailMessage in the backup database. It gets the sender, recipient, CC, BCC and account
 * strings through Funzioni, saves and gzip-compresses the whole message, inserts it into Emails,
 * and then records the account in Accounts. Both statements run on one MSCODBC connection, opened
 * here and closed in finally. Errors are logged with code 7011, together with the SQL text that
 * was being run.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using Rebex.Mail;

namespace PelvaViaBackup.Classi
{
    /// <summary>
    /// Una e-mail conservata nel backup locale (tabella Emails).
    /// </summary>
    public class Cls_BackupEmailLocal
    {
        #region METODI PUBBLICI

        /// <summary>
        /// Writes the message, gzip-compressed, with the addresses it can be searched by, for its
        /// account: the mailbox VELMERIX_Server put in X-VELMERIX-Account, else the first recipient
        /// (imported mail). Returns the rows written, -1 on error (logged).
        /// </summary>
        public int InsertEmail(MailMessage msg)
        {
            MSCODBC connDb = new MSCODBC();
            // The first ExecuteNonQuery overwrites it, so the result is that insert's row count;
            // the Accounts insert does not change it.
            int ret = 1;
            // Declared outside the try so the catch can log the statement being run; it is still
            // empty if the failure came before the first INSERT was built.
            String sql = "";

            try
            {
                // Outlook's internal addresses (/o=.../cn=) come back from GetFrom as user@org.local.
                List<string> intMails = new List<string>();
                // The sender is empty when the message has no From; intMails is passed to every
                // address conversion below, the account's included.
                string sender = msg.From.Count > 0 ? Funzioni.GetFrom(msg.From[0], intMails) : "";
                string recipients = Funzioni.MailMessage_ToStr(msg, intMails);
                string cc = Funzioni.MailMessage_CCStr(msg, intMails);
                string bcc = Funzioni.MailMessage_BCCStr(msg, intMails);
                string messageid = msg.MessageId != null ? msg.MessageId.ToString() : "";
                string account = Funzioni.GetHeader(ref msg, "X-VELMERIX-Account").Trim();
                // With no header and no To, the account stays empty, and the empty value is still
                // written to Emails and to Accounts.
                if (account == "" && msg.To.Count > 0) account = Funzioni.GetFrom(msg.To[0], intMails);

                MemoryStream strm = new MemoryStream();
                msg.Save(strm);
                // RetrieveMail in Cls_Retrieve undoes this with GunzipDecompress before loading
                // the message.
                MemoryStream gzStrm = Funzioni.GunzipCompress(strm);
                byte[] data = gzStrm.ToArray();
                strm.Close();
                gzStrm.Close();

                sql = "INSERT INTO Emails (Account, MessageID, Sender, Recipients, CC, BCC, Subject, DateMessage, InsertDate, DataMessage) ";
                // ODBC binds the ? placeholders by position, so the Add calls below must follow
                // this column order; the names given to OdbcParameter play no part in binding.
                sql += "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

                connDb.connessione.Open();
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                cmd.Parameters.Add(new OdbcParameter("Account", account));
                cmd.Parameters.Add(new OdbcParameter("MessageID", messageid));
                cmd.Parameters.Add(new OdbcParameter("Sender", sender));
                cmd.Parameters.Add(new OdbcParameter("Recipients", recipients));
                cmd.Parameters.Add(new OdbcParameter("CC", cc));
                cmd.Parameters.Add(new OdbcParameter("BCC", bcc));
                cmd.Parameters.Add(new OdbcParameter("Subject", msg.Subject));
                // LocalTime puts the message's own date in local time, matching InsertDate, which
                // comes from DateTime.Now.
                cmd.Parameters.Add(new OdbcParameter("DateMessage", msg.Date.LocalTime));
                cmd.Parameters.Add(new OdbcParameter("InsertDate", DateTime.Now));
                cmd.Parameters.Add(new OdbcParameter("DataMessage", data));
                ret = cmd.ExecuteNonQuery();
                cmd.Dispose();

                // The account joins the list an ADMINISTRATOR sees (Cls_User).
                sql = "INSERT IGNORE INTO Accounts (Recipient) VALUES (?)";
                // INSERT IGNORE makes MariaDB skip a row that would break a unique key instead of
                // failing, so an account already listed does not make the method fail.
                cmd = new OdbcCommand(sql, connDb.connessione);
                cmd.Parameters.Add(new OdbcParameter("Recipient", account));
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                // If the Accounts insert fails, the Emails row is already stored, yet -1 is
                // returned, since no transaction joins the two statements.
                VELMERIXErrori.AddErrore(ex.Message + "\nInsertEmail" + sql, 7011);
                ret = -1;
            }
            finally
            {
                connDb.connessione.Close();
                connDb.Dispose();
            }
            return ret;
        }

        #endregion
    }
}
