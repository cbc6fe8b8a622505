/*
 * Checks ObjectExplorer.Select on the 2011 Ssms: a trigger is found under its table, and master is
 * found under the system databases. The result is read back from ObjectExplorerSelection.
 * ObjectExplorer's events are static, so Dispose unhooks them before the next test builds its own
 * Ssms.
 */
using System;
using System.IO;
using HostStandIn;
using SqlServerStandIn;
using SqlWorkbench.StandIn;
using Xunit;
using ZalriLio.SharedSSMS.ObjectExplorer;
using OE = ZalriLio.SharedSSMS.ObjectExplorer.ObjectExplorer;

namespace ZalriLio.SharedSSMS.Ssms2011.Tests
{
    /// <summary>The library's jobs through its facades on SSMS 2011 (the stand-in) where they differ from 2008 R2.</summary>
    public sealed class Ssms2011Tests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ssms2011tests-" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer sqlServer;
        private readonly Host host = new Host();
        private readonly Ssms ssms;
        private readonly string server;

        public Ssms2011Tests()
        {
            Directory.CreateDirectory(folder);
            // The trigger on dbo.Customers gives Select a path that runs through the table's
            // Triggers folder.
            File.WriteAllText(Path.Combine(folder, "shop.sql"), "CREATE TABLE dbo.Customers (Id int NOT NULL)\nGO\n"
                + "CREATE TRIGGER dbo.Audit ON dbo.Customers AFTER INSERT AS SET NOCOUNT ON\nGO\n");
            sqlServer = new StandInServer(folder, "Shop", "sa2", "secret");
            sqlServer.Start();
            server = "127.0.0.1," + sqlServer.Port;
            ssms = new Ssms(host.Dte, host.AddService);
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
        public void Select_GoesThroughTheNodeSelector_IntoSystemFoldersAndUnderTheTriggersTable()
        {
            string connectionString = "Data Source=" + server + ";Initial Catalog=Shop;User ID=sa2;Password=secret";

            OE.Select(new ObjectName(server, "Shop", "dbo", "Audit", 0, SysObjectType.Trigger), connectionString);
            // The path lists node kinds from the server downwards, which shows the trigger was
            // reached through its table.
            Assert.Equal("Server/Databases/Database/UserTables/Table/Triggers/Trigger", OE.ObjectExplorerSelection.Path);
            Assert.Equal("Audit", ssms.ObjectExplorerTree.SelectedNode.Text);

            OE.Select(new DatabaseName(server, "master"), connectionString);
            // master is a system node, and it still carries its database name in its connection
            // properties.
            var master = Assert.IsAssignableFrom<IObjectExplorerDatabaseNode>(OE.ObjectExplorerSelection);
            Assert.True(master.IsSystemNode);
            Assert.Equal("master", master.ConnectionProperties.DatabaseName);
        }
    }
}
