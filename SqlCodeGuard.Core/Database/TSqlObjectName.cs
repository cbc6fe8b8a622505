/*
 * Holds an object name of up to four parts, with null parts stored as empty strings so the dotted
 * forms only need to check Length; ToString gives the three-part form, which never includes the
 * server.
 */
namespace SqlCodeGuard.Core.Database
{
    /// <summary>
    /// A name of up to four parts. Empty parts are left out of the two- and three-part forms.
    /// </summary>
    public class TSqlObjectName
    {
        public readonly string ServerName;
        public readonly string DatabaseName;
        public readonly string SchemaName;
        public readonly string ObjectName;

        public TSqlObjectName(string serverName, string databaseName, string schemaName, string objectName)
        {
            ServerName = serverName ?? string.Empty;
            DatabaseName = databaseName ?? string.Empty;
            SchemaName = schemaName ?? string.Empty;
            ObjectName = objectName ?? string.Empty;
        }

        public string TwoPartName
        {
            get { return SchemaName.Length == 0 ? ObjectName : SchemaName + "." + ObjectName; }
        }

        public string ThreePartName
        {
            // Example: database "db", schema "", object "t" gives "db.t", because the empty schema
            // is dropped by TwoPartName.
            get { return DatabaseName.Length == 0 ? TwoPartName : DatabaseName + "." + TwoPartName; }
        }

        public override string ToString()
        {
            return ThreePartName;
        }
    }
}
