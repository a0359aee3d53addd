using System;
using System.IO;
using System.Windows.Forms;
using PelvaVia;
using PelvaVia.Classi;
using PelvaVia.Classi.Oggetti;

namespace VELMERIX.Finestre
{
    public partial class Certified_Senders_InsMod : Form
    {
        private Cls_CertifiedSender _mittente;
        private bool _certificatoSalvato;
        private int _certificate_id;

        /// <summary>
        /// Vero se alla chiusura il certificato è stato salvato
        /// </summary>
        public bool CertificatoSalvato
        {
            get { return _certificatoSalvato; }
        }

        /// <summary>
        /// Identificativo del certificato salvato
        /// </summary>
        public int Certificate_ID
        {
            get { return _certificate_id; }
        }

        /// <param name="modo">1, insert (new certificate and new certified sender), the only mode</param>
        public Certified_Senders_InsMod(Cls_CertifiedSender mittente, int modo)
        {
            InitializeComponent();
            _mittente = mittente;

            txtAddress.Text = mittente.extendedaddress;
            txtDomain.Text = mittente.domain;
            txtDescription.Text = mittente.extendedaddress;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (txtDescription.Text.Trim() == "")
            {
                MessageBox.Show("Enter a description", "Certificate");
                txtDescription.Focus();
                return;
            }
            if (InserisciCertificato())
            {
                _certificatoSalvato = true;
                Close();
            }
        }

        /// <summary>
        /// Crea il certificato, il suo file nella cartella CERTIFICATE e il mittente attendibile legato a esso
        /// </summary>
        private bool InserisciCertificato()
        {
            Cls_Certificate cert = new Cls_Certificate();
            cert.certificate_id = Funzioni.Contatore("Certificate");
            cert.insertdate = DateTime.Now.ToOADate();
            cert.description = txtDescription.Text.Trim();
            // InsertCertificato makes the file name.
            if (cert.certificate_id == -1 || cert.InsertCertificato() <= 0)
            {
                MessageBox.Show("Can't create the certificate", "Error");
                return false;
            }

            string cartella = Path.Combine(Globale.PercorsoVELMERIX, "CERTIFICATE");
            string fileCert = Path.Combine(cartella, cert.filename + "." + Globale.CertificateExtension);
            // FileDate is the key of the certificate's code (Funzioni.isCertificato reads it back):
            // GeneraCertificato sets it in memory only, so it is written with UpdateCertificato.
            if (cert.GeneraCertificato(cartella) != 1 || cert.UpdateCertificato() <= 0)
            {
                cert.DeleteCertificato();
                File.Delete(fileCert);
                MessageBox.Show("Can't create the certificate file", "Error");
                return false;
            }

            _mittente.certificate_id = cert.certificate_id;
            _mittente.certifiedsender_id = Funzioni.Contatore("CertifiedSenders");
            if (_mittente.certifiedsender_id == -1 || _mittente.InsertMittenteAttendibile() <= 0)
            {
                _mittente.certificate_id = 0;
                cert.DeleteCertificato();
                File.Delete(fileCert);
                MessageBox.Show("Can't save the certified sender", "Error");
                return false;
            }
            _certificate_id = cert.certificate_id;
            return true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
