/*
 * Extracts the tables, procedures and functions a parsed T-SQL text refers to, working on XTree
 * nodes named after ScriptDom fragment types. GetAllTables records DML targets first, then DDL
 * statements, then every remaining named table reference as a read. A set of claimed fragments
 * keeps a DML target from also counting as a Select. CTE names, plus inserted and deleted inside a
 * trigger body, are collected first and filtered out together with temporary tables and table
 * variables. GetAllReferences adds executed procedures and called functions without removing
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlCodeGuard.Core.Database;
using SqlCodeGuard.Parser.XTree;

namespace SqlCodeGuard.Core
{
    /// <summary>
    /// What a statement does to a table.
    /// </summary>
    public enum TableNodeDisposition
    {
        Select,
        Insert,
        Update,
        Delete,
        /// <summary>
        /// Covers create, truncate, index creation, drop and alter of a table.
        /// </summary>
        DDL
    }

    /// <summary>
    /// A table a parsed text uses, and how.
    /// </summary>
    public class TableNodeInfo
    {
        public TSqlObjectName Name;
        public TableNodeDisposition Disposition;
    }

    /// <summary>
    /// The result of a dependency analysis: the database, and the object asked for (null when the
    /// whole database was asked for, or the object was not found).
    /// </summary>
    public class DependenciesObjectInfo
    {
        public readonly Database.Database Database;
        public readonly DatabaseObject Object;

        public DependenciesObjectInfo(Database.Database database, DatabaseObject obj)
        {
            Database = database;
            Object = obj;
        }
    }

    public static class Utils
    {
        /// <summary>
        /// The tables a parsed text uses, once per table and disposition. Temporary tables, table
        /// variables, common table expressions and a trigger's inserted and deleted are left out.
        /// </summary>
        public static IEnumerable<TableNodeInfo> GetAllTables(XDocument document)
        {
            // Holds the fragments already recorded through the DML targets, so the final
            // named_table_reference pass skips them.
            var done = new HashSet<TSqlFragment>();
            var result = new List<TableNodeInfo>();
            // CTE names are collected from the whole text and compared ignoring case, so a CTE
            // hides a same-named unqualified table anywhere in the text.
            var ctes = new HashSet<string>(document.GetAllNodesByName("common_table_expression")
                .Select(n => ((CommonTableExpression)n.Fragment).ExpressionName.Value), StringComparer.OrdinalIgnoreCase);
            // A trigger body anywhere in the text makes inserted and deleted count as non-tables.
            if (document.Descendants().Any(n => n.Fragment is TriggerStatementBody))
                ctes.UnionWith(new[] { "inserted", "deleted" });

            Action<XNode, TableReference, TableNodeDisposition> add = (statement, target, disposition) =>
            {
                NamedTableReference named = Target(statement, target);
                if (named != null && done.Add(named))
                    Add(result, ctes, named.SchemaObject, disposition);
            };
            // DML targets are handled before the final pass, so their fragments are claimed with
            // the disposition of their statement.
            foreach (XNode node in document.GetAllNodesByName("insert_statement"))
                add(node, ((InsertStatement)node.Fragment).InsertSpecification.Target, TableNodeDisposition.Insert);
            foreach (XNode node in document.GetAllNodesByName("update_statement"))
                add(node, ((UpdateStatement)node.Fragment).UpdateSpecification.Target, TableNodeDisposition.Update);
            foreach (XNode node in document.GetAllNodesByName("delete_statement"))
                add(node, ((DeleteStatement)node.Fragment).DeleteSpecification.Target, TableNodeDisposition.Delete);

            // DDL names are SchemaObjectName values, not table references, so they never enter
            // done; the same table can also appear as Select if the text reads it elsewhere.
            foreach (XNode node in document.GetAllNodesByName("create_table_statement"))
                Add(result, ctes, ((CreateTableStatement)node.Fragment).SchemaObjectName, TableNodeDisposition.DDL);
            foreach (XNode node in document.GetAllNodesByName("truncate_table_statement"))
                Add(result, ctes, ((TruncateTableStatement)node.Fragment).TableName, TableNodeDisposition.DDL);
            foreach (XNode node in document.GetAllNodesByName("create_index_statement"))
                Add(result, ctes, ((CreateIndexStatement)node.Fragment).OnName, TableNodeDisposition.DDL);
            foreach (XNode node in document.GetAllNodesByName("drop_table_statement"))
                foreach (SchemaObjectName name in ((DropTableStatement)node.Fragment).Objects)
                    Add(result, ctes, name, TableNodeDisposition.DDL);
            // ALTER TABLE has many statement subclasses, each with its own node name, so it is
            // matched by fragment type instead of by name.
            foreach (XNode node in document.Descendants().Where(n => n.Fragment is AlterTableStatement))
                Add(result, ctes, ((AlterTableStatement)node.Fragment).SchemaObjectName, TableNodeDisposition.DDL);

            // Every reference not claimed above counts as a read, including tables in the FROM
            // clauses of DML statements.
            foreach (XNode node in document.GetAllNodesByName("named_table_reference"))
                if (done.Add(node.Fragment))
                    Add(result, ctes, ((NamedTableReference)node.Fragment).SchemaObject, TableNodeDisposition.Select);
            return result;
        }

        /// <summary>
        /// Every name a parsed text uses with the type it is used as ("" for a table or view): the
        /// tables of GetAllTables, the procedures it executes and the functions it calls.
        /// </summary>
        public static IEnumerable<KeyValuePair<TSqlObjectName, string>> GetAllReferences(XDocument document)
        {
            // Tables carry an empty type; names found again by the later loops are yielded again.
            foreach (TableNodeInfo table in GetAllTables(document))
                yield return new KeyValuePair<TSqlObjectName, string>(table.Name, string.Empty);
            foreach (XNode node in document.GetAllNodesByName("execute_specification"))
            {
                var procedure = ((ExecuteSpecification)node.Fragment).ExecutableEntity as ExecutableProcedureReference;
                // Each level of the reference chain can be null, for example when the procedure
                // name comes from a variable, and such calls are skipped.
                if (procedure != null && procedure.ProcedureReference != null && procedure.ProcedureReference.ProcedureReference != null)
                    yield return new KeyValuePair<TSqlObjectName, string>(NameOf(procedure.ProcedureReference.ProcedureReference.Name), SqlTypes.StoredProcedure);
            }
            foreach (XNode node in document.GetAllNodesByName("schema_object_function_table_reference"))
                yield return new KeyValuePair<TSqlObjectName, string>(NameOf(((SchemaObjectFunctionTableReference)node.Fragment).SchemaObject), SqlTypes.UserDefinedFunction);
            foreach (XNode node in document.GetAllNodesByName("function_call"))
            {
                var call = (FunctionCall)node.Fragment;
                // Calls without a dotted prefix, such as GETDATE(), have no multi-part call target
                // and are skipped.
                var target = call.CallTarget as MultiPartIdentifierCallTarget;
                if (target != null)
                {
                    var parts = target.MultiPartIdentifier.Identifiers.Select(i => i.Value).ToList();
                    // The last prefix part is the schema and the one before it the database:
                    // dbo.fn(x) gives schema "dbo" and no database; db.dbo.fn(x) gives database
                    // "db" and schema "dbo".
                    string database = parts.Count > 1 ? parts[parts.Count - 2] : string.Empty;
                    yield return new KeyValuePair<TSqlObjectName, string>(new TSqlObjectName(string.Empty, database, parts[parts.Count - 1], call.FunctionName.Value), SqlTypes.UserDefinedFunction);
                }
            }
        }

        /// <summary>
        /// The table a DML statement's target names; an alias is followed to the table of the
        /// statement's FROM clause that it stands for.
        /// </summary>
        private static NamedTableReference Target(XNode statement, TableReference target)
        {
            NamedTableReference named = target as NamedTableReference;
            // A target written with a schema is taken as a table; only a bare name can be an
            // alias.
            if (named == null || named.SchemaObject.SchemaIdentifier != null)
                return named;
            // Looks among the statement's own references for one whose alias matches: in UPDATE o
            // ... FROM dbo.Orders AS o, the target o resolves to dbo.Orders.
            foreach (XNode node in statement.GetAllNodesByName("named_table_reference"))
            {
                var other = (NamedTableReference)node.Fragment;
                if (other != named && other.Alias != null && other.Alias.Value.Equals(named.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase))
                    return other;
            }
            // With no matching alias, the bare name is taken as the table's name.
            return named;
        }

        private static void Add(List<TableNodeInfo> result, HashSet<string> ctes, SchemaObjectName name, TableNodeDisposition disposition)
        {
            if (name == null || name.BaseIdentifier == null)
                return;
            string table = name.BaseIdentifier.Value;
            // Names starting with # or @ are temporary tables or table variables; a CTE name only
            // hides a table written without a schema.
            if (table.StartsWith("#") || table.StartsWith("@") || (name.SchemaIdentifier == null && ctes.Contains(table)))
                return;
            TSqlObjectName objectName = NameOf(name);
            // A name is kept once per disposition, compared on its three-part form ignoring case,
            // so srv.db.dbo.T and DB.dbo.t count as one table.
            if (!result.Any(t => t.Disposition == disposition && t.Name.ThreePartName.Equals(objectName.ThreePartName, StringComparison.OrdinalIgnoreCase)))
                result.Add(new TableNodeInfo { Name = objectName, Disposition = disposition });
        }

        private static TSqlObjectName NameOf(SchemaObjectName name)
        {
            return new TSqlObjectName(
                name.ServerIdentifier == null ? string.Empty : name.ServerIdentifier.Value,
                name.DatabaseIdentifier == null ? string.Empty : name.DatabaseIdentifier.Value,
                name.SchemaIdentifier == null ? string.Empty : name.SchemaIdentifier.Value,
                name.BaseIdentifier.Value);
        }
    }
}
