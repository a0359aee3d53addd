using System;
using System.Windows.Forms;
using PelvaVia.Classi.Oggetti;

namespace VELMERIX.Finestre
{
    public partial class ViewRequest : Form
    {
        /// <summary>
        /// Mostra in sola lettura la richiesta di ammissione del mittente
        /// </summary>
        /// <param name="sender_id">Identificativo del mittente</param>
        public ViewRequest(int sender_id)
        {
            InitializeComponent();
            Cls_Sender snd = new Cls_Sender();
            if (snd.SelectMittente(sender_id) == -1) return;
            txtFrom.Text = snd.emailfrom;
            txtTo.Text = snd.emailto;
            // LastAttempt is an OLE Automation date; 0 means never set.
            txtDate.Text = snd.lastattempt > 0 ? DateTime.FromOADate(snd.lastattempt).ToString() : "";
            txtSubject.Text = snd.subject;
            txtBody.Text = snd.body;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
