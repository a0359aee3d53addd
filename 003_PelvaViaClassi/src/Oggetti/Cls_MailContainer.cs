using System;
using System.IO;
using Rebex.Mail;
using System.Data;
using System.Data.Common;

namespace PelvaVia.Classi.Oggetti
{
    /// <summary>
    /// Classe che rappresenta il contenitore della mail scaricata e salvata nel DB
    /// </summary>
    public class Cls_MailContainer
    {
        /// <summary>
        /// Nome del privider
        /// </summary>
        public static string pvName;
        /// <summary>
        /// Stringa di connessione
        /// </summary>
        public static string cString;

        /// <summary>
        /// Stays -1 until loaded from a row. InsertMailContainer does not set it.
        /// </summary>
        private int _mailcontainer_id;
        /// <summary>
        /// Chiave primaria del messaggio
        /// </summary>
        public int mailcontainer_id
        {
            get { return _mailcontainer_id; }
            set { _mailcontainer_id = value; }
        }

        private MailMessage _emaildata;
        /// <summary>
        /// Messaggio contenuto in questo contenitore
        /// </summary>
        public MailMessage emaildata
        {
            get { return _emaildata; }
            set { _emaildata = value; }
        }

        private string _userid;
        /// <summary>
        /// Nome utente del proprietario della mail
        /// </summary>
        public string userid
        {
            get { return _userid; }
            set { _userid = value; }
        }

        private string _popserver;
        /// <summary>
        /// Server che ha mandato la mail
        /// </summary>
        public string popserver
        {
            get { return _popserver; }
            set { _popserver = value; }
        }

        private bool _isread;
        /// <summary>
        /// Segnala se la mail è stata letta
        /// </summary>
        public bool isread
        {
            get { return _isread; }
            set { _isread = value; }
        }

        private bool _isbackup;
        /// <summary>
        /// Segnala se la mail è di backup
        /// </summary>
        public bool isbackup
        {
            get { return _isbackup; }
            set { _isbackup = value; }
        }

        private string _popmessageid;
        /// <summary>
        /// ID Assegnato alla mail dal POP3
        /// </summary>
        public string popmessageid
        {
            get { return _popmessageid; }
            set { _popmessageid = value; }
        }

        private string _encryptiontype;
        /// <summary>
        /// Tipo di encriptazione mail
        /// </summary>
        public string encryptiontype
        {
            get { return _encryptiontype; }
            set { _encryptiontype = value; }
        }

        /// <summary>
        /// On insert, FileLength is written from the saved message size, not from this field.
        /// ParamsDownloadMail sums that stored value.
        /// </summary>
        private int _filelength;
        /// <summary>
        /// Lunghezza del contenuto del messaggio
        /// </summary>
        public int filelength
        {
            get { return _filelength; }
            set { _filelength = value; }
        }

        private bool _nobackup;
        /// <summary>
        /// Segnala se no n si dove abilitare il backup della mail
        /// </summary>
        public bool nobackup
        {
            get { return _nobackup; }
            set { _nobackup = value; }
        }


        #region Inizializzazioni e Distruttore

        /// <summary>
        /// Inizializza i valori
        /// </summary>
        public Cls_MailContainer()
        {
            _mailcontainer_id = -1;
            _nobackup = false;
        }

        /// <summary>
        /// Inizializza i valori di questa classe con i puntatori nella DataRow
        /// </summary>
        /// <param name="dtRow">Datarow nella quale ci sono i valori da inizializzare</param>
        public Cls_MailContainer(DataRow dtRow)
        {
            // Nothing is defaulted here, and nothing is caught. A missing column, a DBNull in a
            // bool or int column, or a message that fails to load throws to the caller.
            SelectMailContainer(dtRow);
        }

        /// <summary>
        /// Distruttore
        /// </summary>
        ~Cls_MailContainer()
        {

        }
        #endregion

        /// <summary>
        /// Inizializza i valori di questa classe con i puntatori nella DataRow
        /// </summary>
        /// <param name="dtRow">Datarow nella quale ci sono i valori da inizializzare</param>
        /// <returns>Restituisce l'ID o -1 in caso di errore</returns>
        public int SelectMailContainer(DataRow dtRow)
        {
            this._mailcontainer_id = (int)dtRow["MailContainer_ID"];
            // DBNull.ToString() gives an empty string, so null text columns become "" rather than
            // null.
            this._encryptiontype = dtRow["EncryptionType"].ToString();
            this._isbackup = (bool)dtRow["IsBackup"];
            this._isread = (bool)dtRow["IsRead"];
            this._popmessageid = dtRow["PopMessageID"].ToString();
            this._popserver = dtRow["PopServer"].ToString();
            this._userid = dtRow["UserID"].ToString();
            // Parsing the text accepts any integral column type whose value fits in an int.
            this._filelength = int.Parse(dtRow["FileLength"].ToString());
            this._nobackup = (bool)dtRow["noBackup"];

            // EmailData must hold a byte array. DBNull here throws InvalidCastException.
            MemoryStream ms = new MemoryStream((byte[])dtRow["EmailData"]);
            _emaildata = new MailMessage();

            // Only the exact, case-sensitive "GZIP" triggers decompression. Any other value,
            // including the "NONE" written by InsertMailContainer, is loaded as raw bytes.
            if (_encryptiontype == "GZIP")
            {
                // Decompression must come before Load, which parses the bytes as a message.
                ms = Funzioni.GunzipDecompress(ref ms);
            }

            //Carica il conenteuto nel contenitore mail
            _emaildata.Load(ms);
            return this._mailcontainer_id;
        }

        /// <summary>
        /// Inizializza i valori contenuti all'interno di una tabella dati con l'ID passato
        /// </summary>
        /// <param name="mailID">ID del messaggio che si desidera 'leggere' dal DB</param>
        /// <returns>Restituisce l'ID o -1 in caso di errore</returns>
        public int SelectMailContainer(int mailID)
        {
            string sql;
            DataTable dataset = new DataTable();

            // mailID is an int, so the concatenated text holds only digits and a sign.
            sql = "select * from MailContainer where MailContainer_ID = " + mailID.ToString();
            int risultato = -1;

            try
            {
                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                dataset = db.ExecuteSelect();
                if (dataset.Rows.Count > 0)
                {
                    risultato = SelectMailContainer(dataset.Rows[0]);
                }
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nSelectMailContainer", 711);
                risultato = -1;
            }
            dataset.Dispose();
            return risultato;
        }

        /// <summary>
        /// Aggiorna i record modificabli nel database
        /// </summary>
        /// <returns>Restituisce -1 in caso di errore</returns>
        public int UpdateMailContainer()
        {
            int risultato = 1;
            string sql = "";

            try
            {
                // Only the read and backup flags change here. EmailData and the other columns
                // cannot be rewritten through this method.
                sql = "UPDATE [MailContainer] set " +
                    "[isRead] = @isRead, [isBackup] = @isBackup where [MailContainer_ID] = @MailContainer_ID";
                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                db.AddParameter("@isRead", DbType.Boolean, this._isread);
                db.AddParameter("@isBackup", DbType.Boolean, this._isbackup);
                // Parameters follow placeholder order. That matters when the provider binds by
                // position, as OLE DB does.
                db.AddParameter("@MailContainer_ID", DbType.Int32, this._mailcontainer_id);
                db.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nMailContainer\n" + sql, 712);
                risultato = -1;
            }
            return risultato;
        }

        /// <summary>
        /// Inserisce il record in modo automatico ricercando i parametri all'internod di questa classe
        /// </summary>
        /// <returns>Restituisce il numero di record inseriti (Nel caso di errore ritorna '-1')</returns>
        public int InsertMailContainer()
        {
            int risultato = 1;
            string sql = "";

            try
            {
                sql = "insert into MailContainer " +
                                    "([EmailData], [UserID], [PopServer], [isRead], [isBackup], [PopMessageID], " +
                                    "[EncryptionType], [FileLength], [NoBackup]) " +
                                    "values (@EmailData, @UserID, @PopServer, @isRead, @isBackup, @PopMessageID, " +
                                    "@EncryptionType, @FileLength, @NoBackup)";

                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                MemoryStream ms = new MemoryStream();

                // The message is stored uncompressed, and EncryptionType is always "NONE" from
                // this method.
                _emaildata.Save(ms);

                byte[] mData;
                string enc = "NONE";

                mData = ms.ToArray();

                DbParameter blobData = db.CreateParameter();
                blobData.DbType = DbType.Binary;
                blobData.Value = mData;
                // The size is the byte count of the saved message. int.Parse throws
                // OverflowException above int.MaxValue bytes; that is caught below and returns -1.
                blobData.Size = int.Parse(ms.Length.ToString());
                blobData.ParameterName = "@EmailData";
                db.AddParameter(blobData);

                db.AddParameter("@UserID", DbType.String, this._userid);
                db.AddParameter("@PopServer", DbType.String, this._popserver);
                db.AddParameter("@isRead", DbType.Boolean, this._isread);
                db.AddParameter("@isBackup", DbType.Boolean, this._isbackup);
                db.AddParameter("@PopMessageID", DbType.String, this._popmessageid);
                db.AddParameter("@EncryptionType", DbType.String, enc);
                // ms.Length is the uncompressed size in bytes, and it is what ParamsDownloadMail
                // later sums.
                db.AddParameter("@FileLength", DbType.Int32, ms.Length);
                db.AddParameter("@NoBackup", DbType.Boolean, this._nobackup);
                db.ExecuteNonQuery();

                ms.Close();
            }
            catch (Exception err)
            {
                // Any failure is logged with code 713 and returns -1. Success returns 1 whatever
                // the affected row count.
                VELMERIXErrori.AddErrore(err.Message + "\nMailContainer" + sql, 713);
                risultato = -1;
            }
            return risultato;
        }

        /// <summary>
        /// Cancella il record nel quale ID è uguale a quello contenuto in questa classe
        /// </summary>
        /// <returns>Restituisce -1 in caso di errore</returns>
        public int DeleteMailContainer()
        {
            string sql = "delete from [MailContainer] where [MailContainer_ID] = " + this._mailcontainer_id.ToString();
            int risultato = 1;

            try
            {
                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                db.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nPopMailContainer", 714);
                risultato = -1;
            }

            return risultato;
        }

        /// <summary>
        /// Estrae i record delle mail presenti all'interno del DB dell'utente inserito
        /// </summary>
        /// <param name="popSrv">Nome del pop server utilizzato</param>
        /// <param name="uid">ID dell'utente</param>
        /// <returns>Restituisce null in caso di errore</returns>
        public static DataTable SelectAll(string popSrv, string uid)
        {
            // Unlike the instance methods, this builds CommandSql from the SQL alone, without
            // pvName and cString.
            string sql = "SELECT * FROM [MailContainer] WHERE UserID = @UserID and PopServer = @PopServer";

            try
            {
                DataLayer.CommandSql db = new DataLayer.CommandSql(sql);
                db.AddParameter("@UserID", DbType.String, uid);
                db.AddParameter("@PopServer", DbType.String, popSrv);
                return db.ExecuteSelect();
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nPopMailSelectAll", 715);
            }
            return null;
        }

        /// <summary>
        /// Estrae un solo campo ogni record delle mail presenti all'interno del DB dell'utente inserito
        /// </summary>
        /// <param name="popSrv">Nome del pop server utilizzato</param>
        /// <param name="uid">ID dell'utente</param>
        /// <returns>Restituisce null in caso di errore</returns>
        public static DataTable SelectAllHead(string popSrv, string uid)
        {
            // EmailData is left out, so message bodies are not read. There is no ORDER BY, so rows
            // come in whatever order the database returns. InsertDownloadMailFromPop numbers
            // positions in that order.
            string sql = "SELECT [MailContainer_ID], [PopServer], [UserID], [FileLength], [PopMessageID] " +
                "FROM [MailContainer] WHERE UserID = @UserID and PopServer = @PopServer";

            try
            {
                DataLayer.CommandSql db = new DataLayer.CommandSql(sql);
                db.AddParameter("@UserID", DbType.String, uid);
                db.AddParameter("@PopServer", DbType.String, popSrv);
                return db.ExecuteSelect();
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nPopMailSelectAllHead", 716);
            }
            return null;
        }

    }
}
