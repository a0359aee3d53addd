/*
 * Shows the text handed to its constructor in a multiline box that keyboard input can't change,
 * with a Close button that shuts the window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PelvaVia.Classi;

namespace FENLEVEL.Forms
{
    public class Headers : Form
    {
        private System.Windows.Forms.Button btnOk;
        private TextBox txtHeader;
 
        public Headers(string head)
        {
            InitializeComponent();
            txtHeader.Text = head;
        }
 
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
 
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            btnOk = new System.Windows.Forms.Button();
            txtHeader = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            btnOk.BackColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
            btnOk.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            btnOk.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            btnOk.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(255, 224, 192);
            btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnOk.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnOk.ForeColor = System.Drawing.SystemColors.ControlText;
            btnOk.Location = new System.Drawing.Point(436, 267);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(80, 23);
            btnOk.TabIndex = 3;
            btnOk.Text = "Close";
            btnOk.UseVisualStyleBackColor = false;
            btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // txtHeader
            // 
            txtHeader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtHeader.Location = new System.Drawing.Point(12, 12);
            txtHeader.Multiline = true;
            txtHeader.Name = "txtHeader";
            txtHeader.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            txtHeader.Size = new System.Drawing.Size(504, 249);
            txtHeader.TabIndex = 4;
            txtHeader.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtHeader_KeyDown);
            // 
            // Headers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(202, 225, 255);
            this.ClientSize = new System.Drawing.Size(528, 302);
            this.Controls.Add(txtHeader);
            this.Controls.Add(btnOk);
            this.Name = "Headers";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Headers";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components = null;

        private void txtHeader_KeyDown(object sender, KeyEventArgs e)
        {
            // Swallows every key, so typing can't alter the displayed text while the mouse can
            // still scroll and select.
            e.SuppressKeyPress = true;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
