/*
 * Runs the enabled issue checks over a database object's parsed text and stores the sorted
 * findings on that object. The processor list is built from the settings on first use and cached
 * until ResetProcessors clears it, so a change to the settings takes effect only after a reset.
 * Check parses the module on demand, turns parse errors into CGUNP issues when that code is
 * enabled, and lets each processor append to one shared list. It then sorts the list by line and
 * column and tags each issue with its module.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlCodeGuard.Core.Database;
using SqlCodeGuard.Parser.XTree;

namespace SqlCodeGuard.Core
{
    /// <summary>
    /// Checks database objects and scripts with the rules its settings turn on.
    /// </summary>
    public class DatabaseReader
    {
        public readonly SqlCodeGuardSettings SqlCodeGuardSettings;
        /// <summary>
        /// Null until the Processors getter first runs; after that it holds only the enabled
        /// processors.
        /// </summary>
        private List<IssueProcessor> processors;

        public DatabaseReader(SqlCodeGuardSettings settings)
        {
            SqlCodeGuardSettings = settings;
        }

        /// <summary>
        /// Drops the rules built from the settings; the next check builds them again.
        /// </summary>
        public void ResetProcessors()
        {
            processors = null;
        }

        private List<IssueProcessor> Processors
        {
            get
            {
                if (processors == null)
                {
                    var settings = SqlCodeGuardSettings;
                    var all = new List<IssueProcessor>
                    {
                        new GotoProcessor(settings),
                        new NoWhereProcessor(SqlIssues.BP017, settings.BP017AllowedTables, "DELETE"),
                        new NoWhereProcessor(SqlIssues.BP018, settings.BP018AllowedTables, "UPDATE"),
                        new TempTableProcessor(settings),
                        new TableVariableProcessor(settings)
                    };
                    // A processor is kept only when its code has a severity other than Ignore; a
                    // code with no entry in IssueSettings counts as off here, while
                    // SelectIssuesDialog shows such a code as checked.
                    processors = all.FindAll(p => Enabled(p.Code));
                }
                return processors;
            }
        }

        private bool Enabled(string code)
        {
            IssueSeverityEnum severity;
            return SqlCodeGuardSettings.IssueSettings.TryGetValue(code, out severity) && severity != IssueSeverityEnum.Ignore;
        }

        /// <summary>
        /// Parses the object and fills its IssueList, ordered by position; a text that does not parse
        /// in full gives a CGUNP issue per parser error.
        /// </summary>
        public void Check(DatabaseObject module)
        {
            // Parses only when no tree is cached, so a module that was parsed earlier is not
            // parsed again.
            if (module.ParsedXml == null)
                module.Parse(false);
            XDocument document = module.ParsedXml;
            var issues = new List<Issue>();
            if (Enabled(SqlIssues.CGUNP))
            {
                foreach (ParseError error in document.Errors)
                {
                    Issue issue = IssueProcessor.NewIssue(SqlIssues.CGUNP, error.Message);
                    // The document turns the error's offset into line and column; the same values
                    // become Line and Column, which the final sort uses.
                    document.Position(error.Offset, out issue.SOURCE_LINE, out issue.SOURCE_COLUMN);
                    issue.Line = issue.SOURCE_LINE;
                    issue.Column = issue.SOURCE_COLUMN;
                    issue.SOURCE_BEGIN_OFFSET = error.Offset;
                    issues.Add(issue);
                }
            }
            foreach (IssueProcessor processor in Processors)
                processor.Check(document, issues);
            // List.Sort is not stable, so issues with the same line and column may come out in any
            // order.
            issues.Sort((a, b) => a.Line != b.Line ? a.Line.CompareTo(b.Line) : a.Column.CompareTo(b.Column));
            foreach (Issue issue in issues)
                issue.DatabaseObject = module;
            module.IssueList = issues;
        }
    }
}
