/*
 * Maps one row of the PopDownload table onto instance fields and reads, inserts, updates or
 * deletes such rows through CommandSql, while also opening and closing a POP3 connection through
 * VELMERIXClient with mailbox settings loaded by Cls_MyeMail. The static pvName and cString are
 * shared by every instance and by SelectAll, so they must be set before any database call.
 * Failures are logged to VELMERIXErrori (codes 701 to 705 for the table methods) and reported as
 * -1, false or null rather than thrown. A caller loads or fills the fields, calls Pop3Connect
 * before using p3client and calls Pop3Disconnect afterwards to release it.
 */
using System;
using DataLayer;
using System.Data;
using Rebex.Net;

namespace PelvaVia.Classi.Oggetti
{
    /// <summary>
    /// E'la classe che deal con la banca dati PopDownload
    /// </summary>
    public class Cls_PopDownload
    {

        #region Variabili

        /// <summary>
        /// Passed with cString to every CommandSql this class builds; both are static, so a change
        /// affects all instances at once.
        /// </summary>
        public static string pvName;
        public static string cString;

        /// <summary>
        /// Set to -1 by the parameterless constructor, so an object not yet loaded from a row
        /// carries -1 here.
        /// </summary>
        private int _download_id;
        private int _myemail_id;
        private string _popserver;
        private string _userid;
        private string _password;
        private string _errormessage;
        private DateTime _datecreate;
        /// <summary>
        /// Created anew on each Pop3Connect call and disposed by Pop3Disconnect, or by Pop3Connect
        /// itself when Connect returns an error text.
        /// </summary>
        private VELMERIXClient _p3client;
        private string _recipient;

        #endregion

        #region Propieta'

        public int download_id
        {
            get { return _download_id; }
            set { _download_id = value; }
        }

        public int myemail_id
        {
            get { return _myemail_id; }
            set { _myemail_id = value; }
        }

        public string popserver
        {
            get { return _popserver; }
            set { _popserver = value; }
        }

        public string userid
        {
            get { return _userid; }
            set { _userid = value; }
        }

        public string password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string errormessage
        {
            get { return _errormessage; }
            set { _errormessage = value; }
        }

        public DateTime datecreate
        {
            get { return _datecreate; }
            set { _datecreate = value; }
        }

        public VELMERIXClient p3client
        {
            get { return _p3client; }
            set { _p3client = value; }
        }

        public string recipient
        {
            get { return _recipient; }
            set { _recipient = value; }
        }

        #endregion

        #region Costruttori

        public Cls_PopDownload ()
        {
            // The other fields keep their defaults: null strings, zero ids and DateTime.MinValue.
            _download_id = -1;
        }

        /// <summary>
        /// The row must hold every column SelectPopDownload(DataRow) reads, otherwise the lookup or
        /// a cast throws out of the constructor.
        /// </summary>
        public Cls_PopDownload (DataRow dtRow)
        {
            SelectPopDownload(dtRow);
        }

        #endregion

        #region Distruttori

        /// <summary>
        /// The body is empty, so it releases nothing; p3client is released only through
        /// Pop3Disconnect.
        /// </summary>
        ~Cls_PopDownload()
        {
        }

        #endregion

        #region Metodi

        /// <summary>
        /// effettua la connessione
        /// </summary>
        /// <returns>Ritorna True se la connessione e' riuscita, altrimenti
        /// ritorna False</returns>
        public bool Pop3Connect()
        {
            string errore = "";
            bool retStatus = true;
            // A fresh client is created on every call, whether or not the connection later
            // succeeds.
            _p3client = new VELMERIXClient();
            try
            {
                Cls_MyeMail cls = new Cls_MyeMail();
                // Server, user name, port and SSL flag come from the MyeMail record whose id is
                // myemail_id; only the password comes from this object, while popserver and userid
                // appear just in the error messages.
                cls.SelectMyeMail(_myemail_id);
                
                // Connect signals failure by returning a non-empty message; an empty string means
                // the connection is open.
                errore = _p3client.Connect(cls.username, _password, cls.pop3server, cls.port, cls.useSSL);                
                retStatus = true;
            }
            catch (Exception e)
            {
                // After an exception errore stays empty, so the check below is skipped and the
                // client is not disposed there; the method still returns false.
                VELMERIXErrori.AddErrore("Cant download from [" + _popserver + "]/[" + _userid + "]. Cause: " + e.Message);
                retStatus = false;
            }

            // For example, if Connect returns a non-empty text such as "timeout", that text is
            // logged, the client is disposed and false is returned.
            if (errore != "")   // errore di connessione
            {
                _p3client.Dispose();
                VELMERIXErrori.AddErrore("Cant download from [" + _popserver + "]/[" + _userid + "]. Cause: " + errore);
                retStatus = false;
            }

            return retStatus;
        }

        /// <summary>
        /// Chiude la connessione verso il popserver
        /// </summary>
        public void Pop3Disconnect()
        {
            // Disconnect is sent only in the Ready state; in any other state the client is just
            // disposed.
            if (_p3client != null && _p3client.State() == Pop3State.Ready)
            {
                _p3client.Disconnect();
            }
            if (_p3client != null)
            {
                _p3client.Dispose();
            }
        }

        /// <summary>
        /// Carica i dati della email dalla riga
        /// </summary>
        /// <param name="dtRow">Conmtiene i dati della email si scaricare</param>
        /// <returns>Ritorna l'ID della email</returns>
        public int SelectPopDownload(DataRow dtRow)
        {
            // The int and DateTime casts throw if Download_ID, MyEmail_ID or DateCreate hold
            // DBNull, whereas DBNull in the string columns becomes an empty string through
            // ToString.
            _download_id = (int)dtRow["Download_ID"];
            _myemail_id = (int)dtRow["MyEmail_ID"];
            _errormessage = dtRow["ErrorMessage"].ToString();
            _password = dtRow["Password"].ToString();
            _popserver = dtRow["PopServer"].ToString();
            _userid = dtRow["UserID"].ToString();
            _datecreate = (DateTime)dtRow["DateCreate"];
            _recipient = dtRow["Recipient"].ToString();

            return _download_id;
        }

        /// <summary>
        /// Cerca una email.
        /// </summary>
        /// <param name="downID">Cotiene l'ID della email da scaricare</param>
        /// <returns>Se ha caricato corretto ritorna l'ID della email, in caso di errore -1</returns>
        public int SelectPopDownload(int downID)
        {
            string sqlString;
            DataTable dTable = new DataTable();

            // downID is an int, so the appended text is only digits with an optional minus sign.
            sqlString = "select * from PopDownload where Download_ID = " + downID.ToString();
            int retID = -1; ;
            try
            {
                CommandSql dCommand = new CommandSql(sqlString, pvName, cString);
                dTable = dCommand.ExecuteSelect();
                // When no row matches, the fields keep their previous values and the method
                // returns -1, as on an exception.
                if (dTable.Rows.Count > 0)
                {
                    // Only the first returned row is used; the DataRow overload sets every field
                    // and returns its Download_ID.
                    retID = SelectPopDownload(dTable.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nPopDownload", 701);
                retID = -1;
            }

            dTable.Dispose();
            return retID;
        }

        /// <summary>
        /// Aggiorna la email
        /// </summary>
        /// <returns>Ritorna 1 se l'update e' andata a buon fine, altrimenti -1</returns>
        public int UpdatePopDownload()
        {
            int returnStatus = 1;
            string sqlString = "";

            try
            {
                // Only these four columns change; MyEmail_ID, Recipient and DateCreate are left as
                // stored, and the row is found by download_id.
                sqlString = "update PopDownload set [PopServer] = @PopServer, [UserID] = @UserID, [Password] = @Password, [ErrorMessage] = @ErrorMessage where Download_ID = @Download_ID";
                CommandSql dCommand = new CommandSql(sqlString, pvName, cString);
                dCommand.AddParameter("@PopServer", DbType.String, _popserver);
                dCommand.AddParameter("@UserID", DbType.String, _userid);
                dCommand.AddParameter("@Password", DbType.String, _password);
                dCommand.AddParameter("@ErrorMessage", DbType.String, _errormessage);
                dCommand.AddParameter("@Download_ID", DbType.Int32, _download_id);

                // Returns 1 whenever no exception occurs, even if no row matched download_id,
                // because the affected-row count is not checked.
                dCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nPopDownload\n" + sqlString, 702);
                returnStatus = -1;
            }
            return returnStatus;
        }

        /// <summary>
        /// Esegue l'insert della email
        /// </summary>
        /// <returns>Ritorna 1 se l'insert e' andata a buon fine, altrimenti -1</returns>
        public int InsertPopDownload()
        {
            int returnStatus = 1;
            string sqlString = "";

            try
            {
                // Download_ID and DateCreate are not supplied, and the new id is not read back, so
                // download_id on this object keeps its previous value after the insert.
                sqlString = "insert into PopDownload ([MyEmail_ID], [PopServer], [UserID], [Password], [ErrorMessage], [Recipient])" +
                            " values (@MyEmail_ID, @PopServer, @UserID, @Password, @ErrorMessage, @Recipient)";

                CommandSql dCommand = new CommandSql(sqlString, pvName, cString);
                dCommand.AddParameter("@MyEmail_ID", DbType.Int32, _myemail_id);
                dCommand.AddParameter("@PopServer", DbType.String, _popserver);
                dCommand.AddParameter("@UserID", DbType.String, _userid);
                dCommand.AddParameter("@Password", DbType.String, _password);
                dCommand.AddParameter("@ErrorMessage", DbType.String, _errormessage);
                dCommand.AddParameter("@Recipient", DbType.String, _recipient);
                
                dCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nPopDownload" + sqlString, 703);
                returnStatus = -1;
            }
            return returnStatus;
        }

        /// <summary>
        /// Esegue la delete della riga corrente
        /// </summary>
        /// <returns>Ritorna 1 se la delete e' andata a buon fine, altrimenti -1</returns>
        public int DeletePopDownload()
        {
            // The statement is built from download_id; on an object from the parameterless
            // constructor it is -1, and the method still returns 1 unless the command throws.
            string sqlString = "delete from PopDownload where [Download_ID] = " + _download_id.ToString();
            int returnStatus = 1;

            try
            {
                CommandSql dCommand = new CommandSql(sqlString, pvName, cString);
                dCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nPopDownload", 704);
                returnStatus = -1;
            }

            return returnStatus;
        }

        /// <summary>
        /// Returns all rows ordered by DateCreate, oldest first, each suitable for the DataRow
        /// constructor; on an error it returns null, so callers must check before using the table.
        /// </summary>
        public static DataTable SelectAll()
        {
            string sqlString = "select * from PopDownload Order BY DateCreate";
            try
            {
                CommandSql dCommand = new CommandSql(sqlString, pvName, cString);
                return dCommand.ExecuteSelect();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nPopDownload", 705);
            }

            // Reached only after the catch block has logged an error with code 705.
            return null;
        }
        #endregion

    }
}
