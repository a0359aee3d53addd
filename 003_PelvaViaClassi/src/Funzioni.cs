namespace PelvaVia.Classi
{
    using PelvaVia.Classi.Data;
    using PelvaVia.Classi.Oggetti;
    using PelvaVia.Classi.Parametri;
    using Microsoft.Win32;
    using Rebex.Mail;
    using Rebex.Mime;
    using Rebex.Mime.Headers;
    using SteganografiaBMP;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.IO.Compression;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web.Security;
    using System.Windows.Forms;
    
    /// <summary>
    /// Every method is static and the class keeps no mutable fields, so calls need no instance or
    /// set-up order; state lives in Globale, the database, the registry and files.
    /// </summary>
    public class Funzioni
    {
        // Indica la durata dell'e-mail dopo la scadenza
        private const int daysafterexpire = 15;

        /// <summary>
        /// Drops everything below one second. First the millisecond part is subtracted; then the
        /// time of day in ticks is compared with its whole milliseconds times 10,000 and the
        /// difference removed. Example: 10:00:00.1234567 becomes 10:00:00.0004567 after the first
        /// step; TotalMilliseconds truncates to 36,000,000, giving 360,000,000,000 ticks against
        /// 360,000,004,567, so 4,567 ticks are taken off and 10:00:00.0000000 is returned.
        /// </summary>
        public static DateTime FixDataTicks(DateTime DateToFix)
        {
            DateTime actualDatTmp = DateToFix.AddMilliseconds(-DateToFix.Millisecond);

            double minus, minus2;

            TimeSpan t = actualDatTmp.TimeOfDay;
            minus = Math.Truncate(t.TotalMilliseconds) * 10000;
            minus2 = actualDatTmp.TimeOfDay.Ticks;
            actualDatTmp = actualDatTmp.AddTicks((long)(minus - minus2));

            return actualDatTmp;
        }
        
        /// <summary>
        /// True only when both the file's directory and the file itself exist. An empty path
        /// returns false before Path.GetDirectoryName sees it; a null path gets a null directory,
        /// which Directory.Exists reports as missing.
        /// </summary>
        public static bool CanReach(string p)
        {
            if (p == "")
            {
                return false;
            }

            string directoryName = Path.GetDirectoryName(p);

            if (Directory.Exists(directoryName))
            {
                if (File.Exists(p))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Returns a value in [0, 1) from a Random created for this call; CryptAlfa and Crypt scale
        /// it to pick filler digits.
        /// </summary>
        private static Double Rnd()
        {
            Random a = new Random();
            return a.NextDouble();
        }
        /// <summary>
        /// Creates the Identities row for a table that has no counter yet. It stores 2 and returns
        /// 1, so the caller hands out 1 now and the next Contatore call reads 2. Single quotes in
        /// the table name are doubled before the name goes into the SQL text. Any failure is logged
        /// with code 20 and gives -1.
        /// </summary>
        private static int CreaContatore(string tabella, VELMERIXDb dbConn)
        {
            try
            {
                String stringaSql = "INSERT INTO Identities ([Table], [Counter]) VALUES ('" + (tabella ?? "").Replace("'", "''") + "', 2)";
                dbConn.ExecuteSql(stringaSql);
                return 1;
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 20);
                return -1;
            }
        }
        /// <summary>
        /// Adds one to the stored counter of the table and returns what ExecuteSql returns;
        /// failures are logged with code 21 and give -1. Contatore does not look at this return
        /// value.
        /// </summary>
        private static int AumentaContatore(string tabella, VELMERIXDb dbConn)
        {
            try
            {
                string stringaSql = "UPDATE Identities SET [Counter] = [Counter] + 1 WHERE [Table] = '" + (tabella ?? "").Replace("'", "''") + "'";
                return dbConn.ExecuteSql(stringaSql);
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 21);
                return  -1;
            }
        }
        /// <summary>
        /// Returns the code page 1252 byte of a one-character string, the number that the cipher
        /// methods shift.
        /// </summary>
        private static Int32 Asc(String p_strChar)
        {
            // If the specified string's length isn't one character, throw an exception.
            if (p_strChar.Length != 1)
            {
                throw new ArgumentOutOfRangeException("p_strChar", p_strChar, "Must be a single character.");
            }

            // Convert the specified character into a character array.
            Char[] objCharArray = new Char[1];
            objCharArray[0] = Convert.ToChar(p_strChar);

            // Obtain an array of bytes that contains the ASCII code that represents the specified character.
            Byte[] objByteArray = Encoding.GetEncoding(1252).GetBytes(objCharArray);
            // Return the ASCII code for the specified character.
            return objByteArray[0];
        }
        /// <summary>
        /// Inverse of Asc: maps 0 to 255 to the one-character string that byte decodes to in code
        /// page 1252. CryptFile keeps its results between 0 and 254 and deCrypta between 32 and
        /// 121, so both stay in range.
        /// </summary>
        private static String Chr(Int32 p_intByte)
        {
            // If the specified Integer is less than zero or greater than 255, throw an exception.
            if (p_intByte < 0 || p_intByte > 255)
            {
                throw new ArgumentOutOfRangeException("p_intByte", p_intByte, "Must be between 0 and 255.");
            }

            // Convert the specified integer into a byte array.
            Byte[] objByteArray = new Byte[1];
            objByteArray[0] = (byte) p_intByte;

            // Decode the byte array into a string.
            return Encoding.GetEncoding(1252).GetString(objByteArray);
        }
        /// <summary>
        /// Waits p milliseconds by polling the clock while Application.DoEvents keeps processing
        /// window messages, so a form stays responsive meanwhile; the thread stays busy the whole
        /// time, and a p of zero or less returns at once.
        /// </summary>
        public static void Aspetta(int p)
        {
            DateTime start = DateTime.Now;
            DateTime after = start.AddMilliseconds(p);

            while (DateTime.Now < after)
            {
                Application.DoEvents();
            }
        }
        
        /// <summary>
        /// Embeds code into a copy of the embedded logo bitmap and writes it to fname. Any failure
        /// while loading, embedding or saving is logged with code 401 and turns the result into
        /// false; the image is disposed in both cases.
        /// </summary>
        public static bool GenerateBMP(string fname, string code)
        {
            BMPCrypt image = new BMPCrypt();
            bool res = true;

            try
            {
                image.LoadImage(Properties.Resources.Bmp_LogoMini);
                image.CryptCode(code);
                image.SaveImage(fname);
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore("GenerateBMP: Cant generate BMP. " + ex.Message, 401);
                res = false;
            }
            finally
            {
                image.Dispose();
            }
            return res;
        }
        /// <summary>
        /// Builds the marker string that GetTipoMessaggio later scans. The hash from CodexCrypt is
        /// wrapped in random hex digits: the prefix length is SommaParticolareAscii(messageId) %
        /// 37, between 0 and 36, which the reader recomputes from the same id; the suffix length is
        /// the current ticks % 54, between 0 and 53, and is not needed to find the hash. Example: a
        /// sum of 128 gives 128 % 37 = 17 leading digits, so the hash starts at index 17.
        /// </summary>
        public static string CodexAttachment(VELMERIXSmtp.TipoMessaggio tpe, string messageId, string fromMsg)
        {
            string res = CodexCrypt(tpe, messageId, fromMsg);
            long tmp;
            int aggIni, aggFin;
            long midValue = SommaParticolareAscii(messageId);
            Math.DivRem(midValue, 37, out tmp);

            aggIni = (int)tmp;
            Math.DivRem(DateTime.Now.Ticks, 54, out tmp);
            aggFin = (int)tmp;
            res = byteCasuali(aggIni) + res + byteCasuali(aggFin);
            return res;
        }
        /// <summary>
        /// Produces the 32-hex-digit MD5 that identifies a marker type. fromMsg is padded with '0'
        /// up to the length of the type's number, then for the six listed types CryptFile shifts it
        /// using the digits of that number as key; any other type hashes an empty string. The hash
        /// covers that result, an underscore and messageId, so the same type, address and id give
        /// the same value, which is what lets GetTipoMessaggio recompute it.
        /// </summary>
        private static string CodexCrypt(VELMERIXSmtp.TipoMessaggio tpe, string messageId, string fromMsg)
        {
            string res = "";
            string strkey;
            strkey = ((int)tpe).ToString();
            while (fromMsg.Length < strkey.Length)
            {
                fromMsg += "0";
            }
            while (strkey.Length < fromMsg.Length)
            {
                strkey += "0";
            }
            switch (tpe)
            {
                case VELMERIXSmtp.TipoMessaggio.isException:
                case VELMERIXSmtp.TipoMessaggio.isAuthorization:
                case VELMERIXSmtp.TipoMessaggio.isRequestWeb:
                case VELMERIXSmtp.TipoMessaggio.isCertify:
                case VELMERIXSmtp.TipoMessaggio.isRequestFromSite:
                case VELMERIXSmtp.TipoMessaggio.isBlock:
                    res = CryptFile(fromMsg, ((int)tpe).ToString());
                    break;
                default:
                    res = "";
                    break;
            }
            res = FormsAuthentication.HashPasswordForStoringInConfigFile(res + "_" + messageId, "MD5");
            return res;
        }
        /// <summary>
        /// Gives a deterministic checksum of a string. The start is 7 when the first character's
        /// code is even and 3 when odd; each character's code is then added if code plus index is
        /// even and subtracted otherwise, and the absolute value is returned. Example: "AB" starts
        /// at 3 because 65 is odd, 65+0 is odd so 3-65 = -62, 66+1 is odd so -62-66 = -128, result
        /// 128. An empty string makes the first Substring throw.
        /// </summary>
        public static long SommaParticolareAscii(string messageId)
        {

            long val;
            int chrValue;
            int modVal;
            Math.DivRem(Asc(messageId.Substring(0, 1)), 2, out modVal);

            if (modVal == 0)
            {
                val = 7;
            }
            else
            {
                val = 3;
            }
            for (int i = 0; i < messageId.Length; i++)
            {
                chrValue = Asc(messageId.Substring(i, 1));

                Math.DivRem(chrValue + i, 2, out modVal);

                if (modVal == 0)
                {
                    val = val + chrValue;
                }
                else
                {
                    val = val - chrValue;
                }
            }
            return Math.Abs(val);
        }

        /// <summary>
        /// Returns qta random uppercase hex digits drawn from one Random; zero or a negative count
        /// gives an empty string.
        /// </summary>
        private static string byteCasuali(int qta)
        {
            string tmpStr;
            Random myrun = new Random();
            int tmpPosition;
            string alf1 = "0123456789ABCDEF";
            tmpStr = "";

            for (int i = 0; i < qta; i++)
            {
                tmpPosition = myrun.Next(0, alf1.Length);
                tmpStr += alf1.Substring(tmpPosition, 1);
            }
            return tmpStr;

        }

        /// <summary>
        /// Recomputes, for this message, the hash each marker type would have produced and compares
        /// it with the text of strtmp at the expected offset. Certify, exception, request-web and
        /// block hashes use the message id and the offset SommaParticolareAscii(id) % 37. The
        /// checks run in sequence and a later match overwrites an earlier one, so authorization
        /// wins over all others; no match leaves isNothing.
        /// </summary>
        public static VELMERIXSmtp.TipoMessaggio GetTipoMessaggio(MailMessage msg, string strtmp)
        {
            string strExc, strRqw, strAut, strCer, strRqs, strBlk;
            // The date part uses the message's UTC month, two-digit year and day, so this key
            // changes only when the UTC date of the message changes.
            string autferKey = "t%r3rle3" + msg.Date.UniversalTime.ToString("MMyydd") + "j,r%4p"; // deve rimanere uguale anche per la durata dell'autorizzazione
            int midValue, midValuereqsite, midValueAuth;
            long tmpvalue;
            VELMERIXSmtp.TipoMessaggio velmerixType = VELMERIXSmtp.TipoMessaggio.isNothing;

            strCer = CodexCrypt(VELMERIXSmtp.TipoMessaggio.isCertify, msg.MessageId.Id, msg.From[0].Address);
            strExc = CodexCrypt(VELMERIXSmtp.TipoMessaggio.isException, msg.MessageId.Id, msg.From[0].Address);
            strRqw = CodexCrypt(VELMERIXSmtp.TipoMessaggio.isRequestWeb, msg.MessageId.Id, msg.From[0].Address);
            // A fixed literal stands in for the message id, so this marker and its offset are the
            // same for every message from the same sender.
            strRqs = CodexCrypt(VELMERIXSmtp.TipoMessaggio.isRequestFromSite, "al5489dg32:$T£3k'543", msg.From[0].Address);
            strBlk = CodexCrypt(VELMERIXSmtp.TipoMessaggio.isBlock, msg.MessageId.Id, msg.From[0].Address);
            // The authorization marker is built from the first recipient rather than the sender,
            // and from the date-based key instead of the message id.
            strAut = CodexCrypt(VELMERIXSmtp.TipoMessaggio.isAuthorization, autferKey, msg.To[0].Address);

            Math.DivRem(SommaParticolareAscii(msg.MessageId.Id), 37, out tmpvalue);
            midValue = (int)tmpvalue;
            Math.DivRem(SommaParticolareAscii("al5489dg32:$T£3k'543"), 37, out tmpvalue);
            midValuereqsite = (int)tmpvalue;
            Math.DivRem(SommaParticolareAscii(autferKey), 37, out tmpvalue);
            midValueAuth = (int)tmpvalue;

            // Substring throws when strtmp ends before offset plus hash length, so strtmp must
            // hold the padding and a full hash for every offset used in these checks.
            if (strtmp.Substring(midValue, strCer.Length) == strCer)
            {
                velmerixType = VELMERIXSmtp.TipoMessaggio.isCertify;
            }
            if (strtmp.Substring(midValue, strExc.Length) == strExc)
            {
                velmerixType = VELMERIXSmtp.TipoMessaggio.isException;
            }
            if (strtmp.Substring(midValue, strRqw.Length) == strRqw)
            {
                velmerixType = VELMERIXSmtp.TipoMessaggio.isRequestWeb;
            }
            if (strtmp.Substring(midValuereqsite, strRqs.Length) == strRqs)
            {
                velmerixType = VELMERIXSmtp.TipoMessaggio.isRequestFromSite;
            }
            if (strtmp.Substring(midValue, strBlk.Length) == strBlk)
            {
                velmerixType = VELMERIXSmtp.TipoMessaggio.isBlock;
            }
            if (strtmp.Substring(midValueAuth, strAut.Length) == strAut)
            {
                velmerixType = VELMERIXSmtp.TipoMessaggio.isAuthorization;
            }

            return velmerixType;
        }

        /// <summary>
        /// Inserisce il cert nella mail, se trovato, dal mittente al destinatario e viceversa.
        /// </summary>
        /// <param name="msg"></param>
        public static void AllegaCertificato(ref MailMessage msg)
        {
            // For each To address the lookup tries the exact address and a wildcard of the form
            // *.host, attaching the file of the first active certificate found. The signature
            // lines are appended only when at least one file was attached, and only to the body
            // parts the message already has.
            bool allegato = false;
            string certFile;

            foreach (MailAddress recipAddr in msg.To)
            {
                certFile = GetRec_Certificato(recipAddr.Address, "*." + recipAddr.Host);
                
                if (certFile != "")
                {
                    allegato = true;
                    // The table gives a bare file name; files are read from the Rec_Certificate
                    // folder under the base path.
                    certFile = Globale.PercorsoVELMERIX + "\\Rec_Certificate\\" + certFile;
                    msg.Attachments.Add(new Attachment(certFile));
                }
            }
            if (allegato)
            {
                if (msg.HasBodyText)
                {
                    msg.BodyText += "\n\n--------------------------------------------\nCertified by VELMERIX";
                }
                if (msg.HasBodyHtml)
                {
                    msg.BodyHtml += "<hr />Certified by VELMERIX";
                }
            }
        }
        /// <summary>
        /// Returns the file name of one active certificate linked to either the exact address or
        /// the wildcard form, or an empty string when no row matches. OleDb binds parameters by
        /// position, not by name, so the two Add calls must follow the order of the placeholders in
        /// the query. The connection is opened here and closed in the finally block.
        /// </summary>
        public static string GetRec_Certificato(string destAddress, string destAddressStar)
        {
            VELMERIXDb DbOpzioni = new VELMERIXDb();
            object fileCertificato;
            string destCertificato;
            string strSql = "SELECT TOP 1 rc.[Filename] FROM Rec_Certificate rc INNER JOIN Rec_CertifiedSenders rcs ON rc.Certificate_ID = rcs.Certificate_ID WHERE ([ExtendedAddress] = @ExtendedAddress or [ExtendedAddress] = @ExtendedAddressStar) AND [Active] = true";
            DbOpzioni.connessione.Open();
            System.Data.OleDb.OleDbCommand sqlComm = new System.Data.OleDb.OleDbCommand(strSql, DbOpzioni.connessione);
            try
            {
                sqlComm.Parameters.Add(new System.Data.OleDb.OleDbParameter("@ExtendedAddress", destAddress));
                sqlComm.Parameters.Add(new System.Data.OleDb.OleDbParameter("@ExtendedAddressStar", destAddressStar));

                fileCertificato = sqlComm.ExecuteScalar();
                destCertificato = "";

                if (fileCertificato != null)
                {
                    destCertificato = (string)fileCertificato;
                }
            }
            finally
            {
                // Closed also when the query or the cast throws.
                sqlComm.Dispose();
                DbOpzioni.connessione.Close();
                DbOpzioni.connessione.Dispose();
            }

            return destCertificato;
        }

        /// <summary>
        /// Invia una mail con attaccato il certificato, richiesto.
        /// </summary>
        /// <param name="destination">Destinatario</param>
        /// <param name="cert_id">ID certificato</param>
        public static void SendMailToCertificate(string destination, int cert_id)
        {
            // Uses the global service mailbox as sender.
            SendMailToCertificate(destination, cert_id, Globale.MailVELMERIX);
        }
        /// <summary>
        /// Invia una mail con attaccato il certificato, richiesto.
        /// </summary>
        /// <param name="destination">Destinatario</param>
        /// <param name="cert_id">ID certificato</param>
        /// <param name="source">Mittente</param>
        public static void SendMailToCertificate(string destination, int cert_id, string source)
        {
            // Connects with the global SMTP settings and sends, as an isCertify message, the file
            // named by the record with id cert_id, taken from the CERTIFICATE folder with the
            // configured extension. Any failure reaches the caller as a new Exception carrying
            // only the original message, and Disconnect and Dispose run in every case.
            VELMERIXSmtp VELMERIXSms = new VELMERIXSmtp();
            try
            {
                MailMessage msg;
                Cls_Certificate cert = new Cls_Certificate();
                cert.GetCertificato(cert_id);
                string attachFile = cert.filename;

                attachFile = Globale.PercorsoVELMERIX + "\\CERTIFICATE\\" + attachFile + "." + Globale.CertificateExtension;
                
                msg = new MailMessage();

                msg.From.Add(source);
                msg.To.Add(destination);
                msg.Subject = "VELMERIX Certificate";
                msg.BodyText = "Caution!\n\nRemember to attach this certificate to all the emails going to this account.\n";

                msg.Attachments.Add(new Attachment(attachFile));

                VELMERIXSms.Connect(Globale.SMTP_Host, Globale.SMTP_Username, Globale.SMTP_Password, Convert.ToInt32(Globale.SMTP_Port));
                VELMERIXSms.SendMail(msg, VELMERIXSmtp.TipoMessaggio.isCertify);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                VELMERIXSms.Disconnect();
                VELMERIXSms.Dispose();
            }
        }

        /// <summary>
        /// Invia una mail all'indirizzo indicato con i parametri di invio dell'eccezione
        /// </summary>
        /// <param name="destination">Destinatario</param>
        /// <param name="exc_id">ID Eccezione</param>
        public static void SendMailToException(string destination, int exc_id)
        {
            // Uses the global service mailbox as sender.
            SendMailToException(destination, exc_id, Globale.MailVELMERIX);
        }
        /// <summary>
        /// Invia una mail all'indirizzo indicato con i parametri di invio dell'eccezione
        /// </summary>
        /// <param name="destination">Destinatario</param>
        /// <param name="exc_id">ID Eccezione</param>
        /// <param name="source">Mittente</param>
        public static void SendMailToException(string destination, int exc_id, string source)
        {
            VELMERIXSmtp VELMERIXSms = new VELMERIXSmtp();
            MailMessage msg;

            // The local part of the address decides whether anything is sent: a wildcard entry
            // such as *@host returns without connecting. An address without '@' makes IndexOf
            // return -1 and Substring throw before the try block.
            string dirname = destination.Substring(0, destination.IndexOf("@"));
            if (dirname == "*")
            {
                return;
            }

            try
            {
                msg = new MailMessage();

                msg.From.Add(source);
                msg.To.Add(destination);
                // Subject and body come from the stored answer named ECCEZIONE; the lookup runs
                // once for each.
                msg.Subject = VELMERIXAnswers.GetRisposta("ECCEZIONE").subject;
                msg.BodyText = VELMERIXAnswers.GetRisposta("ECCEZIONE").body;

                VELMERIXSms.Connect(Globale.SMTP_Host, Globale.SMTP_Username, Globale.SMTP_Password, Convert.ToInt32(Globale.SMTP_Port));
                VELMERIXSms.SendMail(msg, VELMERIXSmtp.TipoMessaggio.isException);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                VELMERIXSms.Disconnect();
                VELMERIXSms.Dispose();
            }
        }

        /// <summary>
        /// Checks a certificate bitmap against its database record. The last four characters of the
        /// bare file name, a four-character extension like .bmp, are dropped to get the certificate
        /// name; the record's date, stored as an OLE Automation date, feeds CryptKey, and CryptFile
        /// of the name with that key must equal the Globale.TotaleCaratteriCert characters read
        /// back from the image. Exceptions from loading or lookup propagate to the caller.
        /// </summary>
        public static bool isCertificato(string nomefile, string nomefileSenzaDir)
        {
            Cls_Certificate cert = new Cls_Certificate();
            BMPCrypt image = new BMPCrypt();

            DateTime dateFromCert;
            string filekey, cript;

            image.LoadImage(nomefile);
            cert.GetCertificato(nomefileSenzaDir.Substring(0, nomefileSenzaDir.Length - 4));

            dateFromCert = DateTime.FromOADate(cert.filedata);

            filekey = CryptKey(dateFromCert);
            cript = CryptFile(nomefileSenzaDir.Substring(0, nomefileSenzaDir.Length - 4), filekey);

            string lstring = image.DeCryptCode(Globale.TotaleCaratteriCert);

            if (lstring == cript)
            {
                return true;
            }
            return false;
        }
        
        #region SMTPMail
        /// <summary>
        /// Invia una mail all'indirizzo indicato mediante connessione SMTP
        /// </summary>
        /// <param name="msg">Messaggio in formato MailMessage</param>
        /// <param name="tpe">Tipo messaggio VELMERIX</param>
        public static void SMTP_SendMail(MailMessage msg, TypeEmail tpe, Cls_MyeMail myem)
        {
            // Maps the queue type to the marker type sent with the mail: block and reply map to
            // isBlock and isRequestWeb, normal mail to isMail, and the spam type, like any
            // unlisted value, to isNothing. An account with its own SMTP server sends through it;
            // an empty server name falls back to the global settings.
            VELMERIXSmtp.TipoMessaggio velmerixMail = VELMERIXSmtp.TipoMessaggio.isNothing;
            switch (tpe)
            {
                case PelvaVia.Classi.Funzioni.TypeEmail.CSMBLOCK:
                    velmerixMail = VELMERIXSmtp.TipoMessaggio.isBlock;
                    break;
                case PelvaVia.Classi.Funzioni.TypeEmail.CSMREPLY:
                    velmerixMail = VELMERIXSmtp.TipoMessaggio.isRequestWeb;
                    break;
                case PelvaVia.Classi.Funzioni.TypeEmail.TOSPAM:
                    velmerixMail = VELMERIXSmtp.TipoMessaggio.isNothing;
                    break;
                case PelvaVia.Classi.Funzioni.TypeEmail.CSMNORMAL:
                    velmerixMail = VELMERIXSmtp.TipoMessaggio.isMail;
                    break;
                default:
                    break;
            }
            if (myem.smtpserver != "")
            {
                SMTP_SendMail(msg, velmerixMail, myem);
            }
            else
            {
                SMTP_SendMail(msg, velmerixMail);
            }
        }
        /// <summary>
        /// Invia una mail all'indirizzo indicato mediante connessione SMTP
        /// </summary>
        /// <param name="msg">Messaggio in formato MailMessage</param>
        /// <param name="tpe">Tipo messaggio VELMERIX</param>
        public static void SMTP_SendMail(MailMessage msg, VELMERIXSmtp.TipoMessaggio tpe, Cls_MyeMail myem)
        {
            // Connects with the account's own server, credentials, port and security options and
            // passes its authentication setting to SendMail. On success the connection is closed
            // and released; on failure it is only disposed, the error is logged with code 13 along
            // with the first sender and recipient, and the same exception is thrown on.
            VELMERIXSmtp velmerixMail = new VELMERIXSmtp();
            try
            {
                velmerixMail.Connect(myem.smtpserver, myem.smtpusername, myem.smtppassword, myem.smtpport, myem.smtpsecurity, myem.smtpssl);
                
                velmerixMail.SendMail(msg, tpe, myem.smtpauthentication);
                velmerixMail.Disconnect();
                velmerixMail.Dispose();
            }
            catch (Exception ex)
            {
                velmerixMail.Dispose();
                string descerr = ex.Message + "\n" +
                    "SendMail4 from " + msg.From[0].Address + " to " + msg.To[0].Address;
                VELMERIXErrori.AddErrore(descerr, 13);
                throw ex;
            }
        }
        /// <summary>
        /// Invia una mail all'indirizzo indicato mediante connessione SMTP
        /// </summary>
        /// <param name="msg">Messaggio in formato MailMessage</param>
        /// <param name="tpe">Tipo messaggio VELMERIX</param>
        public static void SMTP_SendMail(MailMessage msg, VELMERIXSmtp.TipoMessaggio tpe)
        {
            // Same flow as the account overload but with the global SMTP settings, whose port is
            // stored as text and converted here.
            VELMERIXSmtp velmerixMail = new VELMERIXSmtp();
            try
            {
                velmerixMail.Connect(Globale.SMTP_Host, Globale.SMTP_Username, Globale.SMTP_Password, Convert.ToInt32(Globale.SMTP_Port));
                velmerixMail.SendMail(msg, tpe);
                velmerixMail.Disconnect();
                velmerixMail.Dispose();
            }
            catch (Exception ex)
            {
                velmerixMail.Dispose();
                string descerr = ex.Message + "\n" +
                    "SendMail4 from " + msg.From[0].Address + " to " + msg.To[0].Address;
                VELMERIXErrori.AddErrore(descerr, 13);
                throw ex;
            }
        }
        /// <summary>
        /// Invia una mail all'indirizzo indicato mediante connessione SMTP
        /// </summary>
        /// <param name="from">Mittente</param>
        /// <param name="to">Destinatario</param>
        /// <param name="subject">Oggetto</param>
        /// <param name="body">Corpo</param>
        /// <param name="tpe">Tipo messaggio VELMERIX</param>
        public static void SMTP_SendMail(string from, string to, string subject, string body, VELMERIXSmtp.TipoMessaggio tpe)
        {
            // Builds and sends a plain message from separate fields through the global SMTP
            // settings; failures are logged with code 14 and thrown on.
            VELMERIXSmtp velmerixMail = new VELMERIXSmtp();
            try
            {
                velmerixMail.Connect(Globale.SMTP_Host, Globale.SMTP_Username, Globale.SMTP_Password, Convert.ToInt32(Globale.SMTP_Port));
                velmerixMail.SendMail(from, to, subject, body, tpe);
                velmerixMail.Disconnect();
                velmerixMail.Dispose();
            }
            catch (Exception ex)
            {
                velmerixMail.Dispose();
                string descerr = ex.Message + "\n" +
                    "SendMail3 from " + from + " to " + to;
                VELMERIXErrori.AddErrore(descerr, 14);
                throw ex;
            }
        }

        /// <summary>
        /// Same as the overload above without logging: an exception from Connect or SendMail goes
        /// straight to the caller, and Disconnect and Dispose run only when sending succeeds.
        /// </summary>
        public static void SMTP_SendMailNoCatch(string from, string to, string subject, string body, VELMERIXSmtp.TipoMessaggio tpe)
        {
            VELMERIXSmtp velmerixMail = new VELMERIXSmtp();
            velmerixMail.Connect(Globale.SMTP_Host, Globale.SMTP_Username, Globale.SMTP_Password, Convert.ToInt32(Globale.SMTP_Port));
            velmerixMail.SendMail(from, to, subject, body, tpe);
            velmerixMail.Disconnect();
            velmerixMail.Dispose();
        }
        #endregion

        /// <summary>
        /// Copies readStream to writeStream in 256-byte chunks until Read returns 0, then closes
        /// both streams, so callers must not use either one afterwards.
        /// </summary>
        private static void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);
            // write the required bytes
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);
            }
            readStream.Close();
            writeStream.Close();
        }
        
        #region Local_SendMail
        /// <summary>
        /// Queues a message instead of sending it: it takes the next Mail_Uscita number, saves the
        /// message as an .eml file named after the company code and that number in the OUTSMTP
        /// folder, and only then records it through InsertMailUscita. A message without id gets a
        /// new GUID first, since the record stores msg.MessageId.Id. Failures are logged with code
        /// 15, including the stack trace, and thrown on.
        /// </summary>
        public static void Local_SendMail(MailMessage msg, TypeEmail tpMail)
        {
            try
            {
                Cls_OutgoingMail myml;
                Int32 iden = Contatore("Mail_Uscita");

                if (msg.MessageId == null)
                {
                    msg.MessageId = new MessageId(Guid.NewGuid().ToString());
                } 

                myml = new Cls_OutgoingMail(iden ,msg.MessageId.Id, "", msg.From[0].Address, msg.To[0].Address, tpMail);

                myml.filename = Globale.CodiceAzienda + "_" + iden + ".eml";
                
                string fname = Globale.PercorsoVELMERIX + "\\OUTSMTP\\" + myml.filename;

                msg.Save(fname);
                myml.InsertMailUscita();
            }
            catch (Exception ex)
            {
                string descerr = "StackTrace: " + ex.StackTrace + "\n" + ex.Message + "\n" +
                    "SendMail4 from " + msg.From[0].Address + " to " + msg.To[0].Address;
                VELMERIXErrori.AddErrore(descerr, 15);
                throw ex;
            }
        }
        
        /// <summary>
        /// Queues a copy for one recipient: the To list is replaced by the given address before
        /// saving, while the record stores the first From entry in its ToString form. Unlike the
        /// first overload it needs msg.MessageId to be set already. Failures are logged with code
        /// 16.
        /// </summary>
        public static void Local_SendMail(String to, MailMessage msg, TypeEmail tpMail)
        {
            try
            {
                Cls_OutgoingMail myml;
                Int32 iden = Contatore("Mail_Uscita");
                myml = new Cls_OutgoingMail(iden, msg.MessageId.Id, "", msg.From[0].ToString(), to, tpMail);

                myml.filename = Globale.CodiceAzienda + "_" + myml.outgoingmail_id.ToString() + ".eml";
                
                msg.To.Clear();
                msg.To.Add(new MailAddress(to));

                msg.Save(Globale.PercorsoVELMERIX + "\\OUTSMTP\\" + myml.filename);

                myml.InsertMailUscita();
            }
            catch (Exception ex)
            {
                string descerr = ex.Message + "\n" +
                    "SendMail1 from " + msg.From[0].Address + " to " + to;
                VELMERIXErrori.AddErrore(descerr, 16);
                throw ex;
            }
        }
        /// <summary>
        /// Like the overload above but replaces both From and To with the given addresses before
        /// saving; failures are logged with code 17.
        /// </summary>
        public static void Local_SendMail(String from, String to, MailMessage msg, TypeEmail tpMail)
        {
            try
            {
                Cls_OutgoingMail myml;
                Int32 iden = Contatore("Mail_Uscita");
                myml = new Cls_OutgoingMail(iden, msg.MessageId.Id, "", from, to, tpMail);

                myml.filename = Globale.CodiceAzienda + "_" + myml.outgoingmail_id.ToString() + ".eml";
                
                msg.From.Clear();
                msg.From.Add(new MailAddress(from));
                msg.To.Clear();
                msg.To.Add(new MailAddress(to));

                msg.Save(Globale.PercorsoVELMERIX + "\\OUTSMTP\\" + myml.filename);

                myml.InsertMailUscita();
            } 
            catch(Exception ex)
            {
                string descerr = ex.Message + "\n" +
                    "SendMail2 from " + from + " to " + to;
                VELMERIXErrori.AddErrore(descerr, 17);
                throw ex;
            }
        }
        /// <summary>
        /// Invia una mail all'indirizzo indicato nella cartella di spedizione per essere processata da VELMERIX
        /// </summary>
        /// <param name="from">Mittente, indirizzo email</param>
        /// <param name="to">Destinatario, indirizzo email</param>
        /// <param name="subject">Soggetto</param>
        /// <param name="body">Corpo</param>
        public static void Local_SendMail(String from, String to, String subject, String body, TypeEmail tpMail)
        {
            // Builds a new plain-text message from the fields and queues it the same way; the
            // record gets a fixed literal where the other overloads store the message id. Failures
            // are logged with code 18.
            try
            {
                Cls_OutgoingMail myml;
                Int32 iden = Contatore("Mail_Uscita");

                MailMessage msg = new MailMessage();
                msg.From.Add(new MailAddress(from));
                msg.To.Add(new MailAddress(to));
                msg.Subject = subject;
                msg.BodyText = body;

                myml = new Cls_OutgoingMail(iden, "VELMERIX", "", from, to, tpMail);

                myml.filename = Globale.CodiceAzienda + "_" + myml.outgoingmail_id.ToString() + ".eml";
                
                msg.Save(Globale.PercorsoVELMERIX + "\\OUTSMTP\\" + myml.filename);

                myml.InsertMailUscita();
            }
            catch (Exception ex)
            {
                string descerr = ex.Message + "\n" +
                    "SendMail3 from " + from + " to " + to;
                VELMERIXErrori.AddErrore(descerr, 18);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Restituisce la chiave di crittografia in base alla data dello stralcio di file.
        /// </summary>
        /// <param name="dataFile">Data file, è DateOA, definita in cls_certificaate</param>
        /// <returns></returns>
        public static string CryptKey(DateTime dataFile)
        {
            // Derives a string of digits from the fourteen digits of dataFile formatted as
            // yyyyMMddHHmmss; every part is made of digits, so the key can be passed to CryptFile,
            // which multiplies its digits. The first minute digit picks one of two layouts.
            string key;
            string datastr = dataFile.ToString("yyyyMMddHHmmss"); //-------åååå-mm-gg-oo-mm-ss
            string dat0, dat1, dat2, dat3, dat4, dat5, dat6, dat7, dat8, dat9, dat10, dat11, dat12, dat13;

            #region Tolgo gli elementi dalla data di riferimento

            dat0 = datastr.Substring(0, 1);
            dat1 = datastr.Substring(1, 1);
            dat2 = datastr.Substring(2, 1);
            dat3 = datastr.Substring(3, 1);
            dat4 = datastr.Substring(4, 1);
            dat5 = datastr.Substring(5, 1);
            dat6 = datastr.Substring(6, 1);
            dat7 = datastr.Substring(7, 1);
            dat8 = datastr.Substring(8, 1);
            dat9 = datastr.Substring(9, 1);
            dat10 = datastr.Substring(10, 1);
            dat11 = datastr.Substring(11, 1);
            dat12 = datastr.Substring(12, 1);
            dat13 = datastr.Substring(13, 1);
            #endregion

            string p1, p2, p3, p4, p5, p6, p7, p8, p9, p10;

            int ptmp;
            // Even first minute digit: five parts, each padded to at least two digits. Example for
            // 2004-04-15 12:43:56 (digits 20040415124356): day digits reversed give 51, seconds
            // 56+27 = 83, 20*4/3 = 26 in integer division, month 4 plus hour 12 = 16, and 04
            // squared = 16, so the key is 5183261616. A second minute digit of 0 divides by 1
            // instead.
            if (Convert.ToInt32(datastr.Substring(10, 1)) % 2 == 0)
            {
                p1 = dat7 + dat6;
                ptmp = Convert.ToInt32(dat12 + dat13) + 27;
                p2 = ptmp.ToString();
                int ptmp2;
                if (Convert.ToInt32(dat11) != 0)
                {
                    ptmp2 = Convert.ToInt32(dat0 + dat1) * 4 / Convert.ToInt32(dat11);
                    p3 = ptmp2.ToString();
                }
                else
                {
                    ptmp2 = Convert.ToInt32(dat0 + dat1) * 4 / 1;
                    p3 = ptmp2.ToString();
                }
                ptmp = Convert.ToInt32(dat4 + dat5) + Convert.ToInt32(dat8 + dat9);
                p4 = ptmp.ToString();
                double pow = Math.Pow(Convert.ToDouble(dat2 + dat3), 2);
                p5 = pow.ToString();

                if (p1.Length == 1) p1 = '0' + p1;
                if (p2.Length == 1) p2 = '0' + p2;
                if (p3.Length == 1) p3 = '0' + p3;
                if (p4.Length == 1) p4 = '0' + p4;
                if (p5.Length == 1) p5 = '0' + p5;
                key = p1 + p2 + p3 + p4 + p5;
            }
            else
            {

                // Odd first minute digit: ten single digits, each a date digit plus or minus a
                // constant with only its last character kept, so 12 becomes 2 and -6 becomes 6.
                // Example for 2004-04-15 12:33:56: 4+1 = 5, 5-2 = 3, 0+9 = 9, 6-4 = 2, 4+5 = 9, 6,
                // 0-6 gives 6, 2+2 = 4, 0-2 gives 2, 1+8 = 9, so the key is 5392966429.
                ptmp = Convert.ToInt32(dat5) + 1;
                p1 = ptmp.ToString();

                ptmp = Convert.ToInt32(dat12) - 2;
                p2 = ptmp.ToString();

                ptmp = Convert.ToInt32(dat4) + 9;
                p3 = ptmp.ToString();

                ptmp = Convert.ToInt32(dat13) - 4;
                p4 = ptmp.ToString();

                ptmp = Convert.ToInt32(dat5) + 5;
                p5 = ptmp.ToString();

                p6 = dat13;

                ptmp = Convert.ToInt32(dat1) - 6;
                p7 = ptmp.ToString();

                ptmp = Convert.ToInt32(dat9) + 2;
                p8 = ptmp.ToString();

                ptmp = Convert.ToInt32(dat2) - 2;
                p9 = ptmp.ToString();

                ptmp = Convert.ToInt32(dat8) + 8;
                p10 = ptmp.ToString();

                if (p1.Length >= 2) p1 = p1.Substring(p1.Length - 1);
                if (p2.Length >= 2) p2 = p2.Substring(p2.Length - 1);
                if (p3.Length >= 2) p3 = p3.Substring(p3.Length - 1);
                if (p4.Length >= 2) p4 = p4.Substring(p4.Length - 1);
                if (p5.Length >= 2) p5 = p5.Substring(p5.Length - 1);
                if (p6.Length >= 2) p6 = p6.Substring(p6.Length - 1);
                if (p7.Length >= 2) p7 = p7.Substring(p7.Length - 1);
                if (p8.Length >= 2) p8 = p8.Substring(p8.Length - 1);
                if (p9.Length >= 2) p9 = p9.Substring(p9.Length - 1);
                if (p10.Length >= 2) p10 = p10.Substring(p10.Length - 1);
                key = p1 + p2 + p3 + p4 + p5 + p6 + p7 + p8 + p9 + p10;
            }
            return key;
        }
        /// <summary>
        /// Crittografa il file passato utilizzando la chiave indicata
        /// </summary>
        /// <param name="s1">File da crittografare</param>
        /// <param name="s2">Chiave di crittografia</param>
        /// <returns></returns>
        public static string CryptFile(string s1, string s2)
        {
            // Shifts each character of s1 by the product of two key digits: position i is folded
            // into the first half of s2 by repeatedly subtracting half its length, and paired with
            // the digit mirrored from the end. Sums of 255 or more have 255 taken off, so output
            // codes lie between 0 and 254. Example with key 5183261616 (half length 5): i = 0 uses
            // digits 5 and 6, so 'A' (65) becomes 95; i = 6 folds to 1 and uses digits 1 and 1.
            // Every character of s2 must be a digit.
            int pos, poscod;
            int val_s1, inte, new_val;
            string temp = "";

            for (int i = 0; i < s1.Length; i++)
            {
                pos = i;
                while (pos >= s2.Length / 2)
                {
                    pos = pos - (int)(s2.Length / 2);
                }

                poscod = s2.Length - 1 - pos;
                val_s1 = Funzioni.Asc(s1.Substring(i, 1));
                inte = Convert.ToInt32(s2.Substring(pos, 1)) * Convert.ToInt32(s2.Substring(poscod, 1));
                new_val = val_s1 + inte;

                while (new_val >= 255)
                {
                    new_val = new_val - 255;
                }
                temp = temp + Funzioni.Chr(new_val);
            }
            return temp;
        }

        /// <summary>
        /// Applies the same shift as Crypt but appends one character per input character through
        /// Chr instead of two decimal digits. Each code minus 32 is moved by (i + 1) + nKey,
        /// forward on even 1-based positions and backward on odd ones, and kept in 0 to 89 by mod
        /// 90; on every nKey-th position the appended value is the random filler instead. An nKey
        /// of zero makes the modulo throw DivideByZeroException.
        /// </summary>
        public static string CryptAlfa(string strWork, int nKey)
        {
            string cripta = "";
            {
                string pippo, pippotxt;
                Int32 pippoint;
                int i = 0;

                for (i = 0; i <= strWork.Length - 1; i++)
                {
                    pippo = strWork.Substring(i, 1);
                    if ((i + 1) % 2 == 0)
                    {
                        pippoint = Asc(pippo);
                        pippoint = pippoint - 32;
                        pippoint = pippoint + (i + 1) + nKey;
                        pippoint = pippoint % 90;
                        if (pippoint < 0)
                            pippoint = pippoint + 90;
                        if (pippoint <= 9)
                            pippotxt = "0" + pippoint.ToString();
                        else
                            pippotxt = pippoint.ToString();
                    }
                    else{
                        pippoint = Asc(pippo);
                        pippoint = pippoint - 32;
                        pippoint = pippoint - (i + 1) - nKey;
                        pippoint = pippoint % 90;
                        if (pippoint < 0)
                            pippoint = pippoint + 90;
                        if (pippoint <= 9)
                            pippotxt = "0" + pippoint.ToString();
                        else
                            pippotxt = pippoint.ToString();
                    }
                    if ((i + 1) % nKey == 0)
                    {
                        pippoint = Convert.ToInt32((Rnd() * 100));
                        pippoint = pippoint - 32;
                        pippoint = pippoint % 90;
                        if (pippoint < 0)
                            pippoint = pippoint + 90;
                        if (pippoint <= 9)
                            pippotxt = pippotxt + "0" + pippoint.ToString();
                        else
                            pippotxt = pippotxt + pippoint;
                    }
                    cripta = cripta + Chr(pippoint);
                }
            }
            return cripta;
        }

        /// <summary>
        /// Encodes each character as two decimal digits: its code minus 32, moved by (i + 1) +
        /// nKey, forward on even 1-based positions and backward on odd ones, kept in 0 to 89 by mod
        /// 90 and padded with a leading zero. After every nKey-th character a random two-digit
        /// filler follows, which deCrypta drops. Example with nKey 3: "AB" gives 33-1-3 = 29 and
        /// 34+2+3 = 39, so "2939". Codes from 32 to 121 survive the round trip; others wrap modulo
        /// 90.
        /// </summary>
        public static string Crypt(string strWork, int nKey)
        {
            string cripta = "";
            {
                string pippo, pippotxt;
                Int32 pippoint;
                for (int i = 0; i <= strWork.Length - 1; i++)
                {
                    pippo = strWork.Substring(i, 1);
                    if ((i + 1) % 2 == 0)
                    {
                        pippoint = Asc(pippo);
                        pippoint = pippoint - 32;
                        pippoint = pippoint + (i + 1) + nKey;
                        pippoint = pippoint % 90;
                        if (pippoint < 0)
                            pippoint = pippoint + 90;
                        if (pippoint <= 9)
                            pippotxt = "0" + pippoint.ToString();
                        else
                            pippotxt = pippoint.ToString();
                    }
                    else{
                        pippoint = Asc(pippo);
                        pippoint = pippoint - 32;
                        pippoint = pippoint - (i + 1) - nKey;
                        pippoint = pippoint % 90;
                        if (pippoint < 0)
                            pippoint = pippoint + 90;
                        if (pippoint <= 9)
                            pippotxt = "0" + pippoint.ToString();
                        else
                            pippotxt = pippoint.ToString();
                    }
                    if ((i + 1) % nKey == 0)
                    {
                        // Rnd() * 100 rounds to 0 to 100; after subtracting 32 and the mod-90
                        // adjustment the filler lies in 0 to 89, so it always takes exactly two
                        // digits.
                        pippoint = Convert.ToInt32((Rnd() * 100));
                        pippoint = pippoint - 32;
                        pippoint = pippoint % 90;
                        if (pippoint < 0)
                            pippoint = pippoint + 90;
                        if (pippoint <= 9)
                            pippotxt = pippotxt + "0" + pippoint.ToString();
                        else
                            pippotxt = pippotxt + pippoint;
                    }
                    cripta = cripta + pippotxt;
                }
            }
            return cripta;
        }
        
        /// <summary>
        /// Restituisce la stringa decodificata
        /// </summary>
        /// <param name="strWork"></param>
        /// <param name="nKey">chiave di decodifica</param>
        /// <returns></returns>
        public static string deCrypta(string strWork, int nKey)
        {
            // Reverses Crypt in two passes. The first keeps each two-digit group except those
            // whose 1-based number is a multiple of nKey + 1, where Crypt placed its filler; with
            // nKey 3 groups 4, 8, 12 are removed. The second undoes the shift: odd-numbered groups
            // get i + nKey added and even ones subtracted, then mod 90 and plus 32. Example with
            // nKey 3: "2939" gives 29+1+3 = 33, so 65 'A', and 39-2-3 = 34, so 66 'B'. A non-digit
            // group makes Convert.ToInt32 throw.
            string pippotxt = "";
            string strrit = "";
            for (int i = 1; i <= strWork.Length / 2; i++)
            {
                if ((i % (nKey + 1) != 0) || (i == 1))
                {
                    strrit = strrit + strWork.Substring((i - 1) * 2, 2);
                }
            }
            strWork = strrit;

            for (int i = 1; i <= strWork.Length / 2; i++)
            {
                string strtmp = strWork.Substring((i - 1) * 2, 2);
                int tstrinta = Convert.ToInt32(strtmp);
                if (i % 2 == 0)
                {
                    tstrinta = tstrinta - i - nKey;
                    tstrinta = tstrinta % 90;
                    if (tstrinta < 0)
                        tstrinta = tstrinta + 90;
                    tstrinta = tstrinta + 32;
                    pippotxt = pippotxt + Chr(tstrinta);
                }
                else{
                    tstrinta = tstrinta + i + nKey;
                    tstrinta = tstrinta % 90;
                    if (tstrinta < 0)
                        tstrinta = tstrinta + 90;
                    tstrinta = tstrinta + 32;
                    pippotxt = pippotxt + Chr(tstrinta);
                }
            }
            return pippotxt;
        }
        

        /// <summary>
        /// Builds a random digit string: the current time formatted with the pattern ddmmyyyyHHMM
        /// is read as a number and scaled by a random factor in [0, 1). When the text has a comma
        /// as decimal separator, the comma and the first character are removed, so 1234,5678
        /// becomes 2345678; any other text is returned as produced.
        /// </summary>
        public static string ChiaveRandom()
        {
            double tmp;
            Random xCasuale = new Random();
            string tmpStr, tmpDate;
            tmpDate = System.DateTime.Now.ToString("ddmmyyyyHHMM");
            tmp = Convert.ToDouble(tmpDate);
            tmp = tmp * xCasuale.NextDouble();
            tmpStr = tmp.ToString();

            if (tmpStr.IndexOf(",") > 0)
            {
                tmpStr = tmpStr.Substring(1, tmpStr.IndexOf(",") - 1) + tmpStr.Substring(tmpStr.IndexOf(",") + 1, tmpStr.Length - (tmpStr.IndexOf(",")) - 1);
            }
            return tmpStr;
        }

        /// <summary>
        /// Restituisce il punto di allineamento del certificato con il file, 
        /// in base alla data.
        /// </summary>
        /// <param name="dataFile">Data del file, definita all'interno dell'oggetto Cls_Certificate</param>
        /// <returns></returns>
        public static Int32 PosizioneFile(DateTime dataFile)
        {
            //              20040415124356
            //              åååå-mm-gg-hh-mm-ss
            string s = dataFile.ToString("yyyyMMddHHmmss");
            // Each of the fourteen digits of yyyyMMddHHmmss counts as its value, with 0 counted as
            // 10; the eight date digits are summed, the six time digits are summed, and the two
            // sums multiplied. Example for 2004-04-15 12:43:56: 2+10+10+4+10+4+1+5 = 46 and
            // 1+2+4+3+5+6 = 21, giving 966. The result lies between 8 * 6 = 48 and 80 * 60 = 4800.
            Int32[] intarray = new Int32[14];
            for (int i = 0; i < 14; i++)
            {
                intarray[i] = Convert.ToInt32(s.Substring(i, 1));
                if (intarray[i] == 0)
                {
                    intarray[i] = 10;
                }
            }
            Int32 part1, part2;
            part1 = intarray[0] + intarray[1] + intarray[2] + intarray[3] + intarray[4] + intarray[5] + intarray[6] + intarray[7];
            part2 = intarray[8] + intarray[9] + intarray[10] + intarray[11] + intarray[12] + intarray[13];
            return part1 * part2; // per esempio:    18 * 10 = 180
        }
        /// <summary>
        /// Hands out the next number for a table from the Identities table: it reads the stored
        /// counter, returns it and increments the stored value, or creates the row when missing.
        /// Example: the first call creates the row with 2 and returns 1; the next reads 2, stores 3
        /// and returns 2. A stored -1 is returned without increment, and any failure is logged with
        /// code 19 and returns -1.
        /// </summary>
        public static int Contatore(string tabella)
        {
            VELMERIXDb dbconn = new VELMERIXDb();
            Int32 counter;
            string stringaSql;
            DataSet dt = new DataSet();

            stringaSql = "SELECT [Counter] FROM Identities WHERE [Table] = '" + (tabella ?? "").Replace("'", "''") + "'";

            try
            {
                dt = dbconn.GetDataSet(stringaSql);
                if (dt.Tables[0].Rows.Count > 0)
                {
                    // The unboxing cast needs the column to arrive as a 32-bit integer; any other
                    // type throws and the call returns -1.
                    counter = (Int32)dt.Tables[0].Rows[0]["Counter"];
                    if (counter != -1)
                    {
                        AumentaContatore(tabella, dbconn);
                    }
                }
                else
                {
                    counter = CreaContatore(tabella, dbconn);
                }
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 19);
                counter = -1;
            }
            return counter;
        }

        /// <summary>
        /// Gzip comprime il parametro in entrata e restituisce il risultato
        /// </summary>
        /// <param name="strm">Stream di bytes da comprimere con gzip</param>
        /// <returns>Ritorna uno stream di bytes con il contentito del parametro in ingresso compresso con gzip</returns>
        public static MemoryStream GunzipCompress(MemoryStream strm)
        {
            // Compresses the first strm.Length bytes of strm's underlying buffer into a new
            // MemoryStream. The gzip stream is opened with leaveOpen, so closing it, which writes
            // the gzip trailer, leaves the result usable; the returned stream is positioned at its
            // end and must be rewound before reading. GetBuffer needs a MemoryStream whose buffer
            // is exposed.
            MemoryStream toRetStream = new MemoryStream();

            GZipStream cmStream = new GZipStream(toRetStream, CompressionMode.Compress, true);
        
            byte[] s1 = new byte[strm.Length];
            s1 = strm.GetBuffer();
        
            cmStream.Write(s1, 0, (int)strm.Length);
            cmStream.Close();
            return toRetStream;
        }
        /// <summary>
        /// Fills buffer from stream in reads of at most 100 bytes until Read returns 0 and returns
        /// the count. Once buffer is full the next read asks for zero bytes and gets 0, so at most
        /// buffer.Length bytes are read and any further data is left in the stream.
        /// </summary>
        public static int ReadAllBytesFromStream(Stream stream, byte[] buffer)
        {
            // Use this method is used to read all bytes from a stream.
            int offset = 0;
            int totalCount = 0;
            while (true)
            {
                int bytesRead;
                if (offset + 100 > buffer.Length)
                {
                    bytesRead = stream.Read(buffer, offset, buffer.Length - offset);
                }
                else
                {
                    bytesRead = stream.Read(buffer, offset, 100);
                }
                if (bytesRead == 0)
                {
                    break;
                }
                offset += bytesRead;
                totalCount += bytesRead;
            }
            return totalCount;
        }
        /// <summary>
        /// Gzip decomprime il parametro in entrata e restituisce il risultato
        /// </summary>
        /// <param name="strm">Stream di bytes da comprimere con gzip</param>
        /// <returns>Ritorna uno stream di bytes con il contentito del parametro in ingresso compresso con gzip</returns>
        public static MemoryStream GunzipDecompress(ref MemoryStream strm)
        {
            // Wrap a stream with a decompressing stream
            MemoryStream toRetStream = new MemoryStream();
            // Inflates strm from its current position into a new MemoryStream in 4096-byte chunks
            // until Read returns 0. The gzip stream is created without leaveOpen, so closing it
            // also closes strm; the result is returned positioned at its end and must be rewound
            // before reading.
            int count = 0;
            byte[] data = new byte[4096];
            GZipStream zipStream = new GZipStream(strm, CompressionMode.Decompress);

            do{
                count = zipStream.Read(data, 0, 4096);
                if (count != 0)
                {
                    toRetStream.Write(data, 0, count);
                }
            } while (count > 0);
            zipStream.Close();

            return toRetStream;
        }

        /// <summary>
        /// True only when the account has backup enabled and its contract type is not EXPD.
        /// </summary>
        public static bool CheckBackup(Cls_MyeMail myem, MailMessage mle)
        {
            DateTime datacert = DateTime.FromOADate(myem.insertdate);
            DateTime dataoperazione = DateTime.FromOADate(myem.expiredate);
            dataoperazione = dataoperazione.AddDays(daysafterexpire);
            if (!myem.backupdata)
            {
                return false;
            }
            if (myem.contracttype == "EXPD")    // no backup attach per utente scaduto
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Underlying values run from 0 to 3; the aliases reuse them, so SPAM equals TOSPAM and a
        /// switch over this type cannot list both names as separate cases.
        /// </summary>
        public enum TypeEmail : Int32
        {
            TOSPAM,
            CSMREPLY,
            CSMBLOCK,
            CSMNORMAL,
            // The server's names for the same mails: the copy to the spam box, the reply that
            // sends the sender to the web request, the notice that the sender is blocked.
            SPAM = TOSPAM,
            RISERVATO = CSMREPLY,
            BLOCCATO = CSMBLOCK
        }
        /// <summary>
        /// Restituisce il tipo di programma:
        /// STANDARD - Versione Gratuita
        /// PROFESSIONAL - Versione professionale
        /// NOPROFIT - Versione non profit
        /// </summary>
        public enum ProgramVersion : Int32
        {
            /// <summary>
            /// Values run from 0 for STANDARD to 4 for VELMERIX_ServerVersion in declaration order,
            /// so any stored number depends on this order.
            /// </summary>
            STANDARD,
            PROFESSIONAL,
            NOPROFIT,
            // What the client and the server pass as their own version; neither is an edition.
            Version2,
            VELMERIX_ServerVersion
        }

        public static void SalvaMails()
        {
            // Stores the checksum from Cls_MyeMail.CRCControl under HKEY_LOCAL_MACHINE, creating
            // the key if needed; CheckMails reads the same value back. Without write rights to
            // that hive CreateSubKey throws.
            RegistryKey chiave = Registry.LocalMachine.CreateSubKey("Software\\Certified Security Email sl\\VELMERIX");
            if (chiave != null)
            {
                chiave.SetValue("MyMails", Cls_MyeMail.CRCControl());
            }
        }

        public static string CheckMails()
        {
            RegistryKey chiave;
            string valore = "";
            // CreateSubKey is used for reading too, so the key is created when absent; a missing
            // MyMails value gives an empty string.
            chiave = Registry.LocalMachine.CreateSubKey("Software\\Certified Security Email sl\\VELMERIX");
            if (chiave != null && chiave.GetValue("MyMails") != null)
            {
                valore = chiave.GetValue("MyMails").ToString();
            }
            return valore;
        }

        public static void MessageStandardVersion()
        {
            MessageBox.Show("This feature is disabled for VELMERIX STANDARD Version.");
        }


        public static void InserisciFooterSMTP(ref MailMessage msg)
        {
            // Appends a footer in the current interface language, matched through ToUpper, to
            // whichever of the HTML and text bodies exist; any other language leaves the message
            // unchanged.
            switch (Globale.CurrentLanguage.ToUpper())
            {
                case "ITALIANO":
                    if (msg.HasBodyHtml)
                    {
                        msg.BodyHtml += "<br /><br /><hr />Se non hai un motore di controllo della tua posta, ti consiglio VELMERIX:è molto più di un Antispam! Esiste una versione gratuita." +
                        "Per maggiori informazioni sul sistema di posta certifica VELMERIX (Certified Security eMail)" +
                        " e sul sistema automatico  di archiviazione delle e-mail FENLEVEL (Mail Storage Center) " +
                        " guarda il sito: <a href=\"http://www.productinfo.example\">http://www.productinfo.example</a>";

                    }
                    if (msg.HasBodyText)
                    {
                        msg.BodyText += "\n\n------------------------Per maggiori informazioni sul sistema di posta certifica VELMERIX " +
                       "(Certified Security eMail) e sul sistema automatico  di archiviazione delle e-mail FENLEVEL " +
                       "(Mail Storage Center)  guarda il sito: www.productinfo.example";

                    }
                break;
                case "ENGLISH":
                    if (msg.HasBodyHtml)
                    {
                        msg.BodyHtml += "<br /><br /><hr />If you need other informations about the e-mail certified system VELMERIX " +
                        "(Certified Security eMail) and  about  automatic e-mail archiving system FENLEVEL (Mail Storage Center), please go to the website <a href=\"http://www.productinfo.example\">http://www.productinfo.example</a>";
                    }
                    if (msg.HasBodyText)
                    {
                        msg.BodyText += "\n\n------------------------If you need other informations about the e-mail certified " +
                        "system VELMERIX (Certified Security eMail) and  about  automatic e-mail archiving system FENLEVEL (Mail Storage Center), please go to the website http://www.productinfo.example";
                    }
                break;
                case "ESPANOL":
                    if (msg.HasBodyHtml)
                    {
                        msg.BodyHtml += "<br /><br /><hr />Si quiere saber algo de más cerca de el sistema de control " +
                        "de las “e-mail” certificado VELMERIX (Certified Security eMail)" +
                        " o cerca de el sistema de catalogación automático de las “e-mail”  FENLEVEL (Mail Storage  Center)," +
                        "  va a la página web : " +
                        "<a href=\"http://www.productinfo.example\">http://www.productinfo.example</a>";
                    }
                    if (msg.HasBodyText)
                    {
                        msg.BodyText += "\n\n------------------------Si quiere saber algo de más cerca de el sistema de control " +
                       "de las “e-mail” certificado VELMERIX (Certified Security eMail) o cerca de el sistema de catalogación " +
                       "automático de las “e-mail”  FENLEVEL (Mail Storage  Center),  va a la página web : " +
                       "http://www.productinfo.example";
                    }

                break;
                case "FRANCAIS":
                    if (msg.HasBodyHtml)
                    {
                        msg.BodyHtml += "<br /><br /><hr />S’il te faut ultérieures informations  à propos du sistème de  contrôle " +
                        "de “e-mail” certifié " + 
                        "VELMERIX (Certified Security eMail) e du sistème automatique de classement des “e-mail” " +
                        " FENLEVEL (Mail Storage Center), s’il vous plait allez visiter le website : " +
                        "<a href=\"http://www.productinfo.example\">http://www.productinfo.example</a>";
                    }
                    if (msg.HasBodyText)
                    {
                        msg.BodyText += "\n\n------------------------S’il te faut ultérieures informations  à propos du sistème " +
                        "de  contrôle de “e-mail” certifié VELMERIX (Certified Security eMail) e du sistème automatique " +
                        "de classement des “e-mail”  FENLEVEL (Mail Storage Center), s’il vous plait allez visiter le website : " +
                        "http://www.productinfo.example";
                    }
                break;
                default: 
                    break;
            }
        }
        
        public static void InserisciFooter(ref MailMessage msg, bool isTrial, bool isExpired)
        {
            // The two notices exclude each other: a trial account gets the trial notice only while
            // not expired, and an expired account gets the expiry notice whether trial or not.
            if (isTrial && !isExpired)
            {
                if (msg.HasBodyHtml)
                {
                    msg.BodyHtml += "<br /><br /><hr /><br />The license of this e-mail account is trial. GET A FULL LICENSE AT <a href=\"www.productinfo.example\">VELMERIX-EMAIL WEBSITE</a>";
                }
                if (msg.HasBodyText)
                {
                    msg.BodyText += "\n\n---------------------\nThe license of this e-mail account is trial. GET A FULL LICENSE AT www.productinfo.example";
                }
            }
            if (isExpired)
            {
                if (msg.HasBodyHtml)
                {
                    msg.BodyHtml += "<br /><br /><hr /><br />The license of this e-mail account is expired. GET A NEW LICENSE AT <a href=\"www.productinfo.example\">VELMERIX-EMAIL WEBSITE</a>";
                }
                if (msg.HasBodyText)
                {
                    msg.BodyText += "\n\n---------------------\nThe license of this e-mail account is expired. GET A NEW LICENSE AT www.productinfo.example";
                }
            }
        }

        //----------------------------------------------------

        public static bool AutorizzaMail(AttachmentCollection attachcoll)
        {
            // Handles every attachment named exactly authorization.dat and returns false if any
            // fails the check; a message without one returns true. Fields are read in a fixed
            // binary order: a 32-bit key, three length-prefixed strings for the encrypted address
            // and the start and end dates, and a 64-bit checksum. A truncated attachment makes
            // BinaryReader throw, which is not caught here.
            bool rit = true;
            foreach (Attachment att in attachcoll)
            {
                if (att.FileName == "authorization.dat")
                {
                    Stream stat = att.GetContentStream();

                    BinaryReader rdrca = new BinaryReader(stat);
                    int nkey = rdrca.ReadInt32();
                    string email = rdrca.ReadString();
                    string dataIstr = rdrca.ReadString();
                    string dataFstr = rdrca.ReadString();
                    long chk = rdrca.ReadInt64();

                    if (!Auth_CheckAndSave(nkey, email, dataIstr, dataFstr, chk))
                    {
                        VELMERIXErrori.AddErrore("Invalid authorization mail.", 191919);
                        rit = false;
                    }
                }
            }
            return rit;
        }
        /// <summary>
        /// Controlla se la stringa è spaccabile in 4 parametri e se uguale al server attuale
        /// </summary>
        /// <param name="nkey"></param>
        /// <param name="email"></param>
        /// <param name="dataIstr"></param>
        /// <param name="dataFstr"></param>
        /// <param name="chk"></param>
        private static bool Auth_CheckAndSave(int nkey, string email, string dataIstr, string dataFstr, long chk)
        {
            // Parsing both dates first means a malformed date reaches the catch block and returns
            // false. The checksum is SommaParticolareAscii over the key, the still-encrypted
            // address, the end date and then the start date, in that order, and must equal chk;
            // only then is the address decrypted and the account looked up. A matching account
            // gets the new expiry and contract type FULL, is saved, and the registry checksum is
            // refreshed. Exceptions are logged with code 5001.
            double dataInst, dataFineScad;
            bool rit = true;
            try
            {
                dataInst = Cls_MyeMail.ConvertToDate(dataIstr);
                dataFineScad = Cls_MyeMail.ConvertToDate(dataFstr);

                StringBuilder myc = new StringBuilder();
                myc.Append(nkey);
                myc.Append(email);
                myc.Append(dataFstr);
                myc.Append(dataIstr);
                long chec = SommaParticolareAscii(myc.ToString());
                // The checksum text already holds the encrypted address, so decrypting here leaves
                // the comparison below unchanged.
                email = Funzioni.deCrypta(email, nkey);
                if (chk != chec)
                {
                    rit = false;
                }
                else
                {
                    Cls_MyeMail mym = new Cls_MyeMail();
                    if (!mym.getEmail(email))
                    {
                        rit = false;
                    }
                    else
                    {
                        mym.expiredate = dataFineScad;
                        mym.contracttype = "FULL";
                        // An update result of -1 counts as failure and skips the registry refresh.
                        if (mym.UpdateMyeMail() == -1)
                        {
                            rit = false;
                        }
                        else
                        {
                            Funzioni.SalvaMails();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 5001);
                rit = false;
            }
            return rit;
        }

        /// <summary>
        /// Joins the To addresses as normalized by GetFrom, each followed by "; ", so two
        /// recipients give "a@x; b@y; " and none gives an empty string; internal addresses found on
        /// the way are added to intMails.
        /// </summary>
        public static string MailMessage_ToStr(MailMessage msg, List<string> intMails)
        {
            string strtmp = "";

            if (msg.To.Count > 0)
            {
                foreach (MailAddress maddr in msg.To)
                {
                    strtmp = strtmp + GetFrom(maddr, intMails) + "; ";
                }

            }
            return strtmp;
        }
        public static string GetFrom(MailAddress maddr, List<string> intMails)
        {
            string from = "";

            string testStr = maddr.Address.ToUpper();
            if (testStr == "")
            {
                testStr = maddr.DisplayName.ToUpper();
            }
            // indirizzo interno di outlook del tipo
            // /o=.../ou=
            if (testStr.IndexOf("/") >= 0)
            {
                int valCn = testStr.LastIndexOf("/CN=");
                int valO = testStr.IndexOf("/O=");
                int valOu = testStr.IndexOf("/OU=");
                string usr = testStr.Substring(valCn + 4);
                string dom = testStr.Substring(valO + 3, valOu - valO - 3);
                from = usr + "@" + dom + ".local";
                intMails.Add(from);
            }
            else
            {
                from = maddr.Address;
            }
            return from.Trim().ToLower();
        }
        /// <summary>
        /// Same format as MailMessage_ToStr over the CC list.
        /// </summary>
        public static string MailMessage_CCStr(MailMessage msg, List<string> intMails)
        {
            string strtmp = "";
            if (msg.CC.Count > 0)
            {
                foreach (MailAddress maddr in msg.CC)
                {
                    strtmp = strtmp + GetFrom(maddr, intMails) + "; ";
                }
            }
            return strtmp;
        }
        public static string MailMessage_BCCStr(MailMessage msg, List<string> intMails)
        {
            // Starts with the account named in an X-VELMERIX-Account header, in angle brackets,
            // when that header exists and its value matches no address in From, To, CC or Bcc;
            // this entry is neither normalized by GetFrom nor added to intMails. Bcc addresses
            // then follow in the MailMessage_ToStr format.
            string strtmp = "";
            string velmerixAccount = "";

            /*
             * EXPERIMENTAL
             * If I have an X-VELMERIX-Account Header,I add it to list
            */
            velmerixAccount = GetHeader(ref msg, "X-VELMERIX-Account");
            if (velmerixAccount != "" && !ExistIn(msg.From, velmerixAccount) && !ExistIn(msg.To, velmerixAccount) && !ExistIn(msg.CC, velmerixAccount) && !ExistIn(msg.Bcc,velmerixAccount))
            {
                strtmp = strtmp + "<" + velmerixAccount + ">; ";
            }

            /* END */
            if (msg.Bcc.Count > 0)
            {
                foreach (MailAddress maddr in msg.Bcc)
                {
                    strtmp = strtmp + GetFrom(maddr, intMails) + "; ";
                }
            }

            return strtmp;
        }

        /// <summary>
        /// Compares each address, trimmed, with the given text by exact case-sensitive equality;
        /// the given text itself is not trimmed.
        /// </summary>
        private static bool ExistIn(MailAddressCollection mailColl, string velmerixAcc)
        {
            foreach (MailAddress mailaddr in mailColl)
            {
                if (mailaddr.Address.Trim() == velmerixAcc)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the value of the first header whose name matches exactly, case included, or an
        /// empty string when none does; msg is passed by reference but not reassigned.
        /// </summary>
        public static string GetHeader(ref MailMessage msg, string head)
        {
            for (int i = 0; i < msg.Headers.Count; i++)
            {
                if (msg.Headers[i].Name == head)
                {
                    return msg.Headers[i].Value.ToString();
                }
            }
            return "";
        }
        /// <summary>
        /// Replaces a header: the last header with the same exact name is removed, then the new one
        /// is appended at the end. Earlier headers with that name stay in place.
        /// </summary>
        public static void AddVELMERIXHeader(ref MailMessage msg, string head, string value)
        {
            int itm = -1;
            for (int i = 0; i < msg.Headers.Count; i++)
            {
                if (msg.Headers[i].Name == head)
                {
                    itm = i;
                }
            }
            if (itm != -1)
            {
                msg.Headers.RemoveAt(itm);
            }
            msg.Headers.Add(new MimeHeader(head, value));
        }

        /// <summary>
        /// Opens the file for reading only to get its length, then closes it; a missing file or
        /// denied access throws.
        /// </summary>
        public static Int64 FileLength(string nomefile)
        {
            long ritorno;
            FileStream fi = new FileStream(nomefile, FileMode.Open, FileAccess.Read);
            ritorno = fi.Length;
            fi.Close();
            fi.Dispose();
            return ritorno;
        }
    }
}
