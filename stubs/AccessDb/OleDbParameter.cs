// Stands in for the Access database engine (ACE OLE DB, Windows only): the System.Data.OleDb
// parameter and its collection. OleDbCommand hands the values on to Mono.Data.Sqlite by position,
// as OLE DB does: the names are not used for binding.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbParameter : DbParameter
    {
        public OleDbParameter() { }

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        /// <summary>
        /// Stays Object whatever Value is set to; the real parameter infers its type from Value.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.Object;

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        private readonly List<OleDbParameter> _list = new List<OleDbParameter>();

        /// <summary>
        /// Null and a parameter already in a collection are accepted; the real collection throws
        /// ArgumentNullException or ArgumentException.
        /// </summary>
        public OleDbParameter Add(OleDbParameter value)
        {
            _list.Add(value);
            return value;
        }

        public new OleDbParameter this[int index]
        {
            get { return _list[index]; }
            set { _list[index] = value; }
        }

        /// <summary>
        /// A parameter already in a collection is accepted here too, without the real collection's
        /// ArgumentException.
        /// </summary>
        public override int Add(object value)
        {
            _list.Add((OleDbParameter)value);
            return _list.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object v in values)
                Add(v);
        }

        public override void Clear() { _list.Clear(); }
        public override bool Contains(object value) { return _list.Contains(value as OleDbParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_list).CopyTo(array, index); }
        public override int Count { get { return _list.Count; } }
        public override IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
        public override int IndexOf(object value) { return _list.IndexOf(value as OleDbParameter); }

        public override int IndexOf(string parameterName)
        {
            return _list.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) { _list.Insert(index, (OleDbParameter)value); }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override void Remove(object value) { _list.Remove(value as OleDbParameter); }
        public override void RemoveAt(int index) { _list.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _list.RemoveAt(IndexOfOrThrow(parameterName)); }
        public override object SyncRoot { get { return ((ICollection)_list).SyncRoot; } }

        protected override DbParameter GetParameter(int index) { return _list[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _list[IndexOfOrThrow(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _list[index] = (OleDbParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _list[IndexOfOrThrow(parameterName)] = (OleDbParameter)value; }

        private int IndexOfOrThrow(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0)
                throw new IndexOutOfRangeException("No parameter named '" + parameterName + "'.");
            return i;
        }
    }
}
