using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace DataLayer
{
	/// <summary>
	/// base sql transaction management.
	/// </summary>
    public class TransactionSql
    {
        #region Instance variables
		/// <summary>
        /// Transaction object
        /// </summary>
        private  DbTransaction _dbtrans;

        /// <summary>
        /// Connection object.
        /// </summary>
        private  DbConnection _dbconn;
        #endregion
      
        #region Public methods
        /// <summary>
        /// Constructor
        /// </summary>
        public TransactionSql()
        {
            _dbconn = GenericDataAccess.CreateConnection();
            // The connection must be open before a transaction can be started on it.
            _dbconn.Open();
            _dbtrans = GenericDataAccess.CreateTransaction(_dbconn);
        }

        /// <summary>
        /// Commit the transaction
        /// </summary>
        public void CommitTransaction()
        {
            // Commit must come before the close, since closing a connection with a pending
            // transaction rolls it back.
            _dbtrans.Commit();
            if (_dbconn.State != ConnectionState.Closed)
                _dbconn.Close();
        }

        /// <summary>
        /// Rollback on the transaction
        /// </summary>
        public void RollbackTransaction()
        {
            _dbtrans.Rollback();
            if (_dbconn.State != ConnectionState.Closed)
                _dbconn.Close();
        }

        /// <summary>
        /// Create a sql command on the current transaction.
        /// </summary>
        /// <param name="ssql">sql string</param>
        /// <returns>CommandSql object</returns>
        public CommandSql CreateCommand(string ssql)
        {
           // The command carries this connection and transaction, so it runs inside the
           // transaction.
           return  new CommandSql(ssql, _dbconn, _dbtrans);
        }

        /// <summary>
        /// Execute a non-query SQL command.
        /// </summary>
        /// <param name="cmdSql">command variable</param>
        public void ExecuteNonQuery(CommandSql cmdSql)
        {
            // Reopens the connection if a commit or rollback has closed it.
            if (_dbconn.State != ConnectionState.Open)
                _dbconn.Open();
            cmdSql.ExecuteNonQuery();

        }

        /// <summary>
        /// Execute a scalar SQL query.
        /// </summary>
        /// <param name="cmdSql">command variable</param>
        public object ExecuteScalar(CommandSql cmdSql)
        {
            if (_dbconn.State != ConnectionState.Open)
                _dbconn.Open();
            return cmdSql.ExecuteScalar();

        }

        /// <summary>
        /// Execute a SQL selection.
        /// </summary>
        /// <param name="cmdSql">command variable</param>
        public DataTable ExecuteSelect(CommandSql cmdSql)
        {
            if (_dbconn.State != ConnectionState.Open)
                _dbconn.Open();
            return cmdSql.ExecuteSelect();
        }
        #endregion
      
        #region Destructor
        
        ~TransactionSql()
        {
            // Nothing to do: the connection and the transaction are finalized by themselves, maybe
            // before this object, so only an explicit Dispose closes them.
        }

        public void Dispose()
        {
            if(_dbconn!=null&&_dbconn.State!=ConnectionState.Closed)
                _dbconn.Close();
            if (_dbconn != null)
                _dbconn.Dispose();
            if (_dbtrans != null)
                _dbtrans.Dispose();
        }
       
        #endregion
    }
}
