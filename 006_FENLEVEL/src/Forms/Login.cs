/*
 * Login dialog: on OK it either creates the first user as ADMINISTRATOR from the typed name and
 * password, when no user exists yet, or looks the user up by name and hashed password. On success
 * it leaves the user in Utente and closes with OK.
 */
using System;
using System.Windows.Forms;
using FENLEVEL.Classi;

namespace FENLEVEL.Forms
{
    public class Login : Form
    {
        private Label lblUsername;
        private TextBox txtUsername;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// L'utente entrato; null until the login succeeds.
        /// </summary>
        public Cls_User Utente;

        public Login()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            lblUsername = new System.Windows.Forms.Label();
            txtUsername = new System.Windows.Forms.TextBox();
            lblPassword = new System.Windows.Forms.Label();
            txtPassword = new System.Windows.Forms.TextBox();
            btnOk = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblUsername
            // 
            lblUsername.Location = new System.Drawing.Point(12, 15);
            lblUsername.Name = "lblUsername";
            lblUsername.Size = new System.Drawing.Size(80, 20);
            lblUsername.Text = "Username";
            // 
            // txtUsername
            // 
            txtUsername.Location = new System.Drawing.Point(98, 12);
            txtUsername.Name = "txtUsername";
            txtUsername.Size = new System.Drawing.Size(180, 21);
            txtUsername.TabIndex = 0;
            // 
            // lblPassword
            // 
            lblPassword.Location = new System.Drawing.Point(12, 44);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new System.Drawing.Size(80, 20);
            lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            txtPassword.Location = new System.Drawing.Point(98, 41);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            txtPassword.Size = new System.Drawing.Size(180, 21);
            txtPassword.TabIndex = 1;
            // 
            // btnOk
            // 
            btnOk.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnOk.Location = new System.Drawing.Point(112, 75);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(80, 23);
            btnOk.TabIndex = 2;
            btnOk.Text = "OK";
            btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnCancel.Location = new System.Drawing.Point(198, 75);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(80, 23);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            // 
            // Login
            // 
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(202, 225, 255);
            this.ClientSize = new System.Drawing.Size(290, 110);
            this.Controls.Add(lblUsername);
            this.Controls.Add(txtUsername);
            this.Controls.Add(lblPassword);
            this.Controls.Add(txtPassword);
            this.Controls.Add(btnOk);
            this.Controls.Add(btnCancel);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Login";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FENLEVEL - Login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.ComponentModel.IContainer components = null;

        private void btnOk_Click(object sender, EventArgs e)
        {
            Cls_User user = new Cls_User();
            // With no users yet the first login creates the administrator.
            if (Cls_User.Count() == 0)
            {
                user.usname = txtUsername.Text;
                // The stored value is the same Hash(name, password) that GetUser is given below,
                // so later logins with these credentials match it.
                user.password = Cls_User.Hash(txtUsername.Text, txtPassword.Text);
                user.level = "ADMINISTRATOR";
                user.myaccount = "";
                user.Insert();
            }
            else
            {
                user.GetUser(txtUsername.Text, Cls_User.Hash(txtUsername.Text, txtPassword.Text));
            }

            // A user_id of -1 counts as failure on both paths, so the dialog stays open for
            // another try.
            if (user.user_id == -1)
            {
                MessageBox.Show("Wrong username or password.", "FENLEVEL");
                return;
            }
            Utente = user;
            // Setting DialogResult closes the modal dialog. btnOk has no DialogResult of its own,
            // so a failed login leaves the form open.
            this.DialogResult = DialogResult.OK;
        }
    }
}
