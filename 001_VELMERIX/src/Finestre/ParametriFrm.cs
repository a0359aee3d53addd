/*
 * Edits the mail accounts read and written through Cls_MyeMail. CaricaAccount fills the ListBox
 * and _ids side by side, so a list index finds its MyEmail_ID. Selecting an item reads that
 * account and shows it through MostraAccount, while NuovoAccount blanks the form and sets
 * _myEmail_id to -1. Saving checks the fields, then either creates the account or rereads it, and
 * writes both its data and its registration. It then reloads the list and selects the saved
 * account by its id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using PelvaVia.Classi.Oggetti;

namespace VELMERIX.Finestre
{
    public partial class ParametriFrm : Form
    {
        // MyEmail_ID of each ListBox item, same order; -1 while a new account is being written.
        private List<int> _ids = new List<int>();
        /// <summary>
        /// Set by MostraAccount from the account shown; btnSave_Click creates an account when it is
        /// -1 and rereads one otherwise.
        /// </summary>
        private int _myEmail_id = -1;

        public ParametriFrm()
        {
            InitializeComponent();
            // SelezionaVoce matches stored values against these spellings, and saving writes back
            // the selected item's text.
            cmbSecurity.Items.AddRange(new object[] { "Unsecure", "Secure", "Explicit", "Implicit" });
            cmbAuthentication.Items.AddRange(new object[] { "Auto", "CramMD5", "DigestMD5", "Login", "Ntlm", "Plain" });
            CaricaAccount();
            // Setting SelectedIndex fires lstAccount_SelectedIndexChanged, which loads the first
            // account; with no accounts the form opens on a blank new one.
            if (lstAccount.Items.Count > 0)
            {
                lstAccount.SelectedIndex = 0;
            }
            else
            {
                NuovoAccount();
            }
        }

        /// <summary>
        /// Prima configurazione: apre la finestra su un nuovo account
        /// </summary>
        public void OpenWizard()
        {
            NuovoAccount();
            ShowDialog();
        }

        /// <summary>
        /// Elenco degli account presenti in database
        /// </summary>
        private void CaricaAccount()
        {
            lstAccount.Items.Clear();
            _ids.Clear();
            DataTable tbl = Cls_MyeMail.GetTable();
            foreach (DataRow dRow in tbl.Rows)
            {
                _ids.Add((int)dRow["MyEmail_ID"]);
                lstAccount.Items.Add(dRow["Recipient"].ToString());
            }
        }

        private void NuovoAccount()
        {
            // Any event this raises returns at once in the handler, since SelectedIndex is -1, so
            // no account is loaded over the blank form.
            lstAccount.ClearSelected();
            MostraAccount(new Cls_MyeMail());
            // These lines must come after MostraAccount, which copies the empty object's id and
            // makes the address read-only.
            _myEmail_id = -1;
            txtEmail.Text = "";
            txtEmail.ReadOnly = false;
            txtPop3Port.Text = "110";
            chkBackup.Checked = true;
            txtEmail.Focus();
        }

        private void MostraAccount(Cls_MyeMail myem)
        {
            _myEmail_id = myem.myEmail_id;
            txtEmail.Text = myem.recipient;
            // The address is part of the account's checksum and UpdateMyeMailData does not write
            // it: once saved it stays as it is.
            txtEmail.ReadOnly = true;
            txtPop3Server.Text = myem.pop3server;
            txtPop3Port.Text = myem.port.ToString();
            chkPop3SSL.Checked = myem.useSSL;
            txtPop3User.Text = myem.username;
            txtSmtpServer.Text = myem.smtpserver;
            txtSmtpPort.Text = myem.smtpport.ToString();
            chkSmtpSSL.Checked = myem.smtpssl;
            txtSmtpUser.Text = myem.smtpusername;
            txtSmtpPassword.Text = myem.smtppassword;
            SelezionaVoce(cmbSecurity, myem.smtpsecurity);
            SelezionaVoce(cmbAuthentication, myem.smtpauthentication);
            chkBackup.Checked = myem.backupdata;
        }

        /// <summary>
        /// Seleziona la voce senza badare alle maiuscole ("unsecure" di un account nuovo); la prima se assente
        /// </summary>
        private static void SelezionaVoce(ComboBox cmb, string valore)
        {
            // Starting at 0 leaves the first item chosen when nothing matches. For example, an
            // empty value selects "Unsecure" or "Auto".
            cmb.SelectedIndex = 0;
            for (int i = 0; i < cmb.Items.Count; i++)
            {
                if (string.Equals(cmb.Items[i].ToString(), valore, StringComparison.OrdinalIgnoreCase))
                {
                    cmb.SelectedIndex = i;
                }
            }
        }

        private void lstAccount_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAccount.SelectedIndex < 0) return;
            Cls_MyeMail myem = new Cls_MyeMail();
            // _ids is in list order, so the selected index gives the account's id.
            if (myem.SelectMyeMail(_ids[lstAccount.SelectedIndex]) == -1)
            {
                MessageBox.Show("Can't read the account", "Error");
                return;
            }
            MostraAccount(myem);
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            NuovoAccount();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string email = txtEmail.Text.Trim();
            int pop3Port, smtpPort;
            if (email == "" || email.IndexOf("@") < 1)
            {
                MessageBox.Show("Enter the e-mail address of the account", "Parameters");
                txtEmail.Focus();
                return;
            }
            // The || stops at the first failed parse, and either failure cancels the save before
            // anything is written.
            if (!int.TryParse(txtPop3Port.Text.Trim(), out pop3Port) || !int.TryParse(txtSmtpPort.Text.Trim(), out smtpPort))
            {
                MessageBox.Show("The ports must be numbers", "Parameters");
                return;
            }

            Cls_MyeMail myem = new Cls_MyeMail();
            if (_myEmail_id == -1)
            {
                // Created as the engine creates an account at login: a TRIAL of NEWEMAILDAYS days.
                if (!myem.getEmail(email))
                {
                    Cls_MyeMail.CreateNewEmail(email);
                    // The second read loads the row that was just created, giving myem its id for
                    // the update and the reselect below.
                    if (!myem.getEmail(email))
                    {
                        MessageBox.Show("Can't create the account", "Error");
                        return;
                    }
                }
            }
            else if (myem.SelectMyeMail(_myEmail_id) == -1)
            {
                MessageBox.Show("Can't read the account", "Error");
                return;
            }

            myem.pop3server = txtPop3Server.Text.Trim();
            myem.port = pop3Port;
            myem.useSSL = chkPop3SSL.Checked;
            // An empty user name is the address, as for an account created at login.
            myem.username = txtPop3User.Text.Trim() == "" ? email : txtPop3User.Text.Trim();
            myem.smtpserver = txtSmtpServer.Text.Trim();
            myem.smtpport = smtpPort;
            myem.smtpssl = chkSmtpSSL.Checked;
            myem.smtpusername = txtSmtpUser.Text.Trim();
            myem.smtppassword = txtSmtpPassword.Text;
            myem.smtpsecurity = cmbSecurity.Text;
            myem.smtpauthentication = cmbAuthentication.Text;
            myem.backupdata = chkBackup.Checked;
            // The POP3 service serves only registered accounts; its notice sends the user here.
            if (myem.UpdateMyeMailData() <= 0 || myem.UpdateMyeMailRegister(true) <= 0)
            {
                MessageBox.Show("Can't save the account", "Error");
                return;
            }

            CaricaAccount();
            // IndexOf gives -1 if the id is missing, which clears the selection. Otherwise the
            // handler rereads the account and shows the stored values.
            lstAccount.SelectedIndex = _ids.IndexOf(myem.myEmail_id);
            MessageBox.Show("Account saved", "Parameters");
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
