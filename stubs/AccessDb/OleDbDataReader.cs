// Stands in for the Access database engine (ACE OLE DB, Windows only): the System.Data.OleDb
// data reader, handing on to a Mono.Data.Sqlite reader. Access has no 64-bit integer, so the
// Int64 values SQLite gives (INTEGER columns, COUNT(*), @@IDENTITY) come back as Int32.
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : DbDataReader
    {
        private readonly SqliteCommand _command;
        private readonly SqliteDataReader _inner;

        internal OleDbDataReader(SqliteCommand command, SqliteDataReader inner)
        {
            _command = command;
            _inner = inner;
        }

        internal static object ToAccess(object value)
        {
            // A long outside the Int32 range throws OverflowException here.
            return value is long ? (object)Convert.ToInt32((long)value) : value;
        }

        private static Type ToAccess(Type type)
        {
            return type == typeof(long) ? typeof(int) : type;
        }

        public override DataTable GetSchemaTable()
        {
            DataTable schema = _inner.GetSchemaTable();
            if (schema == null)
                return null;
            foreach (DataRow row in schema.Rows)
            {
                if (row["DataType"] is Type)
                    row["DataType"] = ToAccess((Type)row["DataType"]);
            }
            return schema;
        }

        public override Type GetFieldType(int ordinal) { return ToAccess(_inner.GetFieldType(ordinal)); }
        public override object GetValue(int ordinal) { return ToAccess(_inner.GetValue(ordinal)); }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
                values[i] = GetValue(i);
            return n;
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        /// <summary>
        /// Converts any convertible value, such as a string or a double; the real reader does no
        /// conversion and throws InvalidCastException for a column that is not Int32.
        /// </summary>
        public override int GetInt32(int ordinal) { return Convert.ToInt32(_inner.GetValue(ordinal)); }
        /// <summary>
        /// Reads the Int64 that SQLite holds even though GetFieldType reports Int32; the real
        /// reader throws InvalidCastException on an Int32 column.
        /// </summary>
        public override long GetInt64(int ordinal) { return _inner.GetInt64(ordinal); }

        public override int Depth { get { return _inner.Depth; } }
        public override int FieldCount { get { return _inner.FieldCount; } }
        public override bool HasRows { get { return _inner.HasRows; } }
        public override bool IsClosed { get { return _inner.IsClosed; } }
        public override int RecordsAffected { get { return _inner.RecordsAffected; } }
        public override bool GetBoolean(int ordinal) { return _inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return _inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return _inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return _inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return _inner.GetDouble(ordinal); }
        public override float GetFloat(int ordinal) { return _inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return _inner.GetInt16(ordinal); }
        public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
        public override string GetString(int ordinal) { return _inner.GetString(ordinal); }
        public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
        public override bool NextResult() { return _inner.NextResult(); }
        public override bool Read() { return _inner.Read(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override void Close()
        {
            _inner.Close();
            _command.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
