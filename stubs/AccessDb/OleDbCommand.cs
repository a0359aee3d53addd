// Stands in for the Access database engine (ACE OLE DB, Windows only): the System.Data.OleDb
// command, handing on to Mono.Data.Sqlite. It turns the Access SQL the code holds into SQLite's:
//   SELECT TOP n ...   ->  SELECT ... LIMIT n
//   @@IDENTITY         ->  last_insert_rowid()
//   @name placeholders ->  bound by position, as OLE DB binds them: the first distinct name takes
//                          the first parameter, the next the second, whatever the parameters are
//                          called; a name used again takes the same value.
// [bracketed] names and true/false are SQLite's own. Integers come back as Int32 (OleDbDataReader).
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : DbCommand
    {
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);

        private readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();
        private OleDbConnection _connection;
        private OleDbTransaction _transaction;

        public OleDbCommand() { }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            _connection = connection;
        }

        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction)
        {
            CommandText = cmdText;
            _connection = connection;
            _transaction = transaction;
        }

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new OleDbConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (OleDbConnection)value; }
        }

        public new OleDbTransaction Transaction
        {
            get { return _transaction; }
            set { _transaction = value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (OleDbTransaction)value; }
        }

        public new OleDbParameterCollection Parameters { get { return _parameters; } }

        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }

        protected override DbParameter CreateDbParameter()
        {
            return new OleDbParameter();
        }

        /// <summary>
        /// Cancel does nothing in this stub, whereas OleDbCommand asks the provider to stop the
        /// running command.
        /// </summary>
        public override void Cancel() { }

        /// <summary>
        /// Prepare does nothing in this stub, whereas OleDbCommand has the provider prepare the
        /// command before it runs.
        /// </summary>
        public override void Prepare() { }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Build())
                return cmd.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (SqliteCommand cmd = Build())
                return OleDbDataReader.ToAccess(cmd.ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteCommand cmd = Build();
            return new OleDbDataReader(cmd, cmd.ExecuteReader(behavior));
        }

        private SqliteCommand Build()
        {
            if (_connection == null || _connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command needs an open connection.");

            List<string> names = new List<string>();
            string sql = Translate(CommandText, names);
            // When too few parameters are given, this stub throws InvalidOperationException,
            // whereas OleDbCommand on Access raises an OleDbException with this message.
            if (names.Count > _parameters.Count)
                throw new InvalidOperationException("No value given for one or more required parameters.");

            SqliteCommand cmd = new SqliteCommand(sql, _connection.Inner);
            if (_transaction != null)
                cmd.Transaction = _transaction.Inner;
            cmd.CommandTimeout = CommandTimeout;
            for (int i = 0; i < names.Count; i++)
            {
                object value = _parameters[i].Value;
                if (value == null)
                    value = DBNull.Value;
                else if (value is Enum)
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                cmd.Parameters.Add(new SqliteParameter("@p" + i, value));
            }
            return cmd;
        }

        /// <summary>
        /// Access SQL to SQLite SQL. Text in quotes and [brackets] is copied as it is. Each distinct
        /// @name becomes @p0, @p1, ... in order of first appearance; names lists them.
        /// </summary>
        internal static string Translate(string accessSql, List<string> names)
        {
            StringBuilder sb = new StringBuilder();
            string s = accessSql ?? "";
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    int end = s.IndexOf(close, i + 1);
                    while (end >= 0 && c != '[' && end + 1 < s.Length && s[end + 1] == close)
                        end = s.IndexOf(close, end + 2);
                    if (end < 0)
                        end = s.Length - 1;
                    sb.Append(s, i, end - i + 1);
                    i = end + 1;
                }
                else if (c == '@' && string.Compare(s, i, "@@IDENTITY", 0, 10, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sb.Append("last_insert_rowid()");
                    i += 10;
                }
                else if (c == '@' && i + 1 < s.Length && (char.IsLetter(s[i + 1]) || s[i + 1] == '_'))
                {
                    int end = i + 1;
                    while (end < s.Length && (char.IsLetterOrDigit(s[end]) || s[end] == '_'))
                        end++;
                    string name = s.Substring(i, end - i);
                    int n = names.FindIndex(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
                    if (n < 0)
                    {
                        names.Add(name);
                        n = names.Count - 1;
                    }
                    sb.Append("@p").Append(n);
                    i = end;
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }

            string sql = sb.ToString();
            Match top = Top.Match(sql);
            if (top.Success)
                sql = "SELECT " + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            return sql;
        }
    }
}
