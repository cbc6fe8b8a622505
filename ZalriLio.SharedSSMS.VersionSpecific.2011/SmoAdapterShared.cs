/*
 * Builds a script for a named database object through SMO. ScriptAsAlter creates a Server on a new
 * connection made from the caller's connection string and looks up the database. It asks
 * FindObject for the first collection holding the name, then hands the match to the injected
 * ISmoScripter. The scripter's lines are joined after a USE statement, each preceded by GO. A name
 * that matches nothing yields an empty string.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using ZalriLio.SharedSSMS.Interface;
using SqlConnection = System.Data.SqlClient.SqlConnection;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    class SmoAdapterShared : ISmoAdapter
    {
        private readonly ISmoScripter m_SmoScripter;

        public SmoAdapterShared(ISmoScripter smoScripter)
        {
            m_SmoScripter = smoScripter;
        }

        public string ScriptAsAlter(SqlConnection openSqlConnection, string databaseName, string schemaName, string scriptableObjectName)
        {
            // Only the connection string is reused. A new Microsoft.Data.SqlClient connection is
            // built from it, so the caller's System.Data.SqlClient connection object is not given
            // to SMO.
            var conn = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(openSqlConnection.ConnectionString));
            var svr = new Server(conn);
            var db = svr.Databases[databaseName];
            var obj = FindObject(db, scriptableObjectName, schemaName);
            if (obj == null)
                return string.Empty;

            var scriptItems = m_SmoScripter.Script(obj);

            var script = new StringBuilder();
            // Closing brackets in the database name are doubled to keep it a valid bracketed
            // identifier: a name a]b becomes USE [a]]b].
            script.AppendLine(string.Format("USE [{0}]", databaseName.Replace("]", "]]")));

            foreach (string scriptItem in scriptItems)
            {
                // GO comes before every item, so two items give USE, GO, item one, GO, item two.
                // With no items, only the USE line is returned.
                script.AppendLine("GO");
                script.AppendLine(scriptItem);
            }
            return script.ToString();
        }

        /// <summary>
        /// Searches 24 collections in this fixed order, so a stored procedure wins over a table
        /// with the same name and schema. The first ten lookups use the schema. The last fourteen
        /// match on the name alone.
        /// </summary>
        private SqlSmoObject FindObject(Database database, string scriptableObjectName, string schemaName)
        {
            var methods = new Func<Database, string, string, SqlSmoObject>[]
	                {
	                    (db, name, schema) => db.StoredProcedures[name, schema],
	                    (db, name, schema) => db.Tables[name, schema],
	                    (db, name, schema) => db.Views[name, schemaName],
	                    (db, name, schema) => db.ExtendedStoredProcedures[name, schemaName],
	                    (db, name, schema) => db.Synonyms[name, schemaName],
	                    (db, name, schema) => db.Rules[name, schemaName],
	                    (db, name, schema) => db.UserDefinedAggregates[name, schemaName],
	                    (db, name, schema) => db.UserDefinedDataTypes[name, schemaName],
	                    (db, name, schema) => db.UserDefinedFunctions[name, schemaName],
	                    (db, name, schema) => db.XmlSchemaCollections[name, schemaName],
	                    (db, name, schema) => db.AsymmetricKeys[name],
	                    (db, name, schema) => db.Assemblies[name],
	                    (db, name, schema) => db.Certificates[name],
	                    (db, name, schema) => db.ExtendedProperties[name],
	                    (db, name, schema) => db.FileGroups[name],
	                    (db, name, schema) => db.FullTextCatalogs[name],
	                    (db, name, schema) => db.LogFiles[name],
	                    (db, name, schema) => db.PartitionFunctions[name],
	                    (db, name, schema) => db.PartitionSchemes[name],
	                    (db, name, schema) => db.Roles[name],
	                    (db, name, schema) => db.Schemas[name],
	                    (db, name, schema) => db.SymmetricKeys[name],
	                    (db, name, schema) => db.Triggers[name],
	                    (db, name, schema) => db.Users[name]
	                };

            // Select is lazy, so FirstOrDefault stops at the first non-null result and later
            // collections are never queried. The result is null when no collection holds the name.
            return methods.Select(m => m(database, scriptableObjectName, schemaName)).FirstOrDefault(m => m != null);
        }
    }
}
