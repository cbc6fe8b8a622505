/*
 * Runs the CheckTSQL MSBuild task with this class as its IBuildEngine, so every warning the task
 * logs lands in the warnings list. xUnit creates a new instance for each test, so each test gets
 * its own folder. The folder holds a clean script at the top and a dirty one in a subfolder, and
 * Dispose deletes it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using SqlCodeGuard.MSBuild;
using Xunit;

namespace SqlCodeGuard.Tests
{
    public class CheckTSQLTests : IBuildEngine, IDisposable
    {
        private readonly List<BuildWarningEventArgs> warnings = new List<BuildWarningEventArgs>();
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public CheckTSQLTests()
        {
            // dirty.sql sits one level down, so its warnings show that the task also scans the
            // subfolders of SourcePath.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "clean.sql"), "SELECT a FROM dbo.T WHERE a = 1");
            File.WriteAllText(Path.Combine(folder, "sub", "dirty.sql"), "DELETE FROM dbo.T\nDECLARE @t TABLE (a int)");
        }

        private bool Run(string issues, string exclude, string outFile)
        {
            return new CheckTSQL { BuildEngine = this, SourcePath = folder, Issues = issues, ExcludeIssues = exclude, OutFile = outFile }.Execute();
        }

        [Fact]
        public void Execute_LogsAWarningPerIssueAndWritesTheReport()
        {
            string report = Path.Combine(folder, "report.xml");
            Assert.True(Run("ALL", null, report));

            // Warnings with an empty code are left out, so only issue warnings are checked.
            var issue = warnings.Where(w => w.Code != "").ToList();
            Assert.Equal(new[] { "BP017", "ST012" }, issue.Select(w => w.Code));
            Assert.All(issue, w => Assert.Equal(Path.Combine(folder, "sub", "dirty.sql"), w.File));
            Assert.Equal(2, issue[1].LineNumber);
            Assert.Equal(1, issue[1].ColumnNumber);

            string xml = File.ReadAllText(report);
            Assert.Contains("name=\"dirty.sql\"", xml);
            // The report lists only the files that have issues.
            Assert.DoesNotContain("clean.sql", xml);
            Assert.Contains("<issue code=\"BP017\"", xml);
        }

        [Fact]
        public void IssuesAndExcludeIssues_ChooseTheCodes()
        {
            // ST012 is both included and excluded, and the exclusion wins.
            Run("BP017,ST012", "ST012", null);
            Assert.Equal(new[] { "BP017" }, warnings.Where(w => w.Code != "").Select(w => w.Code));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Only warnings are kept. Other events are dropped, and BuildProjectFile always reports
        /// success.
        /// </summary>
        public void LogWarningEvent(BuildWarningEventArgs e) { warnings.Add(e); }
        public void LogErrorEvent(BuildErrorEventArgs e) { }
        public void LogMessageEvent(BuildMessageEventArgs e) { }
        public void LogCustomEvent(CustomBuildEventArgs e) { }
        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) { return true; }
        public bool ContinueOnError { get { return false; } }
        public int LineNumberOfTaskNode { get { return 0; } }
        public int ColumnNumberOfTaskNode { get { return 0; } }
        public string ProjectFileOfTaskNode { get { return string.Empty; } }
    }
}
