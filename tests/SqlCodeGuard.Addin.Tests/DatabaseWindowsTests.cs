/*
 * Tests of the Issues and Dependencies windows against a database Shop served by a StandInServer
 * from a script file. xUnit builds a new instance for each test, so the constructor writes the
 * script to a fresh temporary folder, starts the server, connects the add-in and selects the Shop
 * database node in Object Explorer. Dispose tears all of this down again. The tests open a window
 * by command, click a tool-strip button whose work runs in the background, and wait until that
 * button is enabled again. They then check list rows, status text or tree nodes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using HostStandIn;
using Microsoft.SqlServer.Management.Common;
using SqlServerStandIn;
using Xunit;

namespace SqlCodeGuard.Addin.Tests
{
    /// <summary>
    /// The Issues window's database runs and the Dependencies window, with the Object Explorer
    /// selection on a SQL Server stand-in's database.
    /// </summary>
    public class DatabaseWindowsTests : IDisposable
    {
        /// <summary>
        /// A new folder name per test instance keeps the script files of different tests apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly StandInServer server;
        private readonly Host host = new Host();

        public DatabaseWindowsTests()
        {
            Directory.CreateDirectory(folder);
            // Four objects: the table dbo.Orders, the procedure dbo.AddOrder, which inserts and
            // conditionally deletes, dbo.Run, which inserts into Archive.dbo.Orders by calling
            // AddOrder, and the trigger dbo.Gone on Orders. The later "Objects: 4" counts these
            // four.
            File.WriteAllText(Path.Combine(folder, "shop.sql"),
                "CREATE TABLE dbo.Orders (OrderId int)\nGO\n" +
                "CREATE PROCEDURE dbo.AddOrder @id int\nAS\n\tINSERT INTO dbo.Orders (OrderId) VALUES (@id)\n\tIF @id > 1\n\t\tDELETE FROM dbo.Orders\nGO\n" +
                "CREATE PROCEDURE dbo.Run\nAS\n\tINSERT INTO Archive.dbo.Orders EXEC dbo.AddOrder 1\nGO\n" +
                "CREATE TRIGGER dbo.Gone ON dbo.Orders AFTER DELETE\nAS\n\tINSERT INTO Archive.dbo.Orders SELECT OrderId FROM deleted");
            // The connection below logs in as "u" with password "p", the last two arguments here.
            // The refused-login test relies on another password failing.
            server = new StandInServer(folder, "Shop", "u", "p");
            server.Start();
            host.Connect(new SqlCodeGuard.Addin2005.Connect());
            host.OpenText("SELECT 1");
            // The data source uses SQL Server's "host,port" form to reach the server's port on the
            // loopback address. The URN picks the Shop database as the selected node.
            host.SelectObjectExplorerNode(new SqlConnectionInfo("127.0.0.1," + server.Port, "u", "p"), "Server[@Name='local']/Database[@Name='Shop']");
            // With a tab size of 4, two leading tabs count as eight columns, so the DELETE in
            // AddOrder is reported at column 9.
            host.SetProperty("EDITOR_PROPERTIES_CATEGORY", "EDITOR_PROPERTIES_PAGE", "TAB_SIZE_PROPERTY", (short)4);
            host.ShowWindows = true;
        }

        public void Dispose()
        {
            // The host goes first, then the server stops, then the folder and its script are
            // deleted.
            host.Dispose();
            server.Stop();
            Directory.Delete(folder, true);
        }

        private T Window<T>(string command) where T : Control
        {
            Assert.True(host.RunCommand(typeof(SqlCodeGuard.Addin2005.Connect).FullName + "." + command));
            return host.ToolWindows.Select(w => w.Object).OfType<T>().Single();
        }

        /// <summary>Clicks a tool-bar button and waits until the run it starts has ended.</summary>
        private void Click(ToolStripItem button, ToolStripItem abort = null)
        {
            button.PerformClick();
            if (abort != null)
            {
                abort.PerformClick();
            }
            // The assertion fails when the button is still disabled after 30 seconds.
            Assert.True(host.WaitUntil(() => button.Enabled, TimeSpan.FromSeconds(30)));
        }

        private static string[] Rows(ListView list)
        {
            // Every column of a row is joined with single spaces, giving e.g. "dbo.AddOrder BP017
            // ... 5, 9 ...".
            return Enumerable.Range(0, list.VirtualListSize).Select(i => string.Join(" ", list.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }

        private static void DoubleClick(ListView list, int row)
        {
            list.SelectedIndices.Add(row);
            // ListView has no public way to raise DoubleClick, so the protected OnDoubleClick is
            // called by reflection after the row is selected for the handler to see.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void FullAnalysisListsTheDatabasesIssuesAndADoubleClickOpensTheObjectAtTheIssue()
        {
            IssuesWindow window = Window<IssuesWindow>("Reports.RunAll");
            // The eighth tool-strip button starts the full analysis of the selected database.
            Click(window.Controls.OfType<ToolStrip>().Single().Items[7]);

            ListView list = window.Controls.OfType<ListView>().First(l => l.Columns.Count == 5);
            Assert.Equal(new[] { "dbo.AddOrder BP017 DELETE statement without WHERE clause 5, 9 DELETE without WHERE on dbo.Orders" }, Rows(list));
            DoubleClick(list, 0);
            TextDocument document = (TextDocument)host.Dte.ActiveDocument.Object("TextDocument");
            string[] lines = document.StartPoint.CreateEditPoint().GetText(document.EndPoint).Replace("\r\n", "\n").Split('\n');
            Assert.Equal("-- Shop", lines[0]);
            // The opened object's first line is "-- Shop". ActivePoint.Line counts from 1, hence
            // the minus one to index the DELETE line.
            Assert.Equal("\t\tDELETE FROM dbo.Orders", lines[document.Selection.ActivePoint.Line - 1]);
        }

        [Fact]
        public void FullAnalysisAbortedListsNothingAndEnablesTheWindowAgain()
        {
            IssuesWindow window = Window<IssuesWindow>("Reports.RunAll");
            ToolStrip tools = window.Controls.OfType<ToolStrip>().Single();
            // Item 11 aborts the run that item 7 has just started.
            Click(tools.Items[7], tools.Items[11]);

            Assert.Empty(Rows(window.Controls.OfType<ListView>().First(l => l.Columns.Count == 5)));
            // The status is the seventh item; the aborted run lists no issues but still counts the
            // script's four objects.
            Assert.Equal("Issues: 0, Objects: 4", tools.Items[6].Text);
        }

        [Fact]
        public void QuickAnalysisSumsUpEachObjectsComplexityAndStatements()
        {
            IssuesWindow window = Window<IssuesWindow>("Reports.RunAll");
            // The tenth button runs the quick analysis, which fills the four-column list.
            Click(window.Controls.OfType<ToolStrip>().Single().Items[9]);

            // Only the three code objects are listed, not the table, in name order; AddOrder is
            // the one with an IF.
            Assert.Equal(new[] { "dbo.AddOrder 2 0.5 4", "dbo.Gone 1 0.5 2", "dbo.Run 1 0.5 2" }, Rows(window.Controls.OfType<ListView>().Single(l => l.Columns.Count == 4)));
        }

        [Fact]
        public void QuickAnalysisWithARefusedLoginOrWithoutAConnectionSaysSoAndEnablesTheWindowAgain()
        {
            IssuesWindow window = Window<IssuesWindow>("Reports.RunAll");
            ToolStrip tools = window.Controls.OfType<ToolStrip>().Single();
            // Re-selecting the node with a wrong password makes the run fail, and the server's
            // login error appears in the status item.
            host.SelectObjectExplorerNode(new SqlConnectionInfo("127.0.0.1," + server.Port, "u", "WRONG"), "Server[@Name='local']/Database[@Name='Shop']");
            Click(tools.Items[9]);
            Assert.Contains("Login failed", tools.Items[6].Text);

            // With no connection info, the run ends with "Connection not selected" instead.
            host.SelectObjectExplorerNode(null, "Server[@Name='local']");
            Click(tools.Items[9]);
            Assert.Equal("Connection not selected", tools.Items[6].Text);
        }

        [Fact]
        public void DependenciesOfAProcedureShowItsTableAndItsCallerAndATriggersOuterTable()
        {
            // The Dependencies window is opened by the command named "Reports.AboutWindow".
            Dependencies window = Window<Dependencies>("Reports.AboutWindow");
            Click(window.Controls.OfType<ToolStrip>().Single().Items[0]);

            TreeView tree = window.Controls.OfType<TreeView>().Single();
            // The last top-level node holds the table in the other database, Archive.dbo.Orders,
            // which Run and Gone insert into.
            Assert.Equal(new[] { "Archive.dbo.Orders" }, tree.Nodes.Cast<TreeNode>().Last().Nodes.Cast<TreeNode>().Select(n => n.Text));
            TreeNode procedure = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "dbo.AddOrder");
            procedure.Expand();
            // Expanding a procedure gives a "Referenced by" group and then the objects it uses,
            // here dbo.Orders.
            Assert.Equal(new[] { "Referenced by", "dbo.Orders" }, procedure.Nodes.Cast<TreeNode>().Select(n => n.Text));
            procedure.Nodes[0].Expand();
            Assert.Equal(new[] { "dbo.Run" }, procedure.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            TreeNode outer = tree.Nodes.Cast<TreeNode>().Last().Nodes[0];
            outer.Expand();
            // The callers are sorted first so the check does not depend on the order they are
            // listed in.
            Assert.Equal(new[] { "dbo.Gone", "dbo.Run" }, outer.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
            TreeNode table = tree.Nodes[2].Nodes.Cast<TreeNode>().Single(n => n.Text == "dbo.Orders");
            table.Expand();
            // A table node groups its users into Referenced by, Insert, Update, Delete and DDL;
            // only AddOrder deletes from dbo.Orders.
            Assert.Equal(new[] { "Referenced by", "Insert", "Update", "Delete", "DDL" }, table.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "dbo.AddOrder" }, table.Nodes[3].Nodes.Cast<TreeNode>().Select(n => n.Text));
        }
    }
}
