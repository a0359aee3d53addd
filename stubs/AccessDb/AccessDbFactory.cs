// Stands in for the Access database engine (ACE OLE DB, Windows only): the provider factory
// DataLayer finds through DbProviderFactories under the invariant name "PelvaVia.AccessDb"
// (registered in the programs' app.config). Its objects hand on to Mono.Data.Sqlite.
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class AccessDbFactory : DbProviderFactory
    {
        public static readonly AccessDbFactory Instance = new AccessDbFactory();

        private AccessDbFactory() { }

        public override DbConnection CreateConnection() { return new OleDbConnection(); }
        public override DbCommand CreateCommand() { return new OleDbCommand(); }
        public override DbParameter CreateParameter() { return new OleDbParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new OleDbDataAdapter(); }
    }
}
