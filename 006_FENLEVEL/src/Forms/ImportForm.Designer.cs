namespace FENLEVEL.Forms
{
    partial class ImportForm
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

        private void InitializeComponent()
        {
            this.rbtnOutlook = new System.Windows.Forms.RadioButton();
            this.btnImport = new System.Windows.Forms.Button();
            this.opFile = new System.Windows.Forms.OpenFileDialog();
            this.pbar = new System.Windows.Forms.ProgressBar();
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblReading = new System.Windows.Forms.Label();
            this.rbtnOE = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // rbtnOutlook
            // 
            this.rbtnOutlook.AutoSize = true;
            this.rbtnOutlook.Checked = true;
            this.rbtnOutlook.Location = new System.Drawing.Point(14, 13);
            this.rbtnOutlook.Name = "rbtnOutlook";
            this.rbtnOutlook.Size = new System.Drawing.Size(349, 18);
            this.rbtnOutlook.TabIndex = 0;
            this.rbtnOutlook.TabStop = true;
            this.rbtnOutlook.Text = "Import from Microsoft Outlook (98, 2000, 2003, XP, 2007)";
            this.rbtnOutlook.UseVisualStyleBackColor = true;
            // 
            // btnImport
            // 
            this.btnImport.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btnImport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnImport.Location = new System.Drawing.Point(403, 71);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(87, 25);
            this.btnImport.TabIndex = 1;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // opFile
            // 
            this.opFile.Filter = "Personal folder Outlook (*.pst; *.ost)|*.pst; *.ost|All files|*.*";
            // 
            // pbar
            // 
            this.pbar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pbar.Location = new System.Drawing.Point(71, 102);
            this.pbar.Name = "pbar";
            this.pbar.Size = new System.Drawing.Size(371, 25);
            this.pbar.TabIndex = 4;
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(68, 82);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(124, 14);
            this.lblInfo.TabIndex = 5;
            this.lblInfo.Text = "Import e-mail process";
            // 
            // lblReading
            // 
            this.lblReading.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblReading.AutoSize = true;
            this.lblReading.Location = new System.Drawing.Point(68, 62);
            this.lblReading.Name = "lblReading";
            this.lblReading.Size = new System.Drawing.Size(0, 14);
            this.lblReading.TabIndex = 5;
            // 
            // rbtnOE
            // 
            this.rbtnOE.AutoSize = true;
            this.rbtnOE.Location = new System.Drawing.Point(14, 37);
            this.rbtnOE.Name = "rbtnOE";
            this.rbtnOE.Size = new System.Drawing.Size(241, 18);
            this.rbtnOE.TabIndex = 0;
            this.rbtnOE.Text = "Import from Outlook Express (5.0, 6.0)";
            this.rbtnOE.UseVisualStyleBackColor = true;
            // 
            // ImportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(202)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.ClientSize = new System.Drawing.Size(502, 135);
            this.Controls.Add(this.lblReading);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.pbar);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.rbtnOE);
            this.Controls.Add(this.rbtnOutlook);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton rbtnOutlook;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.OpenFileDialog opFile;
        private System.Windows.Forms.ProgressBar pbar;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblReading;
        private System.Windows.Forms.RadioButton rbtnOE;
    }
}
