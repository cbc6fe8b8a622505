// Stand-in for SSMS's Object Explorer reading a server (SqlWorkbench.Interfaces): the items of one connected
// server, laid out as SSMS lays them out (Databases, System Databases, and in each database Tables, Views,
// Synonyms and Programmability with Stored Procedures, Functions and Database Triggers), a database's objects
// read from the server's catalogue (sys.objects, sys.schemas) when its node is first expanded.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    /// <summary>The Object Explorer items of one server connection.</summary>
    internal sealed class ServerItems
    {
        /// <summary>The databases SSMS puts under System Databases.</summary>
        private static readonly string[] s_SystemDatabases = { "master", "model", "msdb", "tempdb" };

        private readonly IList<string> databases;

        /// <summary>The server's items; the databases are the ones the server holds.</summary>
        internal ServerItems(SqlConnectionInfoWithConnection connection, string version, IEnumerable<string> databases)
        {
            Connection = connection;
            this.databases = databases.ToList();
            // The server node here has only the Databases folder; SSMS also shows Security, Server
            // Objects, Replication and Management under it.
            Root = new NavigableItem(this, null,
                string.Format("{0} (SQL Server {1} - {2})", connection.ServerName, version, connection.UserName),
                connection.ServerName, "Server[@Name=" + Quote(connection.ServerName) + "]", "Server",
                server => new[] { new StaticNavigableItem(server, "Databases", "Databases", "Databases", DatabaseNodes) });
        }

        internal SqlConnectionInfoWithConnection Connection { get; private set; }

        internal NavigableItem Root { get; private set; }

        /// <summary>A URN name in quotes, a quote inside doubled.</summary>
        internal static string Quote(string name)
        {
            return "'" + name.Replace("'", "''") + "'";
        }

        private IEnumerable<NavigableItem> DatabaseNodes(NavigableItem folder)
        {
            yield return new StaticNavigableItem(folder, "System Databases", "SystemDatabases", "SystemDatabases8090",
                system => databases.Where(IsSystem).Select(d => (NavigableItem)Database(system, d)));
            foreach (string database in databases.Where(d => !IsSystem(d)))
            {
                yield return Database(folder, database);
            }
        }

        private static bool IsSystem(string database)
        {
            return s_SystemDatabases.Contains(database, StringComparer.OrdinalIgnoreCase);
        }

        private DatabaseNavigableItem Database(NavigableItem parent, string name)
        {
            return new DatabaseNavigableItem(parent, name, database => Folders(database, ReadObjects(name)));
        }

        private static IEnumerable<NavigableItem> Folders(NavigableItem database, List<CatalogueObject> objects)
        {
            // System Tables, System Views and System Stored Procedures always stay empty in this
            // stub, as does Database Triggers below. SSMS lists the shipped objects, such as the
            // sys catalogue views, and the database's DDL triggers in them.
            yield return Folder(database, "Tables", "UserTables", tables => new NavigableItem[]
                {
                    Folder(tables, "System Tables", "SystemTables", null)
                }.Concat(Objects(tables, objects, "U ")));
            yield return Folder(database, "Views", "Views", views => new NavigableItem[]
                {
                    Folder(views, "System Views", "SystemViews", null)
                }.Concat(Objects(views, objects, "V ")));
            yield return Folder(database, "Synonyms", "Synonyms", synonyms => Objects(synonyms, objects, "SN"));
            // SSMS's Programmability also holds folders such as Types and Assemblies, which this
            // stub leaves out.
            yield return Folder(database, "Programmability", "UserProgrammability", programmability => new[]
                {
                    Folder(programmability, "Stored Procedures", "StoredProcedures", procedures => new NavigableItem[]
                        {
                            Folder(procedures, "System Stored Procedures", "SystemStoredProcedures", null)
                        }.Concat(Objects(procedures, objects, "P "))),
                    Folder(programmability, "Functions", "UsrDbFunctions", functions => new[]
                        {
                            Folder(functions, "Table-valued Functions", "Table-valuedFunctions", f => Objects(f, objects, "IF", "TF")),
                            Folder(functions, "Scalar-valued Functions", "Scalar-valuedFunctions", f => Objects(f, objects, "FN"))
                        }),
                    Folder(programmability, "Database Triggers", "DatabaseTriggers", null)
                });
        }

        private static StaticNavigableItem Folder(NavigableItem parent, string text, string name,
            Func<NavigableItem, IEnumerable<NavigableItem>> readChildren)
        {
            return new StaticNavigableItem(parent, text, name, name, readChildren ?? (folder => Enumerable.Empty<NavigableItem>()));
        }

        /// <summary>The objects of the given types and parent (0: none) as items named schema.name.</summary>
        private static IEnumerable<NavigableItem> Objects(NavigableItem folder, List<CatalogueObject> objects, params string[] types)
        {
            foreach (CatalogueObject o in objects.Where(o => types.Contains(o.Type) && o.ParentId == 0))
            {
                // A table here has only a Triggers folder; SSMS also gives it Columns, Keys,
                // Constraints, Indexes and Statistics.
                NavigableItem item = new NavigableItem(folder.Server, folder, o.Schema + "." + o.Name, o.Schema + "." + o.Name,
                    folder.Context.Context + "/" + UrnType(o.Type) + "[@Name=" + Quote(o.Name) + " and @Schema=" + Quote(o.Schema) + "]",
                    UrnType(o.Type), o.Type == "U " ? (Func<NavigableItem, IEnumerable<NavigableItem>>)(table => new[]
                        {
                            Folder(table, "Triggers", "Triggers", triggers => Triggers(triggers, objects, o.Id))
                        }) : null);
                Describe(item.Context, o);
                yield return item;
            }
        }

        private static IEnumerable<NavigableItem> Triggers(NavigableItem folder, List<CatalogueObject> objects, int tableId)
        {
            foreach (CatalogueObject o in objects.Where(o => o.Type == "TR" && o.ParentId == tableId))
            {
                NavigableItem item = new NavigableItem(folder.Server, folder, o.Name, o.Name,
                    folder.Context.Context + "/Trigger[@Name=" + Quote(o.Name) + "]", "Trigger", null);
                Describe(item.Context, o);
                yield return item;
            }
        }

        private static void Describe(NodeContext node, CatalogueObject o)
        {
            node["IsSystemObject"] = o.IsSystem;
            if (UrnType(o.Type) == "UserDefinedFunction")
            {
                // SSMS's function kinds: 1 table-valued, 2 scalar.
                node["FunctionType"] = o.Type == "FN" ? 2 : 1;
            }
        }

        private static string UrnType(string type)
        {
            switch (type)
            {
                case "U ": return "Table";
                case "V ": return "View";
                case "SN": return "Synonym";
                case "P ": return "StoredProcedure";
                case "TR": return "Trigger";
                default: return "UserDefinedFunction";
            }
        }

        /// <summary>The database's objects from its catalogue; none when the server does not serve the database.</summary>
        private List<CatalogueObject> ReadObjects(string database)
        {
            List<CatalogueObject> objects = new List<CatalogueObject>();
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = Connection.ServerName,
                InitialCatalog = database,
                UserID = Connection.UserName,
                Password = Connection.Password,
                IntegratedSecurity = Connection.UseIntegratedSecurity
            };
            try
            {
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                using (SqlCommand command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = "SELECT s.name AS schemaname, o.name AS objectname, o.type AS objecttype, o.object_id AS id, "
                        + "o.parent_object_id AS parentid, o.is_ms_shipped AS shipped FROM sys.objects AS o "
                        + "INNER JOIN sys.schemas AS s ON o.schema_id = s.schema_id ORDER BY s.name, o.name";
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            objects.Add(new CatalogueObject
                            {
                                Schema = reader.GetString(0),
                                Name = reader.GetString(1),
                                Type = reader.GetString(2).PadRight(2),
                                Id = reader.GetInt32(3),
                                ParentId = reader.GetInt32(4),
                                IsSystem = reader.GetBoolean(5)
                            });
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                System.Diagnostics.Trace.TraceWarning("Object Explorer could not read database {0}: {1}", database, ex.Message);
            }
            return objects;
        }

        private sealed class CatalogueObject
        {
            public string Schema;
            public string Name;
            public string Type;
            public int Id;
            public int ParentId;
            public bool IsSystem;
        }
    }
}
