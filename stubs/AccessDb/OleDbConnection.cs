// Stands in for the Access database engine (ACE OLE DB, Windows only): the System.Data.OleDb
// connection the code opens, handing on to Mono.Data.Sqlite. The file named by "Data Source"
// ("X\data\Y.accdb") is opened as an SQLite database at X/data/Y.accdb; it must already exist.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : DbConnection
    {
        private string _connectionString = "";
        private SqliteConnection _inner;

        public OleDbConnection() { }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner { get { return _inner; } }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value ?? ""; }
        }

        public override string Database { get { return ""; } }

        public override string DataSource
        {
            get
            {
                DbConnectionStringBuilder b = new DbConnectionStringBuilder();
                b.ConnectionString = _connectionString;
                object ds;
                return b.TryGetValue("Data Source", out ds) ? ds.ToString().Replace('\\', '/') : "";
            }
        }

        /// <summary>
        /// A fixed text is returned even while the connection is closed; the real OleDbConnection
        /// throws InvalidOperationException when closed.
        /// </summary>
        public override string ServerVersion { get { return "ACE 12 (SQLite " + SqliteConnection.SQLiteVersion + ")"; } }

        public override ConnectionState State
        {
            get { return _inner == null ? ConnectionState.Closed : _inner.State; }
        }

        public override void Open()
        {
            // Only Data Source is read and Provider and other keys are ignored; a second Open
            // replaces the SQLite connection without closing it, where the real class throws
            // InvalidOperationException.
            _inner = new SqliteConnection("Data Source=" + DataSource + ";Version=3;FailIfMissing=True");
            _inner.Open();
        }

        public override void Close()
        {
            if (_inner != null)
            {
                _inner.Dispose();
                _inner = null;
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new OleDbTransaction BeginTransaction()
        {
            return (OleDbTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("BeginTransaction needs an open connection.");
            // The isolation level asked for is ignored here; the real class passes it on to the
            // provider.
            return new OleDbTransaction(this, _inner.BeginTransaction());
        }

        public new OleDbCommand CreateCommand()
        {
            return new OleDbCommand("", this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        /// <summary>
        /// Only OleDbSchemaGuid.Tables: one row per table (TABLE) and view (VIEW), filtered by
        /// restrictions[2] (name) as the engine does.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Tables)
                throw new NotSupportedException("Only OleDbSchemaGuid.Tables is available.");
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("GetOleDbSchemaTable needs an open connection.");

            // Restrictions 0, 1 and 3 (catalog, schema, type) are ignored here, and only four of
            // the real rowset's columns are returned.
            string name = restrictions != null && restrictions.Length > 2 ? restrictions[2] as string : null;

            DataTable result = new DataTable("Tables");
            result.Columns.Add("TABLE_CATALOG", typeof(string));
            result.Columns.Add("TABLE_SCHEMA", typeof(string));
            result.Columns.Add("TABLE_NAME", typeof(string));
            result.Columns.Add("TABLE_TYPE", typeof(string));

            using (SqliteCommand cmd = new SqliteCommand(
                "SELECT name, upper(type) FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY name", _inner))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    string tName = r.GetString(0);
                    string tType = r.GetString(1);
                    if (name != null && !string.Equals(name, tName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    result.Rows.Add(DBNull.Value, DBNull.Value, tName, tType);
                }
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
