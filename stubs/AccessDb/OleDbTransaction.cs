// Stands in for the Access database engine (ACE OLE DB, Windows only): the System.Data.OleDb
// transaction, handing on to a Mono.Data.Sqlite transaction.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbTransaction : DbTransaction
    {
        private readonly OleDbConnection _connection;
        private readonly SqliteTransaction _inner;

        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            _inner = inner;
        }

        internal SqliteTransaction Inner { get { return _inner; } }

        /// <summary>
        /// Still returns the connection after Commit or Rollback; the real transaction then returns
        /// null.
        /// </summary>
        public new OleDbConnection Connection { get { return _connection; } }

        protected override DbConnection DbConnection { get { return _connection; } }

        public override IsolationLevel IsolationLevel { get { return _inner.IsolationLevel; } }

        public override void Commit()
        {
            _inner.Commit();
        }

        public override void Rollback()
        {
            _inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
