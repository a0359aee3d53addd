using System;
using System.Text;
using System.Windows.Forms;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using PelvaViaBackup.Classi;
using Rebex.Mail;

namespace FENLEVEL.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Finestra principale: le e-mail conservate nel backup, l'importazione e il log degli errori
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            CaricaEmail();
        }

        /// <summary>
        /// Reads the backed-up e-mails (table Emails), newest first.
        /// </summary>
        private void CaricaEmail()
        {
            MSCODBC connDb = new MSCODBC();
            try
            {
                dgvEmails.DataSource = connDb.GetDataTable("SELECT Email_ID, DateMessage, Sender, Recipients, Subject FROM Emails ORDER BY DateMessage DESC");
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
            CaricaEmail();
        }

        private void btnErrorLog_Click(object sender, EventArgs e)
        {
            ErrorLogWindow frm = new ErrorLogWindow();
            frm.ShowDialog(this);
            frm.Dispose();
        }

        /// <summary>
        /// Shows the headers of the chosen e-mail, read back from the backup.
        /// </summary>
        private void dgvEmails_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            Cls_Retrieve ret = new Cls_Retrieve();
            ret.email_id = Convert.ToInt32(dgvEmails.Rows[e.RowIndex].Cells["Email_ID"].Value);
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
