using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using SqlCodeGuard.Core;

namespace SqlCodeGuard.Addin.VS2010
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    [ComVisible(true)]
    
    public partial class Connect : IDTCommandTarget, IDTExtensibility2
    {
        private DTE2 _dte;
        private AddIn _addInInstance;
        /// <summary>
        /// Path of the settings file last loaded into the analyser. It is compared on every check
        /// so the file is only reloaded when the source changes.
        /// </summary>
        private string _settingsPath = string.Empty;
        /// <summary>
        /// Label passed to the settings dialog: the project name when a project settings file is
        /// used, otherwise "Solution folders".
        /// </summary>
        private string _settingsLabel = string.Empty;
        private ErrorListProvider _errorList;
        private CodeGuardAnalyser _analyzer;
        
        /// <summary>Implements the constructor for the Add-in object.</summary>
        public Connect()
        {
        }

        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            _dte = (DTE2)application;
            _addInInstance = (AddIn)addInInst;

            try
            {
                // Commands are only (re)created when loading after startup or during UI setup.
                // Other connect modes reuse the commands already registered.
                if (connectMode == ext_ConnectMode.ext_cm_AfterStartup || connectMode == ext_ConnectMode.ext_cm_UISetup)
                {
                    //Remove previously registered commands and register them again.
                    Commands2 commands = (Commands2)_dte.Commands;
                    // GetType() concatenated with "." yields the full type name plus dot, the same
                    // prefix the host gives this add-in's commands. Deleting them first avoids
                    // duplicate-name failures when they are added again.
                    foreach(Command command in commands)
                        if (command.Name.StartsWith(this.GetType() + ".") || command.Name.StartsWith(this.GetType() + "."))
                            command.Delete();
                    AddCommand("Analyze", "CodeGuard Analyze", string.Empty);
                    AddCommand("CodeGuardSetup", "CodeGuard Setup", string.Empty);
                }
            }
            catch (System.Exception ee)
            {
                // The exception is rethrown after being shown so the host still sees the load
                // fail.
                System.Windows.Forms.MessageBox.Show(ee.Message);
                throw;
            }

        }


        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />		
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref System.Array custom)
        {
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref System.Array custom)
        {
        }
        
        /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
        /// <param term='commandName'>The name of the command to determine state for.</param>
        /// <param term='neededText'>Text that is needed for the command.</param>
        /// <param term='status'>The state of the command in the user interface.</param>
        /// <param term='commandText'>Text requested by the neededText parameter.</param>
        /// <seealso class='IDTCommandTarget.QueryStatus' />
        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            // Status is only set when no text is requested. Unknown command names leave status as
            // the host passed it.
            if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                if(commandName == this.GetType().FullName + ".Analyze")
                {
                    status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                    return;
                }
                else if(commandName == this.GetType().FullName + ".CodeGuardSetup")
                {
                    status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                    return;
                }
            }
        }

        /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
        /// <param term='commandName'>The name of the command to execute.</param>
        /// <param term='executeOption'>Describes how the command should be run.</param>
        /// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
        /// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
        /// <param term='handled'>Informs the caller if the command was handled or not.</param>
        /// <seealso class='Exec' />
        public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            // Stays false unless one of this add-in's two commands matches, so the host can route
            // other commands elsewhere.
            handled = false;
            if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                try 
                {
                    if (commandName == this.GetType().FullName + ".Analyze")
                    {
                        handled = true;
                        RunAnalysis();
                        return;
                    }
                    else if (commandName == this.GetType().FullName + ".CodeGuardSetup")
                    {
                        handled = true;
                        ShowIssues();
                        return;
                    }
                }
                catch(System.Exception ee)
                {
                    // Errors are reported but not rethrown, so a failed command does not propagate
                    // into the host.
                    System.Windows.Forms.MessageBox.Show(ee.Message);
                }
            }
        }


        /// <summary>
        /// returns the active text document, null when there is none
        /// </summary>
        internal TextDocument GetActiveTextDocument()
        {
            Document document = _dte.Application.ActiveDocument;
            if (document == null) return null;

            return document.Object("TextDocument") as TextDocument;
        }

        /// <summary>
        /// runs analysis on the code in active window
        /// </summary>
        internal void RunAnalysis()
        {

            // The list is shown even when there is no active text document. In that case it is not
            // cleared, so entries from the previous run remain.
            Errors.Show();
            
            TextDocument doc = GetActiveTextDocument();
            bool unparsed = false;

            if (doc != null)
            {
                TextPoint start = doc.StartPoint;
                EditPoint sp = doc.CreateEditPoint(start);
                string code = sp.GetText(doc.EndPoint);
                Errors.Tasks.Clear();
                // GetAnalyser runs here, before CheckSolutionLevelSettings, which does nothing
                // while no analyser exists. Tab size is passed so reported columns line up with
                // the editor.
                GetAnalyser().TabSize = doc.TabSize;
                CheckSolutionLevelSettings();
                try
                {
                    // Refresh is suspended so adding many tasks does not redraw the list each
                    // time. The finally block resumes it even if GetIssues throws.
                    Errors.SuspendRefresh();

                    foreach (Issue issue in GetAnalyser().GetIssues(code, out unparsed))
                    {
                        Microsoft.VisualStudio.Shell.Task t = new Microsoft.VisualStudio.Shell.Task();
                        t.Category = TaskCategory.BuildCompile;
                        t.Text = string.Format("{0}: {1}. {2}", issue.ErrorCode, issue.ErrorText, issue.ErrorMessage);
                        t.Column = issue.Column;
                        t.Line = issue.Line;
                        // The full path is stored so t_Navigate can reopen the file later, even
                        // after another window becomes active.
                        t.Document = _dte.Application.ActiveDocument.FullName;

                        // Every task shares one handler, which reads the target file and position
                        // from the sender.
                        t.Navigate += new EventHandler(t_Navigate);

                        Errors.Tasks.Add(t);
                    }
                }
                finally
                {
                    Errors.ResumeRefresh();
                }
            }
        }

        void CheckSolutionLevelSettings()
        {
            // Without an analyser there is nothing to apply settings to. GetAnalyser calls this
            // again right after creating one.
            if (_analyzer == null) return;

            Document activeDocument = _dte.Application.ActiveDocument;
            string configPath = string.Empty;

            if (activeDocument != null)
            {
                ProjectItem item = activeDocument.ProjectItem;
                if (item != null && item.ContainingProject != null && !string.IsNullOrEmpty(item.ContainingProject.FullName))
                {
                    string projectDir = Path.GetDirectoryName(item.ContainingProject.FullName);
                    configPath = Path.Combine(projectDir, "CodeGuard.Settings.xml");
                    // A project-folder settings file wins only if it exists. Otherwise the path is
                    // cleared so the user-profile file is used.
                    if (File.Exists(configPath))
                        _settingsLabel = item.ContainingProject.Name;
                    else
                        configPath = string.Empty;
                }
            }

            if (string.Empty == configPath)
            {
                // Fallback under the roaming application data folder, e.g. ...\AppData\Roaming\SQL
                // Code Guard\CodeGuard.Settings.xml.
                configPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SQL Code Guard\CodeGuard.Settings.xml";
                _settingsLabel = "Solution folders";
            }

            // Settings are reloaded only when the chosen path differs from the last one. Edits to
            // the same file are not picked up until the path changes.
            if (_settingsPath != configPath)
            {
                _settingsPath = configPath;
                // Values are copied into the existing Settings object rather than replacing it, so
                // holders of that object see the new values.
                _analyzer.Settings.CopyFrom(SqlCodeGuardSettings.Load(_settingsPath));
            }
        }

        void t_Navigate(object sender, EventArgs e)
        {
            Microsoft.VisualStudio.Shell.Task t = (Microsoft.VisualStudio.Shell.Task)sender;

            // OpenFile opens the document in code view, or returns its existing window if it is
            // already open.
            Window w = _dte.OpenFile(EnvDTE.Constants.vsViewKindCode, t.Document);
            if(w != null)
            {
                TextDocument td = w.Document.Object("TextDocument") as TextDocument;
                // Passing false collapses the selection to the caret at the issue's line and
                // column instead of extending it.
                td.Selection.MoveTo(t.Line, t.Column, false);
                w.Activate();
            }
        }

        internal void ShowIssues()
        {
            try
            {
                // The settings source is resolved first so the dialog edits the file that applies
                // to the active document, labelled with _settingsLabel.
                CheckSolutionLevelSettings();
                GetAnalyser().SelectIssues(true, _settingsLabel);
 
            }
            catch (System.Exception ee)
            {
                // Failures are logged and shown here, so they never reach Exec's own handler.
                SqlCodeGuardEnvironment.LogException(ee);
                MessageBox.Show(ee.Message, "Settings", MessageBoxButtons.OK);
            }
          
        }

        ErrorListProvider Errors
        {
            get
            {
                // Created lazily on first use. The DTE object is used as the OLE service provider
                // the error list needs.
                return _errorList ?? (_errorList = new ErrorListProvider(new ServiceProvider(_dte as Microsoft.VisualStudio.OLE.Interop.IServiceProvider)));
            }
        }

        internal CodeGuardAnalyser GetAnalyser()
        {
            if (_analyzer == null)
            {
                _analyzer = new CodeGuardAnalyser();
                // A new analyser gets its settings immediately, so the first analysis already uses
                // the project or profile file.
                CheckSolutionLevelSettings();
            }
            return _analyzer;
        }

    }
}
