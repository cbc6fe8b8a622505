/*
 * Routes add-in commands to three tool windows (issues, dependencies, code outline) and starts
 * analyses of either the active script or the connected database. Each Get...Window method creates
 * its tool window on the first call through Windows2.CreateToolWindow2. It caches the hosted
 * control in a field, hands this manager back to it, and on later calls only makes it visible
 * again. Other methods call these getters repeatedly instead of keeping their own references.
 * Database analyses read the connection through dtehelper and run the slow work on a thread-pool
 * thread, setting control state back through Invoke. Editors opened for database objects are
 * cached per object, and that cache is cleared when a full or quick analysis starts.
 */
namespace SqlCodeGuard.Addin
{
    using System.Collections.Generic;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Threading;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Xml.Xsl;
    using EnvDTE;
    using EnvDTE80;


    using SqlCodeGuard.Core;
    using SqlCodeGuard.Core.Database;
    using SqlCodeGuard.Core.MessageProvider;
	using SqlCodeGuard.Parser.XTree;

	#region Window manager
    /// <summary>
    /// Owns the DTE, the add-in instance and the three cached window controls; the same instance is
    /// given to each window as its EditorHost, ShellManager or Manager.
    /// </summary>
    public class WindowManager
    {
        /// <summary>
        /// SSMS version
        /// </summary>
        public SSMSversionEnum ssmsVersion = SSMSversionEnum.SSMSBase;

        /// <summary>
        /// Application object
        /// </summary>
        internal readonly DTE2 Dte;

        /// <summary>
        /// Addin instance
        /// </summary>
        private readonly AddIn addInInstance;

        /// <summary>
        /// The constructor does not set this, but GetCurrentConnectionInfo and the tab-size lookups
        /// in StartFullAnalysis and StartQuickAnalysis dereference it, so it must be assigned
        /// before any database analysis starts.
        /// </summary>
        public IDTEHelper dtehelper;

        /// <summary>
        /// Issues window
        /// </summary>
        private IssuesWindow issues;

        /// <summary>
        /// Dependencies window
        /// </summary>
        private Dependencies dependencies;

        /// <summary>
        /// Created on the first call to GetCodeOutlineWindow; unlike the other two windows it is
        /// never joined into a tabbed frame.
        /// </summary>
        private CodeOutline codeOutline;

        /// <summary>
        /// List of opened temp documents for issues finded by database
        /// </summary>
        private readonly Dictionary<DatabaseObject, Document> documents = new Dictionary<DatabaseObject, Document>();

        /// <summary>
        /// Window manager constructor
        /// </summary>
        /// <param name="applicationObject">application object</param>
        /// <param name="addInInstance">addin instance</param>
        public WindowManager(DTE2 applicationObject, AddIn addInInstance)
        {
            this.addInInstance = addInInstance;
            this.Dte = applicationObject;
        }

        /// <summary>
        /// Addin version
        /// </summary>
        public string AssemblyVersion
        {
            get
            {
                // Gives the four-part Major.Minor.Build.Revision version of the assembly this code
                // runs from.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// RunAnalysisOnActiveDocument sets this to true, and StartFullAnalysis and
        /// StartQuickAnalysis set it to false; nothing in this class reads it.
        /// </summary>
        internal bool resetOnAnalyze = true;


        /// <summary>
        /// This function dispatch task do
        /// </summary>
        /// <param name="work">
        /// work state. 
        /// Can be "switchtorun", "switchtodependencies" or "switchtooutline". Otherwise nothing will be done
        /// </param>
        public void DoWork(string work)
        {
            // A string matching none of the three cases, including null, does nothing and throws
            // nothing.
            switch (work)
            {
                case "switchtorun":
                    RunAnalysisOnActiveDocument();
                    break;
                case "switchtodependencies":
                    ShowDependencies();
                    break;
                case "switchtooutline":
                    ShowCodeOutline();
                    break;
            }
        }


        /// <summary>
        /// Creates the Issues tool window only while the cached field is null; the hosted control
        /// comes back through the ref objTemp argument and is cast to IssuesWindow.
        /// </summary>
        private IssuesWindow GetIssuesWindow()
        {
            Windows2 toolWin = (Windows2) Dte.Windows;
            if (issues == null)
            {
                object objTemp = null;
                Assembly asm = Assembly.GetExecutingAssembly();
                // A new Guid is appended to the fixed prefix each time, so every creation uses a
                // different tool-window identifier.
                Window window = toolWin.CreateToolWindow2(addInInstance, //AddIn Instance
                                                          asm.Location, //Path to dll
                                                          "SqlCodeGuard.Addin.IssuesWindow", //Full class name
                                                          "Issues", //Window title
                                                          "{4044EF4F-8965-4D6D-92B9-3434F59B4739}" + Guid.NewGuid(),
                                                          ref objTemp);
                issues = objTemp as IssuesWindow;
                issues.EditorHost = this;
                issues.ActiveWindow = window;
                window.Caption = "Issues";
                window.Linkable = true;
                window.IsFloating = false;
                window.Visible = true;
                
                // For SSMS2012 sizing and docking are skipped; for other versions any exception
                // they raise is swallowed, so the window still receives focus below.
                if (ssmsVersion != SSMSversionEnum.SSMS2012)
                {
                    try
                    {
                        window.Height = 300;
                        window.Width = 200;
                        // If the Dependencies window already exists, both windows are joined into
                        // one tabbed frame that takes the Dependencies height; otherwise only the
                        // Issues window is linked to the main window.
                        if (dependencies != null)
                        {
                            Window window2 = toolWin.CreateLinkedWindowFrame(issues.ActiveWindow, dependencies.ToolWindow, vsLinkedWindowType.vsLinkedWindowTypeTabbed);

                            window2.Height = dependencies.Height;
                            Dte.MainWindow.LinkedWindows.Add(window2);
                        }
                        else
                        {
                            Dte.MainWindow.LinkedWindows.Add(window);
                        }
                    }
                    catch (Exception ex) { }
                }
                window.SetFocus();
                
            }
            // Runs on every call, so a window the user has hidden is shown again rather than
            // created a second time.
            if (!issues.ActiveWindow.Visible)
            {
                issues.ActiveWindow.Visible = true;
            }
            return issues;
        }

        /// <summary>
        /// Same lazy creation as GetIssuesWindow, but for the Dependencies control, which receives
        /// this manager as ShellManager.
        /// </summary>
        private Dependencies GetDependenciesWindow()
        {
            Windows2 toolWin = (Windows2) Dte.Windows;
            if (dependencies == null)
            {
                object objTemp = null;
                Assembly asm = Assembly.GetExecutingAssembly();
                Window window = toolWin.CreateToolWindow2(addInInstance, //AddIn Instance
                                                          asm.Location, //Path to dll
                                                          "SqlCodeGuard.Addin.Dependencies",
                                                          "Dependencies", //Window title
                                                          "{4044EF4F-8965-4D6D-92B9-3434F59B4749}" + Guid.NewGuid(),
                                                          ref objTemp);
                dependencies = objTemp as Dependencies;
                dependencies.ShellManager = this;
                dependencies.ToolWindow = window;
                window.Linkable = true;
                window.IsFloating = false;
                window.Caption = "Dependencies";
                window.Visible = true;
                if (ssmsVersion != SSMSversionEnum.SSMS2012)
                {
                    try
                    {
                        window.Height = 300;
                        window.Width = 200;

                        if (issues != null)
                        {
                            // The frame is built with the Issues window first here as well, so the
                            // tab order is the same whichever window is created second.
                            Window window2 = toolWin.CreateLinkedWindowFrame(issues.ActiveWindow, dependencies.ToolWindow,
                                                                             vsLinkedWindowType.vsLinkedWindowTypeTabbed);

                            // The tabbed frame takes the Issues window's height.
                            window2.Height = issues.Height;
                            Dte.MainWindow.LinkedWindows.Add(window2);
                        }
                        else
                        {
                            Dte.MainWindow.LinkedWindows.Add(window);
                        }
                    }
                    catch (Exception ex) { }
                }
                window.SetFocus();
            }
            if (!dependencies.ToolWindow.Visible)
            {
                dependencies.ToolWindow.Visible = true;
            }
            return dependencies;
        }

        /// <summary>
        /// Unlike the other two getters, this one casts and wires the control only after sizing and
        /// docking, and it links only its own window to the main window.
        /// </summary>
        internal CodeOutline GetCodeOutlineWindow()
        {
            Windows2 toolWin = (Windows2)Dte.Windows;
            if (codeOutline == null)
            {
                object objTemp = null;
                Assembly asm = Assembly.GetExecutingAssembly();
                Window window = toolWin.CreateToolWindow2(addInInstance, //AddIn Instance
                                                          asm.Location, //Path to dll
                                                          "SqlCodeGuard.Addin.CodeOutline",
                                                          "Code Outline", //Window title
                                                          "{4044EF4F-8965-4D6D-92B9-3434F59B4759}" + Guid.NewGuid(),
                                                          ref objTemp);
                window.Linkable = true;
                window.IsFloating = false;
                window.Caption = "Code Outline";
                window.Visible = true;
                if (ssmsVersion != SSMSversionEnum.SSMS2012)
                {
                    try
                    {
                        window.Height = 300;
                        window.Width = 200;

                        Dte.MainWindow.LinkedWindows.Add(window);
                    }
                    catch (Exception ex) { }
                }
                codeOutline = objTemp as CodeOutline;
                codeOutline.Manager = this;
                codeOutline.ActiveWindow = window;
                window.SetFocus();
            }
            if (!codeOutline.ActiveWindow.Visible)
            {
                codeOutline.ActiveWindow.Visible = true;
            }
            return codeOutline;
        }


        /// <summary>
        /// Check that document is exists (since user can close it)
        /// </summary>
        internal bool IsDocumentOpen(Document doc)
        {
            // Compares each document DTE currently lists against doc by reference, so a document
            // the user has closed gives false.
            foreach (Document tmp in Dte.Documents)
                if (tmp == doc)
                    return true;
            return false;
        }


        /// <summary>
        /// Try analyze current results window
        /// </summary>
        internal void RunAnalysisOnActiveDocument()
        {
            // Any failure, including one during window creation, is traced and logged rather than
            // passed to the command dispatcher.
            try
            {
                IssuesWindow issuesWindow = GetIssuesWindow();
                // Script analysis always runs in full mode, not summary mode.
                issuesWindow.summaryMode = false;
                issuesWindow.ActiveWindow.SetFocus();
                TextDocument doc = GetActiveTextDocument();
                resetOnAnalyze = true;
                // When nothing is active, or the active document is not a text document, the
                // Issues window is still shown but no analysis runs.
                if (doc != null)
                {
                    GetIssuesWindow().ActiveDocument =
                        Dte.Application.ActiveDocument;

                    TextPoint txtPoint = doc.StartPoint;
                    EditPoint edPoint = doc.CreateEditPoint(txtPoint);
                    // Reads the whole buffer, from its start point to its end point, as one
                    // string.
                    string queryText = edPoint.GetText(doc.EndPoint);

                    // Copies the editor document's own tab size to the analyser before running;
                    // database analyses take it from dtehelper.GetTabSize instead.
                    GetIssuesWindow().GetAnalyser().TabSize = doc.TabSize;
                    GetIssuesWindow().RunAnalyze(queryText);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
                SqlCodeGuardEnvironment.LogException(ex);
            }
        }

        internal void ShowCodeOutline()
        {
            // Unlike ShowDependencies, this has no try block, so exceptions from window creation
            // reach the caller.
            GetCodeOutlineWindow();
        }

        internal void ShowDependencies()
        {
            try
            {
                Dependencies dependencies = GetDependenciesWindow();
                dependencies.ToolWindow.SetFocus();
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
                SqlCodeGuardEnvironment.LogException(ex);
            }
        }


        /// <summary>
        /// Display database object
        /// </summary>
        internal Document OpenObjectDocument(DatabaseObject db)
        {
            // If this object's editor is cached and still open, it is activated and returned, so
            // each object gets at most one live editor from this method.
            Document doc;
            if (documents.TryGetValue(db, out doc) && IsDocumentOpen(doc))
            {
                doc.Activate();
                return doc;
            }

            // The new editor is read from ActiveDocument right after the command; when that is
            // null, nothing is cached and null is returned.
            Dte.ExecuteCommand("File.NewFile", string.Empty);
            doc = Dte.ActiveDocument;
            
            if (doc != null)
            {
                documents[db] = doc;
                TextDocument txtDoc = (TextDocument) doc.Object(null);
                EditPoint edpoint = txtDoc.EndPoint.CreateEditPoint();
                string scriptText = db.ToSql();

                // Parses only when there is no XML tree; ClearXml below drops the tree again after
                // use.
                if (db.ParsedXml == null)
                {
                    db.Parse(false);
                }


                string nametoFind = string.Empty;

                // Maps the object type to the parse-tree node name of its CREATE statement; a type
                // not listed leaves the name empty.
                switch (db.Type)
                {
                    case "Table":
                    case "TotalXmlIndex":
                        nametoFind = "create_index_statement";
                        break;
                    case "view":
                        nametoFind = "create_view_statement";
                        break;
                    case "trigger":
                    case "_trigger_for_mssql2005":
                    case "_trigger_for_mssql2008":
                        nametoFind = "create_trigger_statement";
                        break;
                    case "stored_procedure":
                    case "stored_procedure_for_mssql2005":
                    case "stored_procedure_for_mssql2008":
                        nametoFind = "create_procedure_statement";
                        break;
                    case "UserDefinedFunction":
                        nametoFind = "create_function_statement";
                        break;
                }

                XNode node = null;
                // Only the first matching node is used.
                IEnumerable<XNode> iEnum = db.ParsedXml.GetAllNodesByName(nametoFind);
                foreach (var iElm in iEnum)
                {
                    node = iElm;
                    break;
                }
                // Overwrites the six characters at the offset of the statement's parent sql_clause
                // with "CREATE". For example, with offset 10 and a 50-character script, characters
                // 0–9 are kept, "CREATE" follows, and the text resumes at character 16. The length
                // check requires the script to run past offset plus 6.
                if (node != null)
                {
                    node = node.Parent;
                    if (node != null)
                        if (node.Name == "sql_clause")
                            if (scriptText.Length > node.SOURCE_BEGIN_OFFSET + 6)
                                scriptText = scriptText.Substring(0, node.SOURCE_BEGIN_OFFSET) +
                                             "CREATE"
                                             + scriptText.Substring(node.SOURCE_BEGIN_OFFSET + 6);
                }
                db.ClearXml();

                // The header is "-- " followed by the database name and two line breaks, so the
                // script starts after one blank line.
                edpoint.Insert("-- " + db.Database.Name);
                edpoint.Insert("\r\n");
                edpoint.Insert("\r\n");
                edpoint.Insert(scriptText);
                // Marking the document saved makes the inserted text count as unmodified.
                doc.Saved = true;
            }
            return doc;
        }


        /// <summary>
        /// Checks the connection and prepares the Dependencies window on the calling thread, then
        /// loads the selected object and its dependences on a pool thread.
        /// </summary>
        internal void StartDatabaseAnalysis()
        {
            try
            {
                ConnectionInfo connInfo = GetCurrentConnectionInfo();
                // With no connection, or one without a database name, only a red status is set.
                if (connInfo == null || connInfo.DatabaseName == null)
                {
                    GetDependenciesWindow().SetStatus("Connection not selected", Color.Red);
                    return;
                }

                // Disabling here is paired with SetReady(true) at the end of the pool work, on
                // both the success path and the failure path.
                GetDependenciesWindow().SetReady(false);
                GetDependenciesWindow().SetStatus("Dependence analyze processing...", Color.Blue);
                GetDependenciesWindow().ShowStatus("Dependence analyze processing...");
                // The analyser's abort state and database contents are reset before the work is
                // queued.
                GetDependenciesWindow().GetAnalyser().ResetAbort();
                GetDependenciesWindow().GetAnalyser().Database.Clear();

                ThreadPool.QueueUserWorkItem(delegate
                                                 {

                                                     try
                                                     {
                                                         // A new dependence analyser is created on the worker
                                                         // and then given the connection before any objects
                                                         // are opened.
                                                         GetDependenciesWindow().GetAnalyser().CreateNewDependenceAnalyzer();


                                                         GetDependenciesWindow().GetAnalyser().Database.Connection.
                                                             Assign(connInfo);

                                                         GetDependenciesWindow().ShowStatus("Open Objects...");

                                                         // Opens the object named by the connection's
                                                         // database, schema and object name together with its
                                                         // dependences; a null result gives the red "Cannot
                                                         // find database" status.
                                                         DependenciesObjectInfo dependence =
                                                             GetDependenciesWindow().GetAnalyser().OpenObjectWithDependences(connInfo.DatabaseName,
                                                                 connInfo.Schema,
                                                                 connInfo.ObjectName);
                                                         if (dependence != null)
                                                         {
                                                             GetDependenciesWindow().BuildDependences(dependence);
                                                             GetDependenciesWindow().ShowStatus(string.Empty);
                                                         }
                                                         else
                                                         {
                                                             GetDependenciesWindow().SetStatus("Cannot find database",
                                                                                            Color.Red);
                                                         }
                                                         // The ready state is restored through Invoke, so it
                                                         // runs on the window's UI thread.
                                                         GetDependenciesWindow().Invoke(new Action(() =>
                                                                                                 GetDependenciesWindow().SetReady(true)));
                                                         
                                                        
                                                     }
                                                     catch (Exception ex)
                                                     {
                                                         // On an exception the window is made ready again.
                                                         GetDependenciesWindow().SetStatus(ex.ToString(), Color.Red);
                                                         GetDependenciesWindow().Invoke(new Action(() =>
                                                                                                 GetDependenciesWindow().SetReady(true)));
                                                         Trace.TraceError(ex.Message);
                                                         Trace.TraceError(ex.StackTrace);
                                                         SqlCodeGuardEnvironment.LogException(ex);
                                                     }
                                                 });
            }
            catch (Exception ex)
            {
                // Only exceptions from the synchronous setup reach here; the delegate handles
                // exceptions from the worker itself.
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
                SqlCodeGuardEnvironment.LogException(ex);
            }
        }



        internal void StartFullAnalysis()
        {
            try
            {
                // Analyses the whole connected database in full mode rather than summary mode.
                ConnectionInfo connInfo = GetCurrentConnectionInfo();
                if (connInfo == null || connInfo.DatabaseName == null)
                {
                    GetIssuesWindow().SetStatus("Connection not selected", Color.Red);
                    return;
                }

                GetIssuesWindow().summaryMode = false;
                resetOnAnalyze = false;
                GetIssuesWindow().SetControlsEnabled(false);

                // Drops the cached object editors, so OpenObjectDocument opens new ones for the
                // new results.
                documents.Clear();

                GetIssuesWindow().SetStatus("Analyze processing...", Color.Blue);
                GetIssuesWindow().SetStatus("Analyze processing...");
                GetIssuesWindow().GetAnalyser().Database.Clear();
                GetIssuesWindow().GetAnalyser().ResetAbort();

                // No single document is analysed, so the tab size comes from dtehelper for the
                // DTE; this requires dtehelper to be assigned.
                GetIssuesWindow().GetAnalyser().TabSize = dtehelper.GetTabSize( (DTE) Dte);

                // The unparsed flag is cleared before the run; the quick analysis does not reset
                // it.
                GetIssuesWindow().hasUnparsed = false;

                AnalyseDatabase(connInfo);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
                SqlCodeGuardEnvironment.LogException(ex);
            }
        }


        /// <summary>
        /// Same as the full analysis, but in summary mode.
        /// </summary>
        internal void StartQuickAnalysis()
        {
            try
            {
                ConnectionInfo info = GetCurrentConnectionInfo();
                if (info == null || info.DatabaseName == null)
                {
                    GetIssuesWindow().SetStatus("Connection not selected", Color.Red);
                    return;
                }

                GetIssuesWindow().SetControlsEnabled(false);
                // Summary mode, and summary items from any earlier quick run are cleared before
                // reading.
                GetIssuesWindow().summaryMode = true;

                resetOnAnalyze = false;
                GetIssuesWindow().SetStatus("Analyze processing...");

                documents.Clear();
                GetIssuesWindow().summaryItems.Clear();

                GetIssuesWindow().GetAnalyser().Database.Clear();
                GetIssuesWindow().GetAnalyser().ResetAbort();
                GetIssuesWindow().GetAnalyser().TabSize = dtehelper.GetTabSize((DTE)Dte);

                // Copies the Issues window's unparseble setting into the reader's settings before
                // the database is read; the full analysis skips this step.
                GetIssuesWindow().GetAnalyser().dbReader.SqlCodeGuardSettings.unparseble
                    = GetIssuesWindow().unparseble;
                AnalyseDatabase(info);
            }
            catch (Exception ex)
            {
                // Unlike the full analysis, a setup failure here is also shown as a red status.
                GetIssuesWindow().SetStatus(ex.Message, Color.Red);
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
                SqlCodeGuardEnvironment.LogException(ex);
            }
        }

        /// <summary>
        /// Reads and analyses the connected database on a pool thread.
        /// </summary>
        private void AnalyseDatabase(ConnectionInfo connInfo)
        {
            // Assigns the connection and fills the database on a pool thread, so the caller
            // returns at once while the controls stay disabled.
            ThreadPool.QueueUserWorkItem(delegate
                                             {
                                                 try
                                                 {
                                                     
                                                     GetIssuesWindow().GetAnalyser().Database.Connection.Assign(connInfo);
                                                     GetIssuesWindow().GetAnalyser().FillDatabase();
                                                     GetIssuesWindow().SetStatus(string.Empty);
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     // The error status is set through Invoke. For
                                                     // database Sales and message Timeout it reads
                                                     // "Exception occurred while analyzing database
                                                     // Sales: Timeout".
                                                     GetIssuesWindow().Invoke(
                                                         new Action<string, Color>(
                                                             GetIssuesWindow().SetStatus),
                                                         new object[]
                                                             {
                                                                 string.Format(
                                                                     "Exception occurred while analyzing database {0}: {1}",
                                                                     connInfo.DatabaseName, ex.Message),
                                                                 Color.Red
                                                             });
                                                     
                                                     Trace.TraceError(ex.Message);
                                                     Trace.TraceError(ex.StackTrace);
                                                     SqlCodeGuardEnvironment.LogException(ex);
                                                 }
                                                 finally
                                                 {
                                                     // Always re-enables the controls that
                                                     // StartFullAnalysis or StartQuickAnalysis disabled,
                                                     // whether FillDatabase succeeded or failed.
                                                     GetIssuesWindow().Invoke(
                                                         new Action(() => GetIssuesWindow().SetControlsEnabled(true)));
                                                 }
                                             });
        }



        /// <summary>
        /// Return active document
        /// </summary>
        internal TextDocument GetActiveTextDocument()
        {
            // Returns null when no document is active or when the active document's object is not
            // a TextDocument.
            Document active = Dte.Application.ActiveDocument;
            if (active == null) return null;
            return active.Object(null) as TextDocument;
        }

        internal void SelectIssues()
        {
            try
            {
                // Failures are logged and shown to the user in a message box instead of being
                // traced.
                GetIssuesWindow().GetAnalyser().SelectIssues(true, string.Empty);
            }
            catch (Exception ex)
            {
                SqlCodeGuardEnvironment.LogException(ex);
                MessageBox.Show(ex.Message, SqlCodeGuard.Core.Constants.SQLCODEGUARD_MESSAGEBOX_TITLE, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Return current connection info
        /// </summary>
        private ConnectionInfo GetCurrentConnectionInfo()
        {
            // Passes the call to dtehelper; callers treat a null result, or a null DatabaseName,
            // as no selected connection.
            return dtehelper.GetActiveWindowConnection();
        }

        /// <summary>
        /// Works like OpenObjectDocument without caching or a header: it opens a new file, appends
        /// text at its end, marks it saved, and returns null if no document became active.
        /// </summary>
        public Document CreateNewEditor(string text)
        {
            Dte.ExecuteCommand("File.NewFile", string.Empty);
            Document doc = Dte.ActiveDocument;
            if (doc != null)
            {
                TextDocument txtDoc = (TextDocument) doc.Object(null);
                EditPoint edpoint = txtDoc.EndPoint.CreateEditPoint();
                edpoint.Insert(text);
                doc.Saved = true;
            }
            return doc;
        }
    }
    #endregion
}
