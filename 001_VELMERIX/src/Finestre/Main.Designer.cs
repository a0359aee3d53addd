namespace VELMERIX.Finestre
{
    partial class Main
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
            this.components = new System.ComponentModel.Container();
            this.lblTitolo = new System.Windows.Forms.Label();
            this.lblStato = new System.Windows.Forms.Label();
            this.btnStartSpam = new System.Windows.Forms.Button();
            this.btnStartNoSpam = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnWaiting = new System.Windows.Forms.Button();
            this.btnSettings = new System.Windows.Forms.Button();
            this.tmrStato = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblTitolo
            // 
            this.lblTitolo.Font = new System.Drawing.Font("Tahoma", 20.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitolo.ForeColor = System.Drawing.Color.FromArgb(29, 69, 101);
            this.lblTitolo.Location = new System.Drawing.Point(12, 9);
            this.lblTitolo.Name = "lblTitolo";
            this.lblTitolo.Size = new System.Drawing.Size(376, 34);
            this.lblTitolo.TabIndex = 0;
            this.lblTitolo.Text = "VELMERIX";
            // 
            // lblStato
            // 
            this.lblStato.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblStato.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStato.Location = new System.Drawing.Point(12, 52);
            this.lblStato.Name = "lblStato";
            this.lblStato.Size = new System.Drawing.Size(376, 40);
            this.lblStato.TabIndex = 1;
            this.lblStato.Text = "Engine: -";
            this.lblStato.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnStartSpam
            // 
            this.btnStartSpam.Location = new System.Drawing.Point(12, 104);
            this.btnStartSpam.Name = "btnStartSpam";
            this.btnStartSpam.Size = new System.Drawing.Size(184, 28);
            this.btnStartSpam.TabIndex = 2;
            this.btnStartSpam.Text = "Start with spam control";
            this.btnStartSpam.UseVisualStyleBackColor = true;
            this.btnStartSpam.Click += new System.EventHandler(this.btnStartSpam_Click);
            // 
            // btnStartNoSpam
            // 
            this.btnStartNoSpam.Location = new System.Drawing.Point(204, 104);
            this.btnStartNoSpam.Name = "btnStartNoSpam";
            this.btnStartNoSpam.Size = new System.Drawing.Size(184, 28);
            this.btnStartNoSpam.TabIndex = 3;
            this.btnStartNoSpam.Text = "Start without spam control";
            this.btnStartNoSpam.UseVisualStyleBackColor = true;
            this.btnStartNoSpam.Click += new System.EventHandler(this.btnStartNoSpam_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(12, 140);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(184, 28);
            this.btnStop.TabIndex = 4;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnWaiting
            // 
            this.btnWaiting.Location = new System.Drawing.Point(204, 140);
            this.btnWaiting.Name = "btnWaiting";
            this.btnWaiting.Size = new System.Drawing.Size(184, 28);
            this.btnWaiting.TabIndex = 5;
            this.btnWaiting.Text = "Waiting requests";
            this.btnWaiting.UseVisualStyleBackColor = true;
            this.btnWaiting.Click += new System.EventHandler(this.btnWaiting_Click);
            // 
            // btnSettings
            // 
            this.btnSettings.Location = new System.Drawing.Point(12, 176);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(184, 28);
            this.btnSettings.TabIndex = 6;
            this.btnSettings.Text = "Settings";
            this.btnSettings.UseVisualStyleBackColor = true;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // tmrStato
            // 
            this.tmrStato.Interval = 1000;
            this.tmrStato.Tick += new System.EventHandler(this.tmrStato_Tick);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(227, 234, 246);
            this.ClientSize = new System.Drawing.Size(400, 216);
            this.Controls.Add(this.btnSettings);
            this.Controls.Add(this.btnWaiting);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStartNoSpam);
            this.Controls.Add(this.btnStartSpam);
            this.Controls.Add(this.lblStato);
            this.Controls.Add(this.lblTitolo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VELMERIX";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.Main_VisibleChanged);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lblTitolo;
        private System.Windows.Forms.Label lblStato;
        private System.Windows.Forms.Button btnStartSpam;
        private System.Windows.Forms.Button btnStartNoSpam;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnWaiting;
        private System.Windows.Forms.Button btnSettings;
        private System.Windows.Forms.Timer tmrStato;
    }
}
