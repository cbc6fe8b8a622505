/*
 * An MSBuild task that runs SqlCodeGuard over every .sql file found recursively under SourcePath.
 * Each issue whose configured severity is Warning is logged to the build with its source range,
 * followed by a per-file warning count. When OutFile is given, every issue, whatever its severity,
 * is also written to an XML-style report. The analyzer is configured once, before the file loop,
 * and the report writer is closed in the finally block even if the analysis throws.
 */
using System.Text;

namespace SqlCodeGuard.MSBuild
{
    public class CheckTSQL: Microsoft.Build.Framework.ITask 
    {

        /// <summary>
        /// Made absolute with Path.GetFullPath, so a relative value resolves against the current
        /// working directory.
        /// </summary>
        public string SourcePath { get; set; }
        /// <summary>
        /// Passed unchanged to IncludeIssue after every issue type has been excluded, so it acts as
        /// the list of codes to check; null becomes an empty string.
        /// </summary>
        public string Issues { get; set; }
        /// <summary>
        /// Passed to ExcludeIssue after Issues has been included; null becomes an empty string.
        /// </summary>
        public string ExcludeIssues { get; set; }
        /// <summary>
        /// Null or empty means no report is written.
        /// </summary>
        public string OutFile { get; set; }

        public bool Execute()
        {
            System.IO.TextWriter outStream = null;
            bool bFail = false;
            try
            {
                BuildEngine.LogMessageEvent(new Microsoft.Build.Framework.BuildMessageEventArgs("Starting SqlCodeGuard", "", "SqlCodeGuard", Microsoft.Build.Framework.MessageImportance.Normal));
                string sPath = System.IO.Path.GetFullPath(this.SourcePath);

                SqlCodeGuardAPI.API codeGuard = new SqlCodeGuardAPI.API();
                // Excluding "ALL" first means only the codes named in Issues get switched back on.
                codeGuard.ExcludeIssue("ALL");
                Issues = Issues ?? "";
                ExcludeIssues = ExcludeIssues ?? "";
                OutFile = OutFile ?? "";
                codeGuard.IncludeIssue(Issues);
                codeGuard.ExcludeIssue(ExcludeIssues);
                // Only Warning-severity problems are logged further down, so this type is forced
                // to that severity to make it reach the build log.
                codeGuard.SetIssueSeverity("CGUNP", SqlCodeGuardAPI.IssueSeverityEnum.Warning);

                if (!string.IsNullOrEmpty(OutFile))
                {
                    // The append flag is false, so an existing report is overwritten; the file is
                    // written as UTF-16.
                    outStream = new System.IO.StreamWriter(OutFile, false, UnicodeEncoding.Unicode);
                    outStream.WriteLine("<root>");
                }

                foreach (string file in System.IO.Directory.GetFiles(sPath, "*.sql", System.IO.SearchOption.AllDirectories))
                {
                    string sql = LoadFile(file);
                    bool bUnparsed;
                    var issues = codeGuard.GetIssues(sql, out bUnparsed);
                    int iErrors = 0;
                    int iWarns = 0;
                    // The file element is written only for files with problems; its closing tag below
                    // uses the same test, so opening and closing tags always pair up.
                    if (issues.Count != 0 && outStream != null)
                        outStream.WriteLine(string.Format("\t<file fullname=\"{0}\" name=\"{1}\">", file, System.IO.Path.GetFileName(file)));
                    foreach (var issue in issues)
                    {
                        if (outStream != null)
                            outStream.WriteLine("\t\t<issue code=\"{0}\" text=\"{1}\" message=\"{2}\" column=\"{3}\" line=\"{4}\"/>", issue.ErrorCode, issue.ErrorText, issue.ErrorMessage, issue.Column, issue.Line);

                        // Severity is looked up per issue code from the analyzer's current
                        // settings, so the CGUNP override made above applies here.
                        SqlCodeGuardAPI.IssueSeverityEnum sev = codeGuard.GetIssueSeverity(issue.ErrorCode);
                        if (sev == SqlCodeGuardAPI.IssueSeverityEnum.Warning)
                        {
                            // The start and end line and column are passed through so the build
                            // log can point at the exact range of the issue.
                            BuildEngine.LogWarningEvent(new Microsoft.Build.Framework.BuildWarningEventArgs("", issue.ErrorCode, file, issue.Line, issue.Column, issue.SOURCE_END_LINE, issue.SOURCE_END_COLUMN, issue.ErrorDescription, "", ""));
                            iWarns++;
                        }

                    }

                    if (iErrors != 0)
                        BuildEngine.LogErrorEvent(new Microsoft.Build.Framework.BuildErrorEventArgs("", "", file, 0, 0, 0, 0, string.Format("Found {0} errors", iErrors), "", ""));
                    // This per-file summary is logged after that file's individual warnings.
                    if (iWarns != 0)
                        BuildEngine.LogWarningEvent(new Microsoft.Build.Framework.BuildWarningEventArgs("", "", file, 0, 0, 0, 0, string.Format("Found {0} warnings", iWarns), "", ""));

                    if (iErrors != 0)
                        bFail = true;

                    if (issues.Count != 0 && outStream != null)
                        outStream.WriteLine("\t</file>");
                }

                if (outStream != null)
                    outStream.WriteLine("</root>");
            }
            finally
            {
                // Closing flushes the buffered report. If an exception skips the closing root tag,
                // the lines already written still reach the file.
                if (outStream != null)
                    outStream.Close();
            }

            if (bFail)
                return false;
            return true;
        }

        /// <summary>
        /// StreamReader detects a byte-order mark and otherwise reads the text as UTF-8; the whole
        /// file is returned as one string.
        /// </summary>
        private static string LoadFile(string fname)
        {
            using (System.IO.StreamReader r = new System.IO.StreamReader(fname))
            {
                return r.ReadToEnd();
            }
        }


        #region ITask Members

        /// <summary>
        /// Set by MSBuild before Execute is called; every log call goes through it.
        /// </summary>
        public Microsoft.Build.Framework.IBuildEngine BuildEngine
        {
            get;
            set;
        }

        public Microsoft.Build.Framework.ITaskHost HostObject
        {
            get;
            set;
        }

        #endregion


    }
}
