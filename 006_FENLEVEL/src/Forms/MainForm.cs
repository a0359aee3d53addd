using System;
using System.Data.Odbc;
using System.Text;
using System.Windows.Forms;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using FENLEVEL.Classi;
using PelvaViaBackup.Classi;
using Rebex.Mail;

namespace FENLEVEL.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Finestra principale: le e-mail conservate nel backup per gli account dell'utente, l'importazione e il log degli errori
        /// </summary>
        public MainForm(Cls_User utente)
        {
            InitializeComponent();
            _utente = utente;
        }

        private Cls_User _utente;

        // Bound before the window exists, the grid makes its columns again when it is shown, and
        // the hidden ones come back: the list is read once the window loads.
        private void MainForm_Load(object sender, EventArgs e)
        {
            CaricaEmail();
        }

        /// <summary>
        /// Reads the backed-up e-mails (table Emails) of the user's accounts, newest first; an
        /// ADMINISTRATOR's accounts are all those in the backup (Cls_User.GetUser).
        /// </summary>
        private void CaricaEmail()
        {
            if (_utente.accounts.Count == 0) return;
            MSCODBC connDb = new MSCODBC();
            try
            {
                OdbcCommand cmd = new OdbcCommand("SELECT Email_ID, Account, DateMessage, Sender, Recipients, Subject FROM Emails WHERE Account IN (" +
                    String.Join(", ", _utente.accounts.ConvertAll(a => "?")) + ") ORDER BY DateMessage DESC", connDb.connessione);
                foreach (string account in _utente.accounts)
                    cmd.Parameters.Add(new OdbcParameter("Account", account));
                dgvEmails.DataSource = connDb.GetDataTable(cmd);
                dgvEmails.Columns["Email_ID"].Visible = false;
                dgvEmails.Columns["Account"].Visible = false;
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nCaricaEmail", 21601);
            }
            finally
            {
                connDb.Dispose();
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            ImportForm frm = new ImportForm();
            frm.ShowDialog(this);
            frm.Dispose();
            // The import may add mailboxes: the user's accounts are read again, as at login.
            _utente.GetUser(_utente.user_id);
            _utente.accounts.Clear();
            _utente.GetUser(_utente.usname, _utente.password);
            CaricaEmail();
        }

        private void btnErrorLog_Click(object sender, EventArgs e)
        {
            ErrorLogWindow frm = new ErrorLogWindow();
            frm.ShowDialog(this);
            frm.Dispose();
        }

        private void btnHeaders_Click(object sender, EventArgs e)
        {
            if (dgvEmails.CurrentRow != null) MostraHeaders(dgvEmails.CurrentRow.Index);
        }

        private void dgvEmails_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0) MostraHeaders(e.RowIndex);
        }

        /// <summary>
        /// Queues the chosen e-mail for its account: VELMERIX hands it to the mail client again at
        /// that mailbox's next download.
        /// </summary>
        private void btnRestore_Click(object sender, EventArgs e)
        {
            if (dgvEmails.CurrentRow == null) return;
            Cls_Retrieve ret = new Cls_Retrieve();
            ret.email_id = Convert.ToInt32(dgvEmails.CurrentRow.Cells["Email_ID"].Value);
            ret.Insert(dgvEmails.CurrentRow.Cells["Account"].Value.ToString());
        }

        /// <summary>
        /// Shows the headers of the e-mail in the row, read back from the backup.
        /// </summary>
        private void MostraHeaders(int riga)
        {
            Cls_Retrieve ret = new Cls_Retrieve();
            ret.email_id = Convert.ToInt32(dgvEmails.Rows[riga].Cells["Email_ID"].Value);
            MailMessage msg = ret.RetrieveMail();
            if (msg == null) return;
            StringBuilder head = new StringBuilder();
            for (int i = 0; i < msg.Headers.Count; i++)
                head.Append(msg.Headers[i].ToString() + "\r\n");
            Headers frm = new Headers(head.ToString());
            frm.ShowDialog(this);
            frm.Dispose();
        }
    }
}
