/*
 * Holds one ODBC connection to the backup MariaDB database and runs queries and statements through
 * it. The connection string is built once, in the constructor. GetDataTable and ExecuteSql open
 * the connection, run their command and close it again in finally, so they expect it closed on
 * entry. GetDataTableNoOpen leaves opening and closing to the caller. Cls_BackupEmailLocal and
 * Cls_Retrieve also open connessione themselves, attach their own commands to it, and then close
 * and dispose it.
 */
namespace PelvaVia.Classi.Data
{
    using System.Data;
    using System.Data.Odbc;
    using System;


    /// <summary>
    /// The backup program's MariaDB database, reached through ODBC with the server, user and
    /// password of Globale (CurrentBackupServer, CurrentBackupUser, CurrentBackupPassword).
    /// Parameters are positional "?" placeholders, as ODBC binds them.
    /// </summary>
    public class MSCODBC
    {
        #region Private

        /// <summary>
        /// Must match the name of an ODBC driver installed on the machine, since it goes inside the
        /// braces of Driver={...}.
        /// </summary>
        private const string DRIVER = "MariaDB Unicode";
        private const string DATABASE = "fenlevel";

        private OdbcConnection _dbConn;

        #endregion

        public System.Data.Odbc.OdbcConnection connessione
        {
            get { return _dbConn; }
        }

        public MSCODBC()
        {
            // Globale is read only here, so later changes to the backup server, user or password
            // don't reach an instance that already exists. The values are joined as they are, so
            // they must not contain ';'.
            _dbConn = new OdbcConnection("Driver={" + DRIVER + "};Server=" + Globale.CurrentBackupServer +
                ";Database=" + DATABASE + ";UID=" + Globale.CurrentBackupUser + ";PWD=" + Globale.CurrentBackupPassword + ";");
        }

        ~MSCODBC()
        {
            if (_dbConn != null)
            {
                if (_dbConn.State == ConnectionState.Open)
                {
                    _dbConn.Close();
                }
                _dbConn.Dispose();
            }
        }

        public void Close()
        {
            _dbConn.Close();
        }

        public DataTable GetDataTable(string ssql)
        {
            using (OdbcCommand cmd = new OdbcCommand(ssql, _dbConn))
            {
                return GetDataTable(cmd);
            }
        }

        public DataTable GetDataTable(OdbcCommand dbc)
        {
            DataTable dt = new DataTable("result");
            try
            {
                // Open throws on a connection that is already open, so this overload needs it
                // closed on entry; the finally below closes it even when Fill fails.
                _dbConn.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(dbc);
                da.Fill(dt);
                da.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (_dbConn.State == ConnectionState.Open)
                {
                    _dbConn.Close();
                }
            }
            return dt;
        }

        /// <summary>
        /// For a caller that keeps the connection open itself, for example while it reads another
        /// command's rows.
        /// </summary>
        public DataTable GetDataTableNoOpen(string ssql)
        {
            DataTable dt = new DataTable("result");
            OdbcCommand cmd = new OdbcCommand(ssql, _dbConn);
            OdbcDataAdapter da = new OdbcDataAdapter(cmd);
            // Fill leaves an open connection open, and opens and closes a closed one itself, so
            // this works in either state.
            da.Fill(dt);
            da.Dispose();
            cmd.Dispose();
            return dt;
        }

        public int ExecuteSql(string ssql)
        {
            // -1 stays the result when Open or the statement fails; the exception is logged with
            // code 996 and not rethrown. ExecuteNonQuery also returns -1 for statements that
            // report no row count.
            int result = -1;
            try
            {
                _dbConn.Open();
                OdbcCommand cmd = new OdbcCommand(ssql, _dbConn);
                result = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 996, ex.GetType().ToString());
            }
            finally
            {
                if (_dbConn.State == ConnectionState.Open)
                {
                    _dbConn.Close();
                }
            }

            return result;
        }

        public void Dispose()
        {
            if (_dbConn != null)
            {
                if (_dbConn.State == ConnectionState.Open)
                {
                    _dbConn.Close();
                }
                _dbConn.Dispose();
            }
        }
    }
}
