/*
 * Copies mail into the Imports staging table and then hands it, in date order, to the local backup
 * store. The Outlook path logs on with Redemption, lets the user choose folders and turns each
 * RDOMail into a Rebex MailMessage. The Outlook Express path reads raw message text out of DBX
 * files. Both paths insert through AddMessage, and BackupAllMail then reads the rows back and
 * passes each message to InsertEmail. The click handler empties the table before and after each
 * run, and the progress bar, labels and DoEvents calls keep the form updated while the loops run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using Redemption;
using Microsoft.VisualBasic;
using Rebex.Mail;
using System.IO;

namespace FENLEVEL.Forms
{
    public partial class ImportForm : Form
    {
        public ImportForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Compara data dei messaggi e mette in ordine di data crescente
        /// </summary>
        private static int CompareMailByDate(MailMessage x, MailMessage y)
        {
            // The comparison uses local times, so two dates in different zones that mark the same
            // instant compare as equal and return 0.
            if (x.Date.LocalTime > y.Date.LocalTime)
            {
                return 1;
            }
            else if (x.Date.LocalTime == y.Date.LocalTime)
            {
                return 0;
            }
            else if (x.Date.LocalTime < y.Date.LocalTime)
            {
                return -1;
            }
            return -1;
        }
        // Button event
        private void btnImport_Click(object sender, EventArgs e)
        {
            // Only one of the grouped radio buttons can be checked, so only one import path runs
            // per click.
            try
            {
                // Emptying the table first means BackupAllMail reads only rows staged by this run.
                EmptyImport();
                btnImport.Enabled = false;
                if (rbtnOE.Checked)
                    ImportFromOE();
                if (rbtnOutlook.Checked)
                    ImportFromMSOutlook();
            }
            catch (Exception excp)
            {
                MessageBox.Show(excp.Message);
            }
            finally
            {
                // This runs after success or failure, so staged message bodies never stay in the
                // table between runs.
                EmptyImport();
            }
            btnImport.Enabled = true;
        } // btnImport_Click
        private void EmptyImport()
        {
            MSCODBC fenlevel = new MSCODBC();
            fenlevel.ExecuteSql("TRUNCATE TABLE Imports");
        }
        /// <summary>
        /// Import e-mail from Microsoft Outlook
        /// </summary>
        private bool ImportFromMSOutlook()
        {
            bool Check = false;
            RDOSession session = new RDOSession();
            // The session is logged off in the finally block below, whatever the outcome of the
            // import.
            session.Logon(Missing.Value, Missing.Value, false, false, Missing.Value, Missing.Value);
            FolderSelect frmselect = new FolderSelect(session.Stores);
            List<RDOFolder> retflds = frmselect.SelectFolder();
            try
            {
                // An empty folder selection skips the import, but the method still returns true.
                if (retflds.Count > 0)
                {
                    int TotEmail = CountEmail(retflds);
                    int curper = 0;
                    int per = 0;
                    pbar.Minimum = 0;
                    pbar.Value = 0;
                    pbar.Maximum = TotEmail;
                    lblInfo.Text = "Import e-mail process: " + per.ToString("00") + "%";
                    foreach (RDOFolder fld in retflds)
                    {
                        lblReading.Text = "Reading folder " + fld.Name;
                        // Redemption collections are 1-based, so the loop runs from 1 to Count
                        // inclusive.
                        for (int i = 1; i <= fld.Items.Count; i++)
                        {
                            RDOMail mlitem = (RDOMail)fld.Items[i];
                            pbar.Value += 1;
                            // The percentage is the share of messages done: with 200 messages in
                            // total, after 3 items 0.5 × 3 = 1.5 is floored to 1 and shown as
                            // "01%".
                            double grade = (100f / TotEmail);
                            grade *= pbar.Value;
                            curper = (int)Math.Floor(grade);
                            if (per != curper)
                            {
                                per = curper;
                                lblInfo.Text = "Reading e-mail process: " + per.ToString("00") + "%";
                                Application.DoEvents();
                            }
                            // DoEvents also runs on every tenth message, so the form keeps
                            // responding while the percentage stays the same.
                            if (pbar.Value % 10 == 0) Application.DoEvents();
                            try
                            {
                                // AddMail returns false only after it has shown an error box;
                                // returning here skips BackupAllMail and leaves the staged rows to
                                // be truncated by the caller.
                                if (!AddMail(mlitem)) return false;
                            }
                            catch (Exception exc)
                            {
                                // Other failures are logged with the item index and folder name,
                                // and the loop goes on to the next message.
                                VELMERIXErrori.AddErrore("Cant import e-mail n°" + i.ToString() + ", folder: " + fld.Name + ", error: " + exc.Message);
                            }
                            mlitem = null;
                        }
                    }
                    // The count passed is the total from CountEmail, which includes any messages
                    // that failed to import.
                    BackupAllMail(TotEmail);
                }
                Check = true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
            finally
            {
                retflds = null;
                session.Logoff();
                session = null;
            }
            return Check;
        }
        private void BackupAllMail(int totEmail)
        {
            int per = 0;
            int curper = 0;
            double grade;
            MSCODBC fenlevel = new MSCODBC();
            lblReading.Text = "Writing e-mail";
            lblInfo.Text = "Import e-mail process: " + per.ToString("00") + "%";
            try
            {
                // The query fetches only the ids, in DateMessage order; each full row is loaded
                // separately below.
                string query = "SELECT Import_ID FROM Imports ORDER BY DateMessage";
                fenlevel.connessione.Open();
                OdbcCommand pcm = fenlevel.connessione.CreateCommand();
                pcm.CommandText = query;
                pcm.CommandType = CommandType.Text;
                OdbcDataReader scm = pcm.ExecuteReader();
                pbar.Value = 0;
                // Maximum is set one above the expected count. If the table held more rows than
                // that, setting Value past Maximum would throw and end the loop in the catch
                // below.
                pbar.Maximum = totEmail + 1;
                if (scm != null)
                {
                    PelvaViaBackup.Classi.Cls_BackupEmailLocal bkmail = new PelvaViaBackup.Classi.Cls_BackupEmailLocal();
                    while (scm.Read())
                    {
                        pbar.Value += 1;
                        // A second query per id loads the stored bytes, which RetrieveEmail then
                        // turns back into a MailMessage.
                        query = "SELECT * FROM Imports WHERE Import_ID = " + Convert.ToInt32(scm["Import_ID"]).ToString() + "";
                        DataTable dt = fenlevel.GetDataTableNoOpen(query);
                        MailMessage rbmail = RetrieveEmail(dt.Rows[0]);
                        DateTime dm = rbmail.Date.LocalTime;
                        // With totEmail 40 and pbar.Value 10, this gives 2.5 × 10 = 25, shown as
                        // "25%".
                        grade = (100f / totEmail);
                        grade *= pbar.Value;
                        curper = (int)Math.Floor(grade);
                        if (per != curper)
                        {
                            per = curper;
                            lblInfo.Text = "Import e-mail process: " + per.ToString("00") + "%";
                        }
                        if (pbar.Value % 10 == 0) Application.DoEvents();
                        bkmail.InsertEmail(rbmail);
                    }
                    scm.Close();
                    scm.Dispose();
                }
                MessageBox.Show("E-mail(s) have been imported successfully.");
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
                VELMERIXErrori.AddErrore(x.Message + "\n" + x.StackTrace, 43243242);
            }
            finally
            {
                fenlevel.connessione.Close();
                fenlevel.Close();
                fenlevel.Dispose();
            }
            // The form closes whether the backup succeeded or not; the click handler's finally
            // then empties the table.
            this.Close();
        }
        private MailMessage RetrieveEmail(DataRow dRow)
        {
            MemoryStream strm;
            MailMessage rebml = null;
            try
            {
                // The cast needs the column to come back as a boxed Int32. If it fails before the
                // message object exists, the method returns null.
                int Id = (int)dRow["Import_ID"];
                string Path = PathFENLEVEL() + "\\import\\" + Id + ".eml";
                // The stored MIME bytes are read back from memory. If Load throws, the error is
                // logged and the message object created above is still returned.
                strm = new MemoryStream((byte[])dRow["DataMessage"]);
                rebml = new MailMessage();
                rebml.Load(strm);
            }
            catch (Exception exc)
            {
                VELMERIXErrori.AddErrore(exc.Message, 21504);
            }
            return rebml;
        }
        private MailMessage RetrieveEmail(OdbcDataReader dRead)
        {
            MemoryStream strm;
            MailMessage rebml = null;
            try
            {
                // This does the same work as the DataRow overload, but reads the columns from an
                // open data reader.
                int Id = (int)dRead["Import_ID"];
                string Path = PathFENLEVEL() + "\\import\\" + Id + ".eml";
                strm = new MemoryStream((byte[])dRead["DataMessage"]);
                rebml = new MailMessage();
                rebml.Load(strm);
            }
            catch (Exception exc)
            {
                VELMERIXErrori.AddErrore(exc.Message, 21504);
            }
            return rebml;
        }
        private int CountEmail(List<RDOFolder> retflds)
        {
            int TotEmail = 0;
            foreach (RDOFolder fld in retflds)
            {
                // The totals of all selected folders are added up, so the progress bar covers
                // every message across the whole run.
                TotEmail += fld.Items.Count;
            }
            return TotEmail;
        }
        private bool AddMail(RDOMail mlitem)
        {
            MailMessage rebml = new MailMessage();
            try
            {
                // Each attachment is saved under the Import folder using only its file name,
                // wrapped in a Rebex Attachment, and then the file is deleted.
                int Att = mlitem.Attachments.Count;
                for (int i = 1; i <= Att; i++)
                {
                    RDOAttachment Attacc = mlitem.Attachments[i];
                    string Filename = PelvaViaBackup.Globale.PercorsoFENLEVEL + "\\Import\\" + System.IO.Path.GetFileName(Attacc.FileName);
                    Attacc.SaveAsFile(Filename);
                    Attachment NewAtt = new Attachment(Filename);
                    rebml.Attachments.Add(NewAtt);
                    File.Delete(Filename);
                }
                for (int i = 1; i <= mlitem.Recipients.Count; i++)
                {
                    RDORecipient Recc = mlitem.Recipients[i];
                    // Only To, CC and BCC recipients are copied; recipients of any other type are
                    // skipped.
                    switch (Recc.Type)
                    {
                        case Redemption.RecipientTypes.olBCC:
                            rebml.Bcc.Add(new Rebex.Mime.Headers.MailAddress(Recc.Address, Recc.Name));
                            break;
                        case Redemption.RecipientTypes.olCC:
                            rebml.CC.Add(new Rebex.Mime.Headers.MailAddress(Recc.Address, Recc.Name));
                            break;
                        case Redemption.RecipientTypes.olTo:
                            rebml.To.Add(new Rebex.Mime.Headers.MailAddress(Recc.Address, Recc.Name));
                            break;
                    }
                }
                if (mlitem.HTMLBody != null)
                    rebml.BodyHtml = mlitem.HTMLBody;
                else
                    rebml.BodyHtml = "";
                string txtHeader = "";
                // The text of field 8192030, if present, is treated as a raw header block and
                // parsed by AddHeader.
                if (mlitem.get_Fields(8192030) != null)
                    txtHeader = mlitem.get_Fields(8192030).ToString();
                // AddHeader clears the message headers, so the fields set below it come after the
                // clear and take the place of any matching values from the block.
                AddHeader(ref rebml, txtHeader);
                if (mlitem.Body != null)
                    rebml.BodyText = mlitem.Body;
                // The date stored in the Imports table, and so the backup order, comes from
                // ReceivedTime.
                rebml.Date = new Rebex.Mime.Headers.MailDateTime(mlitem.ReceivedTime);
                // When field 271908894 is missing, a new GUID is used, so every imported message
                // gets a MessageId.
                if (mlitem.get_Fields(271908894) != null)
                    rebml.MessageId = new Rebex.Mime.Headers.MessageId(mlitem.get_Fields(271908894).ToString());
                else
                    rebml.MessageId = new Rebex.Mime.Headers.MessageId(Guid.NewGuid().ToString());
                switch (mlitem.Importance)
                {
                    case OlImportance.olImportanceHigh:
                        rebml.Priority = MailPriority.High;
                        break;
                    case OlImportance.olImportanceLow:
                        rebml.Priority = MailPriority.Low;
                        break;
                    case OlImportance.olImportanceNormal:
                        rebml.Priority = MailPriority.Normal;
                        break;
                }
                // From and Sender both take only the sender address, with no display name.
                rebml.From.Add(new Rebex.Mime.Headers.MailAddress(mlitem.SenderEmailAddress));
                for (int i = 1; i <= mlitem.ReplyRecipients.Count; i++)
                {
                    RDORecipient Recc = mlitem.ReplyRecipients[i];
                    rebml.ReplyTo.Add(new Rebex.Mime.Headers.MailAddress(Recc.Address));
                }
                rebml.Sender = new Rebex.Mime.Headers.MailAddress(mlitem.SenderEmailAddress);
                if (mlitem.Subject != null)
                    rebml.Subject = mlitem.Subject.Replace(Strings.Chr(16), ' ');
                AddMessage(rebml);
                return true;
            }
            catch (Exception exc)
            {
                // The error box's title shows the sender and creation time, and the false return
                // stops the whole Outlook import.
                MessageBox.Show(exc.Message, "Error " + mlitem.SenderEmailAddress + " " + mlitem.CreationTime.ToString("dd MM yyyy, hh mm"), MessageBoxButtons.OK);
                return false;
            }
        }
        private void AddHeader(ref MailMessage rebml, string p)
        {
            List<string> Hdr = new List<string>();
            int tot = 0;
            // The block is split on CRLF: "A: 1\r\nB: 2" gives the lines "A: 1" and "B: 2".
            int tmp = p.IndexOf("\r\n", 0);
            while (tmp != -1)
            {
                // The test looks at the whole rest of the string, not just this line, so blank
                // lines in the middle are kept as "" and skipped in the loop below.
                if (p.Substring(tot).Trim() != "") Hdr.Add(p.Substring(tot, tmp - tot));
                tot = tmp + 2;
                tmp = p.IndexOf("\r\n", tmp + 2);
            }
            if (p.Substring(tot).Trim() != "") Hdr.Add(p.Substring(tot));
            // A block with no lines returns before the clear, so the recipients AddMail set stay
            // in place.
            if (Hdr.Count == 0) return;
            string Intestazione = "";
            string Contenuto = "";
            // The clear drops the recipients AddMail added: the raw block gives To and Cc back, but
            // transport headers hold no Bcc, so those are added again after it.
            List<Rebex.Mime.Headers.MailAddress> bcc = new List<Rebex.Mime.Headers.MailAddress>(rebml.Bcc);
            rebml.Headers.Clear();
            foreach (string s in Hdr)
            {
                if (s != "")
                {
                    // Only the first colon splits the name from the value, so "Date: 10:30" gives
                    // the name "Date" and the value " 10:30", leading space included.
                    int sbtmp = s.IndexOf(":");
                    // A line starting with a tab or space is passed over, so a folded header keeps
                    // only its first line.
                    if ((s.Substring(0, 1) != "\t") && (s.Substring(0, 1) != " "))
                    {
                        // The previous header is added only once the next line starts, because
                        // only then is it complete.
                        if (Intestazione != "") rebml.Headers.Add(Intestazione, Contenuto);
                        // A line without a colon clears the pending header, so that line is not
                        // added.
                        if (sbtmp == -1)
                        {
                            Intestazione = "";
                            Contenuto = "";
                        }
                        else
                        {
                            Intestazione = s.Substring(0, sbtmp);
                            Contenuto = s.Substring(sbtmp + 1);
                        }
                    }
                }
            }
            // The last header has no next line to trigger it, so it is added here.
            if (Intestazione != "") rebml.Headers.Add(Intestazione, Contenuto);
            // The saved BCC list is restored only when the parsed block produced no BCC of its
            // own.
            if (rebml.Bcc.Count == 0)
                foreach (Rebex.Mime.Headers.MailAddress a in bcc) rebml.Bcc.Add(a);
        }
        private List<string> GetMails(string mails)
        {
            // Splits a string on semicolons and keeps empty parts: "a;b;" gives "a", "b" and "".
            int tmp;
            int t = 0;
            List<string> SMails = new List<string>();
            tmp = mails.IndexOf(";");
            while (tmp != -1)
            {
                SMails.Add(mails.Substring(t, tmp - t));
                t = tmp + 1;
                tmp = mails.IndexOf(";", tmp + 1);
            }
            SMails.Add(mails.Substring(t));
            return SMails;
        }
        private void ImportFromOE()
        {
            ImportFromOE oeimp = new ImportFromOE();
            // ImportOE returns the list of DBX file paths to read.
            List<string> imp = oeimp.ImportOE();
            int per = 0;
            int curper = 0;
            double tmp;
            int tot = 0;
            pbar.Minimum = 0;
            pbar.Value = 0;
            // With no files, the method returns before BackupAllMail, and the click handler's
            // finally empties the table.
            if (imp.Count == 0)
            {
                return;
            }
            lblInfo.Text = "Import e-mail process: " + per.ToString("00") + "%";
            lblReading.Text = "Reading DBX Files...";
            if (imp.Count > 0)
            {
                int TotMex = 0;
                foreach (string dbxf in imp)
                {
                    // Dbx.Count is called once per file here to size the progress bar, then again
                    // in the loop below for that file's message count.
                    TotMex += DBXanalyzer.Dbx.Count(dbxf);
                }
                pbar.Maximum = TotMex;
                pbar.Value = 0;
                foreach (string dbxf in imp)
                {
                    int clmex = DBXanalyzer.Dbx.Count(dbxf);
                    for (int i = 0; i < clmex; i++)
                    {
                        try
                        {
                            pbar.Value += 1;
                            tmp = (100f / TotMex);
                            tmp *= pbar.Value;
                            curper = (int)Math.Floor(tmp);
                            if (per != curper)
                            {
                                per = curper;
                                lblInfo.Text = "Reading e-mail process: " + per.ToString("00") + "%";
                                Application.DoEvents();
                            }
                            tot++;
                            // Messages are fetched by a 0-based index; an empty string is logged
                            // as a failed message and skipped.
                            string Message = DBXanalyzer.Dbx.GetMessage(i, dbxf);
                            if (Message != "")
                            {
                                // The first stream is parsed only to get the date; the second
                                // stream holds the same bytes, which are stored unchanged rather
                                // than re-saved by Rebex.
                                MemoryStream strm = new MemoryStream(StrToByteArray(Message));
                                MailMessage rebml = new MailMessage();
                                rebml.Load(strm);
                                strm = new MemoryStream(StrToByteArray(Message));
                                AddMessage(strm, rebml);
                                strm.Close();
                                strm.Dispose();
                            }
                            else
                            {
                                VELMERIXErrori.AddErrore("Cant import e-mail n°" + i.ToString() + ", dbxfile: " + dbxf);
                            }
                        }
                        catch (Exception exc)
                        {
                            VELMERIXErrori.AddErrore("Cant import e-mail n°" + i.ToString() + ", dbxfile: " + dbxf + ", error: " + exc.Message);
                        }
                    }
                }
            }
            if (tot > 0)
            {
                // tot counts every attempted message, failed or not, so 40 messages pass 40 here.
                BackupAllMail(tot);
            }
        }
        private void AddMessage(MailMessage rbl)
        {
            // A new connection object is created, opened and closed for each message.
            MSCODBC fenlevel = new MSCODBC();
            try
            {
                string Sql = "INSERT INTO Imports (DateMessage, DataMessage) ";
                Sql += "VALUES (?, ?)";
                OdbcCommand sqlUpd = new OdbcCommand(Sql, fenlevel.connessione);
                sqlUpd.CommandType = CommandType.Text;
                MemoryStream strm = new MemoryStream();
                rbl.Save(strm);
                byte[] data = new byte[strm.Length];
                data = strm.ToArray();
                // Only the date part is stored, so the ORDER BY in BackupAllMail sorts by day;
                // messages from the same day come back in whatever order the database returns
                // them.
                sqlUpd.Parameters.Add(new OdbcParameter("DateMessage", rbl.Date.LocalTime.Date));
                sqlUpd.Parameters.Add(new OdbcParameter("DataMessage", data));
                sqlUpd.Connection.Open();
                sqlUpd.Prepare();
                sqlUpd.ExecuteNonQuery();
                sqlUpd.Connection.Close();
                sqlUpd.Parameters.Clear();
                sqlUpd.Dispose();
                strm.Close();
            }
            catch (Exception exc)
            {
                // The error is rethrown to AddMail, whose catch shows it and returns false.
                throw exc;
            }
            finally
            {
                fenlevel.Close();
                fenlevel.Dispose();
            }
        }
        private void AddMessage(MemoryStream strm, MailMessage rbl)
        {
            // This works like the other overload, but stores the bytes already in the stream
            // instead of saving the message first.
            MSCODBC fenlevel = new MSCODBC();

            try
            {
                string Sql = "INSERT INTO Imports (DateMessage, DataMessage) ";
                Sql += "VALUES (?, ?)";
                OdbcCommand sqlUpd = new OdbcCommand(Sql, fenlevel.connessione);
                sqlUpd.CommandType = CommandType.Text;
                byte[] data = new byte[strm.Length];
                data = strm.ToArray();
                sqlUpd.Parameters.Add(new OdbcParameter("DateMessage", rbl.Date.LocalTime.Date));
                sqlUpd.Parameters.Add(new OdbcParameter("DataMessage", data));
                sqlUpd.Connection.Open();
                sqlUpd.Prepare();
                sqlUpd.ExecuteNonQuery();
                sqlUpd.Connection.Close();
                sqlUpd.Parameters.Clear();
                sqlUpd.Dispose();
            }
            catch (Exception exc)
            {
                // The error is rethrown to the per-message catch in ImportFromOE, which logs it
                // and continues.
                throw exc;
            }
            finally
            {
                fenlevel.Close();
                fenlevel.Dispose();
            }
        }
        private string PathFENLEVEL()
        {
            // The directory comes back without a trailing separator, so callers add "\\"
            // themselves.
            string path = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            return path;
        }
        public static byte[] StrToByteArray(string str)
        {
            // The message text came through the ANSI marshalling of DBX_GetMessage: the same code
            // page gives back its bytes, accented characters included.
            System.Text.Encoding encoding = System.Text.Encoding.Default;
            return encoding.GetBytes(str);
        }
    }
}
