/*
 * Opens a window that lists each error held by VELMERIXErrori under a styled two-line title
 * carrying the assembly version. The constructor builds the controls, writes and colours the
 * title, then appends one line per logged error. The list is read once, so errors logged after the
 * window opens are not shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PelvaVia.Classi;

namespace FENLEVEL.Forms
{
	public class ErrorLogWindow : Form
	{
		public ErrorLogWindow()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			int pos_start, pos_end;

			// The box is still empty here, so pos_start is 0, and assigning Text below replaces
			// rather than appends.
			pos_start = this.rtbLog.Text.Length;
			this.rtbLog.Text = "FENLEVEL - Certified Security Mail ver."
                            + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
                            + "\n";
			this.rtbLog.Text = this.rtbLog.Text + "Error Log\n\n";
			pos_end = this.rtbLog.Text.Length;

            // The -1 leaves the last newline of the title out of the selection, so the blank line
            // after it is not styled.
            this.rtbLog.Select(pos_start, pos_end - pos_start - 1);
            Font font = new System.Drawing.Font("Courier", 12);
            Font myfont = new Font(font, System.Drawing.FontStyle.Italic);
            this.rtbLog.SelectionFont = myfont;
            this.rtbLog.SelectionColor = Color.DodgerBlue;
            this.rtbLog.DeselectAll();

            VisualizzaLog();
		}

        private void VisualizzaLog()
        {
            String riga_log;

            for (int i = 0; i < VELMERIXErrori.getCount(); i++)
            {
                // The code is printed in hexadecimal; for example, 699 appears as "(0x2BB)".
                riga_log = VELMERIXErrori.getErrore(i).dtTime + " - (0x" + VELMERIXErrori.getErrore(i).codice.ToString("X") + ") "  + VELMERIXErrori.getErrore(i).dettaglio;

                this.rtbLog.AppendText(riga_log + "\n");
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtbLog
            // 
            this.rtbLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbLog.Location = new System.Drawing.Point(0, 0);
            this.rtbLog.Name = "rtbLog";
            this.rtbLog.Size = new System.Drawing.Size(554, 357);
            this.rtbLog.TabIndex = 0;
            this.rtbLog.Text = "";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.label2.Font = new System.Drawing.Font("Tahoma", 20.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(7, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(456, 34);
            this.label2.TabIndex = 27;
            this.label2.Text = "FENLEVEL - Error Log";
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.rtbLog);
            this.panel2.Location = new System.Drawing.Point(12, 49);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(556, 359);
            this.panel2.TabIndex = 25;
            // 
            // ErrorLogWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(580, 430);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorLogWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ErrorLogWindow";
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		private System.ComponentModel.IContainer components = null;
        private RichTextBox rtbLog;
        private Label label2;
        private Panel panel2;
	}
}
