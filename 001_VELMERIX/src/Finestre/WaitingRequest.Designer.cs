namespace VELMERIX.Finestre
{
    partial class WaitingRequest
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
            System.Windows.Forms.DataGridViewCellStyle alternatingStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle headerStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.label2 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.dgView = new System.Windows.Forms.DataGridView();
            this.btnMain3 = new System.Windows.Forms.Button();
            this.btnMain2 = new System.Windows.Forms.Button();
            this.btnMain1 = new System.Windows.Forms.Button();
            this.btnMain4 = new System.Windows.Forms.Button();
            this.pnlWait = new System.Windows.Forms.Panel();
            this.lblWaiting = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgView)).BeginInit();
            this.pnlWait.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.label2.Font = new System.Drawing.Font("Tahoma", 20.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(456, 34);
            this.label2.TabIndex = 26;
            this.label2.Text = "Contact(s) waiting authorization";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.BackColor = System.Drawing.Color.White;
            this.btnClose.BackgroundImage = PelvaVia.Properties.Resources.X;
            this.btnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.btnClose.Location = new System.Drawing.Point(500, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(43, 18);
            this.btnClose.TabIndex = 27;
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // dgView
            // 
            this.dgView.AllowUserToAddRows = false;
            this.dgView.AllowUserToDeleteRows = false;
            this.dgView.AllowUserToResizeRows = false;
            alternatingStyle.BackColor = System.Drawing.Color.FromArgb(192, 255, 255);
            this.dgView.AlternatingRowsDefaultCellStyle = alternatingStyle;
            this.dgView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dgView.BackgroundColor = System.Drawing.Color.White;
            this.dgView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            headerStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = System.Drawing.Color.FromArgb(29, 69, 101);
            headerStyle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            headerStyle.ForeColor = System.Drawing.Color.White;
            headerStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgView.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dgView.ColumnHeadersHeight = 25;
            this.dgView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgView.GridColor = System.Drawing.Color.FromArgb(222, 231, 247);
            this.dgView.Location = new System.Drawing.Point(18, 46);
            this.dgView.Name = "dgView";
            this.dgView.ReadOnly = true;
            this.dgView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            this.dgView.RowHeadersVisible = false;
            this.dgView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgView.Size = new System.Drawing.Size(534, 325);
            this.dgView.TabIndex = 28;
            this.dgView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgView_CellDoubleClick);
            // 
            // btnMain3
            // 
            this.btnMain3.BackColor = System.Drawing.Color.White;
            this.btnMain3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnMain3.FlatAppearance.BorderSize = 0;
            this.btnMain3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMain3.Location = new System.Drawing.Point(296, 377);
            this.btnMain3.Name = "btnMain3";
            this.btnMain3.Size = new System.Drawing.Size(125, 34);
            this.btnMain3.TabIndex = 29;
            this.btnMain3.Text = "Block";
            this.btnMain3.UseVisualStyleBackColor = false;
            this.btnMain3.MouseLeave += new System.EventHandler(this.btnMain_MouseLeave);
            this.btnMain3.Click += new System.EventHandler(this.btnMain3_Click);
            this.btnMain3.MouseEnter += new System.EventHandler(this.btnMain_MouseEnter);
            // 
            // btnMain2
            // 
            this.btnMain2.BackColor = System.Drawing.Color.White;
            this.btnMain2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnMain2.FlatAppearance.BorderSize = 0;
            this.btnMain2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMain2.Location = new System.Drawing.Point(165, 377);
            this.btnMain2.Name = "btnMain2";
            this.btnMain2.Size = new System.Drawing.Size(125, 34);
            this.btnMain2.TabIndex = 31;
            this.btnMain2.Text = "Add Exception(s)";
            this.btnMain2.UseVisualStyleBackColor = false;
            this.btnMain2.MouseLeave += new System.EventHandler(this.btnMain_MouseLeave);
            this.btnMain2.Click += new System.EventHandler(this.btnMain2_Click);
            this.btnMain2.MouseEnter += new System.EventHandler(this.btnMain_MouseEnter);
            // 
            // btnMain1
            // 
            this.btnMain1.BackColor = System.Drawing.Color.White;
            this.btnMain1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnMain1.FlatAppearance.BorderSize = 0;
            this.btnMain1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMain1.Location = new System.Drawing.Point(34, 377);
            this.btnMain1.Name = "btnMain1";
            this.btnMain1.Size = new System.Drawing.Size(125, 34);
            this.btnMain1.TabIndex = 30;
            this.btnMain1.Text = "Certificate Sender(s)";
            this.btnMain1.UseVisualStyleBackColor = false;
            this.btnMain1.MouseLeave += new System.EventHandler(this.btnMain_MouseLeave);
            this.btnMain1.Click += new System.EventHandler(this.btnMain1_Click);
            this.btnMain1.MouseEnter += new System.EventHandler(this.btnMain_MouseEnter);
            // 
            // btnMain4
            // 
            this.btnMain4.BackColor = System.Drawing.Color.White;
            this.btnMain4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnMain4.FlatAppearance.BorderSize = 0;
            this.btnMain4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMain4.Location = new System.Drawing.Point(427, 377);
            this.btnMain4.Name = "btnMain4";
            this.btnMain4.Size = new System.Drawing.Size(125, 34);
            this.btnMain4.TabIndex = 32;
            this.btnMain4.Text = "Ignore";
            this.btnMain4.UseVisualStyleBackColor = false;
            this.btnMain4.MouseLeave += new System.EventHandler(this.btnMain_MouseLeave);
            this.btnMain4.Click += new System.EventHandler(this.btnMain4_Click);
            this.btnMain4.MouseEnter += new System.EventHandler(this.btnMain_MouseEnter);
            // 
            // pnlWait
            // 
            this.pnlWait.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlWait.Controls.Add(this.lblWaiting);
            this.pnlWait.Location = new System.Drawing.Point(211, 181);
            this.pnlWait.Name = "pnlWait";
            this.pnlWait.Size = new System.Drawing.Size(158, 68);
            this.pnlWait.TabIndex = 33;
            this.pnlWait.Visible = false;
            // 
            // lblWaiting
            // 
            this.lblWaiting.AutoSize = true;
            this.lblWaiting.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWaiting.ForeColor = System.Drawing.Color.Blue;
            this.lblWaiting.Location = new System.Drawing.Point(36, 22);
            this.lblWaiting.Name = "lblWaiting";
            this.lblWaiting.Size = new System.Drawing.Size(74, 20);
            this.lblWaiting.TabIndex = 0;
            this.lblWaiting.Text = "Waiting...";
            // 
            // WaitingRequest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(227, 234, 246);
            this.ClientSize = new System.Drawing.Size(580, 430);
            this.Controls.Add(this.pnlWait);
            this.Controls.Add(this.btnMain4);
            this.Controls.Add(this.btnMain3);
            this.Controls.Add(this.btnMain2);
            this.Controls.Add(this.btnMain1);
            this.Controls.Add(this.dgView);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "WaitingRequest";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Contact(s) waiting authorization";
            ((System.ComponentModel.ISupportInitialize)(this.dgView)).EndInit();
            this.pnlWait.ResumeLayout(false);
            this.pnlWait.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.DataGridView dgView;
        private System.Windows.Forms.Button btnMain3;
        private System.Windows.Forms.Button btnMain2;
        private System.Windows.Forms.Button btnMain1;
        private System.Windows.Forms.Button btnMain4;
        private System.Windows.Forms.Panel pnlWait;
        private System.Windows.Forms.Label lblWaiting;
    }
}
