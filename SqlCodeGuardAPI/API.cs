/*
 * Wraps a core SQL code analyser behind a simpler public surface: it connects to a server, loads
 * database objects, runs checks, and exposes rule settings and found issues. Core database objects
 * and issues are copied into the plain DatabaseObject and Issue types declared here, so callers
 * never receive core types. The constructor attaches private Raise methods to the analyser's and
 * database's callbacks. At event time each Raise method converts the core object and forwards it
 * to whichever caller handler is set, so handlers can be assigned before or after construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using SqlCodeGuard.Core;
using SqlCodeGuardAPI;
using SqlCodeGuard.Core.Database;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace SqlCodeGuardAPI
{
    public class API
    {
        private readonly SqlCodeGuard.Core.CodeGuardAnalyser analyser;

        public bool AbortRequested;

        public API()
        {
            AbortRequested = false;

            analyser = new SqlCodeGuard.Core.CodeGuardAnalyser();
            // These bindings are made once. Each Raise method looks up the caller's handler when
            // the event fires, so a handler assigned or replaced later still receives events.
            analyser.OnAnalyseComplete = RaiseAnalyseComplete;
           
            analyser.OnModuleProcessed = RaiseModuleProcessed;
            analyser.OnModuleProcessing = RaiseModuleProcessing;

            analyser.Database.OnLoadComplete = RaiseLoadComplete;
            analyser.Database.OnReadObject = RaiseReadObject;
        }

        public delegate void OnReadObjectEventDelegate(DatabaseObject obj, int total, int current);
        /// <summary>
        /// This is a public delegate field, so callers may combine handlers with += or replace
        /// them. When it is null, RaiseReadObject skips the conversion entirely.
        /// </summary>
        public OnReadObjectEventDelegate OnReadObject;

        public delegate void OnLoadCompleteDelegate();
        public OnLoadCompleteDelegate OnLoadComplete;

        /// <summary>
        /// Stored privately behind a set-only property. Assigning OnAnalyseComplete replaces any
        /// earlier handler instead of adding to it, and null turns the notification off.
        /// </summary>
        private System.EventHandler analyseCompleteHandler;

        private System.EventHandler GetAnalyseCompleteHandler()
        {
            return analyseCompleteHandler;
        }
        
        public System.EventHandler OnAnalyseComplete
        {
            set { analyseCompleteHandler = value; }
        }

        /// <summary>
        /// Parameters come as current then total. OnReadObjectEventDelegate takes them the other
        /// way round, so handlers for the two must not be swapped.
        /// </summary>
        public delegate void OnModuleProcessDelegate(DatabaseObject md, int current, int total);
        private OnModuleProcessDelegate moduleProcessingHandler;

        private OnModuleProcessDelegate GetModuleProcessingHandler()
        {
            return moduleProcessingHandler;
        }

        public OnModuleProcessDelegate OnModuleProcessing
        {
            set { moduleProcessingHandler = value; }
        }

        private OnModuleProcessDelegate moduleProcessedHandler;

        private OnModuleProcessDelegate GetModuleProcessedHandler()
        {
            return moduleProcessedHandler;
        }

        public OnModuleProcessDelegate OnModuleProcessed
        {
            set { moduleProcessedHandler = value; }
        }

        /// <summary>
        /// Each of these list properties has no setter and reads analyser.Settings on every get.
        /// </summary>
        public List<string> ST009AllowedLabels
        {
            get
            {
                return analyser.Settings.ST009AllowedLabels;
            }
        }

        public List<string> BP017AllowedTables
        {
            get
            {
                return analyser.Settings.BP017AllowedTables;
            }
        }

        public List<string> BP018AllowedTables
        {
            get
            {
                return analyser.Settings.BP018AllowedTables;
            }
        }

        public List<string> ST011AllowedTables
        {
            get
            {
                return analyser.Settings.ST011AllowedTables;
            }
        }

        public List<string> ST012AllowedTables
        {
            get
            {
                return analyser.Settings.ST012AllowedTables;
            }
        }

        /// <summary>
        /// Passes straight through to the analyser, which holds the value.
        /// </summary>
        public int TabSize { get { return analyser.TabSize; } set { analyser.TabSize = value; } }

        /// <summary>
        /// Clears loaded objects, found issues and the abort state. Connection details and settings
        /// are left as they are.
        /// </summary>
        public void Reset()
        {
            analyser.Database.Clear();
            analyser.IssueList.Clear();
            analyser.ResetAbort();
        }

        public void LoadObjects()
        {
            analyser.Database.LoadObjects();
        }

        public void Execute()
        {
            // The null argument is passed straight to the analyser. Completion reaches callers
            // through the OnAnalyseComplete callback wired in the constructor.
            analyser.RunChecksInThread(null);
        }

        public bool SelectIssues(string label, bool showintaskbar)
        {
            // The analyser's first argument is always passed as false here. Only the label and the
            // taskbar flag come from the caller.
            return analyser.SelectIssues(false, label, showintaskbar);
        }

        public void RequestAbort()
        {
            analyser.RequestAbort();
        }

        /// <summary>
        /// Uses a trusted connection, so no user name or password is set. Credentials stored by an
        /// earlier call to the other overload are not cleared.
        /// </summary>
        public void Connect(string server, string database)
        {
            analyser.Database.ServerName = server;
            analyser.Database.UseTrustedConnection = true;

            analyser.Database.ConnectToServer(database);
        }

        /// <summary>
        /// Stores the credentials and turns the trusted connection off before connecting.
        /// </summary>
        public void Connect(string server, string database, string user, string password)
        {
            analyser.Database.ServerName = server;
            analyser.Database.UserName = user;
            analyser.Database.UserPassword = password;
            analyser.Database.UseTrustedConnection = false;

            analyser.Database.ConnectToServer(database);
        }

        public DatabaseObject GetObject(string objectname)
        {
            // The name is lowercased for both the check and the fetch, so "dbo.Foo" and "DBO.FOO"
            // look up the same key. A null name throws at ToLower. A missing object yields null
            // here, while GetObjectDefinition yields an empty string.
            if (!analyser.Database.Objects.ContainsKey(objectname.ToLower()))
                return null;

            return ConvertObject(analyser.Database.Objects[objectname.ToLower()]);
        }

        /// <summary>
        /// A deferred iterator: each object is converted only as the caller enumerates, and every
        /// enumeration builds new wrapper instances.
        /// </summary>
        public IEnumerable<DatabaseObject> DatabaseObjects()
        {
            foreach (var o in analyser.Database.Objects.Values)
                yield return ConvertObject(o);
        }

        public string GetObjectDefinition(string objectname)
        {
            if (!analyser.Database.Objects.ContainsKey(objectname.ToLower()))
                return string.Empty;

            return analyser.Database.Objects[objectname.ToLower()].ToSql();
        }

        /// <summary>
        /// Copies only the unparsed flag, the three-part name and the type string. Nothing else
        /// from the core object reaches callers.
        /// </summary>
        private DatabaseObject ConvertObject(SqlCodeGuard.Core.Database.DatabaseObject o)
        {
            return new DatabaseObject
            {
                HaveUnparsed = o.HaveUnparsed,
                ObjectName = o.Name.ThreePartName,
                ObjectType = o.Type
            };
        }

        /// <summary>
        /// The core callback's arguments are forwarded in the order they come: total, then current.
        /// </summary>
        private void RaiseReadObject(SqlCodeGuard.Core.Database.Database db, SqlCodeGuard.Core.Database.DatabaseObject obj, int total, int current)
        {
            if (OnReadObject != null) OnReadObject(ConvertObject(obj), total, current);
        }

        private void RaiseLoadComplete()
        {
            if (OnLoadComplete != null) OnLoadComplete();
        }

        private void RaiseModuleProcessing(SqlCodeGuard.Core.Database.DatabaseObject md, int current, int total)
        {
            // The getter is called twice, once for the null check and once for the invocation.
            if (GetModuleProcessingHandler() != null) GetModuleProcessingHandler()(ConvertObject(md), current, total);
        }

        private void RaiseModuleProcessed(SqlCodeGuard.Core.Database.DatabaseObject md, int current, int total)
        {
            if (GetModuleProcessedHandler() != null) GetModuleProcessedHandler()(ConvertObject(md), current, total);
        }

        private void RaiseAnalyseComplete(object sender, EventArgs args)
        {
            if (GetAnalyseCompleteHandler() != null) 
                GetAnalyseCompleteHandler()(sender, args);
        }

        public IssueSeverityEnum GetIssueSeverity(string issueCode)
        {
            // The core value is cast by number into the API enum, so core 0 becomes Ignore and
            // core 1 becomes Warning.
            return (IssueSeverityEnum)analyser.Settings.IssueSettings[issueCode];
        }

        public void SetIssueSeverity(string issueCode, IssueSeverityEnum severity)
        {
            analyser.Settings.IssueSettings[issueCode] = (SqlCodeGuard.Core.IssueSeverityEnum)severity;
            // Every settings change here is followed by ResetProcessors. The same pattern appears
            // in LoadSettings, IncludeIssue and ExcludeIssue, while the save methods, which only
            // write settings out, skip it.
            analyser.ResetProcessors();
        }

        private List<IssueInfo> supportedIssues;

        public List<IssueInfo> SupportedIssueList
        {
            get
            {
                // Built on first access and cached. Later calls return the same list instance,
                // which holds one IssueInfo per entry in the core issue table.
                if (supportedIssues == null)
                {
                    supportedIssues = new List<IssueInfo>();

                    foreach (var x in SqlCodeGuard.Core.SqlIssues.IssueList.Values)
                        supportedIssues.Add(new IssueInfo(x.Code, x.Title, x.Description, x.Category));
                }

                return supportedIssues;
            }
        }

        public void LoadSettings(string filename)
        {
            // The loaded settings are copied into the analyser's existing Settings object rather
            // than assigned, so anything holding that object sees the new values.
            analyser.Settings.CopyFrom(SqlCodeGuard.Core.SqlCodeGuardSettings.Load(filename));
            analyser.ResetProcessors();
        }

        public void SaveSettings()
        {
            // Saves through the settings object's own Save. The overload below instead writes to
            // the file name it is given.
            analyser.Settings.Save();
        }

        public void SaveSettings(string filename)
        {
            SqlCodeGuard.Core.SqlCodeGuardSettings.Save(filename, analyser.Settings);
        }

        public void IncludeIssue(string issue)
        {
            analyser.Settings.IncludeIssues(issue);
            analyser.ResetProcessors();
        }

        public void ExcludeIssue(string issue)
        {
            analyser.Settings.ExcludeIssues(issue);
            analyser.ResetProcessors();
        }

        /// <summary>
        /// Counts every loaded object, converted or not.
        /// </summary>
        public int DatabaseObjectCoount
        {
            get
            {
                return analyser.Database.Objects.Count;
            }
        }

        public int FoundIssuesCount
        {
            get
            {
                return analyser.IssueList.Count;
            }
        }

        /// <summary>
        /// A deferred iterator over the analyser's issue list. Unlike GetIssues, it fills
        /// DatabaseObjectName and DatabaseObjectType from each issue's database object.
        /// SOURCE_END_LINE, SOURCE_END_COLUMN and the NODE offsets are not copied and keep their
        /// default of -1.
        /// </summary>
        public IEnumerable<Issue> FoundIssues()
        {
            foreach (var i in analyser.IssueList)
            {
                yield return new Issue
                {
                    Column = i.Column,
                    ErrorCode = i.ErrorCode,
                    ErrorDescription = i.ErrorDescription,
                    ErrorMessage = i.ErrorMessage,
                    ErrorText = i.ErrorText,
                    Line = i.Line,
                    SOURCE_BEGIN_OFFSET = i.SOURCE_BEGIN_OFFSET,
                    SOURCE_END_OFFSET = i.SOURCE_END_OFFSET,

                    SOURCE_COLUMN = i.SOURCE_COLUMN,
                    SOURCE_LINE = i.SOURCE_LINE,
                    DatabaseObjectName = i.DatabaseObject.Name.ThreePartName,
                    DatabaseObjectType = i.DatabaseObject.Type

                };
            }
        }

        /// <summary>
        /// Analyses the given script text directly rather than the loaded database, and results are
        /// copied into a new list straight away. DatabaseObjectName and DatabaseObjectType are left
        /// null because the issues are not tied to a loaded object. The analyser sets unparsed.
        /// </summary>
        public List<Issue> GetIssues(string script, out bool unparsed)
        {
            var issues = analyser.GetIssues(script, out unparsed);
            var ret = new List<Issue>();

            foreach (var x in issues)
            {
                ret.Add(new Issue
                    {
                        Column = x.Column,
                        ErrorCode = x.ErrorCode,
                        ErrorDescription = x.ErrorDescription,
                        ErrorMessage = x.ErrorMessage,
                        ErrorText = x.ErrorText,
                        Line = x.Line,
                        SOURCE_BEGIN_OFFSET = x.SOURCE_BEGIN_OFFSET,
                        SOURCE_END_OFFSET = x.SOURCE_END_OFFSET,

                        SOURCE_COLUMN = x.SOURCE_COLUMN,
                        SOURCE_LINE = x.SOURCE_LINE
                    });

            }

            return ret;
        }

        /// <summary>
        /// A pure pass-through. All three outputs come from the analyser.
        /// </summary>
        public void GetComplexity(string script, out bool unparsed, out double complexity, out int statementCount)
        {
            analyser.GetComplexity(script, out unparsed, out complexity, out statementCount);
        }

        public void ResetSettingsToDefault()
        {
            analyser.ResetSettingsToDefault();
        }
    }


    /// <summary>
    /// A plain data holder filled only by ConvertObject. Changing it has no effect on the analyser.
    /// </summary>
    public class DatabaseObject
    {
        public string ObjectName;
        public string ObjectType;

        public bool HaveUnparsed;
    }


    /// <summary>
    /// The casts in GetIssueSeverity and SetIssueSeverity depend on these numbers matching the core
    /// enum, Ignore being 0 and Warning being 1.
    /// </summary>
    public enum IssueSeverityEnum
    {
        Ignore = 0,
        Warning
    }

    /// <summary>
    /// Shaped for XmlSerializer, with each field written as an attribute. ErrorCode is written
    /// under the name "IssueCode", and the other names stay as declared.
    /// </summary>
    public class Issue
    {
        [XmlAttribute("ErrorMessage")]
        public string ErrorMessage;
        [XmlAttribute("Line")]
        public int Line;
        [XmlAttribute("Column")]
        public int Column;

        [XmlAttribute("IssueCode")]
        public string ErrorCode;
        [XmlAttribute]
        public string ErrorText;
        [XmlAttribute]
        public string ErrorDescription;
        [XmlAttribute]
        public string DatabaseObjectName;
        [XmlAttribute]
        public string DatabaseObjectType;

        /// <summary>
        /// A value of -1 marks a position the producing code did not fill in.
        /// </summary>
        [XmlAttribute]
        public int SOURCE_LINE = -1; // erroneous fragment begin line
        [XmlAttribute]
        public int SOURCE_COLUMN = -1; // erroneous fragment begin column
        [XmlAttribute]
        public int SOURCE_BEGIN_OFFSET = -1; // erroneous fragment begin offset

        [XmlAttribute]
        public int SOURCE_END_LINE = -1; // erroneous fragment end line
        [XmlAttribute]
        public int SOURCE_END_COLUMN = -1; // erroneous fragment end column
        [XmlAttribute]
        public int SOURCE_END_OFFSET = -1; // erroneous fragment end offset


        [XmlAttribute]
        public int NODE_SOURCE_BEGIN_OFFSET = -1;
        [XmlAttribute]
        public int NODE_SOURCE_END_OFFSET = -1;
    }

    /// <summary>
    /// An immutable description of one supported rule, built by SupportedIssueList from the core
    /// issue table.
    /// </summary>
    public class IssueInfo
    {
        public readonly string Code;
        public readonly string Title;
        public readonly string Description;
        public readonly string Category;

        public IssueInfo(string code, string title, string description, string category)
        {
            Code = code;
            Title = title;
            Description = description;
            Category = category;
        }
    }
}
