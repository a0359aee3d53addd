/*
 * Reads and writes retrieve requests in the backup database. Insert queues an Emails row for a
 * mailbox, and GetCountRetrieveMail and GetRetrieveMails find a mailbox's requests. Each listed
 * row can become a Cls_Retrieve, whose RetrieveMail loads and decompresses the stored message and
 * whose DeleteMessage removes the request. Every method creates its own MSCODBC and disposes it in
 * finally, so no connection outlives a call. Requests are found by Recipient and removed by
 * Retrieve_ID, and Insert checks for no duplicates, so one Email_ID can be queued several times.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using Rebex.Mail;

namespace PelvaViaBackup.Classi
{
    /// <summary>
    /// A retrieve request (table Retrieves): the backed-up e-mail Email_ID is to be handed back to
    /// the mailbox Recipient at its next download.
    /// </summary>
    public class Cls_Retrieve
    {
        #region Variabili

        public int retrieve_id;
        public int email_id;

        #endregion

        public Cls_Retrieve()
        {
            // -1 marks an instance not built from a row; Insert needs email_id to be set by the
            // caller first.
            retrieve_id = -1;
            email_id = -1;
        }

        public Cls_Retrieve(DataRow dRow)
        {
            // Convert.ToInt32 accepts whatever integer or decimal type the ODBC driver returns,
            // where a direct cast would need exactly Int32.
            retrieve_id = Convert.ToInt32(dRow["Retrieve_ID"]);
            email_id = Convert.ToInt32(dRow["Email_ID"]);
        }

        #region METODI STATICI

        /// <summary>
        /// The number of e-mails to retrieve for the mailbox; 0 on error (logged).
        /// </summary>
        public static int GetCountRetrieveMail(string mailbox)
        {
            MSCODBC connDb = new MSCODBC();
            int ret = 0;
            String sql = "SELECT COUNT(*) FROM Retrieves WHERE Recipient = ?";

            try
            {
                connDb.connessione.Open();
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                cmd.Parameters.Add(new OdbcParameter("Recipient", mailbox));
                // COUNT(*) can come back as a 64-bit value, which Convert.ToInt32 narrows and
                // which would overflow above int.MaxValue.
                ret = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.Parameters.Clear();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nGetCountRetrieveMail", 7012);
                // 0 on error as well, so only the log tells a failure apart from an empty queue.
                ret = 0;
            }
            finally
            {
                connDb.connessione.Close();
                connDb.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// The mailbox's retrieve requests, oldest first.
        /// </summary>
        public static DataTable GetRetrieveMails(string mailbox)
        {
            MSCODBC connDb = new MSCODBC();
            DataTable dt = new DataTable();
            String sql = "SELECT Retrieve_ID, Email_ID FROM Retrieves WHERE Recipient = ? ORDER BY Retrieve_ID";

            try
            {
                // The connection is not opened here: GetDataTable opens it itself, and Open would
                // fail on a connection that is already open.
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                cmd.Parameters.Add(new OdbcParameter("Recipient", mailbox));
                // GetDataTable rethrows, so its failures reach the catch below and dt stays an
                // empty table with no columns.
                dt = connDb.GetDataTable(cmd);
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nGetRetrieveMails", 7013);
            }
            finally
            {
                connDb.Dispose();
            }
            return dt;
        }

        #endregion

        #region METODI PUBBLICI

        /// <summary>
        /// The backed-up mail, decompressed; null when it is missing (logged).
        /// </summary>
        public MailMessage RetrieveMail()
        {
            MSCODBC connDb = new MSCODBC();
            MailMessage msg = null;
            String sql = "SELECT DataMessage FROM Emails WHERE Email_ID = ?";

            try
            {
                connDb.connessione.Open();
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                cmd.Parameters.Add(new OdbcParameter("Email_ID", email_id));
                object data = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                cmd.Dispose();

                // ExecuteScalar gives null when no row matches and DBNull when DataMessage is
                // NULL; both become one logged error and a null result.
                if (data == null || data == DBNull.Value)
                    throw new Exception("Backup e-mail " + email_id.ToString() + " not found");

                MemoryStream gzStrm = new MemoryStream((byte[])data);
                // Undoes the compression applied by InsertEmail in Cls_BackupEmailLocal.
                MemoryStream strm = Funzioni.GunzipDecompress(ref gzStrm);
                // Rewinds so that Load reads the decompressed message from its start.
                strm.Position = 0;
                msg = new MailMessage();
                msg.Load(strm);
                strm.Close();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nRetrieveMail", 7014);
                msg = null;
            }
            finally
            {
                connDb.connessione.Close();
                connDb.Dispose();
            }
            return msg;
        }

        /// <summary>
        /// Queues the backed-up e-mail for the mailbox (FENLEVEL's Restore); -1 on error (logged).
        /// </summary>
        public int Insert(string mailbox)
        {
            MSCODBC connDb = new MSCODBC();
            int ret = 1;
            String sql = "INSERT INTO Retrieves (Email_ID, Recipient) VALUES (?, ?)";

            try
            {
                connDb.connessione.Open();
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                cmd.Parameters.Add(new OdbcParameter("Email_ID", email_id));
                cmd.Parameters.Add(new OdbcParameter("Recipient", mailbox));
                // 1 when the request is stored; retrieve_id is not read back, so DeleteMessage on
                // this same instance cannot remove the new row.
                ret = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nInsert", 7017);
                ret = -1;
            }
            finally
            {
                connDb.connessione.Close();
                connDb.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Removes the request only: the e-mail stays in the backup.
        /// </summary>
        public int DeleteMessage()
        {
            MSCODBC connDb = new MSCODBC();
            int ret = 1;
            String sql = "DELETE FROM Retrieves WHERE Retrieve_ID = ?";

            try
            {
                connDb.connessione.Open();
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                cmd.Parameters.Add(new OdbcParameter("Retrieve_ID", retrieve_id));
                // 0 when the request is already gone, for example after an earlier delete, and
                // this is not treated as an error.
                ret = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nDeleteMessage", 7016);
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
