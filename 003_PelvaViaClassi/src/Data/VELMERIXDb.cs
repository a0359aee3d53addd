/*
 * Wraps one OleDbConnection to an Access database through the ACE provider and offers two ways to
 * use it. The query and execute methods that take SQL text open the connection themselves and
 * close it in finally, so each call stands alone. The transaction path works differently.
 * BeginTrans opens the connection and keeps it open for ExecuteSqlTrans until CommitTrans or
 * RollbackTrans closes it. Several helpers leave the connection's state to the caller, who must
 * already have opened it with Open or BeginTrans: GetDataSetNoOpen, ExecuteCommandTrans,
 * ExecuteCommand_getID, GetLastID and the CreateTransaction methods.
 */
namespace PelvaVia.Classi.Data
{
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System;


    public class VELMERIXDb
    {
        #region Private

        /// <summary>
        /// Only the parameterless constructor sets this field.
        /// </summary>
        private string nomefile;
        private OleDbConnection _dbConn;
        private OleDbTransaction _dbTrans;

        #endregion

        public System.Data.OleDb.OleDbConnection connessione
        {
            get { return _dbConn; }
        }

        public VELMERIXDb()
        {
            // By default, the database file is data\VELMERIX.accdb under the program folder.
            nomefile = Globale.PercorsoVELMERIX + "\\data\\VELMERIX.accdb";
            _dbConn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0; Data Source=" + nomefile);
        }
        public VELMERIXDb(string nomeDb)
        {
            _dbConn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0; Data Source=" + nomeDb);
        }

        /// <summary>
        /// Does the same cleanup as Dispose: it closes an open connection, then disposes it.
        /// </summary>
        ~VELMERIXDb()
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

        /// <summary>
        /// When using the same connessione for multiple queries, it's
        /// best to wrap the queries within a transaction
        /// </summary>
        public void BeginTrans()
        {
            // The connection stays open from here on. Calling the open-per-call methods before the
            // commit or rollback would call Open on an already open OleDbConnection, which throws.
            _dbConn.Open();
            _dbTrans = _dbConn.BeginTransaction();
        }

        public void CommitTrans()
        {
            if (_dbTrans == null)
            {
                throw new Exception("Commit without Transaction");
            }
            _dbTrans.Commit();
            _dbConn.Close();
            _dbTrans.Dispose();
        }

        public void RollbackTrans()
        {
            if (_dbTrans == null)
            {
                throw new Exception("Rollback without Transaction");
            }
            _dbTrans.Rollback();
            _dbConn.Close();
            _dbTrans.Dispose();
        }

        public bool CheckTable(string tbName)
        {
            try
            {
                _dbConn.Open();
                // The restriction array filters by catalog, schema, table name and table type.
                // Nulls match anything, so any object type with this name counts.
                DataTable test = _dbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, tbName, null });
                if ((test != null) && (test.Rows.Count > 0))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on every path, including the early return of true, so the connection is
                // always closed before the result reaches the caller.
                _dbConn.Close();
            }
            return false;
        }

        public void Open()
        {
            _dbConn.Open();
        }
        public void Close()
        {
            _dbConn.Close();
        }

        /// <summary>
        /// Neither opens nor closes the connection. It must already be open, and trans must be null
        /// or a transaction on that connection.
        /// </summary>
        public DataSet GetDataSetNoOpen(string ssql, OleDbTransaction trans)
        {
            DataSet ds = new DataSet("result");
            try
            {
                OleDbCommand cmd = new OleDbCommand(ssql, _dbConn, trans);
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                da.Fill(ds);
                da.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ds;
        }

        /// <summary>
        /// Opens and closes the connection on every call, so it cannot run while BeginTrans holds
        /// the connection open.
        /// </summary>
        public DataSet GetDataSet(string ssql)
        {
            DataSet ds = new DataSet("result");
            try
            {
                _dbConn.Open();
                OleDbCommand cmd = new OleDbCommand(ssql, _dbConn);
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                da.Fill(ds);
                da.Dispose();
                cmd.Dispose();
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
            return ds;
        }

        public DataTable GetDataTable(string ssql)
        {
            DataTable dt = new DataTable("result");
            try
            {
                _dbConn.Open();
                OleDbCommand cmd = new OleDbCommand(ssql, _dbConn);
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                da.Fill(dt);
                da.Dispose();
                cmd.Dispose();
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
        /// dbc is not disposed here, so the caller keeps ownership of it. Its connection should be
        /// this instance's, the one opened below.
        /// </summary>
        public DataTable GetDataTable(OleDbCommand dbc)
        {
            DataTable dt = new DataTable("result");
            try
            {
                _dbConn.Open();
                OleDbDataAdapter da = new OleDbDataAdapter(dbc);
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
        /// Failures are logged with code 998 and not thrown, so the caller only sees -1.
        /// ExecuteNonQuery also returns -1 for statements other than inserts, updates and deletes,
        /// so -1 alone does not prove an error.
        /// </summary>
        public int ExecuteSql(string ssql)
        {
            int result = -1;
            try
            {
                _dbConn.Open();
                OleDbCommand cmd = new OleDbCommand(ssql, _dbConn);
                result = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 998, ex.GetType().ToString());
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

        /// <summary>
        /// Expects BeginTrans to have run first. Errors are logged with code 997 and give -1, and
        /// the transaction is left for the caller to commit or roll back.
        /// </summary>
        public int ExecuteSqlTrans(string ssql)
        {
            int result = -1;
            try
            {
                OleDbCommand cmd = new OleDbCommand(ssql, _dbConn, _dbTrans);
                result = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 997, ex.GetType().ToString());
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
        public DbCommand CreateCommand() 
        {
            // Commands come bound to this instance's connection, so ExecuteCommand opens and
            // closes that same connection.
            DbCommand cmd = _dbConn.CreateCommand();
            cmd.CommandType  = CommandType.Text;
            return cmd;
        }
        public DbCommand CreateCommand(DbTransaction trans)
        {
            DbCommand cmd = _dbConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.Transaction = trans;
            return cmd;
        }
        public void ExecuteCommand(DbCommand cmd)
        {
            // Opens whatever connection the command carries and closes it again even when
            // execution throws.
            cmd.Connection.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Connection.Close();
            }
        }
        public void ExecuteCommandTrans(DbCommand cmd)
        {
            // Expects an open connection, and cmd.Transaction set whenever a transaction is
            // active.
            cmd.ExecuteNonQuery();
        }
        public Int32 ExecuteCommand_getID(DbCommand cmd)
        {
            // The insert and the identity query must run on the same connection, which must stay
            // open between them, or the generated value is not available.
            cmd.ExecuteNonQuery();
            return GetLastID(cmd.Transaction);
        }
        /// <summary>
        /// ritorna l'ultimo ID autonumber DOPO ADD NEW
        /// </summary>
        /// <returns></returns>
        public Int32 GetLastID(DbTransaction trans)
        {
            // @@IDENTITY gives the last autonumber value made on this connection. After an insert
            // that created ID 42, the result text "42" parses to 42. A result that does not parse
            // as Int32 gives -1.
            string query = "SELECT @@IDENTITY";
            Int32 lastId;
            DbCommand cmd = _dbConn.CreateCommand();
            cmd.CommandText = query;
            cmd.CommandType = CommandType.Text;
            cmd.Transaction = trans;
            if (Int32.TryParse(cmd.ExecuteScalar().ToString(), out lastId))
            {
                return lastId;
            }
            return -1;
        }
        /// <summary>
        /// Needs an open connection. The transaction is returned to the caller and not stored in
        /// _dbTrans, so CommitTrans and RollbackTrans do not act on it.
        /// </summary>
        public OleDbTransaction CreateTransactionOleDb()
        {
            return _dbConn.BeginTransaction();
        }
        public DbTransaction CreateTransaction()
        {
            return _dbConn.BeginTransaction();
        }
    }
}
