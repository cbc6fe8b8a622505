/*
 * Tests that drive the add-in's Connect through a Host. Each test builds a Host, connects the
 * add-in and opens a script as the active text document. It then runs add-in commands by their
 * full name and reads results back from tool windows, which it finds by control type. The tests
 * cover listing issues, exporting the report, changing the selected issues and saving them to a
 * settings file, and the code outline tree. Each Host is disposed by its test's using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using EnvDTE;
using HostStandIn;
using SqlCodeGuard.Addin;
using SqlCodeGuard.Addin2005;
using SqlCodeGuard.Core.Formatters;
using Xunit;

namespace SqlCodeGuard.Addin.Tests
{
    /// <summary>
    /// The SSMS 2005/2008 add-in connected to the host stand-in, its commands run through its Exec.
    /// </summary>
    public class AddinTests
    {
        private const string Script = "CREATE TABLE #t (id int)\nDELETE FROM dbo.Orders";

        /// <summary>
        /// The returned Host belongs to the caller, and every test disposes it with a using block.
        /// </summary>
        private static Host Start(string script)
        {
            Host host = new Host();
            host.Connect(new SqlCodeGuard.Addin2005.Connect());
            host.OpenText(script);
            return host;
        }

        private static void Run(Host host, string command)
        {
            // The command name is the add-in type's full name, a dot and the command, e.g.
            // "SqlCodeGuard.Addin2005.Connect.Reports.RunAll". The assertion fails when RunCommand
            // returns false.
            Assert.True(host.RunCommand(typeof(SqlCodeGuard.Addin2005.Connect).FullName + "." + command));
        }

        private static T Window<T>(Host host) where T : Control
        {
            // Single throws when the host has no tool window of type T or more than one, so each
            // test expects exactly one.
            return host.ToolWindows.Select(w => w.Object).OfType<T>().Single();
        }

        private static ListView IssuesList(Host host)
        {
            // The issues list is the five-column ListView of the Issues window; First throws when
            // there is none.
            return Window<IssuesWindow>(host).Controls.OfType<ListView>().First(l => l.Columns.Count == 5);
        }

        /// <summary>Each row's code and position.</summary>
        private static string[] Rows(ListView list)
        {
            // Rows are counted by VirtualListSize, so the list is read as a virtual list. Column 1
            // holds the issue code and column 3 its position, giving "ST011 1, 1".
            return Enumerable.Range(0, list.VirtualListSize).Select(i => list.Items[i].SubItems[1].Text + " " + list.Items[i].SubItems[3].Text).ToArray();
        }

        private static TextDocument ActiveText(Host host)
        {
            // Returns the active document's TextDocument through the EnvDTE Object call, for
            // reading its text and selection.
            return (TextDocument)host.Dte.ActiveDocument.Object("TextDocument");
        }

        [Fact]
        public void RunAllListsTheActiveDocumentsIssuesInTheIssuesWindow()
        {
            using (Host host = Start(Script))
            {
                Run(host, "Reports.RunAll");
                Assert.Equal(new[] { "ST011 1, 1", "BP017 2, 1" }, Rows(IssuesList(host)));
            }
        }

        [Fact]
        public void ConvertOpensTheReportOfTheIssuesInANewDocument()
        {
            using (Host host = Start(Script))
            {
                Run(host, "Reports.RunAll");
                // The third entry of the list's context menu is the export menu, and its first
                // drop-down item writes the report into a new document, which becomes active.
                ToolStripMenuItem export = (ToolStripMenuItem)IssuesList(host).ContextMenuStrip.Items[2];
                export.DropDownItems[0].PerformClick();

                TextDocument report = ActiveText(host);
                // CRLF is turned into LF so the check holds for either line ending. The report
                // starts and ends with a line break, which gives the empty first and last entries.
                string[] lines = report.StartPoint.CreateEditPoint().GetText(report.EndPoint).Replace("\r\n", "\n").Split('\n');
                Assert.Equal(new[]
                {
                    string.Empty,
                    new string('-', 64),
                    "object: " + "Script".PadRight(100) + "Script",
                    "[          ST011] Consider using a table variable instead of a temporary table Temporary table #t, position[1 - 1]",
                    "[          BP017] DELETE statement without WHERE clause DELETE without WHERE on dbo.Orders, position[1 - 2]",
                    new string('-', 20),
                    new string('-', 64),
                    "rule based query quality analysis",
                    string.Empty
                }, lines);
            }
        }

        [Fact]
        public void SelectIssuesAppliesTheChoiceOnOkAndSavesItToTheSettingsFile()
        {
            // The window's settings path is the application data folder plus a hidden string, which
            // decodes to nothing here; pointing the folder (XDG_CONFIG_HOME under Mono) at a file makes
            // that path a settings file.
            string settings = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The old value is kept so the finally block can restore it for later tests.
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", settings);
            try
            {
                using (Host host = Start(Script))
                using (Timer timer = new Timer { Interval = 50 })
                {
                    Run(host, "Reports.RunAll");
                    // The third tool-strip button below opens the dialog modally, so PerformClick
                    // does not return until the dialog closes. The timer ticks inside the dialog's
                    // message loop, finds the dialog by type name, unchecks ST011 and presses its
                    // accept button.
                    timer.Tick += delegate
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "SelectIssuesDialog");
                        if (dialog != null)
                        {
                            timer.Stop();
                            dialog.Controls.OfType<ListView>().Single().Items["ST011"].Checked = false;
                            ((Button)dialog.AcceptButton).PerformClick();
                        }
                    };
                    timer.Start();
                    // Returns only after the dialog's OK has been handled, so the settings file is
                    // already written when it is read next.
                    Window<IssuesWindow>(host).Controls.OfType<ToolStrip>().Single().Items[2].PerformClick();

                    // The settings file must hold an Issues element whose ST011 entry now has
                    // Severity "Ignore"; Single fails when ST011 is missing or listed twice.
                    XElement saved = XDocument.Load(settings).Root.Element("Issues").Elements().Single(e => (string)e.Attribute("Code") == "ST011");
                    Assert.Equal("Ignore", (string)saved.Attribute("Severity"));
                    Run(host, "Reports.RunAll");
                    Assert.Equal(new[] { "BP017 2, 1" }, Rows(IssuesList(host)));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                File.Delete(settings);
            }
        }

        [Fact]
        public void CodeOutlineShowsBatchesAndStatementsAndSelectingANodeSelectsItsText()
        {
            // GO splits the script into two batches. Batch 1 holds the procedure with its IF, and
            // batch 2 holds the DECLARE and the SET.
            const string script = "CREATE PROCEDURE dbo.GetOrders\nAS\n    IF 1 = 1\n        SELECT 1\nGO\nDECLARE @n int\nSET @n = 5";
            using (Host host = Start(script))
            {
                Run(host, "Reports.LoadToSmartCodeNavigator");
                CodeOutline outline = Window<CodeOutline>(host);
                // The outline is filled by its first tool-strip button after the
                // LoadToSmartCodeNavigator command has run.
                outline.Controls.OfType<ToolStrip>().Single().Items[0].PerformClick();

                TreeView tree = outline.Controls.OfType<TreeView>().Single();
                Assert.Equal(new[] { "Batch 1", "Batch 2" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                TreeNode procedure = tree.Nodes[0].Nodes.Cast<TreeNode>().Single();
                Assert.Equal("CREATE\u0007 PROCEDURE\u0008 dbo.GetOrders (complexity 2)", procedure.Text);
                Assert.Equal("IF\u0007 1 = 1", procedure.Nodes[0].Text);
                Assert.Equal(new[] { "DECLARE\u0007 @n int", "SET\u0007 @n = 5" }, tree.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));

                RegionInfo region = (RegionInfo)procedure.Nodes[0].Tag;
                Assert.Equal(new[] { 3, 5, 4, 16 }, new[] { region.StartY, region.StartX, region.EndY, region.EndX });
                host.ShowWindows = true;
                tree.SelectedNode = procedure.Nodes[0];
                // Selecting the IF node selects the text of its region, from the IF to the end of
                // SELECT 1.
                Assert.Equal("IF 1 = 1\n        SELECT 1", ActiveText(host).Selection.Text);
            }
        }
    }
}
