/*
 * Drives the SharedSSMS facades against Ssms, which is built on Host's DTE and services and
 * connected to a one-table Shop database served by StandInServer. ObjectExplorer is used through
 * static members. The constructor hooks its events, and Dispose unhooks them before tearing down
 * Ssms, the host and the server; otherwise the handlers would outlive this instance into the next
 * test. The menu-item list is static as well, so the test removes its item in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HostStandIn;
using SqlServerStandIn;
using SqlWorkbench.StandIn;
using Xunit;
using ZalriLio.SharedSSMS.Menu;
using ZalriLio.SharedSSMS.ObjectExplorer;
using OE = ZalriLio.SharedSSMS.ObjectExplorer.ObjectExplorer;

namespace ZalriLio.SharedSSMS.Ssms2005.Tests
{
    /// <summary>The library's jobs through its facades on SSMS 2005 (the stand-in) where they differ from 2008 R2.</summary>
    public sealed class Ssms2005Tests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ssms2005tests-" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer sqlServer;
        private readonly Host host = new Host();
        private readonly Ssms ssms;
        private readonly string server;

        public Ssms2005Tests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "shop.sql"), "CREATE TABLE dbo.Customers (Id int NOT NULL)\nGO\n");
            sqlServer = new StandInServer(folder, "Shop", "sa2", "secret");
            sqlServer.Start();
            server = "127.0.0.1," + sqlServer.Port;
            ssms = new Ssms(host.Dte, host.AddService);
            ssms.MainWindow.Show();
            OE.HookUpEvents();
            ssms.Connect(server, "sa2", "secret", "master", "Shop");
        }

        public void Dispose()
        {
            OE.UnHookEvents();
            ssms.Dispose();
            host.Dispose();
            sqlServer.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ObjectExplorerMenuItem_IsAWinFormsMenuItemOnTheSelectedNodesMenu_AndRunsOnTheSelection()
        {
            var item = new RecordingItem();
            ObjectExplorerMenuManager.ExplorerMenuItems.Add(item);
            try
            {
                TreeNode root = ssms.ObjectExplorerTree.Nodes[0];
                // Expanding the root and putting a "Loading..." node first makes Select walk a
                // tree whose first child is not a real object.
                root.Expand();
                root.Nodes.Insert(0, new TreeNode("Loading..."));
                OE.Select(new ObjectName(server, "Shop", "dbo", "Customers", 0, SysObjectType.UserTable),
                    "Data Source=" + server + ";Initial Catalog=Shop;User ID=sa2;Password=secret");
                // On this version the object explorer menu is a WinForms menu of MenuItem objects,
                // so the item is found by its Text and clicked directly.
                ssms.ObjectExplorerMenu().MenuItems.Cast<MenuItem>().Single(i => i.Text == "Record").PerformClick();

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
