using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System.Runtime.InteropServices;


namespace SqlCodeGuard.Addin
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    [ComVisible(true)]
    public partial class Connect : IDTCommandTarget, Extensibility.IDTExtensibility2
    {
        #region Members

        // variables for keeping the references to events
        private WindowEvents winEvents;
		private TextEditorEvents textEvents;
		private TaskListEvents taskEvents;
		private SolutionEvents solnEvents;
		private SelectionEvents selnEvents;
		private OutputWindowEvents outputEvents;
		private FindEvents findEvents;
		private DTEEvents dteEvents;
		private DocumentEvents docEvents;
		private DebuggerEvents debugEvents;
		private CommandEvents cmdEvents;
		private BuildEvents buildEvents;
        private ProjectItemsEvents miscEvts;
        private ProjectItemsEvents slnItmEvts;
        private ProjectItemsEvents projItmEvts;
        private ProjectsEvents projEvts;
        private TextDocumentKeyPressEvents txtDocKeyEvts;
        private CodeModelEvents cmEvts;
        private WindowVisibilityEvents winVisEvts;
        private DebuggerProcessEvents dbgPrcEvts;
        private DebuggerExpressionEvaluationEvents dbgExEvEvts;
        private PublishEvents pubEvts;

        private OutputWindowPane _SQLCGWindow;

        internal WindowManager Manager;

        public static IDTEHelper dtehelper;
        protected SSMSversionEnum SSMSVersion;

        private DTE2 _applicationObject;
        private AddIn _addInInstance;
        #endregion

        #region Ctor

        /// <summary>
        /// The constructor does no work; COM creates the add-in here and all setup waits for
        /// OnConnection, so nothing in the class is valid before that call.
        /// </summary>
        public Connect()
		{
            
        }
        #endregion
        #region IDTExtensibility2 Members
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            try
            {
                _addInInstance = (AddIn)addInInst;
                _applicationObject = (EnvDTE80.DTE2)_addInInstance.DTE;

                // The WindowManager is given dtehelper and SSMSVersion as they are at this point;
                // both must be set before OnConnection runs, or the manager keeps their defaults.
                this.Manager = new WindowManager(_applicationObject, _addInInstance);
                Manager.dtehelper = dtehelper;
                Manager.ssmsVersion = SSMSVersion;

                // Commands are only created on Startup and UISetup; other connect modes only build
                // the WindowManager, so the commands must already exist from an earlier run.
                if (connectMode == Extensibility.ext_ConnectMode.ext_cm_Startup || connectMode == Extensibility.ext_ConnectMode.ext_cm_UISetup)
                {
                    Commands2 commands = (Commands2)_applicationObject.Commands;

                    #region Cleanup
                    // A failure while deleting old commands is ignored so that command creation
                    // below still runs.
                    try
                    {
                        // Any earlier registration of the RunAll command is deleted before it is
                        // added again, so that AddCommand does not meet a name that is already
                        // taken.
                        foreach (Command cmd in commands)
                        {
                            // Both halves of this condition test the same prefix, so only RunAll
                            // is cleared; AboutWindow and LoadToSmartCodeNavigator are left as
                            // they are.
                            if (cmd.Name.StartsWith(this.GetType().FullName + ".Reports.RunAll") || cmd.Name.StartsWith(this.GetType().FullName + ".Reports.RunAll"))
                                cmd.Delete();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    #endregion

                    AddCommand("Reports.RunAll",
                                    "DeliveredReports Add-In",
                                    "Executes the command for the Add-in.");

                    AddCommand("Reports.AboutWindow",
                                  "DeliveredReports Add-In - Help & About",
                                    " Help & About .");

                    AddCommand("Reports.LoadToSmartCodeNavigator",
                                   "Delivered Reports SCN tools - Load to Smart Code Navigator",
                                     string.Empty);

                    
                }
            }
            catch (Exception ex)
            {
                // The message box shows the message and stack trace, and the exception is then
                // rethrown so that the host still sees that the connection failed.
                string msg = ex.Message + System.Environment.NewLine + ex.StackTrace;
                MessageBox.Show(msg, "Error In SqlCodeGuard:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Every events object is kept in a field; if the object lived only in a local, it could be
        /// collected and its handlers would stop firing.
        /// </summary>
        private void RegisterEvents()
        {
            try
            {
                EnvDTE.Events events = this._applicationObject.Events;
                winEvents = events.get_WindowEvents(null);
                textEvents = events.get_TextEditorEvents(null);
                taskEvents = events.get_TaskListEvents(string.Empty);
                solnEvents = events.SolutionEvents;
                selnEvents = events.SelectionEvents;
                outputEvents = events.get_OutputWindowEvents(string.Empty);
                findEvents = events.FindEvents;
                dteEvents = events.DTEEvents;
                docEvents = events.get_DocumentEvents(null);
                debugEvents = events.DebuggerEvents;
                // An all-zero GUID with id 0 asks for events from every command rather than one
                // command.
                cmdEvents = events.get_CommandEvents("{00000000-0000-0000-0000-000000000000}", 0);
                buildEvents = events.BuildEvents;
                miscEvts = events.MiscFilesEvents;
                slnItmEvts = events.SolutionItemsEvents;
                // The events below exist only on Events2, so the cast requires a host whose Events
                // object implements it.
                projItmEvts = ((Events2)events).ProjectItemsEvents;
                projEvts = ((Events2)events).ProjectsEvents;
                txtDocKeyEvts = ((Events2)events).get_TextDocumentKeyPressEvents(null);
                cmEvts = ((Events2)events).get_CodeModelEvents(null);
                winVisEvts = ((Events2)events).get_WindowVisibilityEvents(null);
                dbgPrcEvts = ((Events2)events).DebuggerProcessEvents;
                dbgExEvEvts = ((Events2)events).DebuggerExpressionEvaluationEvents;
                pubEvts = ((Events2)events).PublishEvents;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }
		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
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
		/// <seealso class='Exec' />
        public void QueryStatus(string commandName, EnvDTE.vsCommandStatusTextWanted neededText, ref EnvDTE.vsCommandStatus status, ref object commandText)
		{
            // Status is set only when no text is requested; names that are not listed leave status
            // as the caller passed it.
            if (neededText == EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                if (commandName == this.GetType().FullName + ".Reports.RunAll")
                {
                    status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
                }
                else if (commandName == this.GetType().FullName + ".Reports.AboutWindow")
                {
                    status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
                }
                else if (commandName == this.GetType().FullName + ".Reports.LoadToSmartCodeNavigator")
                {
                    status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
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
        public void Exec(string commandName, EnvDTE.vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
            try
            {
                // handled stays false for options other than DoDefault and for unknown names, so
                // the host can route those commands elsewhere.
                handled = false;
                if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
                {
                    // Command names are the full type name plus the suffix, so renaming the class
                    // or its namespace breaks the match with the registered commands.
                    if (commandName == this.GetType().FullName + ".Reports.RunAll")
                    {
                        this.Manager.RunAnalysisOnActiveDocument();
                        handled = true;
                        return;
                    }
                    else if (commandName == this.GetType().FullName + ".Reports.AboutWindow")
                    {
                        this.Manager.ShowDependencies();
                        handled = true;
                        return;
                    }
                    else if (commandName == this.GetType().FullName + ".Reports.LoadToSmartCodeNavigator")
                    {
                        this.Manager.GetCodeOutlineWindow();
                        handled = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message + System.Environment.NewLine + ex.StackTrace;
                // Errors from any of the three commands are shown under this caption and then
                // rethrown.
                MessageBox.Show(msg, "Failed to load configuration file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }


		}

        #endregion
	}
}
