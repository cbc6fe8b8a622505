/*
 * Runs the add-in's two hosted forms inside Host: the VS2010 Connect add-in, driven through DTE
 * commands, and the Ecosystem extension, loaded through PluginHost. Each test builds its own
 * project folder with Project, starts a Host, drives commands or menus, and then reads back the
 * error list, tool windows or settings file. Modal dialogs are answered by a WinForms Timer. Its
 * Tick runs inside the dialog's own message loop, because RunCommand does not return until the
 * dialog closes. The Host is disposed by its using block before the folder is deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using HostStandIn;
using SqlCodeGuard.Addin;
using SqlServerStandIn;
using Xunit;
using ZalriLio.SIPFrameworkShared;

// WinForms under Mono is not safe for several hosts on several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SqlCodeGuard.Addin.Tests
{
    /// <summary>
    /// The Visual Studio 2010 add-in and the SSMS 2012+ extension on the host stand-in.
    /// </summary>
    public class HostedAddinTests
    {
        private const string Script = "CREATE TABLE #t (id int)\nDELETE FROM dbo.Orders";
        /// <summary>
        /// The full command name that RunCommand looks up.
        /// </summary>
        private const string Analyze = "SqlCodeGuard.Addin.VS2010.Connect.Analyze";

        /// <summary>A project folder holding a.sql and the project's settings file.</summary>
        private static string Project(string settings)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "CodeGuard.Settings.xml"), settings);
            File.WriteAllText(Path.Combine(folder, "a.sql"), Script);
            return folder;
        }

        /// <summary>
        /// The add-in is connected as after-startup, then a.sql is opened as a member of
        /// Db.sqlproj, a path that is never written to disk. Analyze runs before the method
        /// returns, so the error list is already filled. The caller owns and disposes the returned
        /// host.
        /// </summary>
        private static Host StartVs2010(string folder)
        {
            Host host = new Host();
            host.Connect(new SqlCodeGuard.Addin.VS2010.Connect(), ext_ConnectMode.ext_cm_AfterStartup);
            host.OpenFile(Path.Combine(folder, "a.sql"), Path.Combine(folder, "Db.sqlproj"));
            host.RunCommand(Analyze);
            return host;
        }

        [Fact]
        public void Vs2010_AnalyzeFillsTheErrorListAndATaskGoesToItsIssue()
        {
            string folder = Project("<SqlCodeGuardSettings />");
            using (Host host = StartVs2010(folder))
            {
                // Substring(0, 5) keeps only the leading code of each row, and the rows appear in
                // source order.
                Assert.Equal(new[] { "ST011", "BP017" }, host.ErrorList.Select(r => r.Substring(0, 5)));
                Assert.EndsWith("a.sql | 2 | 1", host.ErrorList[1]);
                // Opening another document first means the navigation below must bring a.sql back
                // to the front.
                host.OpenText("another document");
                host.NavigateToError(1);
                TextSelection selection = ((TextDocument)host.Dte.ActiveDocument.Object("TextDocument")).Selection;
                Assert.Equal(Path.Combine(folder, "a.sql"), host.Dte.ActiveDocument.FullName);
                Assert.Equal(2, selection.ActivePoint.Line);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Vs2010_SetupEditsTheSettingsFileBesideTheProject()
        {
            // This settings file sets ST011 to Ignore, so the first analysis already leaves it
            // out.
            string folder = Project("<SqlCodeGuardSettings><Issues><Issue Code=\"ST011\" Severity=\"Ignore\" /></Issues></SqlCodeGuardSettings>");
            using (Host host = StartVs2010(folder))
            {
                Assert.Equal(new[] { "BP017" }, host.ErrorList.Select(r => r.Substring(0, 5)));

                string title = null;
                // Polls every 100 ms until a form holding a ListView appears, then unchecks BP017
                // and closes the form with OK. The timer is stopped first so that a later tick
                // cannot touch the closed dialog.
                var timer = new Timer { Interval = 100 };
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Controls.OfType<ListView>().Any());
                    if (dialog == null)
                        return;
                    timer.Stop();
                    title = dialog.Text;
                    dialog.Controls.OfType<ListView>().Single().Items["BP017"].Checked = false;
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                host.RunCommand("SqlCodeGuard.Addin.VS2010.Connect.CodeGuardSetup");

                // The dialog title is the project name, taken from Db.sqlproj.
                Assert.Equal("Db", title);
                // Unchecking an issue is saved as an Ignore entry in the settings file beside the
                // project.
                Assert.Contains("<Issue Code=\"BP017\" Severity=\"Ignore\" />", File.ReadAllText(Path.Combine(folder, "CodeGuard.Settings.xml")));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Plugin_RegistersItsCommandsAndMenusAndAnalyzesTheActiveQuery()
        {
            using (Host host = new Host())
            {
                // Constructing PluginHost registers the extension's commands, menu and toolbar in
                // the host's DTE.
                var plugin = new PluginHost(host, new SqlCodeGuard.Ecosystem.Extension());
                var menuBar = (Microsoft.VisualStudio.CommandBars.CommandBars)host.Dte.CommandBars;
                var submenu = (Microsoft.VisualStudio.CommandBars.CommandBarPopup)menuBar["MenuBar"].Controls["SQL Code Guard"];
                Assert.Equal(new[] { "Analyze And Format Query", "Analyze Query", "Switch Analyze On/Off" },
                    submenu.CommandBar.Controls.Cast<Microsoft.VisualStudio.CommandBars.CommandBarControl>().Select(c => c.Caption));
                // The toolbar named after the extension carries the same three commands.
                Assert.Equal(3, menuBar["SqlCodeGuard.Ecosystem"].Controls.Count);

                // A plain node descriptor without a connection is enough for the object explorer
                // menu to list its three items.
                plugin.ReportNode(new ObjectExplorerNodeDescriptorBase());
                Assert.Equal(3, plugin.ObjectExplorerMenu().Count);

                host.OpenText(Script);
                submenu.CommandBar.Controls["Analyze Query"].Execute();
                // The issues window holds more than one ListView; the five-column one is the issue
                // list. It is virtual, so its row count is read from VirtualListSize, which is 2
                // here for the two issues in Script.
                ListView issues = host.ToolWindows.Select(w => w.Object).OfType<IssuesWindow>().Single().Controls.OfType<ListView>().First(l => l.Columns.Count == 5);
                Assert.Equal(2, issues.VirtualListSize);

            }
        }

        [Fact]
        public void Plugin_DependenciesAnalyseTheDatabaseOfTheReportedNode()
        {
            // The settings file is empty. a.sql is then replaced by a table and a procedure that
            // inserts into it, and the server serves these as database Shop.
            string folder = Project(string.Empty);
            File.WriteAllText(Path.Combine(folder, "a.sql"), "CREATE TABLE dbo.Orders (id int)\nGO\nCREATE PROCEDURE dbo.AddOrder AS INSERT INTO dbo.Orders VALUES (1)");
            using (var server = new StandInServer(folder, "Shop", "u", "p"))
            using (Host host = new Host())
            {
                server.Start();
                var plugin = new PluginHost(host, new SqlCodeGuard.Ecosystem.Extension());
                // "host,port" is the SQL Server data-source form for a TCP port.
                var connection = new ObjectExplorerConnection { ServerName = "127.0.0.1," + server.Port, UserName = "u", Password = "p" };
                plugin.ReportNode(new ObjectExplorerNodeDescriptorWithConnection { Connection = connection });
                // Reporting a node that has a connection makes that connection the active window
                // connection, which dtehelper returns.
                Assert.Equal(connection.ServerName, SqlCodeGuard.Ecosystem.Extension.dtehelper.GetActiveWindowConnection().ServerName);
                plugin.ReportNode(new ObjectExplorerDatabaseNodeDescriptor { DatabaseName = "Shop", Connection = connection });
                host.RunCommand("switchtodependencies");
                Dependencies window = host.ToolWindows.Select(w => w.Object).OfType<Dependencies>().Single();
                // The first toolbar item starts the analysis and stays disabled while it runs.
                // Waiting up to 30 seconds for it to be enabled again therefore waits for the
                // analysis to finish.
                ToolStripItem analyze = window.Controls.OfType<ToolStrip>().Single().Items[0];
                analyze.PerformClick();
                Assert.True(host.WaitUntil(() => analyze.Enabled, TimeSpan.FromSeconds(30)));

                // The only child expected under the first root node is dbo.AddOrder.
                Assert.Equal(new[] { "dbo.AddOrder" }, window.Controls.OfType<TreeView>().Single().Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
            Directory.Delete(folder, true);
        }
    }
}
