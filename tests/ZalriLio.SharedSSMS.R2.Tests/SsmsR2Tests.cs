/*
 * Drives the SharedSSMS facades against the 2008 R2 Ssms on Host, connected to a Shop database
 * with a table, a trigger and a procedure served by StandInServer. Selections arrive through the
 * static OnSelectionChanged event and go into the selected list, whose last entry is the node from
 * the latest Select. Query windows are created, written and found through QueryWindowManager, and
 * connections are handled through ConnectionManager and ConnectionProperties. ObjectExplorer and
 * the menu-item list are static, so every hook added in the constructor or a test is removed again
 * in Dispose or finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HostStandIn;
using SqlServerStandIn;
using SqlWorkbench.StandIn;
using Xunit;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.Menu;
using ZalriLio.SharedSSMS.ObjectExplorer;
using OE = ZalriLio.SharedSSMS.ObjectExplorer.ObjectExplorer;

namespace ZalriLio.SharedSSMS.R2.Tests
{
    /// <summary>The library's jobs through its facades on SSMS 2008 R2 (the stand-in), over a SQL Server stand-in.</summary>
    public sealed class SsmsR2Tests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "r2tests-" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer sqlServer;
        private readonly Host host = new Host();
        private readonly Ssms ssms;
        private readonly string server;
        /// <summary>
        /// Every node reported by OnSelectionChanged, in order; the tests read the last one.
        /// </summary>
        private readonly List<IObjectExplorerNode> selected = new List<IObjectExplorerNode>();

        public SsmsR2Tests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "shop.sql"), "CREATE TABLE dbo.Customers (Id int NOT NULL)\nGO\n"
                + "CREATE TRIGGER dbo.Audit ON dbo.Customers AFTER INSERT AS SET NOCOUNT ON\nGO\n"
                + "CREATE PROCEDURE dbo.GetCustomer AS SELECT Id FROM dbo.Customers\nGO\n");
            sqlServer = new StandInServer(folder, "Shop", "sa2", "secret");
            sqlServer.Start();
            server = "127.0.0.1," + sqlServer.Port;
            ssms = new Ssms(host.Dte, host.AddService);
            // The handler is subscribed before the events are hooked and the connection made, so
            // no selection made during setup is missed.
            OE.OnSelectionChanged += Selected;
            OE.HookUpEvents();
            ssms.Connect(server, "sa2", "secret", "master", "Shop");
        }

        public void Dispose()
        {
            // Unsubscribing from the static event keeps this instance from receiving the next
            // test's selections.
            OE.OnSelectionChanged -= Selected;
            OE.UnHookEvents();
            ssms.Dispose();
            host.Dispose();
            sqlServer.Dispose();
            Directory.Delete(folder, true);
        }

        private void Selected(object sender, ObjectExplorerSelectionChangedEvent e)
        {
            selected.Add(e.Node);
        }

        private void Select(IName name)
        {
            // Selects by name, always with the same SQL-login connection string to Shop.
            OE.Select(name, "Data Source=" + server + ";Initial Catalog=Shop;User ID=sa2;Password=secret");
        }

        private IConnectionProperties Shop
        {
            // Expects exactly one server node with exactly one database named Shop under it, and
            // returns that database's connection properties.
            get { return OE.GetDatabasesFromServerNode(OE.ServerNodes.Single()).Single(d => d.ConnectionProperties.DatabaseName == "Shop").ConnectionProperties; }
        }

        [Fact]
        public void ObjectExplorer_ListsTheServerAndItsDatabases_AndSelectsAnObjectByName()
        {
            Assert.Equal(server, OE.ServerNodes.Single().ConnectionProperties.ServerName);
            // master is listed before Shop.
            Assert.Equal(new[] { "master", "Shop" }, OE.GetDatabasesFromServerNode(OE.ServerNodes.Single()).Select(d => d.ConnectionProperties.DatabaseName));

            Select(new ObjectName(server, "Shop", "dbo", "GetCustomer", 0, SysObjectType.StoredProcedure));

            var procedure = (IObjectExplorerNodeWithAssociatedObject)selected.Last();
            Assert.Equal("GetCustomer", procedure.DatabaseObject.Name);
            // The procedure node records that it sits in the StoredProcedures folder.
            Assert.Equal(FolderType.StoredProcedures, procedure.ParentFolderType);
            Assert.Equal("GetCustomer", ((IObjectExplorerNodeWithAssociatedObject)OE.ObjectExplorerSelection).DatabaseObject.Name);
        }

        [Fact]
        public void Select_FindsATriggerUnderItsTable_ThroughTheCatalogue()
        {
            TreeNode root = ssms.ObjectExplorerTree.Nodes[0];
            // The "Loading..." node placed first under the expanded root makes the search for the
            // trigger go past a child that is not real, down to the table.
            root.Expand();
            root.Nodes.Insert(0, new TreeNode("Loading..."));
            Select(new ObjectName(server, "Shop", "dbo", "Audit", 0, SysObjectType.Trigger));

            Assert.Equal("Server/Databases/Database/UserTables/Table/Triggers/Trigger", selected.Last().Path);
        }

        [Fact]
        public void Select_SystemDatabase_IsASystemNodeUnderSystemDatabases()
        {
            Select(new DatabaseName(server, "master"));

            var master = Assert.IsAssignableFrom<IObjectExplorerDatabaseNode>(selected.Last());
            Assert.True(master.IsSystemNode);
            Assert.Equal(FolderType.SystemDatabases, master.ParentFolderType);
        }

        [Fact]
        public void NewQueryWindow_WrittenThroughItsWriter_IsTheActiveQuery()
        {
            // Disposing the writer is what leaves the text in the new query window.
            using (TextWriter writer = QueryWindowManager.CreateNewQueryWindow(host.Dte, Shop, "Report"))
            {
                writer.Write("SELECT Id\r\nFROM dbo.Customers");
            }
            // SelectText(11, 17) starts at offset 11, the F after "SELECT Id\r\n", and takes 17
            // characters. That selects "FROM dbo.Customer", one character short of the table name.
            ssms.SelectText(11, 17);

            // The full text comes back with Environment.NewLine between the lines and another
            // newline at the end.
            Assert.Equal("SELECT Id" + Environment.NewLine + "FROM dbo.Customers" + Environment.NewLine, QueryWindowManager.GetActiveQueryAllText(host.Dte));
            Assert.Equal("FROM dbo.Customer", QueryWindowManager.GetActiveQuerySelectedText(host.Dte));
            // The active query's connection is the Shop database the window was opened with.
            Assert.Equal("Shop", ConnectionManager.FocusedObjectConnectionProperties(host.Dte).DatabaseName);
        }

        /// <summary>
        /// DeferToSsms numbers each window (Report1.sql, then Report2.sql). Provided reuses the
        /// given name with .sql added, and SuppressSsms keeps the bare name.
        /// </summary>
        [Theory]
        [InlineData(NameGenerationStrategy.DeferToSsms, "Report1.sql", "Report2.sql")]
        [InlineData(NameGenerationStrategy.Provided, "Report.sql", "Report.sql")]
        [InlineData(NameGenerationStrategy.SuppressSsms, "Report", "Report")]
        public void NewQueryWindows_AreNamedByTheStrategy(NameGenerationStrategy strategy, string first, string second)
        {
            QueryWindowManager.CreateNewPimpedQueryWindow(host.Dte, Shop, "Report", null, strategy).Dispose();
            Assert.Equal(first, host.Dte.ActiveDocument.Name);
            QueryWindowManager.CreateNewPimpedQueryWindow(host.Dte, Shop, "Report", null, strategy).Dispose();
            Assert.Equal(second, host.Dte.ActiveDocument.Name);
        }

        [Fact]
        public void AugmentedWindow_IsFoundAndItsTextReplaced_ThenMarkedSaved()
        {
            // The window carrying the Label named "mine" is opened first and a plain window after
            // it, so the search has to look beyond the active window.
            QueryWindowManager.CreateNewPimpedQueryWindow(host.Dte, Shop, "Report", new Label { Name = "mine" }, NameGenerationStrategy.DeferToSsms).Dispose();
            QueryWindowManager.CreateNewQueryWindow(host.Dte, Shop, "Other").Dispose();

            TextWriter writer;
            // The first predicate matches the label by its name, and the second matches the window
            // by an empty first line. On success, the writer points into that window.
            Assert.True(QueryWindowManager.TryFindQueryWindowWithAugmentedControl<Label>(host.Dte, l => l.Name == "mine", (l, text) => text.ReadLine() == "", out writer));
            writer.Write("EXEC dbo.GetCustomer");
            // Writing through the found writer sets Dirty, and MarkAsSaved clears it again.
            Assert.True(((VersionSpecific.NewQueryWriter)writer).Dirty);
            QueryWindowManager.MarkAsSaved(writer);
            writer.Dispose();

            Assert.False(((VersionSpecific.NewQueryWriter)writer).Dirty);
            // Report1.sql, the window with the label, ends up active even though Other was opened
            // after it.
            Assert.Equal("Report1.sql", host.Dte.ActiveDocument.Name);
            Assert.Equal("EXEC dbo.GetCustomer", QueryWindowManager.GetActiveQueryAllText(host.Dte).Trim());
        }

        [Fact]
        public void ConnectionDialog_GivesTheConnectionTheUserChose()
        {
            // Polls every 100 ms for the "Connect to Server" dialog. It then picks authentication
            // entry 1, which the assertions show is not integrated security, fills in the login
            // and password, and presses connect.
            var fill = new Timer { Interval = 100 };
            fill.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Connect to Server");
                if (dialog == null)
                    return;
                fill.Stop();
                ((ComboBox)dialog.Controls["authentication"]).SelectedIndex = 1;
                dialog.Controls["login"].Text = "sa2";
                dialog.Controls["password"].Text = "secret";
                ((Button)dialog.Controls["connect"]).PerformClick();
            };
            fill.Start();

            IConnectionProperties chosen;
            // The server and database are passed in as the dialog's defaults. They come back in
            // the chosen properties together with the login that was typed.
            Assert.True(ConnectionManager.ShowConnectionDialog(null, out chosen, server, "Shop"));
            Assert.Equal(server, chosen.ServerName);
            Assert.Equal("Shop", chosen.DatabaseName);
            Assert.Equal("sa2", chosen.UserName);
            Assert.False(chosen.IntegratedSecurity);
        }

        [Fact]
        public void ConnectionProperties_EqualWhenServerDatabaseAndLoginMatch()
        {
            // Equality compares server, database, login and password, as the cases below show.
            var shop = new ConnectionProperties { ServerName = server, DatabaseName = "Shop", UserName = "sa2", Password = "secret" };

            Assert.True(shop.Equals(new ConnectionProperties(shop)));
            // Swapping the server and database names makes the two unequal.
            Assert.False(shop.Equals(new ConnectionProperties(shop) { ServerName = "Shop", DatabaseName = server }));
            Assert.False(shop.Equals(new ConnectionProperties(shop) { Password = "other" }));
            // Under integrated security the password is left out of the comparison.
            Assert.True(new ConnectionProperties(shop) { IntegratedSecurity = true, Password = "other" }.Equals(new ConnectionProperties(shop) { IntegratedSecurity = true }));
            Assert.False(ConnectionProperties.InvalidConnection.Equals(shop));
            // A copy of InvalidConnection has the same hash code as the original.
            Assert.Equal(ConnectionProperties.InvalidConnection.GetHashCode(), new ConnectionProperties(ConnectionProperties.InvalidConnection).GetHashCode());
        }

        [Fact]
        public void ObjectExplorerMenuItem_IsAddedToTheNodesMenu_AndRunsOnTheSelection()
        {
            var item = new RecordingItem();
            ObjectExplorerMenuManager.ExplorerMenuItems.Add(item);
            try
            {
                Select(new ObjectName(server, "Shop", "dbo", "Customers", 0, SysObjectType.UserTable));
                // On this version the menu is a ContextMenuStrip, and it is closed after the
                // click.
                ContextMenuStrip menu = ssms.ShowObjectExplorerMenu();
                menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Record").PerformClick();
                menu.Close();

                Assert.Equal("Customers", item.RanOn);
            }
            finally
            {
                ObjectExplorerMenuManager.ExplorerMenuItems.Remove(item);
            }
        }

        /// <summary>
        /// Records the name of the object it runs on. It applies only to nodes that carry a
        /// database object.
        /// </summary>
        private sealed class RecordingItem : ActionExplorerMenuItemBase
        {
            public string RanOn;

            public override string ItemText
            {
                get { return "Record"; }
            }

            public override bool AppliesTo(IObjectExplorerNode oeNode)
            {
                return oeNode is IObjectExplorerNodeWithAssociatedObject;
            }

            protected override void OnAction(IObjectExplorerNode node)
            {
                RanOn = ((IObjectExplorerNodeWithAssociatedObject)node).DatabaseObject.Name;
            }
        }
    }
}
