/*
 * Rules that walk a parsed document's nodes by their snake-case names, cast each node's ScriptDom
 * fragment to the statement type they expect, and report an issue unless a name taken from the
 * statement is on the rule's allowed list. Each processor is bound at construction to one issue
 * code and to a list owned by the settings, which is read afresh at every check. Report builds the
 * issue from the catalogue texts of its code via NewIssue, stamps it with the node's begin
 * position and offsets, and appends it to the caller's list. Within one processor, issues come out
 * in source order, since GetAllNodesByName walks depth first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlCodeGuard.Parser.XTree;

namespace SqlCodeGuard.Core
{
    /// <summary>
    /// One rule of the catalogue: finds its issues in a parsed text.
    /// </summary>
    internal abstract class IssueProcessor
    {
        public readonly string Code;
        private readonly List<string> allowed;

        /// <summary>
        /// The allowed list is the settings' own, read at each check, so edits to it apply at once.
        /// </summary>
        protected IssueProcessor(string code, List<string> allowedNames)
        {
            Code = code;
            allowed = allowedNames;
        }

        public abstract void Check(XDocument document, List<Issue> issues);

        /// <summary>
        /// True when one of the names (the plain name, or with its schema) is in the allowed list.
        /// </summary>
        protected bool Allowed(params string[] names)
        {
            // Allowed entries are trimmed but the names are not, and the match ignores case, so
            // the entry " DBO.Orders " lets dbo.Orders pass. With no names or an empty list,
            // nothing is allowed.
            return names.Any(n => allowed.Any(a => a.Trim().Equals(n, StringComparison.OrdinalIgnoreCase)));
        }

        protected Issue Report(XNode node, List<Issue> issues, string message)
        {
            // The code must be a key of the catalogue, since its title and description fill the
            // issue.
            Issue issue = NewIssue(Code, message);
            // Only the begin line, column and offsets are copied here; the end line and column are
            // not set.
            issue.Line = issue.SOURCE_LINE = node.SOURCE_LINE;
            issue.Column = issue.SOURCE_COLUMN = node.SOURCE_COLUMN;
            issue.SOURCE_BEGIN_OFFSET = node.SOURCE_BEGIN_OFFSET;
            issue.SOURCE_END_OFFSET = node.SOURCE_END_OFFSET;
            issues.Add(issue);
            return issue;
        }

        internal static Issue NewIssue(string code, string message)
        {
            var description = SqlIssues.IssueList[code];
            return new Issue
            {
                ErrorCode = code,
                ErrorText = description.Title,
                ErrorDescription = description.Description,
                ErrorMessage = message
            };
        }

        /// <summary>
        /// A named table gives its base name and, when a schema is written, also schema.name, so an
        /// allowed entry may use either form: dbo.Orders gives Orders and dbo.Orders. A table
        /// variable gives its variable name. Any other reference gives no names, which Allowed
        /// never lets pass.
        /// </summary>
        protected static string[] TableNames(TableReference reference)
        {
            NamedTableReference named = reference as NamedTableReference;
            if (named != null)
            {
                string name = named.SchemaObject.BaseIdentifier.Value;
                return named.SchemaObject.SchemaIdentifier == null
                    ? new[] { name }
                    : new[] { name, named.SchemaObject.SchemaIdentifier.Value + "." + name };
            }
            VariableTableReference variable = reference as VariableTableReference;
            if (variable != null)
                return new[] { variable.Variable.Name };
            return new string[0];
        }
    }

    /// <summary>
    /// ST009: GOTO to a label not in ST009AllowedLabels.
    /// </summary>
    internal class GotoProcessor : IssueProcessor
    {
        public GotoProcessor(SqlCodeGuardSettings settings) : base(SqlIssues.ST009, settings.ST009AllowedLabels) { }

        public override void Check(XDocument document, List<Issue> issues)
        {
            foreach (XNode node in document.GetAllNodesByName("go_to_statement"))
            {
                // The label is compared exactly as it is written in the GOTO.
                string label = ((GoToStatement)node.Fragment).LabelName.Value;
                if (!Allowed(label))
                    Report(node, issues, string.Format("GOTO {0}", label));
            }
        }
    }

    /// <summary>
    /// BP017 and BP018: DELETE or UPDATE without WHERE on a table that is not allowed.
    /// </summary>
    internal class NoWhereProcessor : IssueProcessor
    {
        private readonly string statement;

        public NoWhereProcessor(string code, List<string> allowedTables, string statement)
            : base(code, allowedTables)
        {
            this.statement = statement;
        }

        public override void Check(XDocument document, List<Issue> issues)
        {
            // Any statement value other than DELETE selects UPDATE statements.
            foreach (XNode node in document.GetAllNodesByName(statement == "DELETE" ? "delete_statement" : "update_statement"))
            {
                // Both statement types share the base specification, so the WHERE and target tests
                // below are written once.
                UpdateDeleteSpecificationBase specification = node.Fragment is DeleteStatement
                    ? (UpdateDeleteSpecificationBase)((DeleteStatement)node.Fragment).DeleteSpecification
                    : ((UpdateStatement)node.Fragment).UpdateSpecification;
                if (specification.WhereClause != null)
                    continue;
                string[] names = TableNames(specification.Target);
                // Last() picks the schema-qualified form when there is one, so the message reads
                // "DELETE without WHERE on dbo.Orders"; with no names it says "a table".
                if (!Allowed(names))
                    Report(node, issues, string.Format("{0} without WHERE on {1}", statement, names.Length > 0 ? names.Last() : "a table"));
            }
        }
    }

    /// <summary>
    /// ST011: a temporary table is created, unless its name is in ST011AllowedTables.
    /// </summary>
    internal class TempTableProcessor : IssueProcessor
    {
        public TempTableProcessor(SqlCodeGuardSettings settings) : base(SqlIssues.ST011, settings.ST011AllowedTables) { }

        public override void Check(XDocument document, List<Issue> issues)
        {
            foreach (XNode node in document.GetAllNodesByName("create_table_statement"))
            {
                string name = ((CreateTableStatement)node.Fragment).SchemaObjectName.BaseIdentifier.Value;
                // A leading # also matches ## names. Because the full name is compared, an allowed
                // entry must include the # signs.
                if (name.StartsWith("#") && !Allowed(name))
                    Report(node, issues, string.Format("Temporary table {0}", name));
            }
        }
    }

    /// <summary>
    /// ST012: a table variable is declared, unless its name is in ST012AllowedTables.
    /// </summary>
    internal class TableVariableProcessor : IssueProcessor
    {
        public TableVariableProcessor(SqlCodeGuardSettings settings) : base(SqlIssues.ST012, settings.ST012AllowedTables) { }

        public override void Check(XDocument document, List<Issue> issues)
        {
            foreach (XNode node in document.GetAllNodesByName("declare_table_variable_statement"))
            {
                string name = ((DeclareTableVariableStatement)node.Fragment).Body.VariableName.Value;
                if (!Allowed(name))
                    Report(node, issues, string.Format("Table variable {0}", name));
            }
        }
    }
}
