// Stand-in for SSMS / Visual Studio as an add-in host: it owns the DTE (EnvDTE80.DTE2) handed to the
// add-ins, connects IDTExtensibility2 add-ins, keeps documents as in-memory text, routes commands to
// the add-ins' IDTCommandTarget, shows tool windows as WinForms forms (only when asked) and serves
// SSMS's Object Explorer selection through ServiceCache.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace HostStandIn
{
    /// <summary>
    /// The host. A program creates it, connects an add-in, opens documents and runs commands; tool
    /// windows are real controls from the start, and their forms are shown once ShowWindows is set (or
    /// Run is called).
    /// </summary>
    public sealed class Host : IDisposable
    {
        private readonly DteObject dte;
        private readonly List<AddInObject> addIns = new List<AddInObject>();
        private readonly ObjectExplorerService objectExplorer = new ObjectExplorerService();
        private readonly ServiceProvider services = new ServiceProvider();
        private readonly ErrorListObject errorList;
        private MainForm mainForm;
        private bool showWindows;
        private int newFiles;

        internal readonly DocumentsObject DocumentList = new DocumentsObject();
        internal readonly WindowsObject WindowList;
        internal readonly WindowObject Main;
        internal readonly StatusBarObject Status;
        internal readonly CommandsObject CommandList;
        internal readonly CommandBarsObject Bars = new CommandBarsObject();
        internal readonly List<WindowObject> ToolWindowList = new List<WindowObject>();
        internal readonly List<Form> Forms = new List<Form>();
        internal readonly Dictionary<string, PropertiesObject> PropertyPages = new Dictionary<string, PropertiesObject>();
        internal DocumentObject ActiveDocumentObject;

        /// <summary>Creates the host with its menu bar (File with New File, Tools), the editor's context menu, and makes it SSMS's service provider.</summary>
        public Host()
        {
            TabSize = 4;
            dte = new DteObject(this);
            WindowList = new WindowsObject(this);
            Main = new WindowObject(this, "Host", null) { IsMain = true };
            Status = new StatusBarObject(this);
            CommandList = new CommandsObject(this);
            errorList = new ErrorListObject(this);

            CommandBarObject menuBar = new CommandBarObject(this, "MenuBar");
            foreach (string menu in new[] { "File", "Tools" })
            {
                menuBar.Controls.List.Add(new CommandBarControlObject(this, menu, null, new CommandBarObject(this, menu)));
            }
            new CommandBarObject(this, "SQL Files Editor Context");
            CommandObject newFile = new CommandObject(this, "File.NewFile", "New File", null,
                vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled);
            newFile.Run = () => NewDocument(string.Empty, null);
            CommandList.List.Add(newFile);
            newFile.AddControl(Bars.get_Item("File"), 1);

            services.Services[typeof(IObjectExplorerService)] = objectExplorer;
            services.Services[typeof(Microsoft.VisualStudio.Shell.Interop.SVsErrorList)] = errorList.Proxy;
            ServiceCache.ServiceProvider = services;
        }

        /// <summary>The DTE the add-ins get.</summary>
        public DTE2 Dte
        {
            get { return (DTE2)dte.Proxy; }
        }

        /// <summary>The tab size of documents opened from now on.</summary>
        public int TabSize { get; set; }

        /// <summary>Whether forms are shown; setting it shows the main window and the visible tool windows.</summary>
        public bool ShowWindows
        {
            get { return showWindows; }
            set
            {
                showWindows = value;
                if (value)
                {
                    ShowMainWindow();
                    ToolWindowList.ForEach(w => w.Show());
                }
            }
        }

        /// <summary>The tool windows the add-ins created, in order; Window.Object is the hosted control.</summary>
        public IList<Window> ToolWindows
        {
            get { return ToolWindowList.Select(w => (Window)w.Proxy).ToList(); }
        }

        /// <summary>The error list's rows (description | file | line | column).</summary>
        public IList<string> ErrorList
        {
            get { return errorList.Rows; }
        }

        /// <summary>Goes to the error list's task at that row, as a double-click does.</summary>
        public void NavigateToError(int row)
        {
            errorList.Tasks[row].NavigateTo();
        }

        /// <summary>The status bar text.</summary>
        public string StatusText
        {
            get { return Status.Text; }
        }

        /// <summary>
        /// Connects an add-in as the host does: its ProgID is its class's full name (its commands are
        /// named "ProgID.name"), OnConnection gets the DTE and the AddIn, and a Startup connection is
        /// followed by OnStartupComplete.
        /// </summary>
        public AddIn Connect(IDTExtensibility2 addIn, ext_ConnectMode connectMode = ext_ConnectMode.ext_cm_Startup)
        {
            AddInObject addInObject = new AddInObject(dte, addIn.GetType().FullName, addIn);
            addIns.Add(addInObject);
            Array custom = new object[0];
            addIn.OnConnection(dte.Proxy, connectMode, addInObject.Proxy, ref custom);
            if (connectMode == ext_ConnectMode.ext_cm_Startup)
            {
                addIn.OnStartupComplete(ref custom);
            }
            return (AddIn)addInObject.Proxy;
        }

        /// <summary>Opens a file (or activates it if open); with a project file, the document belongs to that project.</summary>
        public Document OpenFile(string path, string projectFile = null)
        {
            return (Document)OpenDocument(path, projectFile).Proxy;
        }

        /// <summary>Opens a new, active document holding the text; with a project file, it lies in that project's folder.</summary>
        public Document OpenText(string text, string projectFile = null)
        {
            return (Document)NewDocument(text, projectFile).Proxy;
        }

        /// <summary>Runs a command as if chosen from a menu; true when the command handled it.</summary>
        public bool RunCommand(string name)
        {
            return Route(name, string.Empty);
        }

        /// <summary>Sets an option that DTE.get_Properties(category, page) then lists.</summary>
        public void SetProperty(string category, string page, string name, object value)
        {
            PropertiesObject properties;
            if (!PropertyPages.TryGetValue(category + "\\" + page, out properties))
            {
                PropertyPages[category + "\\" + page] = properties = new PropertiesObject();
            }
            properties.List.RemoveAll(p => p.Name == name);
            properties.List.Add(new PropertyObject(name, value));
        }

        /// <summary>Adds (or replaces) a service that ServiceCache and the DTE's QueryService hand out by its service type.</summary>
        public void AddService(Type serviceType, object service)
        {
            services.Services[serviceType] = service;
        }

        internal object QueryService(Guid serviceType)
        {
            return services.Services.Where(s => s.Key.GUID == serviceType).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>Selects the Object Explorer node of a URN (e.g. Server[@Name='x']/Database[@Name='y']) under a connection.</summary>
        public void SelectObjectExplorerNode(SqlOlapConnectionInfoBase connection, string urn)
        {
            objectExplorer.Select(connection, urn);
        }

        /// <summary>Processes window messages until the condition holds or the time is up; false on time-out.</summary>
        public bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > timeout)
                {
                    return false;
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Shows the windows and processes messages until the main window is closed.</summary>
        public void Run()
        {
            ShowWindows = true;
            Application.Run(MainForm());
        }

        /// <summary>Shuts the add-ins down as the host does when it closes, and closes the windows.</summary>
        public void Dispose()
        {
            foreach (AddInObject addIn in addIns)
            {
                IDTExtensibility2 extensibility = (IDTExtensibility2)addIn.Object;
                Array custom = new object[0];
                extensibility.OnBeginShutdown(ref custom);
                extensibility.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            }
            addIns.Clear();
            Forms.ForEach(f => f.Dispose());
            if (ServiceCache.ServiceProvider == services)
            {
                ServiceCache.ServiceProvider = null;
            }
        }

        /// <summary>
        /// Runs a command: the host's own, or an add-in's through QueryStatus (it must say enabled) and
        /// Exec. Returns the handled flag.
        /// </summary>
        internal bool Route(string name, string args)
        {
            CommandObject command = CommandList.Find(name);
            if (command == null)
            {
                throw new ArgumentException(string.Format("Command \"{0}\" is not valid.", name));
            }
            if (command.Run != null)
            {
                command.Run();
                return true;
            }
            IDTCommandTarget target = (IDTCommandTarget)command.AddIn.Object;
            vsCommandStatus status = command.Status;
            object text = null;
            target.QueryStatus(command.Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
            {
                throw new InvalidOperationException(string.Format("Command \"{0}\" is not available.", name));
            }
            object varIn = args;
            object varOut = null;
            bool handled = false;
            target.Exec(command.Name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            return handled;
        }

        internal DocumentObject OpenDocument(string fileName, string projectFile)
        {
            DocumentObject document = DocumentList.Open.FirstOrDefault(d => d.FullName == fileName)
                ?? DocumentList.Open.FirstOrDefault(d => d.FullName == Path.GetFullPath(fileName));
            if (document == null)
            {
                document = AddDocument(Path.GetFullPath(fileName), File.ReadAllText(fileName), projectFile);
            }
            document.Activate();
            return document;
        }

        /// <summary>A new document named as the host names new files; it becomes the active one.</summary>
        internal DocumentObject NewDocument(string text, string projectFile)
        {
            string name = string.Format("SQLQuery{0}.sql", ++newFiles);
            if (projectFile != null)
            {
                name = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(projectFile)), name);
            }
            DocumentObject document = AddDocument(name, text, projectFile);
            document.Activate();
            return document;
        }

        private DocumentObject AddDocument(string fullName, string text, string projectFile)
        {
            DocumentObject document = new DocumentObject(this, fullName, text,
                projectFile == null ? null : new ProjectObject(Path.GetFullPath(projectFile)));
            DocumentList.Open.Add(document);
            if (mainForm != null)
            {
                mainForm.AddDocument(document);
            }
            return document;
        }

        internal void Activate(DocumentObject document)
        {
            ActiveDocumentObject = document;
            if (mainForm != null)
            {
                mainForm.SelectDocument(document);
            }
        }

        internal void Close(DocumentObject document)
        {
            DocumentList.Open.Remove(document);
            if (ActiveDocumentObject == document)
            {
                ActiveDocumentObject = DocumentList.Open.LastOrDefault();
            }
            if (mainForm != null)
            {
                mainForm.RemoveDocument(document);
            }
        }

        internal void MenuChanged()
        {
            if (mainForm != null)
            {
                mainForm.BuildMenu();
            }
        }

        internal void StatusChanged()
        {
            if (mainForm != null)
            {
                mainForm.ShowStatus();
            }
        }

        /// <summary>The host's main form, made on first need.</summary>
        internal Form MainForm()
        {
            if (mainForm == null)
            {
                mainForm = new MainForm(this);
                Forms.Add(mainForm);
                DocumentList.Open.ForEach(mainForm.AddDocument);
                if (ActiveDocumentObject != null)
                {
                    mainForm.SelectDocument(ActiveDocumentObject);
                }
            }
            return mainForm;
        }

        internal void ShowMainWindow()
        {
            if (showWindows)
            {
                MainForm().Show();
            }
        }
    }
}
