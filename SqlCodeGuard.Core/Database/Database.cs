using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SqlCodeGuard.Addin;

namespace SqlCodeGuard.Core.Database
{
    /// <summary>
    /// A database on a server: its connection details and the objects read from its catalogue,
    /// keyed by their lower-case three-part name.
    /// </summary>
    public class Database
    {
        public delegate void LoadCompleteDelegate();
        public delegate void ReadObjectDelegate(Database database, DatabaseObject databaseObject, int total, int current);

        /// <summary>
        /// Called after LoadObjects has read every object.
        /// </summary>
        public LoadCompleteDelegate OnLoadComplete;

        /// <summary>
        /// Called for each object read, with the number of objects and the zero-based position.
        /// </summary>
        public ReadObjectDelegate OnReadObject;

        public readonly ConnectionInfo Connection = new ConnectionInfo();
        public readonly IDictionary<string, DatabaseObject> Objects = new Dictionary<string, DatabaseObject>();

        /// <summary>
        /// The tab size objects are parsed with; the analyser sets it.
        /// </summary>
        public int TabSize = 4;

        private const string CatalogueQuery =
            "SELECT s.name AS schema_name, o.name AS object_name, o.type, m.definition FROM sys.objects AS o " +
            "INNER JOIN sys.schemas AS s ON s.schema_id = o.schema_id " +
            "LEFT OUTER JOIN sys.sql_modules AS m ON m.object_id = o.object_id " +
            "WHERE o.is_ms_shipped = 0 ORDER BY s.name, o.name";

        public string ServerName { set { Connection.ServerName = value; } }
        public string UserName { set { Connection.UserName = value; } }
        public string UserPassword { set { Connection.UserPassword = value; } }
        public bool UseTrustedConnection { set { Connection.UseTrusted = value; } }

        public string Name
        {
            get { return Connection.DatabaseName ?? string.Empty; }
        }

        public string ConnectionString
        {
            get
            {
                var builder = new SqlConnectionStringBuilder
                {
                    DataSource = Connection.ServerName ?? string.Empty,
                    InitialCatalog = Name,
                    IntegratedSecurity = Connection.UseTrusted,
                    ApplicationName = Constants.SQLCODEGUARD_MESSAGEBOX_TITLE
                };
                if (!Connection.UseTrusted)
                {
                    builder.UserID = Connection.UserName ?? string.Empty;
                    builder.Password = Connection.UserPassword ?? string.Empty;
                }
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// Chooses the database and opens a connection to it once; throws when it can't be opened.
        /// With no name the login's default database is chosen, and its name is read back.
        /// </summary>
        public void ConnectToServer(string database)
        {
            Connection.DatabaseName = database;
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                if (string.IsNullOrEmpty(database))
                    Connection.DatabaseName = connection.Database;
            }
        }

        /// <summary>
        /// Reads the database's objects from its catalogue.
        /// </summary>
        public void LoadObjects()
        {
            var rows = new List<string[]>();
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(CatalogueQuery, connection))
            {
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        string type = SqlTypes.FromCatalogue(reader.GetString(2));
                        if (type != null)
                            rows.Add(new[] { reader.GetString(0), reader.GetString(1), type, reader.IsDBNull(3) ? string.Empty : reader.GetString(3) });
                    }
            }

            for (int i = 0; i < rows.Count; i++)
            {
                var obj = new DatabaseObject(new TSqlObjectName(Connection.ServerName, Name, rows[i][0], rows[i][1]), rows[i][2], rows[i][3], this, false);
                Objects[obj.Name.ThreePartName.ToLowerInvariant()] = obj;
                if (OnReadObject != null)
                    OnReadObject(this, obj, rows.Count, i);
            }
            if (OnLoadComplete != null)
                OnLoadComplete();
        }

        public void Clear()
        {
            Objects.Clear();
        }

        /// <summary>
        /// The object of this database that a name means where context uses it (an unqualified name
        /// is looked up in the context's schema, then in dbo); else a fake object standing for it
        /// outside the database.
        /// </summary>
        public DatabaseObject ResolveObject(TSqlObjectName name, DatabaseObject context, string type)
        {
            string database = name.DatabaseName.Length == 0 ? Name : name.DatabaseName;
            if (database.Equals(Name, StringComparison.OrdinalIgnoreCase))
            {
                var schemas = name.SchemaName.Length > 0
                    ? new[] { name.SchemaName }
                    : new[] { context == null ? "dbo" : context.Name.SchemaName, "dbo" };
                foreach (string schema in schemas)
                {
                    DatabaseObject found;
                    if (Objects.TryGetValue((Name + "." + schema + "." + name.ObjectName).ToLowerInvariant(), out found))
                        return found;
                }
            }
            return new DatabaseObject(new TSqlObjectName(name.ServerName, database, name.SchemaName.Length == 0 ? "dbo" : name.SchemaName, name.ObjectName), type, string.Empty, this, true);
        }
    }
}
