/*
 * Defines the issue codes as constants and a catalogue keyed by code that gives each code's title,
 * description and category. DatabaseReader reports CGUNP itself and builds the BP017 and BP018
 * checks from these codes. SelectIssuesDialog lists the catalogue in the dictionary's sorted key
 * order.
 */
using System.Collections.Generic;
using SqlCodeGuard.Core.MessageProvider;

namespace SqlCodeGuard.Core
{
    /// <summary>
    /// The catalogue of the issue codes the analyser reports.
    /// </summary>
    public static class SqlIssues
    {
        public const string CGUNP = "CGUNP";
        public const string ST009 = "ST009";
        public const string BP017 = "BP017";
        public const string BP018 = "BP018";
        public const string ST011 = "ST011";
        public const string ST012 = "ST012";

        /// <summary>
        /// Each key must equal its description's Code; a duplicate key would make Add throw while
        /// the type initialises.
        /// </summary>
        public static readonly SortedDictionary<string, IssueDescription> IssueList = new SortedDictionary<string, IssueDescription>
        {
            { CGUNP, new IssueDescription(CGUNP, "Unparsed code", "The code could not be parsed, so it was not analysed in full.", "Parser") },
            { ST009, new IssueDescription(ST009, "Avoid GOTO", "GOTO makes the flow hard to follow. Labels listed in ST009AllowedLabels are allowed.", "Style") },
            { BP017, new IssueDescription(BP017, "DELETE statement without WHERE clause", "Every row of the table is deleted. Tables listed in BP017AllowedTables are allowed.", "Best practice") },
            { BP018, new IssueDescription(BP018, "UPDATE statement without WHERE clause", "Every row of the table is updated. Tables listed in BP018AllowedTables are allowed.", "Best practice") },
            { ST011, new IssueDescription(ST011, "Consider using a table variable instead of a temporary table", "A small temporary table may be kept as a table variable. Tables listed in ST011AllowedTables are allowed.", "Style") },
            { ST012, new IssueDescription(ST012, "Consider using a temporary table instead of a table variable", "A large table variable may be kept as a temporary table. Variables listed in ST012AllowedTables are allowed.", "Style") },
        };
    }
}
