/*
 * Exercises the API object from SqlCodeGuardAPI. GetIssues returns a script's issues in source
 * order and GetComplexity returns counts. The include, exclude, severity, allowed-list and
 * settings-file calls change which codes later GetIssues calls report. Each test makes its own
 * API, so settings never carry over between tests, and SelectIssues is answered by a Timer tick
 * inside its modal loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SqlCodeGuardAPI;
using Xunit;

namespace SqlCodeGuard.Tests
{
    public class ApiTests
    {
        /// <summary>
        /// One procedure that trips all five rules, one statement each: a table variable (ST012), a
        /// temp table (ST011), a DELETE and an UPDATE without WHERE (BP017, BP018) and a GOTO
        /// (ST009).
        /// </summary>
        private const string Script =
            "CREATE PROCEDURE dbo.P AS\nBEGIN\n\tDECLARE @t TABLE (id int)\n\tCREATE TABLE #w (id int)\n" +
            "\tDELETE FROM dbo.Orders\n\tUPDATE Customers SET a = 1\n\tGOTO done\ndone:\n\tRETURN\nEND";

        /// <summary>
        /// Returns only the codes and drops the unparsed flag.
        /// </summary>
        private static string[] Codes(API api, string script)
        {
            bool unparsed;
            return api.GetIssues(script, out unparsed).Select(i => i.ErrorCode).ToArray();
        }

        [Fact]
        public void GetIssues_ReportsEachRuleAtItsDisplayPosition()
        {
            bool unparsed;
            var issues = new API { TabSize = 4 }.GetIssues(Script, out unparsed);

            Assert.False(unparsed);
            Assert.Equal(new[] { "ST012", "ST011", "BP017", "BP018", "ST009" }, issues.Select(i => i.ErrorCode));
            Assert.Equal(5, issues[2].Line);
            Assert.Equal(5, issues[2].Column);
            Assert.Equal(Script.IndexOf("DELETE"), issues[2].SOURCE_BEGIN_OFFSET);
        }

        [Fact]
        public void GetIssues_ScriptThatDoesNotParse_ReportsCgunpAndAnalysesTheRest()
        {
            bool unparsed;
            // GO splits the script into three batches. The middle batch does not parse and is
            // reported as CGUNP at its first line, 3, and the last batch is still analysed and
            // gives BP017.
            var issues = new API().GetIssues("SELECT 1\nGO\nSELECT FROM WHERE\nGO\nDELETE FROM t", out unparsed);

            Assert.True(unparsed);
            Assert.Equal(new[] { "CGUNP", "BP017" }, issues.Select(i => i.ErrorCode));
            Assert.Equal(3, issues[0].Line);
        }

        [Fact]
        public void GetComplexity_CountsDecisionPointsAndStatements()
        {
            bool unparsed;
            double complexity;
            int statements;
            // For this mix of IF, CASE, WHILE and TRY/CATCH, the test fixes complexity at 6 and
            // the statement count at 7.
            new API().GetComplexity(
                "IF 1 = 1 SELECT CASE WHEN 1 = 1 THEN 1 WHEN 2 = 2 THEN 2 END\nWHILE 0 = 1 BREAK\nBEGIN TRY SELECT 1 END TRY BEGIN CATCH SELECT 2 END CATCH",
                out unparsed, out complexity, out statements);

            Assert.Equal(6, complexity);
            Assert.Equal(7, statements);
        }

        [Theory]
        [InlineData("GOTO x\nx: RETURN", "ST009", "x")]
        [InlineData("DELETE FROM dbo.T\nDELETE FROM dbo.T WHERE a = 0", "BP017", "dbo.T")]
        [InlineData("UPDATE T SET a = 1\nUPDATE T SET a = 1 WHERE a = 0", "BP018", "T")]
        [InlineData("CREATE TABLE #T (a int)", "ST011", "#T")]
        [InlineData("DECLARE @T TABLE (a int)", "ST012", "@T")]
        public void Rule_FiresUnlessTheNameIsAllowed(string script, string code, string allowedName)
        {
            var api = new API();
            Assert.Equal(new[] { code }, Codes(api, script));

            // Picks the allowed list that belongs to the code under test. Adding the lower-cased
            // name to it must silence the rule on the same script.
            var allowed = code == "ST009" ? api.ST009AllowedLabels : code == "BP017" ? api.BP017AllowedTables
                : code == "BP018" ? api.BP018AllowedTables : code == "ST011" ? api.ST011AllowedTables : api.ST012AllowedTables;
            allowed.Add(allowedName.ToLowerInvariant());
            Assert.Empty(Codes(api, script));
        }

        [Fact]
        public void IncludeExcludeAndSeverity_ChooseTheReportedCodes()
        {
            var api = new API();
            // "ALL" excludes every code. IncludeIssue then accepts a comma-separated list, with
            // spaces allowed.
            api.ExcludeIssue("ALL");
            Assert.Empty(Codes(api, Script));

            api.IncludeIssue("BP017, ST009");
            Assert.Equal(new[] { "BP017", "ST009" }, Codes(api, Script));

            // An Ignore severity drops a code even though that code is included.
            api.SetIssueSeverity("ST009", IssueSeverityEnum.Ignore);
            Assert.Equal(IssueSeverityEnum.Ignore, api.GetIssueSeverity("ST009"));
            Assert.Equal(new[] { "BP017" }, Codes(api, Script));

            api.ResetSettingsToDefault();
            Assert.Equal(5, Codes(api, Script).Length);
        }

        [Fact]
        public void Settings_SavedToAFileAndLoaded_KeepSeveritiesAndAllowedLists()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var first = new API();
            first.ExcludeIssue("ST012");
            first.BP017AllowedTables.Add("dbo.Orders");
            first.SaveSettings(file);

            var second = new API();
            var allowed = second.BP017AllowedTables;
            second.LoadSettings(file);

            // LoadSettings fills the existing BP017 list instead of replacing it, so a reference
            // taken before loading still sees the loaded names.
            Assert.Same(allowed, second.BP017AllowedTables);
            // The saved file excluded ST012 and allowed dbo.Orders for BP017, which leaves three
            // codes.
            Assert.Equal(new[] { "ST011", "BP018", "ST009" }, Codes(second, Script));
            File.Delete(file);
        }

        [Fact]
        public void SelectIssues_AppliesTheChoiceMadeInTheDialog()
        {
            var api = new API();
            // Polls every 100 ms for the dialog that SelectIssues opens modally, unchecks BP017
            // and accepts with OK.
            var timer = new Timer { Interval = 100 };
            string title = null;
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (dialog == null)
                    return;
                timer.Stop();
                title = dialog.Text;
                dialog.Controls.OfType<ListView>().Single().Items["BP017"].Checked = false;
                dialog.DialogResult = DialogResult.OK;
            };
            timer.Start();

            // SelectIssues returns true on OK and uses its first argument as the dialog title.
            Assert.True(api.SelectIssues("My project", false));
            Assert.Equal("My project", title);
            // The unchecked issue becomes Ignore, while the others stay at Warning.
            Assert.Equal(IssueSeverityEnum.Ignore, api.GetIssueSeverity("BP017"));
            Assert.Equal(IssueSeverityEnum.Warning, api.GetIssueSeverity("BP018"));
        }
    }
}
