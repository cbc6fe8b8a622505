using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using SqlCodeGuard.Parser.XTree;

namespace SqlCodeGuard.Core.Database
{
    /// <summary>
    /// An object of a database (or a script standing for one), with its definition, its issues and
    /// its references. A fake object stands for an object outside the loaded database.
    /// </summary>
    public class DatabaseObject
    {
        public readonly TSqlObjectName Name;
        public readonly string Type;
        public readonly Database Database;
        public readonly bool IsFake;

        /// <summary>
        /// Set by the add-in to its tree nodes.
        /// </summary>
        public object Tag;

        public bool HaveUnparsed;
        public List<Issue> IssueList = new List<Issue>();
        public XDocument ParsedXml;

        /// <summary>
        /// The objects this one reads, changes or calls, keyed by their name's ToString().
        /// </summary>
        public IDictionary<string, DatabaseObject> References = new Dictionary<string, DatabaseObject>();

        /// <summary>
        /// The names (ToString()) of the objects that reference this one.
        /// </summary>
        public readonly List<string> ReferencedBy = new List<string>();

        private string definition;
        private byte[] compressedDefinition;

        public DatabaseObject(TSqlObjectName name, string type, string definition, Database database, bool fake)
        {
            Name = name;
            Type = type;
            Database = database;
            IsFake = fake;
            Definition = definition;
        }

        /// <summary>
        /// The object's source. While SqlCodeGuardEnvironment.UseCompressedContent is set it is kept
        /// compressed.
        /// </summary>
        public string Definition
        {
            get
            {
                if (compressedDefinition == null)
                    return definition;
                using (var reader = new StreamReader(new GZipStream(new MemoryStream(compressedDefinition), CompressionMode.Decompress), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            set
            {
                definition = null;
                compressedDefinition = null;
                if (!SqlCodeGuardEnvironment.UseCompressedContent || string.IsNullOrEmpty(value))
                {
                    definition = value ?? string.Empty;
                    return;
                }
                var stream = new MemoryStream();
                using (var zip = new GZipStream(stream, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(value);
                    zip.Write(bytes, 0, bytes.Length);
                }
                compressedDefinition = stream.ToArray();
            }
        }

        public string ToSql()
        {
            return Definition;
        }

        /// <summary>
        /// Parses the definition into ParsedXml and sets HaveUnparsed; with fillReferences the
        /// tables and routines it names are resolved in its database into References.
        /// </summary>
        public void Parse(bool fillReferences)
        {
            var parser = new Parser.SqlServerParser.SqlServerParser { TabSize = Database == null ? 4 : Database.TabSize };
            ParsedXml = parser.ParseDocument(Definition, 0);
            HaveUnparsed = ParsedXml.Unparsed;
            if (fillReferences && Database != null)
            {
                foreach (KeyValuePair<TSqlObjectName, string> name in Utils.GetAllReferences(ParsedXml))
                {
                    DatabaseObject target = Database.ResolveObject(name.Key, this, name.Value);
                    if (target != this && !References.ContainsKey(target.Name.ToString()))
                        References.Add(target.Name.ToString(), target);
                }
            }
        }

        public void ClearXml()
        {
            ParsedXml = null;
        }

        public override string ToString()
        {
            return Name.ToString();
        }
    }
}
