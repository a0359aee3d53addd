using System;
using System.Data;

namespace PelvaVia.Classi.Oggetti
{
    /// <summary>
    /// Classe che descrive i parametri della dowload del POP3
    /// </summary>
    public class Cls_DownloadMail
    {
        /// <summary>
        /// Nome del provider
        /// </summary>
        public static string pvName;
        /// <summary>
        /// Stringa di connessione
        /// </summary>
        public static string cString;

        private int _download_mail_id;
        /// <summary>
        /// ID del record
        /// </summary>
        public int download_mail_id
        {
            get { return _download_mail_id; }
            set { _download_mail_id = value; }
        }

        private string _popserver;
        /// <summary>
        /// Nome del pop server utilizzato
        /// </summary>
        public string popserver
        {
            get { return _popserver; }
            set { _popserver = value; }
        }

        private string _userid;
        /// <summary>
        /// Nome utente del pop server utilizzato
        /// </summary>
        public string userid
        {
            get { return _userid; }
            set { _userid = value; }
        }

        /// <summary>
        /// InsertDownloadMailFromPop assigns 1-based values, without gaps, for each user and server
        /// pair.
        /// </summary>
        private int _position;
        /// <summary>
        /// Posizione della mail nel database
        /// </summary>
        public int position
        {
            get { return _position; }
            set { _position = value; }
        }

        private int _mailcontainer_id;
        /// <summary>
        /// Chiave primaria che collega alla tabella dei contenitori mail
        /// </summary>
        public int mailcontainer_id
        {
            get { return _mailcontainer_id; }
            set { _mailcontainer_id = value; }
        }

        #region Inizializzazioni e Distruttore

        /// <summary>
        /// Azzera il ID
        /// </summary>
        public Cls_DownloadMail()
        {
            // Stays -1 until loaded from a row. InsertDownloadMail does not set it.
            _download_mail_id = -1;
        }

        /// <summary>
        /// Inizializza i valori di questa classe con i puntatori nella DataRow
        /// </summary>
        /// <param name="dtRow">Datarow nella quale ci sono i valori da inizializzare</param>
        public Cls_DownloadMail(DataRow dtRow)
        {
            // No defaults are set. All fields come from the row, and cast exceptions propagate to
            // the caller.
            this.SelectDownloadMail(dtRow);
        }

        /// <summary>
        /// Distruttore
        /// </summary>
        ~Cls_DownloadMail()
        {

        }
        #endregion

        /// <summary>
        /// Inizializza i valori di questa classe con i puntatori nella DataRow
        /// </summary>
        /// <param name="dtRow">Datarow nella quale ci sono i valori da inizializzare</param>
        /// <returns>Restituisce -1 in caso di errore</returns>
        public int SelectDownloadMail(DataRow dtRow)
        {
            // The int casts need non-null Int32 columns. Text columns go through ToString, so
            // DBNull becomes "".
            this._download_mail_id = (int)dtRow["DownloadMail_ID"];
            this._mailcontainer_id = (int)dtRow["MailContainer_ID"];
            this._popserver = dtRow["PopServer"].ToString();
            this._position = (int)dtRow["Position"];
            this._userid = dtRow["UserID"].ToString();
            return _download_mail_id;
        }

        /// <summary>
        /// Inizializza i valori contenuti all'interno di una tabella dati con l'ID passato
        /// </summary>
        /// <param name="dlID">ID del download mail che si desidera 'leggere' dal DB</param>
        /// <returns>Restituisce -1 in caso di errore</returns>
        public int SelectDownloadMail(int dlID)
        {
            string sql;
            DataTable dataset = new DataTable();

            sql = "select * from DownloadMail where [DownloadMail_ID] = @DownloadMail_ID";
            int risultato = -1;

            try
            {
                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                db.AddParameter("@DownloadMail_ID", DbType.Int32, dlID);
                dataset = db.ExecuteSelect();
                if (dataset.Rows.Count > 0)
                {
                    risultato = SelectDownloadMail(dataset.Rows[0]);
                }
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nSelectDownloadMail", 721);
                risultato = -1;
            }
            dataset.Dispose();
            return risultato;
        }

        /// <summary>
        /// Inizializza i valori contenuti all'interno di una tabella dati con l'ID passato
        /// </summary>
        /// <param name="pos">Posizione del messaggio che si desidera 'leggere' dal DB</param>
        /// <param name="popsrv">Server POP</param>
        /// <param name="usid">ID utente</param>
        /// <param name="dlID">Valore out con l'ID del DownloadMail</param>
        /// <returns>Restituisce null in caso di errore</returns>
        public static Cls_MailContainer SelectDownloadMail(int pos, string popsrv, string usid, out int dlID)
        {
            string sql;
            DataTable dataset = new DataTable();
            // This empty container is returned as is, never null, when no row matches or the query
            // throws. Its mailcontainer_id is -1 and emaildata is null; check dlID for -1.
            Cls_MailContainer cls = new Cls_MailContainer();

            // mc.* supplies every column Cls_MailContainer(DataRow) reads, and dm.DownloadMail_ID
            // is added for the out value. Server and user are filtered on the MailContainer side.
            sql = "select mc.*, dm.[DownloadMail_ID] from [DownloadMail] dm INNER JOIN [MailContainer] mc ON dm.[MailContainer_ID] = mc.[MailContainer_ID] " +
                " where dm.[Position] = @Position and mc.[PopServer] = @PopServer and mc.[UserID] = @UserID";

            dlID = -1;

            try
            {
                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                db.AddParameter("@Position", DbType.Int32, pos);
                db.AddParameter("@PopServer", DbType.String, popsrv);
                db.AddParameter("@UserID", DbType.String, usid);
                dataset = db.ExecuteSelect();
                // If several rows share the position, only the first one is used.
                if (dataset.Rows.Count > 0)
                {
                    cls = new Cls_MailContainer(dataset.Rows[0]);
                    // Assigned only after the container has loaded. If loading throws, dlID stays
                    // -1.
                    dlID = int.Parse(dataset.Rows[0]["DownloadMail_ID"].ToString());
                }
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nSelectDownloadMail", 721);
            }
            dataset.Dispose();
            return cls;
        }

        /// <summary>
        /// Inserisce il record in modo automatico ricercando i parametri all'internod di questa classe
        /// </summary>
        /// <returns>Restituisce il numero di record inseriti (Nel caso di errore ritorna '-1')</returns>
        public int InsertDownloadMail()
        {
            int risultato = 1;
            string sql = "";

            try
            {
                // DownloadMail_ID is not listed, so the database generates it. download_mail_id on
                // this object stays -1.
                sql = "insert into DownloadMail " +
                                    "([Position], [MailContainer_ID], [PopServer], [UserID]) " +
                                    "values (@Position, @MailContainer_ID, @PopServer, @UserID)";


                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                db.AddParameter("@Position", DbType.Int32, this._position);
                db.AddParameter("@MailContainer_ID", DbType.Int32, this._mailcontainer_id);
                db.AddParameter("@PopServer", DbType.String, this._popserver);
                db.AddParameter("@UserID", DbType.String, this._userid);
                db.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nInsertDownloadMail" + sql, 722);
                risultato = -1;
            }
            return risultato;
        }

        /// <summary>
        /// Funzione che preleva gli ID delle mail dal database e le inserisce nella lista del download Pop
        /// </summary>
        /// <param name="popsrv">Nome del server Pop</param>
        /// <param name="usid">ID utente</param>
        /// <returns>Restituisce -1 in caso di errore</returns>
        public static int InsertDownloadMailFromPop(string popsrv, string usid)
        {
            int risultato;
            string sql = "";
            // Stays 0 on success. A failed delete or single insert logs its own error and gives -1.
            risultato = 0;

            try
            {
                //Cancella il DownloadMail per il Pop3 relativo all'utente
                if (DeleteDownloadMailPop(popsrv, usid) == -1)
                {
                    return -1;
                }

                DataTable dataset = new DataTable();
                // SelectAllHead returns null on error. The foreach then throws
                // NullReferenceException, which is caught below and gives -1.
                dataset = Cls_MailContainer.SelectAllHead(popsrv, usid);

                int counter = 0;

                foreach (DataRow dtRow in dataset.Rows)
                {

                    Cls_DownloadMail cls = new Cls_DownloadMail();
                    cls._mailcontainer_id = (int)dtRow["MailContainer_ID"];
                    cls._userid = dtRow["UserID"].ToString();
                    cls._popserver = dtRow["PopServer"].ToString();
                    // Pre-increment makes the first position 1. Three containers get positions 1,
                    // 2 and 3.
                    cls._position = (++counter);

                    // Each insert is a separate command with no transaction. Rows inserted before
                    // a failure remain.
                    if (cls.InsertDownloadMail() == -1)
                    {
                        risultato = -1;
                    }
                }

            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nInsertDownloadMailFromPop" + sql, 723);
                risultato = -1;
            }

            return risultato;

        }

        /// <summary>
        /// Cancella il record nel quale ID è uguale a quello contenuto in questa classe
        /// </summary>
        /// <returns>Restituisce -1 in caso di errore</returns>
        public int DeleteDownloadMail()
        {
            // The id is an int, so the appended text holds only digits and a sign.
            string sql = "delete from DownloadMail where [DownloadMail_ID] = " + this._download_mail_id.ToString();
            int risultato = 1;

            try
            {

                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                db.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nDeleteDownloadMail", 724);
                risultato = -1;
            }

            return risultato;
        }

        /// <summary>
        /// Cancella tutti i DownloadMail dell'utente per il server Pop3
        /// </summary>
        /// <param name="popsrv">Nome del server Pop</param>
        /// <param name="usid">ID utente</param>
        /// <returns>Restituisce -1 in caso di errore</returns>
        public static int DeleteDownloadMailPop(string popsrv, string usid)
        {
            // Removes the whole list for this server and user pair.
            string sql = "delete from DownloadMail where [PopServer] = @PopServer and [UserID] = @UserID";
            int risultato = 1;

            try
            {

                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                db.AddParameter("@PopServer", DbType.String, popsrv);
                db.AddParameter("@UserID", DbType.String, usid);
                db.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nDeleteDownloadMailPop", 725);
                risultato = -1;
            }

            return risultato;
        }


        /// <summary>
        /// Seleziona i record dalla tabella DownloadMail relativo al Pop server e all'utente
        /// </summary>
        /// <param name="popsrv">Nome del server pop</param>
        /// <param name="usid">ID utente</param>
        /// <returns>Restituisce null in caso di errore</returns>
        public static DataTable SelectAll(string popsrv, string usid)
        {
            // Sorted by Position. Like MailContainer's static queries, it is built without pvName
            // and cString.
            string sql = "select * from DownloadMail where [PopServer] = @PopServer and [UserID] = @UserID Order BY [Position]";

            try
            {
                DataLayer.CommandSql db = new DataLayer.CommandSql(sql);
                db.AddParameter("@PopServer", DbType.String, popsrv);
                db.AddParameter("@UserID", DbType.String, usid);
                return db.ExecuteSelect();
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nSelectAll", 726);
            }
            return null;
        }

        /// <summary>
        /// Effettua una query di somma e di conta del contenuto di DownloadMail
        /// </summary>
        /// <param name="popsrv">Nome del pop server utilizzato</param>
        /// <param name="usid">ID dell'utente</param>
        /// <param name="oCount">Numero delle mail rilevate</param>
        /// <param name="oSize">Dimensiona di tutte le email</param>
        public static void ParamsDownloadMail(string popsrv, string usid, out int oCount, out int oSize)
        {
            string sql;
            DataTable dataset = new DataTable();
            // The inner join skips DownloadMail rows whose container no longer exists. Example:
            // two listed mails with FileLength 1200 and 800 give oCount 2 and oSize 2000.
            sql = "SELECT COUNT(*), SUM(mc.[FileLength]) " +
                "FROM [DownloadMail] dm INNER JOIN [MailContainer] mc ON dm.[MailContainer_ID] = mc.[MailContainer_ID] " +
                "WHERE dm.[PopServer] = @PopServer AND dm.[UserID] = @UserID";

            // Both outs get 0 first, so every path, including errors, assigns them.
            oCount = 0;
            oSize = 0;

            try
            {
                DataLayer.CommandSql db = new DataLayer.CommandSql(sql, pvName, cString);
                db.AddParameter("@PopServer", DbType.String, popsrv);
                db.AddParameter("@UserID", DbType.String, usid);
                dataset = db.ExecuteSelect();

                if (dataset != null && dataset.Rows.Count > 0)
                {
                    // With no matching rows, COUNT gives 0 and SUM gives NULL. The DBNull checks
                    // then leave oSize at 0.
                    if (dataset.Rows[0][0] != DBNull.Value)
                    {
                        oCount = int.Parse(dataset.Rows[0][0].ToString());
                    }
                    if (dataset.Rows[0][1] != DBNull.Value)
                    {
                        // A total above int.MaxValue makes int.Parse throw OverflowException. It
                        // is logged, oSize stays 0, and oCount keeps its parsed value.
                        oSize = int.Parse(dataset.Rows[0][1].ToString());
                    }
                }
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nParamsDownloadMail", 727);
            }
        }

    }
}
