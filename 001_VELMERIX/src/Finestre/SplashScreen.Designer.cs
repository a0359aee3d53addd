namespace VELMERIX.Finestre
{
    partial class SplashScreen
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
            this.lblTitolo = new System.Windows.Forms.Label();
            this.lblStato = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblTitolo
            // 
            this.lblTitolo.Font = new System.Drawing.Font("Tahoma", 20.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitolo.ForeColor = System.Drawing.Color.FromArgb(29, 69, 101);
            this.lblTitolo.Location = new System.Drawing.Point(12, 20);
            this.lblTitolo.Name = "lblTitolo";
            this.lblTitolo.Size = new System.Drawing.Size(336, 40);
            this.lblTitolo.TabIndex = 0;
            this.lblTitolo.Text = "VELMERIX";
            this.lblTitolo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblStato
            // 
            this.lblStato.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStato.Location = new System.Drawing.Point(12, 80);
            this.lblStato.Name = "lblStato";
            this.lblStato.Size = new System.Drawing.Size(336, 20);
            this.lblStato.TabIndex = 1;
            this.lblStato.Text = "Loading...";
            this.lblStato.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SplashScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(227, 234, 246);
            this.ClientSize = new System.Drawing.Size(360, 120);
            this.Controls.Add(this.lblStato);
            this.Controls.Add(this.lblTitolo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VELMERIX";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lblTitolo;
        private System.Windows.Forms.Label lblStato;
    }
}
