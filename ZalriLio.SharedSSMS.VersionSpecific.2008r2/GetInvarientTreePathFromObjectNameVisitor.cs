/*
 * Builds a slash-separated Object Explorer tree path for a database or schema object name.
 * VisitDatabaseName produces the server/Databases/ prefix, adding a SystemDatabases/ level when
 * the injected callback lists the database among the server's system databases. VisitObjectName
 * first asks SQL Server for a parent object, but only for constraints and triggers. If there is a
 * parent, it builds the parent's path through Visit and adds the child's folder and name.
 * Otherwise it adds a type-specific folder to the database path, followed by schema.object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.Shared.Utils;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.ObjectExplorer;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    class GetInvarientTreePathFromObjectNameVisitor : NameVisitor
    {
        /// <summary>
        /// Called again on every IsObjectFromSystemDatabase call, so the system database list is
        /// never cached here.
        /// </summary>
        private readonly Func<IExplorerHierarchy, IEnumerable<IObjectExplorerDatabaseNode>> m_GetSystemDatabasesFromServerHierarchy;

        internal GetInvarientTreePathFromObjectNameVisitor(Func<IExplorerHierarchy, IEnumerable<IObjectExplorerDatabaseNode>> getSystemDatabasesFromServerHierarchy)
        {
            m_GetSystemDatabasesFromServerHierarchy = getSystemDatabasesFromServerHierarchy;
        }

        /// <summary>
        /// Returns true on the first system database whose connection database name equals
        /// name.Database under ordinal, case-sensitive string equality, and false for an empty
        /// list.
        /// </summary>
        private bool IsObjectFromSystemDatabase(IName name, IExplorerHierarchy hierarchy)
        {
            foreach (var systemDatabase in m_GetSystemDatabasesFromServerHierarchy(hierarchy))
            {
                if (systemDatabase.ConnectionProperties.DatabaseName == name.Database)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only child types (five constraint kinds and triggers) get a query that joins the child's
        /// parent_object_id to its parent in sys.objects. Every other type returns null, which
        /// tells GetParentObject to skip the database round trip entirely.
        /// </summary>
        private static string ParentGetterSql(SysObjectType type)
        {
            switch (type)
            {
                case SysObjectType.CheckConstraint:
                case SysObjectType.DefaultConstraint:
                case SysObjectType.ForeignKeyConstraint:
                case SysObjectType.PrimaryKeyConstraint:
                case SysObjectType.UniqueConstraint:
                case SysObjectType.Trigger:
                    return @"SELECT parentObjects.name objectname
	, parentSchemas.name schemaname
	, parentObjects.type objecttype
FROM    sys.objects AS childObjects
INNER JOIN sys.objects AS parentObjects ON childObjects.parent_object_id = parentObjects.object_ID
INNER JOIN sys.schemas AS parentSchemas ON parentObjects.schema_ID = parentSchemas.schema_id
INNER JOIN sys.schemas AS childSchemas ON childObjects.schema_id = childSchemas.schema_id
WHERE   childObjects.name = @object AND childSchemas.name = @schema";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null without connecting when the type has no parent query. Otherwise it runs the
        /// query on a new connection and builds the parent from the first row only, keeping the
        /// child's server and database, using id 0 and the type parsed from sys.objects.type.
        /// </summary>
        private ObjectName GetParentObject(ObjectName name, IConnectionProperties connProp)
        {
            var sql = ParentGetterSql(name.Type);
            if (sql == null)
                return null;

            ObjectName result = null;

            // Opens a fresh connection per lookup, so resolving a deep path costs one connection
            // for each constraint or trigger level.
            using (var conn = new SqlConnection(connProp.ConnectionString()))
            {
                conn.Open();
                try
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;

                        cmd.Parameters.AddWithValue("@object", name.Object);
                        cmd.Parameters.AddWithValue("@schema", name.Schema);

                        using (var reader = cmd.ExecuteReader())
                        {
                            // No row, for example when the child name and schema match nothing,
                            // leaves result null, and VisitObjectName then falls back to the
                            // database-level path.
                            if (reader.Read())
                            {
                                var objectName = reader.GetString(reader.GetOrdinal("objectname"));
                                var schemaName = reader.GetString(reader.GetOrdinal("schemaname"));
                                var objectType = reader.GetString(reader.GetOrdinal("objecttype"));
                                if (objectName != null && schemaName != null && objectType != null)
                                {
                                    result = new ObjectName(name.Server, name.Database, schemaName, objectName, 0,
                                                            SysObjectTypeHelper.Parse(objectType));
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Switches the connection back to master before it is disposed, and only when
                    // it is still open. A SqlException from the switch is swallowed, so a found
                    // parent is still returned.
                    if (conn.State == ConnectionState.Open)
                    {
                        try
                        {
                            using (var cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = "USE master";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException)
                        {
                            // mitigate extremely odd issue with some connections in SQL 2008 & 2008 R2,
                            // where we get an exception: "Sub-query and CURSOR not allowed in semi-join statement"
                            // when trying to close the connection. But then the connection is fine to re-use.
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For example, server SRV with system database master gives
        /// "SRV/Databases/SystemDatabases/master"; a user database Sales gives
        /// "SRV/Databases/Sales".
        /// </summary>
        protected override string VisitDatabaseName(DatabaseName name, IConnectionProperties connProp, IExplorerHierarchy hierarchy)
        {
            var sb = new System.Text.StringBuilder(255);
            sb.Append(name.Server);
            sb.Append("/Databases/");
            var isSystemDatabase = IsObjectFromSystemDatabase(name, hierarchy);
            if (isSystemDatabase) sb.Append("SystemDatabases/");
            sb.Append(name.Database);

            return sb.ToString();
        }

        /// <summary>
        /// A trigger TR1 whose parent resolves to the path
        /// "SRV/Databases/Sales/UserTables/dbo.Orders" becomes
        /// "SRV/Databases/Sales/UserTables/dbo.Orders/Triggers/TR1".
        /// </summary>
        protected override string VisitObjectName(ObjectName name, IConnectionProperties connProp, IExplorerHierarchy hierarchy)
        {
            var sb = new System.Text.StringBuilder(255);

            var parent = GetParentObject(name, connProp);

            if (parent != null)
            {
                sb.Append(Visit(parent, connProp, hierarchy));

                sb.Append("/");
                // Under a parent, the child is appended without its schema, and any type other
                // than these six gets no folder level.
                switch (name.Type)
                {
                    case SysObjectType.Trigger:
                        sb.Append("Triggers/");
                        break;

                    case SysObjectType.CheckConstraint:
                    case SysObjectType.DefaultConstraint:
                    case SysObjectType.ForeignKeyConstraint:
                    case SysObjectType.PrimaryKeyConstraint:
                    case SysObjectType.UniqueConstraint:
                        sb.Append("Constraints/");
                        break;
                }

                sb.Append(name.Object);

                return sb.ToString();
            }

            // Reached for every type without a parent query, and for child types whose parent
            // lookup found no row.
            sb.Append(VisitDatabaseName(name, connProp, hierarchy));
            sb.Append("/");

            // The same type can land in different folders depending on the parent lookup. A
            // trigger without a parent goes under DatabaseTriggers, and a default constraint
            // without a parent goes under Defaults instead of Constraints. Types not listed, such
            // as a plain constraint with no parent, get no folder, e.g.
            // "SRV/Databases/Sales/dbo.X".
            switch (name.Type)
            {
                case SysObjectType.SystemTable:
                case SysObjectType.UserTable:
                    sb.Append("UserTables/");
                    if (name.IsSystemObject) 
                        sb.Append("SystemTables/");
                    break;

                case SysObjectType.View:
                    sb.Append("Views/");
                    if (name.IsSystemObject)
                        sb.Append("SystemViews/");
                    break;

                case SysObjectType.Synonym:
                    sb.Append("Synonyms/");
                    break;

                case SysObjectType.StoredProcedure:
                case SysObjectType.ExtendedStoredProcedure:
                    sb.Append("UserProgrammability/StoredProcedures/");
                    if (name.IsSystemObject)
                        sb.Append("SystemStoredProcedures/");
                    break;

                case SysObjectType.ScalarFunction:
                case SysObjectType.Aggregate:
                    sb.Append("UserProgrammability/UsrDbFunctions/Scalar-valuedFunctions/");
                    break;

                case SysObjectType.TableValuedFunction:
                    sb.Append("UserProgrammability/UsrDbFunctions/Table-valuedFunctions/");
                    break;

                case SysObjectType.Trigger:
                    sb.Append("UserProgrammability/DatabaseTriggers/");
                    break;

                case SysObjectType.TableType:
                    sb.Append("UserProgrammability/Types/UserDefinedTableTypes/");
                    break;

                case SysObjectType.Rule:
                    sb.Append("UserProgrammability/Rules/");
                    break;

                case SysObjectType.DefaultConstraint:
                    sb.Append("UserProgrammability/Defaults/");
                    break;

                case SysObjectType.PlanGuide:
                    sb.Append("UserProgrammability/PlanGuides/");
                    break;
            }

            sb.Append(name.Schema);
            sb.Append(".");
            sb.Append(name.Object);

            return sb.ToString();
        }
    }
}
