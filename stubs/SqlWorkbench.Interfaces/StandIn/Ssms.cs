// Stand-in for SQL Server Management Studio itself (2008 R2, or the generation the project file builds), as an
// add-in and the SSMS library see it from inside: it registers SSMS's services with the host (Object Explorer,
// the context service, and the shell services the DTE answers QueryService for), shows its main window (Object
// Explorer beside the query windows), connects Object Explorer to servers, and lets a program act as the user
// does (select text, open a node's menu).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE80;
using Microsoft.SqlServer.Management;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.VisualStudio.Shell.Interop;

namespace SqlWorkbench.StandIn
{
    /// <summary>SSMS, for one host (its DTE); one at a time in a process.</summary>
    public sealed class Ssms : IDisposable
    {
        private readonly ObjectExplorerService objectExplorer;
        private readonly TabControl queryWindows = new TabControl { Dock = DockStyle.Fill };
        private readonly Dictionary<WindowFrame, TabPage> pages = new Dictionary<WindowFrame, TabPage>();

        /// <summary>Starts SSMS in the host: addService registers a service (by its service type) with the host.</summary>
        public Ssms(DTE2 dte, Action<Type, object> addService)
        {
            if (Current != null)
            {
                throw new InvalidOperationException("SSMS is already running in this process.");
            }
            string installDirectory = Path.Combine(Path.GetTempPath(), "SsmsStandIn-" + Guid.NewGuid().ToString("N"));
            string templates = Path.Combine(installDirectory, "SqlWorkbenchProjectItems", "SQL");
            Directory.CreateDirectory(templates);
            File.WriteAllText(Path.Combine(templates, "SQLFile.sql"), string.Empty);

            // SSMS's node contexts are SMO (Sfc) URNs, so SSMS has that assembly loaded from the start.
            System.Reflection.Assembly.Load(typeof(Microsoft.SqlServer.Management.Sdk.Sfc.Urn).Assembly.GetName());
            ContextService contextService = new ContextService();
            objectExplorer = new ObjectExplorerService(contextService);
            Shell = new Shell(dte, installDirectory, new WindowFrame("Object Explorer", objectExplorer.Tree));
            Shell.Opened += ShowQueryWindow;
            MainWindow = MakeMainWindow();

            addService(typeof(IObjectExplorerService), objectExplorer);
            addService(typeof(IContextService), contextService);
            addService(typeof(SVsUIShell), Shell.UiShell.Proxy);
            addService(typeof(IVsMonitorSelection), Shell.Selection.Proxy);
            addService(typeof(IVsShell), Shell.VsShell.Proxy);
            addService(typeof(IVsExternalFilesManager), Shell.ExternalFiles.Proxy);
#if SSMS2011
            Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ExtensibilityModel = dte;
#endif
            Current = this;
        }

        internal static Ssms Current { get; private set; }

        internal Shell Shell { get; private set; }

        /// <summary>SSMS's main window: Object Explorer and the query windows; shown when the program shows it.</summary>
        public Form MainWindow { get; private set; }

        /// <summary>Object Explorer's tree.</summary>
        public TreeView ObjectExplorerTree
        {
            get { return objectExplorer.Tree; }
        }

        /// <summary>Connects Object Explorer to a server with a SQL login; the server holds the databases named.</summary>
        public void Connect(string server, string user, string password, params string[] databases)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder { DataSource = server, UserID = user, Password = password };
            string version;
            using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                version = connection.ServerVersion;
            }
            objectExplorer.AddServer(new SqlConnectionInfoWithConnection(server, user, password), version, databases);
        }

        /// <summary>Selects text in the active query window, as the user does.</summary>
        public void SelectText(int start, int length)
        {
            Shell.ActiveEditor().TextBox.Select(start, length);
        }

#if SSMS2005
        /// <summary>The context menu of the node selected in Object Explorer, as a right click shows it.</summary>
        public ContextMenu ObjectExplorerMenu()
        {
            return objectExplorer.Menu();
        }
#else
        /// <summary>Opens the context menu of the node selected in Object Explorer, as a right click does.</summary>
        public ContextMenuStrip ShowObjectExplorerMenu()
        {
            return objectExplorer.ShowMenu();
        }
#endif

        public void Dispose()
        {
            MainWindow.Dispose();
            try
            {
                Directory.Delete(Shell.InstallDirectory, true);
            }
            catch (IOException)
            {
            }
            Current = null;
#if SSMS2011
            Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ExtensibilityModel = null;
#endif
        }

        private Form MakeMainWindow()
        {
            Form form = new Form
            {
                Text = "Microsoft SQL Server Management Studio",
                StartPosition = FormStartPosition.Manual,
                Location = new Point(0, 0),
                Size = new Size(1000, 640)
            };
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(objectExplorer.Tree);
            split.Panel1.Controls.Add(new Label { Text = "Object Explorer", Dock = DockStyle.Top, Height = 20 });
            split.Panel2.Controls.Add(queryWindows);
            form.Controls.Add(split);
            split.SplitterDistance = 330;
            queryWindows.SelectedIndexChanged += delegate
            {
                WindowFrame frame = pages.FirstOrDefault(p => p.Value == queryWindows.SelectedTab).Key;
                if (frame != null && frame != Shell.ActiveDocumentFrame())
                {
                    frame.Document.Activate();
                }
            };
            Application.Idle += FollowActiveDocument;
            form.Disposed += delegate { Application.Idle -= FollowActiveDocument; };
            return form;
        }

        /// <summary>Shows the active document's query window and each window's caption.</summary>
        private void FollowActiveDocument(object sender, EventArgs e)
        {
            foreach (KeyValuePair<WindowFrame, TabPage> page in pages)
            {
                if (page.Value.Text != page.Key.Caption)
                {
                    page.Value.Text = page.Key.Caption;
                }
            }
            WindowFrame active = Shell.ActiveDocumentFrame();
            if (active != null && queryWindows.SelectedTab != pages[active])
            {
                queryWindows.SelectedTab = pages[active];
            }
        }

        private void ShowQueryWindow(WindowFrame frame)
        {
            TabPage page = new TabPage(frame.Caption);
            frame.Editor.Dock = DockStyle.Fill;
            page.Controls.Add(frame.Editor);
            pages[frame] = page;
            queryWindows.TabPages.Add(page);
            queryWindows.SelectedTab = page;
        }
    }
}
