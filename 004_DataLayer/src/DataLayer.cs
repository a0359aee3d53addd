/*
 * Builds and runs ADO.NET commands for whichever provider and connection string are stored in
 * shared static fields. GlobalVariables holds those two values, and GenericDataAccess reads them
 * each time it creates a connection or adapter, so they must be set before any command is built.
 * The plain execute methods open the command's connection, run the command and close the
 * connection in a finally block. The Trans variants expect the caller to have opened the
 * connection and attached a transaction already. CommandSql wraps one command and chooses between
 * the two paths by whether it holds a transaction.
 */
using System;
using System.Data;
using System.Data.Common;


namespace DataLayer
{
/// <summary>
/// These fields are static, so one value is shared by the whole process, and a change affects every
/// connection created afterwards.
/// </summary>
public static class GlobalVariables
{
// variáveis globais que poderão ser chamadas através de DataLayer.GlobalVariables.providerName
    public static string providerName;
    public static string connectionString;
    /// <summary>
    /// Neither value is checked here, so a bad provider name only surfaces when GetFactory is next
    /// called.
    /// </summary>
    public static void SetConnection(string pvName, string cString)
    {
        providerName = pvName;
        connectionString = cString;
    }
}


public static class GenericDataAccess
    {
        /// <summary>
        /// The factory is looked up from the current provider name on each call, and the connection
        /// is returned unopened.
        /// </summary>
        public static DbConnection CreateConnection() {
            string _providerName = GlobalVariables.providerName;
            string _connectionString = GlobalVariables.connectionString;
            DbProviderFactory _factory = DbProviderFactories.GetFactory(_providerName);
            DbConnection conn = _factory.CreateConnection();
            conn.ConnectionString = _connectionString;
            return conn;
        }   // CreateConnection Completed
        /// <summary>
        /// The command gets a new connection of its own, reachable only through its Connection
        /// property, and defaults to StoredProcedure; every CommandSql constructor overrides this
        /// type.
        /// </summary>
        public static DbCommand CreateCommand() {
            DbCommand lix_command = CreateConnection().CreateCommand();
            lix_command.CommandType = CommandType.StoredProcedure;
            return lix_command;
        }
        public static DbCommand CreateCommand(DbConnection conn) {
            DbCommand lix_command = conn.CreateCommand();
            lix_command.CommandType = CommandType.StoredProcedure;
            return lix_command;
        }
        /// <summary>
        /// The caller's transaction is attached so the command runs inside it; conn should be the
        /// connection that began trans.
        /// </summary>
        public static DbCommand CreateCommand(DbConnection conn, DbTransaction trans)
           {
            DbCommand lix_command=conn.CreateCommand();
            lix_command.Transaction=trans;
            lix_command.CommandType=CommandType.StoredProcedure;
            return lix_command;
           }
        /// <summary>
        /// The adapter is returned with no commands assigned, so the caller must set them.
        /// </summary>
        public static DbDataAdapter CreateAdapter() {
            string _providerName = GlobalVariables.providerName;
            DbProviderFactory _factory = DbProviderFactories.GetFactory(_providerName);
            return _factory.CreateDataAdapter();
        }
        /// <summary>
        /// BeginTransaction is called directly on conn, so conn must already be open.
        /// </summary>
        public static DbTransaction CreateTransaction(DbConnection conn) {
            return conn.BeginTransaction();
        }
        /// <summary>
        /// The command's own connection is opened and closed around the read, so it must be closed
        /// on entry; the finally block closes it even when ExecuteReader or Load throws.
        /// </summary>
        public static DataTable ExecuteSelectCommand(DbCommand cmd)
        {
            DataTable lix_datatable;
            try
            {
                cmd.Connection.Open();

                DbDataReader dr = cmd.ExecuteReader();
                lix_datatable = new DataTable();
                lix_datatable.Load(dr);
                dr.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cmd.Connection.Close();
            }
            return lix_datatable;
        }   // SelectCommand Completed
        /// <summary>
        /// As with ADO.NET ExecuteScalar, the first column of the first row is returned, or null
        /// when there are no rows.
        /// </summary>
        public static object ExecuteScalar(DbCommand cmd)
        {
            object valor = null;
            try
            {
                cmd.Connection.Open();
                valor = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cmd.Connection.Close();
            }
            return valor;
        }   // ExecuteScalar Completed
        public static void ExecuteNonQuery(DbCommand cmd)
        {
            try
            {
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                cmd.Connection.Close();
            }
        }   // ExecuteNonQuery Completed
        /// <summary>
        /// Unlike ExecuteSelectCommand, the connection is neither opened nor closed here, so
        /// several commands can share one open transaction; the caller handles opening, commit or
        /// rollback, and closing.
        /// </summary>
        public static DataTable ExecuteSelectCommandTrans(DbCommand cmd)
           {
            DataTable lix_datatable;
            DbDataReader dr=cmd.ExecuteReader();
            lix_datatable=new DataTable();
            lix_datatable.Load(dr);
            dr.Close();
            return lix_datatable;
        }
        public static object ExecuteScalarTrans(DbCommand cmd)
            {
            return cmd.ExecuteScalar();
        }
        public static void ExecuteNonQueryTrans(DbCommand cmd)
            {
            cmd.ExecuteNonQuery();            
        }
    }   // Class completed
    
    /// <summary>
    /// A null _dbtrans selects the GenericDataAccess methods that open and close the connection,
    /// and a non-null one selects the Trans methods.
    /// </summary>
    public class CommandSql
       {
        private string _ssql;
        private DbCommand _dbc;
        private DbTransaction _dbtrans;
        private DbConnection _dbconn;

        public DbCommand dbc{get{return _dbc;}}
        public CommandSql(string ssql)
            {
            _ssql=ssql;
            _dbc=GenericDataAccess.CreateCommand();
            _dbc.CommandText=ssql;
            _dbc.CommandType=CommandType.Text;
            _dbtrans=null;
            _dbconn=null;                
            }
        public CommandSql(string ssql,CommandType cType)
            {
            _ssql=ssql;
            _dbc=GenericDataAccess.CreateCommand();
            _dbc.CommandText=ssql;
            _dbc.CommandType=cType;
            _dbtrans=null;
            _dbconn=null;                
            }
        /// <summary>
        /// The global provider and connection string are rewritten before the command is built, so
        /// every later CommandSql and GenericDataAccess call in the process targets them too.
        /// </summary>
        public CommandSql(string ssql,string pvname,string cString)
            {   _ssql=ssql;
            GlobalVariables.SetConnection(pvname,cString);
            _dbc=GenericDataAccess.CreateCommand();
            _dbc.CommandText=ssql;
            _dbc.CommandType=CommandType.Text;
            _dbtrans=null;
            _dbconn=null;                
            }
        /// <summary>
        /// If dbtrans is null, execution takes the non-transactional path, which opens and then
        /// closes dbconn itself.
        /// </summary>
        public CommandSql(string ssql, DbConnection dbconn,DbTransaction dbtrans)
            {
            _dbconn=dbconn;
            _dbtrans=dbtrans;
            _dbc=GenericDataAccess.CreateCommand(dbconn,dbtrans);
            _dbc.CommandText=ssql;
            _dbc.CommandType=CommandType.Text;      
            }
        public void AddParameter(DbParameter param)
            {
            _dbc.Parameters.Add(param);
            }
        public DbParameter GetParameter(string nomepar)
            {
            return _dbc.Parameters[nomepar];
            }
        /// <summary>
        /// A null vl becomes DBNull.Value so the provider sends SQL NULL; for DbType.String, Size
        /// is the string length, for example "abc" gives 3, and a non-string vl makes the cast
        /// throw.
        /// </summary>
        public void AddParameter(string nomepar,DbType dbTp, object vl)
            {
                DbParameter param = _dbc.CreateParameter();
                if (vl == null) { 
                    param.DbType = dbTp;
                    param.ParameterName = nomepar;
                    param.Value = System.DBNull.Value;
                    }
                else
                { 
                    param.DbType=dbTp;
                    param.ParameterName=nomepar;
                    param.Value=vl;
                    // caso seja uma string é preciso informar o tamanho
                    if (dbTp == DbType.String)
                    {
                        param.Size = ((string)vl).Length;
                    }
                }
                _dbc.Parameters.Add(param);
            }
        /// <summary>
        /// No value is set; during a data adapter update the parameter takes its value from
        /// srcColumn of each row.
        /// </summary>
        public void AddParameterColumn(string nomepar, DbType dbTp, string srcColumn)
            {
                DbParameter param = _dbc.CreateParameter();
                param.DbType=dbTp;
                param.ParameterName=nomepar;
                param.SourceColumn=srcColumn;
                _dbc.Parameters.Add(param);
            }
        /// <summary>
        /// For example, a CommandSql built with a transaction calls ExecuteNonQueryTrans and leaves
        /// the shared connection open for the next command.
        /// </summary>
        public void ExecuteNonQuery()
            {
            if (_dbtrans==null)
            GenericDataAccess.ExecuteNonQuery(_dbc);
            else
            GenericDataAccess.ExecuteNonQueryTrans(_dbc);
            }
        public object ExecuteScalar()
            {
            if (_dbtrans==null)
            return GenericDataAccess.ExecuteScalar(_dbc);
            else
            return GenericDataAccess.ExecuteScalarTrans(_dbc);
            }
        public DataTable ExecuteSelect()
            {
            if (_dbtrans==null)
            return GenericDataAccess.ExecuteSelectCommand(_dbc);
            else
            return GenericDataAccess.ExecuteSelectCommandTrans(_dbc);

            }
        /// <summary>
        /// The parameter is created but not added; pass it to AddParameter(DbParameter) once it is
        /// filled in.
        /// </summary>
        public DbParameter CreateParameter()
            {
            return _dbc.CreateParameter();
            }
        
       }
}
