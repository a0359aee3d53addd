// Stands in for the Access database engine (ACE OLE DB, Windows only): the schema name
// OleDbConnection.GetOleDbSchemaTable takes; the stand-in, handing on to Mono.Data.Sqlite,
// answers only Tables.
namespace System.Data.OleDb
{
    public sealed class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");

        private OleDbSchemaGuid() { }
    }
}
