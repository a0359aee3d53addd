/*
 * Lists the sender requests whose status is REQUEST in a read-only grid and lets the user certify,
 * add an exception for, block or ignore the selected senders. The constructor shapes the form and
 * its buttons from bitmaps, builds the grid columns and then loads the rows. Each button handler
 * asks for confirmation, shows the waiting panel and calls one worker. Every worker reads
 * Sender_ID from the selected rows, loads the sender through Cls_Sender, and updates or deletes
 * it. The handled rows are then normally deleted from the bound table, so the grid follows the
 * database without a reload. Double-clicking a row opens that request in ViewRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using System.Data;
using PelvaVia.Classi.Oggetti;

namespace VELMERIX.Finestre
{
    public partial class WaitingRequest : Form
    {
        public WaitingRequest()
        {
            InitializeComponent();
            // The form and the four action buttons take their shape from bitmap regions. The
            // buttons start with the plain small-button image, which MouseLeave restores.
            BitmapRegion.CreateControlRegion(this, VELMERIXButtons.bmpSfondo_FormLungo, true, VELMERIXButtons.PathSfondoLungo);
            BitmapRegion.CreateControlRegion(btnMain1, VELMERIXButtons.bmpBtnSmall, true, VELMERIXButtons.PathBtnSmall);
            BitmapRegion.CreateControlRegion(btnMain2, VELMERIXButtons.bmpBtnSmall, true, VELMERIXButtons.PathBtnSmall);
            BitmapRegion.CreateControlRegion(btnMain3, VELMERIXButtons.bmpBtnSmall, true, VELMERIXButtons.PathBtnSmall);
            BitmapRegion.CreateControlRegion(btnMain4, VELMERIXButtons.bmpBtnSmall, true, VELMERIXButtons.PathBtnSmall);
            
            // The columns must exist before CaricaGridReq runs, because it binds each column to
            // the data field with the same name as the column.
            GrigliaReq();
            CaricaGridReq();
        }

        /// <summary>
        /// Passaggio del cursore su un pulsante
        /// </summary>
        private void btnMain_MouseEnter(object sender, EventArgs e)
        {
            // Reshapes whichever action button raised the event with the highlighted bitmap. All
            // four buttons share this handler, so sender is cast to Button.
            BitmapRegion.CreateControlRegion((Button)sender, VELMERIXButtons.bmpBtnSmallLite, true, VELMERIXButtons.PathBtnSmallLite);
        }

        /// <summary>
        /// Abbandono del cursore da un pulsante
        /// </summary>
        private void btnMain_MouseLeave(object sender, EventArgs e)
        {
            BitmapRegion.CreateControlRegion((Button)sender, VELMERIXButtons.bmpBtnSmall, true, VELMERIXButtons.PathBtnSmall);
        }

        /// <summary>
        /// Creazione della griglia delle richieste
        /// </summary>
        private void GrigliaReq()
        {
            #region Creazione colonne
            // These column Names, not the header texts, must match the QrySenders field names:
            // CaricaGridReq uses them as DataPropertyName. The AddRange order sets the display
            // order.
            DataGridViewTextBoxColumn colSenderID = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn colEmail = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn colStatus = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn colUser = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn colDomain = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn colSubject = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn colBody = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumn colDate = new DataGridViewTextBoxColumn();

            // Clearing first keeps a second call from adding a duplicate set of columns.
            dgView.Columns.Clear();
            dgView.Columns.AddRange(new DataGridViewColumn[] { colSenderID, colDate, colUser, colDomain, colEmail, colStatus, colSubject, colBody });
            #endregion
            #region ColSenderID
            colSenderID.HeaderText = "Sender_ID";
            colSenderID.Name = "Sender_ID";
            colSenderID.ReadOnly = true;
            // Sender_ID stays hidden, but the workers and the double-click handler read it as the
            // key of each row.
            colSenderID.Visible = false;
            #endregion
            #region colDate
            colDate.HeaderText = "Date";
            colDate.Name = "DateAttempt";
            colDate.ReadOnly = true;
            colDate.Width = 200;
            #endregion
            #region colUser
            colUser.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colUser.HeaderText = "User";
            colUser.Name = "Utente";
            colUser.ReadOnly = true;
            #endregion
            #region colDomain
            colDomain.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colDomain.HeaderText = "Domain";
            colDomain.Name = "Dominio";
            colDomain.ReadOnly = true;
            #endregion
            #region colEmail
            colEmail.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colEmail.HeaderText = "E-Mail";
            colEmail.Name = "EmailFrom";
            colEmail.ReadOnly = true;
            // EmailFrom is hidden too, yet AddEccezioneReq, isUnicoDominio and
            // AddMittenteAttendibileReq split its value into address and domain.
            colEmail.Visible = false;
            #endregion
            #region colStatus
            colStatus.HeaderText = "Status";
            colStatus.Name = "Status";
            colStatus.ReadOnly = true;
            colStatus.Visible = false;
            #endregion
            #region colSubject
            colSubject.HeaderText = "Subject";
            colSubject.Name = "Subject";
            colSubject.ReadOnly = true;
            colSubject.Visible = false;
            #endregion
            #region colBody
            colBody.HeaderText = "Body";
            colBody.Name = "Body";
            colBody.ReadOnly = true;
            colBody.Visible = false;
            #endregion
        }

        /// <summary>
        /// Caricamento delle richieste di ammissione rpesenti in database
        /// </summary>
        private void CaricaGridReq()
        {
            VELMERIXDb db = new VELMERIXDb();
            DataSet ds = new DataSet();
            // Unbinding first leaves the grid empty if the query below throws.
            dgView.DataSource = null;
            try
            {
                // Only pending requests are read, so senders that are blocked or deleted elsewhere
                // do not show up after a reload.
                string sql = "select * from QrySenders where status = 'REQUEST' order by status, emailFrom";
                ds = db.GetDataSet(sql);
                // With auto-generation off, only the eight columns from GrigliaReq appear, and any
                // other fields of QrySenders are ignored.
                dgView.AutoGenerateColumns = false;
                dgView.DataSource = ds.Tables[0];
                foreach (DataGridViewColumn col in dgView.Columns)
                {
                    col.DataPropertyName = col.Name;
                }
                dgView.AutoResizeColumns();
            }
            catch (Exception ex)
            {
                // A failed load is only reported. The grid stays unbound and the form remains
                // open.
                MessageBox.Show(ex.Message);
            }
            db.Dispose();
            ds.Dispose();
        }

        /// <summary>
        /// aggiungi eccezione per le richieste selezionate
        /// </summary>
        private void AddEccezioneReq()
        {
            string dominio = "";
            // The selection count is saved now because the row deletions at the end shrink
            // SelectedRows while that loop runs.
            int i = dgView.SelectedRows.Count;
            // The domain-wide offer is made only when two or more rows are selected and all of
            // them share one domain.
            if (dgView.SelectedRows.Count > 1 && isUnicoDominio())
            {
                string att = dgView["EmailFrom", dgView.SelectedRows[0].Index].Value.ToString();
                string dom = att.Substring(att.IndexOf("@") + 1, att.Length - att.IndexOf("@") - 1);
                if(MessageBox.Show("Do you want to add this domain \"" + dom + "\" as an exception ?", "Add Domain as Exception", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // "*" marks a single domain-wide exception in place of one exception per
                    // address.
                    dominio = "*";
                }
            }
            Cls_Exception newEccezione = new Cls_Exception();
            for (int r = 0; r < dgView.SelectedRows.Count; r++)
            {
                Cls_Sender snd = new Cls_Sender();
                snd.SelectMittente((int)dgView["Sender_ID", dgView.SelectedRows[r].Index].Value);
                // In domain-wide mode only the first row creates an exception. The later rows
                // reuse that newEccezione, so their mails carry the same exception_id, and their
                // senders are still deleted.
                if (r == 0 || dominio != "*")
                {
                    int returnValue = 1;
                    string emailFrom = dgView["EmailFrom", dgView.SelectedRows[r].Index].Value.ToString();
                    newEccezione = new Cls_Exception();
                    newEccezione.active = true;
                    newEccezione.exception_id = Funzioni.Contatore("eccezioni");
                    newEccezione.insertdate = DateTime.Now.ToOADate();
                    // The expiry date is ten years from today at midnight. Both dates are stored
                    // as OLE Automation doubles, counted in days since 30 December 1899.
                    newEccezione.expiredate = DateTime.Now.Date.AddYears(10).ToOADate();
                    newEccezione.domain = emailFrom.Substring(emailFrom.IndexOf("@") + 1, emailFrom.Length - emailFrom.IndexOf("@") - 1);
                    if (dominio == "*")
                    {
                        newEccezione.address = "*";
                        // The extended address then takes the wildcard form, for example
                        // "*@example.com".
                        emailFrom = "*@" + newEccezione.domain;
                    }
                    else
                    {
                        newEccezione.address = emailFrom.Substring(0, emailFrom.IndexOf("@"));
                    }
                    newEccezione.extendedaddress = emailFrom;
                    try
                    {
                        returnValue = newEccezione.InsertEccezione();
                        // InsertEccezione signals failure with -1.
                        if (returnValue == -1)
                        {
                            MessageBox.Show("Can't create exception");
                            // This return also skips the grid row removal below, so the grid is
                            // read again: senders handled in earlier iterations are gone from it.
                            CaricaGridReq();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // As above: with no exception saved, no mail is sent and the sender stays.
                        returnValue = -1;
                        MessageBox.Show("Can't create exception. Cause: " + ex.Message);
                        CaricaGridReq();
                        return;
                    }
                }
                try
                {
                    // The mail uses the emailfrom and emailto stored on the sender record, not the
                    // grid cell. A mail error is only shown, and the sender is still deleted.
                    Funzioni.SendMailToException(snd.emailfrom, newEccezione.exception_id, snd.emailto);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Cant send certificate mail. Cause: " + ex.Message, "Error");
                }
                snd.DeleteMittente();
                // Pumping messages between rows keeps the waiting panel painted while a long
                // selection is processed.
                Application.DoEvents();
            }
            // Each Delete drops that row from the grid and from the selection. The next selected
            // row then moves to position 0, so index 0 is deleted i times.
            for (int n = 0; n < i; n++)
            {
                ((DataRowView)dgView.SelectedRows[0].DataBoundItem).Delete();
            }
        }

        /// <summary>
        /// Controlla se le richieste hanno lo stesso dominio
        /// </summary>
        /// <returns>Ritorna vero se sono tutte con una stesso dominio</returns>
        private bool isUnicoDominio()
        {
            string dominio;
            // The first selected row sets the reference domain. The loop starts at 0 as well, so
            // that row is also checked against itself.
            string email = dgView["EmailFrom", dgView.SelectedRows[0].Index].Value.ToString();
            dominio = email.Substring(email.IndexOf("@") + 1, email.Length - email.IndexOf("@") - 1);
            for (int i = 0; i < dgView.SelectedRows.Count; i++)
            {
                email = dgView["EmailFrom", dgView.SelectedRows[i].Index].Value.ToString();
                // The comparison is exact and case-sensitive: "Example.com" and "example.com"
                // count as different domains, and the method returns false.
                if (dominio != email.Substring(email.IndexOf("@") + 1, email.Length - email.IndexOf("@") - 1))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Blocca le richieste selezionate in griglia
        /// </summary>
        private void BlockEmailReq()
        {
            int i = dgView.SelectedRows.Count;
            for (int r = 0; r < i; r++)
            {
                Cls_Sender snd = new Cls_Sender();
                snd.SelectMittente((int)dgView["Sender_ID", dgView.SelectedRows[r].Index].Value);
                // Blocked senders no longer have status REQUEST, so they would also drop out of
                // the grid on a reload.
                snd.status = "BLOCKED";
                snd.UpdateMittente();
                Application.DoEvents();
            }
            // All the updates are done first, and only then are the rows removed from the grid,
            // each time at selection index 0, as in AddEccezioneReq.
            for (int r = 0; r < i; r++)
            {
                ((DataRowView)dgView.SelectedRows[0].DataBoundItem).Delete();
            }
        }

        /// <summary>
        /// Ignora e cancella le richieste selezionate dalla griglia
        /// </summary>
        private void IgnoreEmailReq()
        {
            int i = dgView.SelectedRows.Count;
            // This loop deletes nothing from the grid, so the live count stays equal to i.
            for (int r = 0; r < dgView.SelectedRows.Count; r++)
            {
                Cls_Sender snd = new Cls_Sender();
                snd.SelectMittente((int)dgView["Sender_ID", dgView.SelectedRows[r].Index].Value);
                // Ignoring deletes the sender record outright, and no mail is sent.
                snd.DeleteMittente();
            }
            for (int r = 0; r < i; r++)
            {
                ((DataRowView)dgView.SelectedRows[0].DataBoundItem).Delete();
            }
        }

        /// <summary>
        /// Aggiungi mittente attendibile
        /// </summary>
        private void AddMittenteAttendibileReq()
        {
            List<DataRowView> certificati = new List<DataRowView>();
            for (int r = 0; r < dgView.SelectedRows.Count; r++)
            {
                Cls_Sender snd = new Cls_Sender();
                snd.SelectMittente((int)dgView["Sender_ID", dgView.SelectedRows[r].Index].Value);
                string emailFrom = dgView["EmailFrom", dgView.SelectedRows[r].Index].Value.ToString();
                Cls_CertifiedSender newCert = new Cls_CertifiedSender();
                newCert.active = true;
                // The id is 0 here, and the saved id is read back from the dialog afterwards.
                newCert.certificate_id = 0;
                newCert.insertdate = DateTime.Now.ToOADate();
                newCert.expiredate = DateTime.Now.Date.AddYears(10).ToOADate();
                newCert.domain = emailFrom.Substring(emailFrom.IndexOf("@") + 1, emailFrom.Length - emailFrom.IndexOf("@") - 1);
                newCert.address = emailFrom.Substring(0, emailFrom.IndexOf("@"));
                newCert.extendedaddress = emailFrom;
                // The edit dialog opens once per selected row, prefilled from the sender's
                // address. The user may change the values or leave without saving.
                Certified_Senders_InsMod frmInsMod = new Certified_Senders_InsMod(newCert, 1);
                frmInsMod.ShowDialog();
                // Only a saved certificate leads to the mail and to the deletion of the sender.
                if (frmInsMod.CertificatoSalvato)
                {
                    try
                    {
                        Funzioni.SendMailToCertificate(snd.emailfrom, frmInsMod.Certificate_ID, snd.emailto);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Cant send certificate mail. Cause: " + ex.Message, "Error");
                    }
                    snd.DeleteMittente();
                    // The row is remembered and deleted after the loop. Deleting it here would
                    // shift SelectedRows under the index r.
                    certificati.Add((DataRowView)dgView.SelectedRows[r].DataBoundItem);
                }
                Application.DoEvents();
            }
            // Only the rows whose sender got a certificate leave the grid; the others stay pending.
            foreach (DataRowView riga in certificati)
            {
                riga.Delete();
            }
        }
        
        /// <summary>
        /// invia istanza di certificazione per le richieste di ammissione selezionate
        /// </summary>
        private void btnMain1_Click(object sender, EventArgs e)
        {
            // With no selection there is nothing to do, so no prompt is shown.
            if (dgView.SelectedRows.Count <= 0) return;
            if (MessageBox.Show("Certify selected sender(s)?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                pnlWait.Visible = true;
                // Letting the form repaint before the blocking work starts makes the waiting panel
                // visible during the work.
                Application.DoEvents();
                AddMittenteAttendibileReq();
                pnlWait.Visible = false;
            }
        }

        private void btnMain2_Click(object sender, EventArgs e)
        {
            // Like the other action buttons, this needs a selection, and then a Yes, before
            // anything is written.
            if (dgView.SelectedRows.Count == 0) return;
            if(MessageBox.Show("Add exception for selected sender(s)?","Confirm",MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                pnlWait.Visible = true;
                Application.DoEvents();
                AddEccezioneReq();
                pnlWait.Visible = false;
            }
        }
        
        private void btnMain3_Click(object sender, EventArgs e)
        {
            if (dgView.SelectedRows.Count == 0) return;
            if(MessageBox.Show("Block selected sender(s)?","Confirm",MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                pnlWait.Visible = true;
                Application.DoEvents();
                // The rows are removed inside BlockEmailReq, so no reload follows.
                BlockEmailReq();
                pnlWait.Visible = false;
            }
        }

        private void btnMain4_Click(object sender, EventArgs e)
        {
            if (dgView.SelectedRows.Count == 0) return;
            if(MessageBox.Show("Ignore selected sender(s)?","Confirm",MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                pnlWait.Visible = true;
                Application.DoEvents();
                // Ignored senders are deleted from the database, and only the bound rows are
                // dropped from the grid.
                IgnoreEmailReq();
                pnlWait.Visible = false;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // The form has no border, so this button is its on-screen way to close.
            Close();
        }

        private void dgView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A RowIndex of -1 means the column header was double-clicked, which has no Sender_ID
            // to show.
            if (e.RowIndex == -1) return;
            ViewRequest frm = new ViewRequest((int)dgView["Sender_ID", e.RowIndex].Value);
            frm.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            frm.Dispose();
        }
    }
}
