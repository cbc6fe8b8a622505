// Does SSMS 2008 R2's part for the SSMS library (006 with its 2008 R2 set, 009): starts the SQL Server stand-in
// on the scripts given, the host stand-in and SSMS in it, then runs the library's jobs through its facades and
// prints what each gave. Usage: SharedSsmsR2Example [SQL-FOLDER or "" for its sql folder] [SECONDS-TO-KEEP-THE-WINDOWS-OPEN]
// The same source builds SharedSsms2011Example (SSMS2011: the 2011 set, 002, which also scripts a procedure as ALTER
// through SMO) and SharedSsms2005Example (SSMS2005: the 2005 set, 007 + 008, whose menus are WinForms MenuItems).
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HostStandIn;
using SqlServerStandIn;
using SqlWorkbench.StandIn;
using ZalriLio.SharedSSMS;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.Menu;
using ZalriLio.SharedSSMS.ObjectExplorer;
using OE = ZalriLio.SharedSSMS.ObjectExplorer.ObjectExplorer;

namespace SharedSsmsR2Example
{
    internal static class Program
    {
        private const string User = "sa2";
        private const string Password = "secret";

        private static int Main(string[] args)
        {
            string folder = args.Length > 0 && args[0].Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql");
            int hold = args.Length > 1 ? int.Parse(args[1]) : 0;
            using (StandInServer sqlServer = new StandInServer(folder, "Shop", User, Password))
            {
                sqlServer.Start();
                string server = "127.0.0.1," + sqlServer.Port;
                using (Host host = new Host())
                using (Ssms ssms = new Ssms(host.Dte, host.AddService))
                {
                    ssms.MainWindow.Show();
                    Run(host, ssms, server);
                    host.WaitUntil(() => false, TimeSpan.FromSeconds(hold));
                }
            }
            return 0;
        }

        private static void Run(Host host, Ssms ssms, string server)
        {
            // Object Explorer: events, servers and databases, selecting a node by name.
            OE.OnConnectionsChanged += (s, e) => Console.WriteLine("connections changed: {0}", string.Join(", ", e.Connections.Select(c => c.ServerName)));
            OE.OnSelectionChanged += (s, e) => Console.WriteLine("selected: {0} ({1})", e.Node.Name, e.Node.Path);
            OE.HookUpEvents();
            ssms.Connect(server, User, Password, "master", "Shop");
            foreach (IObjectExplorerNodeWithAssociatedConnection serverNode in OE.ServerNodes)
            {
                Console.WriteLine("server {0}: databases {1}", serverNode.ConnectionProperties.ServerName,
                    string.Join(", ", OE.GetDatabasesFromServerNode(serverNode).Select(d => d.ConnectionProperties.DatabaseName)));
            }
            string connectionString = "Data Source=" + server + ";Initial Catalog=Shop;User ID=" + User + ";Password=" + Password;
            OE.Select(new ObjectName(server, "Shop", "dbo", "Customers_Audit", 0, SysObjectType.Trigger), connectionString);
            OE.Select(new ObjectName(server, "Shop", "dbo", "GetCustomer", 0, SysObjectType.StoredProcedure), connectionString);
            IObjectExplorerNodeWithAssociatedObject selection = (IObjectExplorerNodeWithAssociatedObject)OE.ObjectExplorerSelection;
            Console.WriteLine("selection: {0}.{1} ({2}) in {3}", selection.DatabaseObject.Schema, selection.DatabaseObject.Name,
                selection.DatabaseObject.Type, selection.ParentFolderType);

            // An Object Explorer menu item on the selected node's menu, run as a click does.
            ObjectExplorerMenuManager.ExplorerMenuItems.Add(new ScriptNameMenuItem());
            OE.Select(new ObjectName(server, "Shop", "dbo", "Customers", 0, SysObjectType.UserTable), connectionString);
#if SSMS2005
            ContextMenu menu = ssms.ObjectExplorerMenu();
            Console.WriteLine("menu: {0}", string.Join(" | ", menu.MenuItems.Cast<MenuItem>().Select(i => i.Text)));
            menu.MenuItems.Cast<MenuItem>().First(i => i.Text == ScriptNameMenuItem.Text).PerformClick();
#else
            ContextMenuStrip menu = ssms.ShowObjectExplorerMenu();
            Console.WriteLine("menu: {0}", string.Join(" | ", menu.Items.Cast<ToolStripItem>().Select(i => i.Text)));
            menu.Items.Cast<ToolStripItem>().First(i => i.Text == ScriptNameMenuItem.Text).PerformClick();
            menu.Close();
#endif

            // Query windows: a new one with a connection, written through its writer.
            IConnectionProperties shop = OE.GetDatabasesFromServerNode(OE.ServerNodes.First())
                .First(d => d.ConnectionProperties.DatabaseName == "Shop").ConnectionProperties;
            using (TextWriter writer = QueryWindowManager.CreateNewPimpedQueryWindow(host.Dte, shop, "Customers",
                new Label { Text = "Report on dbo.Customers", Name = "augment" }, NameGenerationStrategy.DeferToSsms))
            {
                writer.Write("SELECT Id, Name\r\nFROM dbo.Customers\r\nWHERE Id = 1");
            }
            Console.WriteLine("active query text:\n{0}", QueryWindowManager.GetActiveQueryAllText(host.Dte));
            ssms.SelectText(17, 18);
            Console.WriteLine("selected text: {0}", QueryWindowManager.GetActiveQuerySelectedText(host.Dte));
            using (TextReader contents = QueryWindowManager.GetActiveQueryWindowContents(host.Dte))
            {
                Console.WriteLine("first line read: {0}", contents.ReadLine());
            }
            Console.WriteLine("query window selected: {0}, augmented: {1}", QueryWindowManager.QueryWindowSelected(host.Dte),
                QueryWindowManager.TryGetActiveQueryWindowAugmentedControl(host.Dte, out Label augment) ? augment.Text : "no");

            // A second window, then finding the augmented one and replacing its text, and marking it saved.
            QueryWindowManager.CreateNewQueryWindow(host.Dte, shop, "Scratch").Dispose();
            QueryWindowManager.ForEachAugmentedWindow<Label>(host.Dte, (label, document) => Console.WriteLine("augmented window: {0} ({1})", document.Name, label.Text));
            TextWriter replace;
            if (QueryWindowManager.TryFindQueryWindowWithAugmentedControl<Label>(host.Dte, label => label.Name == "augment",
                (label, text) => text.ReadLine().StartsWith("SELECT"), out replace))
            {
                replace.Write("EXEC dbo.GetCustomer @Id = 1");
                QueryWindowManager.MarkAsSaved(replace);
                replace.Dispose();
            }
            Console.WriteLine("window {0} now holds: {1}", host.Dte.ActiveDocument.Name, QueryWindowManager.GetActiveQueryAllText(host.Dte).Trim());

            // Connections: the focused window's, and one chosen in the connection dialog.
            IConnectionProperties focused = ConnectionManager.FocusedObjectConnectionProperties(host.Dte);
            Console.WriteLine("focused connection: {0}", focused);
            Timer fill = new Timer { Interval = 300 };
            fill.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Connect to Server");
                if (dialog != null)
                {
                    fill.Stop();
                    ((ComboBox)dialog.Controls["authentication"]).SelectedIndex = 1;
                    dialog.Controls["login"].Text = User;
                    dialog.Controls["password"].Text = Password;
                    dialog.Controls["database"].Text = "Shop";
                    ((Button)dialog.Controls["connect"]).PerformClick();
                }
            };
            fill.Start();
            IConnectionProperties chosen;
            bool accepted = ConnectionManager.ShowConnectionDialog(ssms.MainWindow, out chosen, server, null);
            Console.WriteLine("connection dialog: {0} {1}", accepted, chosen);
#if SSMS2011

            // SMO scripting (the 2011 set's SmoAdapter): the procedure as ALTER, over an open connection.
            try
            {
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString + ";Persist Security Info=True;Encrypt=false"))
                {
                    connection.Open();
                    Console.WriteLine("script as alter:\n{0}", new ZalriLio.SharedSSMS.VersionSpecific.SmoAdapter().ScriptAsAlter(connection, "Shop", "dbo", "GetCustomer"));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("script as alter stopped:");
                for (Exception e = ex; e != null; e = e.InnerException)
                {
                    Console.WriteLine("  {0}: {1}", e.GetType().FullName, e.Message);
                }
            }
#endif
            OE.UnHookEvents();
        }

        /// <summary>An Object Explorer menu item for objects: prints the object's name.</summary>
        private sealed class ScriptNameMenuItem : ActionExplorerMenuItemBase
        {
            internal const string Text = "Show object name";

            public override string ItemText
            {
                get { return Text; }
            }

            public override bool AppliesTo(IObjectExplorerNode oeNode)
            {
                return oeNode is IObjectExplorerNodeWithAssociatedObject;
            }

            protected override void OnAction(IObjectExplorerNode node)
            {
                IDatabaseObject o = ((IObjectExplorerNodeWithAssociatedObject)node).DatabaseObject;
                Console.WriteLine("menu item run on {0}.{1}", o.Schema, o.Name);
            }
        }
    }
}
