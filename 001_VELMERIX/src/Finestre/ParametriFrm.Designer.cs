namespace VELMERIX.Finestre
{
    partial class ParametriFrm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.lblAccount = new System.Windows.Forms.Label();
            this.lstAccount = new System.Windows.Forms.ListBox();
            this.btnNew = new System.Windows.Forms.Button();
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.grpPop3 = new System.Windows.Forms.GroupBox();
            this.lblPop3Server = new System.Windows.Forms.Label();
            this.txtPop3Server = new System.Windows.Forms.TextBox();
            this.lblPop3Port = new System.Windows.Forms.Label();
            this.txtPop3Port = new System.Windows.Forms.TextBox();
            this.chkPop3SSL = new System.Windows.Forms.CheckBox();
            this.lblPop3User = new System.Windows.Forms.Label();
            this.txtPop3User = new System.Windows.Forms.TextBox();
            this.grpSmtp = new System.Windows.Forms.GroupBox();
            this.lblSmtpServer = new System.Windows.Forms.Label();
            this.txtSmtpServer = new System.Windows.Forms.TextBox();
            this.lblSmtpPort = new System.Windows.Forms.Label();
            this.txtSmtpPort = new System.Windows.Forms.TextBox();
            this.chkSmtpSSL = new System.Windows.Forms.CheckBox();
            this.lblSmtpUser = new System.Windows.Forms.Label();
            this.txtSmtpUser = new System.Windows.Forms.TextBox();
            this.lblSmtpPassword = new System.Windows.Forms.Label();
            this.txtSmtpPassword = new System.Windows.Forms.TextBox();
            this.lblSecurity = new System.Windows.Forms.Label();
            this.cmbSecurity = new System.Windows.Forms.ComboBox();
            this.lblAuthentication = new System.Windows.Forms.Label();
            this.cmbAuthentication = new System.Windows.Forms.ComboBox();
            this.chkBackup = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.grpPop3.SuspendLayout();
            this.grpSmtp.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblAccount
            // 
            this.lblAccount.AutoSize = true;
            this.lblAccount.Location = new System.Drawing.Point(12, 12);
            this.lblAccount.Name = "lblAccount";
            this.lblAccount.TabIndex = 0;
            this.lblAccount.Text = "Accounts";
            // 
            // lstAccount
            // 
            this.lstAccount.Location = new System.Drawing.Point(12, 31);
            this.lstAccount.Name = "lstAccount";
            this.lstAccount.Size = new System.Drawing.Size(170, 340);
            this.lstAccount.TabIndex = 1;
            this.lstAccount.SelectedIndexChanged += new System.EventHandler(this.lstAccount_SelectedIndexChanged);
            // 
            // btnNew
            // 
            this.btnNew.Location = new System.Drawing.Point(12, 385);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(170, 28);
            this.btnNew.TabIndex = 2;
            this.btnNew.Text = "New account";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(198, 12);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.TabIndex = 3;
            this.lblEmail.Text = "E-mail address";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(295, 9);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(250, 20);
            this.txtEmail.TabIndex = 4;
            // 
            // grpPop3
            // 
            this.grpPop3.Controls.Add(this.lblPop3Server);
            this.grpPop3.Controls.Add(this.txtPop3Server);
            this.grpPop3.Controls.Add(this.lblPop3Port);
            this.grpPop3.Controls.Add(this.txtPop3Port);
            this.grpPop3.Controls.Add(this.chkPop3SSL);
            this.grpPop3.Controls.Add(this.lblPop3User);
            this.grpPop3.Controls.Add(this.txtPop3User);
            this.grpPop3.Location = new System.Drawing.Point(195, 38);
            this.grpPop3.Name = "grpPop3";
            this.grpPop3.Size = new System.Drawing.Size(350, 102);
            this.grpPop3.TabIndex = 5;
            this.grpPop3.TabStop = false;
            this.grpPop3.Text = "Incoming mail (POP3)";
            // 
            // lblPop3Server
            // 
            this.lblPop3Server.AutoSize = true;
            this.lblPop3Server.Location = new System.Drawing.Point(10, 22);
            this.lblPop3Server.Name = "lblPop3Server";
            this.lblPop3Server.TabIndex = 0;
            this.lblPop3Server.Text = "Server";
            // 
            // txtPop3Server
            // 
            this.txtPop3Server.Location = new System.Drawing.Point(100, 19);
            this.txtPop3Server.Name = "txtPop3Server";
            this.txtPop3Server.Size = new System.Drawing.Size(235, 20);
            this.txtPop3Server.TabIndex = 1;
            // 
            // lblPop3Port
            // 
            this.lblPop3Port.AutoSize = true;
            this.lblPop3Port.Location = new System.Drawing.Point(10, 48);
            this.lblPop3Port.Name = "lblPop3Port";
            this.lblPop3Port.TabIndex = 2;
            this.lblPop3Port.Text = "Port";
            // 
            // txtPop3Port
            // 
            this.txtPop3Port.Location = new System.Drawing.Point(100, 45);
            this.txtPop3Port.Name = "txtPop3Port";
            this.txtPop3Port.Size = new System.Drawing.Size(60, 20);
            this.txtPop3Port.TabIndex = 3;
            // 
            // chkPop3SSL
            // 
            this.chkPop3SSL.AutoSize = true;
            this.chkPop3SSL.Location = new System.Drawing.Point(180, 47);
            this.chkPop3SSL.Name = "chkPop3SSL";
            this.chkPop3SSL.TabIndex = 4;
            this.chkPop3SSL.Text = "SSL";
            this.chkPop3SSL.UseVisualStyleBackColor = true;
            // 
            // lblPop3User
            // 
            this.lblPop3User.AutoSize = true;
            this.lblPop3User.Location = new System.Drawing.Point(10, 74);
            this.lblPop3User.Name = "lblPop3User";
            this.lblPop3User.TabIndex = 5;
            this.lblPop3User.Text = "User name";
            // 
            // txtPop3User
            // 
            this.txtPop3User.Location = new System.Drawing.Point(100, 71);
            this.txtPop3User.Name = "txtPop3User";
            this.txtPop3User.Size = new System.Drawing.Size(235, 20);
            this.txtPop3User.TabIndex = 6;
            // 
            // grpSmtp
            // 
            this.grpSmtp.Controls.Add(this.lblSmtpServer);
            this.grpSmtp.Controls.Add(this.txtSmtpServer);
            this.grpSmtp.Controls.Add(this.lblSmtpPort);
            this.grpSmtp.Controls.Add(this.txtSmtpPort);
            this.grpSmtp.Controls.Add(this.chkSmtpSSL);
            this.grpSmtp.Controls.Add(this.lblSmtpUser);
            this.grpSmtp.Controls.Add(this.txtSmtpUser);
            this.grpSmtp.Controls.Add(this.lblSmtpPassword);
            this.grpSmtp.Controls.Add(this.txtSmtpPassword);
            this.grpSmtp.Controls.Add(this.lblSecurity);
            this.grpSmtp.Controls.Add(this.cmbSecurity);
            this.grpSmtp.Controls.Add(this.lblAuthentication);
            this.grpSmtp.Controls.Add(this.cmbAuthentication);
            this.grpSmtp.Location = new System.Drawing.Point(195, 146);
            this.grpSmtp.Name = "grpSmtp";
            this.grpSmtp.Size = new System.Drawing.Size(350, 184);
            this.grpSmtp.TabIndex = 6;
            this.grpSmtp.TabStop = false;
            this.grpSmtp.Text = "Outgoing mail (SMTP)";
            // 
            // lblSmtpServer
            // 
            this.lblSmtpServer.AutoSize = true;
            this.lblSmtpServer.Location = new System.Drawing.Point(10, 22);
            this.lblSmtpServer.Name = "lblSmtpServer";
            this.lblSmtpServer.TabIndex = 0;
            this.lblSmtpServer.Text = "Server";
            // 
            // txtSmtpServer
            // 
            this.txtSmtpServer.Location = new System.Drawing.Point(100, 19);
            this.txtSmtpServer.Name = "txtSmtpServer";
            this.txtSmtpServer.Size = new System.Drawing.Size(235, 20);
            this.txtSmtpServer.TabIndex = 1;
            // 
            // lblSmtpPort
            // 
            this.lblSmtpPort.AutoSize = true;
            this.lblSmtpPort.Location = new System.Drawing.Point(10, 48);
            this.lblSmtpPort.Name = "lblSmtpPort";
            this.lblSmtpPort.TabIndex = 2;
            this.lblSmtpPort.Text = "Port";
            // 
            // txtSmtpPort
            // 
            this.txtSmtpPort.Location = new System.Drawing.Point(100, 45);
            this.txtSmtpPort.Name = "txtSmtpPort";
            this.txtSmtpPort.Size = new System.Drawing.Size(60, 20);
            this.txtSmtpPort.TabIndex = 3;
            // 
            // chkSmtpSSL
            // 
            this.chkSmtpSSL.AutoSize = true;
            this.chkSmtpSSL.Location = new System.Drawing.Point(180, 47);
            this.chkSmtpSSL.Name = "chkSmtpSSL";
            this.chkSmtpSSL.TabIndex = 4;
            this.chkSmtpSSL.Text = "SSL";
            this.chkSmtpSSL.UseVisualStyleBackColor = true;
            // 
            // lblSmtpUser
            // 
            this.lblSmtpUser.AutoSize = true;
            this.lblSmtpUser.Location = new System.Drawing.Point(10, 74);
            this.lblSmtpUser.Name = "lblSmtpUser";
            this.lblSmtpUser.TabIndex = 5;
            this.lblSmtpUser.Text = "User name";
            // 
            // txtSmtpUser
            // 
            this.txtSmtpUser.Location = new System.Drawing.Point(100, 71);
            this.txtSmtpUser.Name = "txtSmtpUser";
            this.txtSmtpUser.Size = new System.Drawing.Size(235, 20);
            this.txtSmtpUser.TabIndex = 6;
            // 
            // lblSmtpPassword
            // 
            this.lblSmtpPassword.AutoSize = true;
            this.lblSmtpPassword.Location = new System.Drawing.Point(10, 100);
            this.lblSmtpPassword.Name = "lblSmtpPassword";
            this.lblSmtpPassword.TabIndex = 7;
            this.lblSmtpPassword.Text = "Password";
            // 
            // txtSmtpPassword
            // 
            this.txtSmtpPassword.Location = new System.Drawing.Point(100, 97);
            this.txtSmtpPassword.Name = "txtSmtpPassword";
            this.txtSmtpPassword.PasswordChar = '*';
            this.txtSmtpPassword.Size = new System.Drawing.Size(235, 20);
            this.txtSmtpPassword.TabIndex = 8;
            // 
            // lblSecurity
            // 
            this.lblSecurity.AutoSize = true;
            this.lblSecurity.Location = new System.Drawing.Point(10, 127);
            this.lblSecurity.Name = "lblSecurity";
            this.lblSecurity.TabIndex = 9;
            this.lblSecurity.Text = "Security";
            // 
            // cmbSecurity
            // 
            this.cmbSecurity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSecurity.Location = new System.Drawing.Point(100, 124);
            this.cmbSecurity.Name = "cmbSecurity";
            this.cmbSecurity.Size = new System.Drawing.Size(150, 21);
            this.cmbSecurity.TabIndex = 10;
            // 
            // lblAuthentication
            // 
            this.lblAuthentication.AutoSize = true;
            this.lblAuthentication.Location = new System.Drawing.Point(10, 154);
            this.lblAuthentication.Name = "lblAuthentication";
            this.lblAuthentication.TabIndex = 11;
            this.lblAuthentication.Text = "Authentication";
            // 
            // cmbAuthentication
            // 
            this.cmbAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAuthentication.Location = new System.Drawing.Point(100, 151);
            this.cmbAuthentication.Name = "cmbAuthentication";
            this.cmbAuthentication.Size = new System.Drawing.Size(150, 21);
            this.cmbAuthentication.TabIndex = 12;
            // 
            // chkBackup
            // 
            this.chkBackup.AutoSize = true;
            this.chkBackup.Location = new System.Drawing.Point(198, 342);
            this.chkBackup.Name = "chkBackup";
            this.chkBackup.TabIndex = 7;
            this.chkBackup.Text = "Back up the mail";
            this.chkBackup.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(365, 385);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(85, 28);
            this.btnSave.TabIndex = 8;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(460, 385);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(85, 28);
            this.btnClose.TabIndex = 9;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // ParametriFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(227, 234, 246);
            this.ClientSize = new System.Drawing.Size(560, 425);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.chkBackup);
            this.Controls.Add(this.grpSmtp);
            this.Controls.Add(this.grpPop3);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.lstAccount);
            this.Controls.Add(this.lblAccount);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParametriFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VELMERIX - Parameters";
            this.grpPop3.ResumeLayout(false);
            this.grpPop3.PerformLayout();
            this.grpSmtp.ResumeLayout(false);
            this.grpSmtp.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblAccount;
        private System.Windows.Forms.ListBox lstAccount;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.TextBox txtEmail;
        private System.Windows.Forms.GroupBox grpPop3;
        private System.Windows.Forms.Label lblPop3Server;
        private System.Windows.Forms.TextBox txtPop3Server;
        private System.Windows.Forms.Label lblPop3Port;
        private System.Windows.Forms.TextBox txtPop3Port;
        private System.Windows.Forms.CheckBox chkPop3SSL;
        private System.Windows.Forms.Label lblPop3User;
        private System.Windows.Forms.TextBox txtPop3User;
        private System.Windows.Forms.GroupBox grpSmtp;
        private System.Windows.Forms.Label lblSmtpServer;
        private System.Windows.Forms.TextBox txtSmtpServer;
        private System.Windows.Forms.Label lblSmtpPort;
        private System.Windows.Forms.TextBox txtSmtpPort;
        private System.Windows.Forms.CheckBox chkSmtpSSL;
        private System.Windows.Forms.Label lblSmtpUser;
        private System.Windows.Forms.TextBox txtSmtpUser;
        private System.Windows.Forms.Label lblSmtpPassword;
        private System.Windows.Forms.TextBox txtSmtpPassword;
        private System.Windows.Forms.Label lblSecurity;
        private System.Windows.Forms.ComboBox cmbSecurity;
        private System.Windows.Forms.Label lblAuthentication;
        private System.Windows.Forms.ComboBox cmbAuthentication;
        private System.Windows.Forms.CheckBox chkBackup;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnClose;
    }
}
