using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlCodeGuard.Core.Database;
using SqlCodeGuard.Parser.XTree;

namespace SqlCodeGuard.Core
{
    /// <summary>
    /// The analyser: checks scripts and the objects of a database against the rules, measures
    /// complexity and reads dependencies.
    /// </summary>
    public class CodeGuardAnalyser
    {
        public delegate void ModuleProcessDelegate(DatabaseObject module, int current, int total);

        /// <summary>
        /// Called when RunChecksInThread has finished, aborted or not.
        /// </summary>
        public EventHandler OnAnalyseComplete;

        /// <summary>
        /// Called before and after each object is checked, with its zero-based position and the
        /// number of objects; OnModuleProcessed also after each object a dependency analysis reads.
        /// </summary>
        public ModuleProcessDelegate OnModuleProcessing;
        public ModuleProcessDelegate OnModuleProcessed;

        public readonly Database.Database Database = new Database.Database();

        /// <summary>
        /// The issues of the last database run.
        /// </summary>
        public readonly List<Issue> IssueList = new List<Issue>();

        public readonly DatabaseReader dbReader;

        private volatile bool abortRequested;
        private DependenceAnalyzer dependenceAnalyzer;

        public CodeGuardAnalyser()
        {
            dbReader = new DatabaseReader(new SqlCodeGuardSettings());
        }

        public SqlCodeGuardSettings Settings
        {
            get { return dbReader.SqlCodeGuardSettings; }
        }

        public int TabSize
        {
            get { return Database.TabSize; }
            set { Database.TabSize = value; }
        }

        public void ResetProcessors()
        {
            dbReader.ResetProcessors();
        }

        public void ResetSettingsToDefault()
        {
            Settings.CopyFrom(new SqlCodeGuardSettings { FileName = Settings.FileName });
            ResetProcessors();
        }

        public void RequestAbort()
        {
            abortRequested = true;
        }

        public void ResetAbort()
        {
            abortRequested = false;
        }

        /// <summary>
        /// The issues of a script; unparsed tells that it did not parse in full. The issues belong to
        /// an object standing for the script.
        /// </summary>
        public IEnumerable<Issue> GetIssues(string script, out bool unparsed)
        {
            var module = new DatabaseObject(new TSqlObjectName(string.Empty, string.Empty, string.Empty, "Script"), "Script", script, Database, false);
            dbReader.Check(module);
            unparsed = module.HaveUnparsed;
            module.ClearXml();
            return module.IssueList;
        }

        /// <summary>
        /// Complexity is 1 plus one for each decision point (IF, WHILE, each WHEN of a CASE, each
        /// CATCH); the statement count counts every statement, nested ones included.
        /// </summary>
        public void GetComplexity(string script, out bool unparsed, out double complexity, out int statementCount)
        {
            XDocument document = new Parser.SqlServerParser.SqlServerParser { TabSize = TabSize }.ParseDocument(script, 0);
            unparsed = document.Unparsed;
            complexity = Complexity(document);
            statementCount = document.Descendants().Count(n => n.Fragment is TSqlStatement);
        }

        internal static int Complexity(XNode node)
        {
            int complexity = 1;
            foreach (string name in new[] { "if_statement", "while_statement", "searched_when_clause", "simple_when_clause", "try_catch_statement" })
                complexity += node.GetAllNodesByName(name).Count();
            return complexity;
        }

        /// <summary>
        /// Checks every object of the loaded database that has a definition, on the calling thread
        /// (the state argument lets it run as a thread pool work item). Stops at RequestAbort.
        /// </summary>
        public void RunChecksInThread(object state)
        {
            lock (IssueList)
                IssueList.Clear();
            List<DatabaseObject> modules = Database.Objects.Values.Where(o => !o.IsFake && o.Definition.Length > 0).ToList();
            for (int i = 0; i < modules.Count && !abortRequested; i++)
            {
                if (OnModuleProcessing != null)
                    OnModuleProcessing(modules[i], i, modules.Count);
                dbReader.Check(modules[i]);
                modules[i].ClearXml();
                lock (IssueList)
                    IssueList.AddRange(modules[i].IssueList);
                if (OnModuleProcessed != null)
                    OnModuleProcessed(modules[i], i, modules.Count);
            }
            if (OnAnalyseComplete != null)
                OnAnalyseComplete(this, EventArgs.Empty);
        }

        /// <summary>
        /// Connects to the database of Database.Connection, reads its objects and checks them.
        /// </summary>
        public void FillDatabase()
        {
            Database.Clear();
            Database.ConnectToServer(Database.Connection.DatabaseName);
            Database.LoadObjects();
            RunChecksInThread(null);
        }

        /// <summary>
        /// Starts a new dependency analysis: objects already analysed are analysed again.
        /// </summary>
        public void CreateNewDependenceAnalyzer()
        {
            dependenceAnalyzer = new DependenceAnalyzer();
        }

        /// <summary>
        /// Reads the database and the references of its objects; returns null where the database
        /// can't be opened. A null name stands for the whole database.
        /// </summary>
        public DependenciesObjectInfo OpenObjectWithDependences(string database, string schema, string objectName)
        {
            try
            {
                Database.ConnectToServer(database);
            }
            catch (SqlException)
            {
                return null;
            }
            Database.Clear();
            Database.LoadObjects();
            if (dependenceAnalyzer == null)
                CreateNewDependenceAnalyzer();
            List<DatabaseObject> modules = Database.Objects.Values.ToList();
            for (int i = 0; i < modules.Count && !abortRequested; i++)
            {
                dependenceAnalyzer.Fill(modules[i]);
                if (OnModuleProcessed != null)
                    OnModuleProcessed(modules[i], i, modules.Count);
            }

            DatabaseObject found = null;
            if (objectName != null)
                Database.Objects.TryGetValue((Database.Name + "." + (string.IsNullOrEmpty(schema) ? "dbo" : schema) + "." + objectName).ToLowerInvariant(), out found);
            return new DependenciesObjectInfo(Database, found);
        }

        /// <summary>
        /// A modal dialog listing the issue codes with their severity, titled with the label. On OK
        /// the choice is applied and, with save, the settings are saved to the file they came from.
        /// </summary>
        public bool SelectIssues(bool save, string label, bool showInTaskbar = false)
        {
            using (var dialog = new SelectIssuesDialog(Settings, label, showInTaskbar))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                foreach (KeyValuePair<string, IssueSeverityEnum> choice in dialog.Choices)
                    Settings.IssueSettings[choice.Key] = choice.Value;
            }
            ResetProcessors();
            if (save)
                Settings.Save();
            return true;
        }

        /// <summary>
        /// Parses each object once per dependency analysis and fills its references.
        /// </summary>
        private class DependenceAnalyzer
        {
            private readonly HashSet<DatabaseObject> done = new HashSet<DatabaseObject>();

            public void Fill(DatabaseObject module)
            {
                if (done.Add(module) && module.Definition.Length > 0)
                    module.Parse(true);
            }
        }
    }
}
