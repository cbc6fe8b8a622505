using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SqlCodeGuard.Core
{
    /// <summary>
    /// The analyser's settings: the severity of each issue code, the names each rule lets pass and
    /// the compression flag. Kept in an XML file.
    /// </summary>
    public class SqlCodeGuardSettings
    {
        public const string ALL = "ALL";

        /// <summary>
        /// The file the settings were loaded from; Save() writes there.
        /// </summary>
        public string FileName;

        public bool UseCompression = true;

        /// <summary>
        /// Set by the add-in before a quick database analysis.
        /// </summary>
        public bool unparseble;

        public readonly Dictionary<string, IssueSeverityEnum> IssueSettings = new Dictionary<string, IssueSeverityEnum>();

        public readonly List<string> ST009AllowedLabels = new List<string>();
        public readonly List<string> BP017AllowedTables = new List<string>();
        public readonly List<string> BP018AllowedTables = new List<string>();
        public readonly List<string> ST011AllowedTables = new List<string>();
        public readonly List<string> ST012AllowedTables = new List<string>();

        public SqlCodeGuardSettings()
        {
            foreach (string code in SqlIssues.IssueList.Keys)
                IssueSettings[code] = IssueSeverityEnum.Warning;
        }

        private IEnumerable<KeyValuePair<string, List<string>>> AllowedLists()
        {
            yield return new KeyValuePair<string, List<string>>("ST009AllowedLabels", ST009AllowedLabels);
            yield return new KeyValuePair<string, List<string>>("BP017AllowedTables", BP017AllowedTables);
            yield return new KeyValuePair<string, List<string>>("BP018AllowedTables", BP018AllowedTables);
            yield return new KeyValuePair<string, List<string>>("ST011AllowedTables", ST011AllowedTables);
            yield return new KeyValuePair<string, List<string>>("ST012AllowedTables", ST012AllowedTables);
        }

        /// <summary>
        /// Turns on the codes of a comma-separated list, or every code for ALL.
        /// </summary>
        public void IncludeIssues(string issues)
        {
            SetSeverity(issues, IssueSeverityEnum.Warning);
        }

        /// <summary>
        /// Turns off the codes of a comma-separated list, or every code for ALL.
        /// </summary>
        public void ExcludeIssues(string issues)
        {
            SetSeverity(issues, IssueSeverityEnum.Ignore);
        }

        private void SetSeverity(string issues, IssueSeverityEnum severity)
        {
            foreach (string part in (issues ?? string.Empty).Split(','))
            {
                string code = part.Trim().ToUpperInvariant();
                if (code == ALL)
                {
                    foreach (string key in IssueSettings.Keys.ToList())
                        IssueSettings[key] = severity;
                }
                else if (code.Length > 0)
                {
                    IssueSettings[code] = severity;
                }
            }
        }

        /// <summary>
        /// Copies every value into this object; the allowed lists stay the same instances.
        /// </summary>
        public void CopyFrom(SqlCodeGuardSettings other)
        {
            FileName = other.FileName;
            UseCompression = other.UseCompression;
            IssueSettings.Clear();
            foreach (KeyValuePair<string, IssueSeverityEnum> pair in other.IssueSettings)
                IssueSettings[pair.Key] = pair.Value;
            List<KeyValuePair<string, List<string>>> source = other.AllowedLists().ToList();
            int i = 0;
            foreach (KeyValuePair<string, List<string>> list in AllowedLists())
            {
                list.Value.Clear();
                list.Value.AddRange(source[i++].Value);
            }
        }

        /// <summary>
        /// Reads the settings file; a missing file gives the defaults. The result remembers the path.
        /// </summary>
        public static SqlCodeGuardSettings Load(string fileName)
        {
            SqlCodeGuardSettings settings = new SqlCodeGuardSettings { FileName = fileName };
            if (!File.Exists(fileName))
                return settings;

            XElement root = XDocument.Load(fileName).Root;
            if (root.Element("UseCompression") != null)
                settings.UseCompression = (bool)root.Element("UseCompression");
            foreach (XElement issue in root.Elements("Issues").Elements("Issue"))
                settings.IssueSettings[(string)issue.Attribute("Code")] =
                    (IssueSeverityEnum)Enum.Parse(typeof(IssueSeverityEnum), (string)issue.Attribute("Severity"), true);
            foreach (KeyValuePair<string, List<string>> list in settings.AllowedLists())
                list.Value.AddRange(root.Elements(list.Key).Elements("Name").Select(e => e.Value));
            return settings;
        }

        public static void Save(string fileName, SqlCodeGuardSettings settings)
        {
            XElement root = new XElement("SqlCodeGuardSettings",
                new XElement("UseCompression", settings.UseCompression),
                new XElement("Issues", settings.IssueSettings.OrderBy(p => p.Key).Select(p =>
                    new XElement("Issue", new XAttribute("Code", p.Key), new XAttribute("Severity", p.Value)))));
            foreach (KeyValuePair<string, List<string>> list in settings.AllowedLists())
                root.Add(new XElement(list.Key, list.Value.Select(name => new XElement("Name", name))));
            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(directory);
            new XDocument(root).Save(fileName);
        }

        /// <summary>
        /// Saves to the file the settings were loaded from.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(FileName))
                throw new InvalidOperationException("The settings were not loaded from a file.");
            Save(FileName, this);
        }
    }
}
