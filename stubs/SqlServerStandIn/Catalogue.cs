// Stand-in for SQL Server: the catalogue of the one database the stand-in serves. It reads the CREATE statements
// in a folder of .sql files (batches separated by GO) with ScriptDom and fills sys.schemas, sys.objects and
// sys.sql_modules with them. Served: procedures, views, functions (scalar, inline, multi-statement), DML triggers,
// tables and sequences, also from a batch that does not parse (then named by its leading words). Not served:
// constraints, indexes, types, DDL triggers, columns (sys.columns), permissions or any data of the user tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>Kinds of result columns, each sent with one TDS type.</summary>
    internal enum ColumnKind
    {
        Int,
        BigInt,
        Bit,
        Float,
        NVarChar,
        NChar,
        NVarCharMax
    }

    /// <summary>A column of a catalogue table or of a result set.</summary>
    internal sealed class Column
    {
        public Column(string name, ColumnKind kind, int length = 0)
        {
            Name = name;
            Kind = kind;
            Length = length;
        }

        public string Name { get; }
        public ColumnKind Kind { get; }

        /// <summary>Length in characters for NVarChar and NChar.</summary>
        public int Length { get; }
    }

    /// <summary>An in-memory table: columns and rows of values (int, long, bool, double, string or null).</summary>
    internal sealed class Table
    {
        public Table(string name, params Column[] columns)
        {
            Name = name;
            Columns = columns.ToList();
        }

        public string Name { get; }
        public List<Column> Columns { get; }
        public List<object[]> Rows { get; } = new List<object[]>();
    }

    /// <summary>The served database: its name and its catalogue tables, read from a folder of CREATE scripts.</summary>
    internal sealed class Catalogue
    {
        private static readonly Regex GoLine = new Regex(@"^[ \t]*GO[ \t]*(--[^\r\n]*)?\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        private readonly Dictionary<string, int> schemaIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ScriptObject> objects = new List<ScriptObject>();

        public Catalogue(string folder, string databaseName)
        {
            DatabaseName = databaseName;
            // sys.schemas holds these four, numbered 1 to 4, and then scripted schemas numbered in
            // the order they are found; SQL Server's sys.schemas also lists the fixed
            // database-role schemas such as db_owner, and it has a principal_id column that is not
            // served here.
            foreach (var name in new[] { "dbo", "guest", "INFORMATION_SCHEMA", "sys" })
                SchemaId(name);
            foreach (var file in Directory.GetFiles(folder, "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                ReadScript(File.ReadAllText(file));
            Fill();
        }

        public string DatabaseName { get; }

        /// <summary>Catalogue tables by their two-part name (sys.objects).</summary>
        public Dictionary<string, Table> Tables { get; } = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        public int ObjectCount => objects.Count;

        private void ReadScript(string text)
        {
            int start = 0;
            foreach (Match go in GoLine.Matches(text))
            {
                ReadBatch(text.Substring(start, go.Index - start));
                start = go.Index + go.Length;
            }
            ReadBatch(text.Substring(start));
        }

        private void ReadBatch(string batch)
        {
            if (batch.Trim().Length == 0)
                return;
            var parser = new TSql160Parser(true);
            IList<ParseError> errors;
            var script = parser.Parse(new StringReader(batch), out errors) as TSqlScript;
            if (errors.Count > 0 || script == null)
            {
                // A batch that fails to parse still yields an object here, while SQL Server
                // rejects the whole batch and creates nothing.
                ReadUnparsed(batch, parser);
                return;
            }
            foreach (var statement in script.Batches.SelectMany(b => b.Statements))
            {
                var text = batch.Substring(statement.StartOffset, statement.FragmentLength);
                switch (statement)
                {
                    case CreateSchemaStatement s:
                        SchemaId(s.Name.Value);
                        break;
                    case CreateProcedureStatement s:
                        Add(s.ProcedureReference.Name, "P ", text);
                        break;
                    case CreateOrAlterProcedureStatement s:
                        Add(s.ProcedureReference.Name, "P ", text);
                        break;
                    case CreateViewStatement s:
                        Add(s.SchemaObjectName, "V ", text);
                        break;
                    case CreateOrAlterViewStatement s:
                        Add(s.SchemaObjectName, "V ", text);
                        break;
                    case CreateFunctionStatement s:
                        Add(s.Name, FunctionType(s.ReturnType), text);
                        break;
                    case CreateOrAlterFunctionStatement s:
                        Add(s.Name, FunctionType(s.ReturnType), text);
                        break;
                    case CreateTriggerStatement s:
                        AddTrigger(s, text);
                        break;
                    case CreateOrAlterTriggerStatement s:
                        AddTrigger(s, text);
                        break;
                    case CreateTableStatement s:
                        Add(s.SchemaObjectName, "U ", text);
                        break;
                    case CreateSequenceStatement s:
                        Add(s.Name, "SO", text);
                        break;
                }
            }
        }

        private static string FunctionType(FunctionReturnType returnType)
        {
            if (returnType is SelectFunctionReturnType)
                return "IF";
            return returnType is TableValuedFunctionReturnType ? "TF" : "FN";
        }

        private void AddTrigger(TriggerStatementBody trigger, string text)
        {
            // DDL triggers (ON DATABASE / ALL SERVER) are not in sys.objects; a DML trigger takes its table's schema.
            if (trigger.TriggerObject.TriggerScope != TriggerScope.Normal)
                return;
            var table = trigger.TriggerObject.Name;
            Add(table.SchemaIdentifier?.Value, trigger.Name.BaseIdentifier.Value, "TR", text, table.SchemaIdentifier?.Value, table.BaseIdentifier.Value);
        }

        private void Add(SchemaObjectName name, string type, string text)
        {
            Add(name.SchemaIdentifier?.Value, name.BaseIdentifier.Value, type, text, null, null);
        }

        private void Add(string schema, string name, string type, string text, string parentSchema, string parentName)
        {
            schema = schema ?? "dbo";
            if (objects.Any(o => o.Schema.Equals(schema, StringComparison.OrdinalIgnoreCase) && o.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                // A second CREATE of the same schema and name is dropped with a message here,
                // while SQL Server fails it with an error that the object already exists.
                Console.Error.WriteLine("SqlServerStandIn: {0}.{1} is created twice; the first one is kept.", schema, name);
                return;
            }
            SchemaId(schema);
            objects.Add(new ScriptObject
            {
                Schema = schema, Name = name, Type = type, Definition = text,
                ParentSchema = parentSchema ?? (parentName == null ? null : "dbo"), ParentName = parentName
            });
        }

        /// <summary>A batch that does not parse: the object is named by its leading words, CREATE [OR ALTER] kind name.</summary>
        private void ReadUnparsed(string batch, TSql160Parser parser)
        {
            IList<ParseError> errors;
            var tokens = parser.GetTokenStream(new StringReader(batch), out errors)
                .Where(t => t.TokenType != TSqlTokenType.WhiteSpace && t.TokenType != TSqlTokenType.SingleLineComment && t.TokenType != TSqlTokenType.MultilineComment && t.TokenType != TSqlTokenType.EndOfFile)
                .ToList();
            int i = tokens.FindIndex(t => Word(t) == "CREATE");
            if (i < 0)
                return;
            int start = tokens[i].Offset;
            var last = tokens[tokens.Count - 1];
            var text = batch.Substring(start, last.Offset + last.Text.Length - start);
            i++;
            if (i + 1 < tokens.Count && Word(tokens[i]) == "OR" && Word(tokens[i + 1]) == "ALTER")
                i += 2;
            if (i >= tokens.Count)
                return;
            var kind = Word(tokens[i++]);
            var name = ReadName(tokens, ref i);
            if (name.Count == 0)
                return;
            string schema = name.Count > 1 ? name[name.Count - 2] : null;
            string baseName = name[name.Count - 1];
            switch (kind)
            {
                case "PROC":
                case "PROCEDURE":
                    Add(schema, baseName, "P ", text, null, null);
                    break;
                case "VIEW":
                    Add(schema, baseName, "V ", text, null, null);
                    break;
                case "TABLE":
                    Add(schema, baseName, "U ", text, null, null);
                    break;
                case "SEQUENCE":
                    Add(schema, baseName, "SO", text, null, null);
                    break;
                case "SCHEMA":
                    SchemaId(baseName);
                    break;
                case "FUNCTION":
                    int r = tokens.FindIndex(i, t => Word(t) == "RETURNS");
                    string type = "FN";
                    if (r >= 0 && r + 1 < tokens.Count && Word(tokens[r + 1]) == "TABLE")
                        type = "IF";
                    else if (r >= 0 && r + 2 < tokens.Count && tokens[r + 1].Text.StartsWith("@") && Word(tokens[r + 2]) == "TABLE")
                        type = "TF";
                    Add(schema, baseName, type, text, null, null);
                    break;
                case "TRIGGER":
                    int on = tokens.FindIndex(i, t => Word(t) == "ON");
                    if (on < 0)
                        return;
                    i = on + 1;
                    var table = ReadName(tokens, ref i);
                    if (table.Count == 0 || (table.Count == 1 && (Word(tokens[on + 1]) == "DATABASE" || Word(tokens[on + 1]) == "ALL")))
                        return;
                    string tableSchema = table.Count > 1 ? table[table.Count - 2] : null;
                    Add(tableSchema, baseName, "TR", text, tableSchema, table[table.Count - 1]);
                    break;
            }
        }

        private static string Word(TSqlParserToken token)
        {
            return token.Text.ToUpperInvariant();
        }

        /// <summary>Reads a dotted name (parts unquoted) from tokens[i] on.</summary>
        private static List<string> ReadName(List<TSqlParserToken> tokens, ref int i)
        {
            var parts = new List<string>();
            while (i < tokens.Count)
            {
                var text = tokens[i].Text;
                if (text.Length > 1 && (text[0] == '[' || text[0] == '"'))
                    text = text.Substring(1, text.Length - 2).Replace(text[0] == '[' ? "]]" : "\"\"", text[0] == '[' ? "]" : "\"");
                else if (text.Length == 0 || !(char.IsLetter(text[0]) || text[0] == '_' || text[0] == '#'))
                    break;
                parts.Add(text);
                i++;
                if (i < tokens.Count && tokens[i].TokenType == TSqlTokenType.Dot)
                    i++;
                else
                    break;
            }
            return parts;
        }

        private int SchemaId(string name)
        {
            int id;
            if (!schemaIds.TryGetValue(name, out id))
            {
                id = schemaIds.Count + 1;
                schemaIds.Add(name, id);
            }
            return id;
        }

        private void Fill()
        {
            var schemas = new Table("sys.schemas",
                new Column("name", ColumnKind.NVarChar, 128),
                new Column("schema_id", ColumnKind.Int));
            foreach (var s in schemaIds)
                schemas.Rows.Add(new object[] { s.Key, s.Value });

            // sys.objects and sys.sql_modules carry only these columns; SQL Server's have more,
            // such as principal_id, create_date and modify_date in sys.objects and uses_ansi_nulls
            // in sys.sql_modules.
            var sysObjects = new Table("sys.objects",
                new Column("name", ColumnKind.NVarChar, 128),
                new Column("object_id", ColumnKind.Int),
                new Column("schema_id", ColumnKind.Int),
                new Column("parent_object_id", ColumnKind.Int),
                new Column("type", ColumnKind.NChar, 2),
                new Column("type_desc", ColumnKind.NVarChar, 60),
                new Column("is_ms_shipped", ColumnKind.Bit));
            var modules = new Table("sys.sql_modules",
                new Column("object_id", ColumnKind.Int),
                new Column("definition", ColumnKind.NVarCharMax));
            // object_id is 1000 plus the object's place in script-file order, so ids shift when a
            // script is added ahead of others; SQL Server assigns its own ids when objects are
            // created.
            for (int n = 0; n < objects.Count; n++)
                objects[n].Id = 1000 + n;
            foreach (var o in objects)
            {
                // A trigger whose table is not among the scripts still gets a row with
                // parent_object_id 0, while SQL Server refuses to create a trigger on a missing
                // table.
                var parent = o.ParentName == null ? null : objects.FirstOrDefault(p => p.Type == "U "
                    && p.Schema.Equals(o.ParentSchema, StringComparison.OrdinalIgnoreCase) && p.Name.Equals(o.ParentName, StringComparison.OrdinalIgnoreCase));
                sysObjects.Rows.Add(new object[] { o.Name, o.Id, schemaIds[o.Schema], parent?.Id ?? 0, o.Type, TypeDescription(o.Type), false });
                if (o.Type != "U " && o.Type != "SO")
                    modules.Rows.Add(new object[] { o.Id, o.Definition });
            }
            foreach (var t in new[] { schemas, sysObjects, modules })
                Tables.Add(t.Name, t);
        }

        private static string TypeDescription(string type)
        {
            switch (type)
            {
                case "P ": return "SQL_STORED_PROCEDURE";
                case "V ": return "VIEW";
                case "FN": return "SQL_SCALAR_FUNCTION";
                case "IF": return "SQL_INLINE_TABLE_VALUED_FUNCTION";
                case "TF": return "SQL_TABLE_VALUED_FUNCTION";
                case "TR": return "SQL_TRIGGER";
                case "SO": return "SEQUENCE_OBJECT";
                default: return "USER_TABLE";
            }
        }

        private sealed class ScriptObject
        {
            public string Schema;
            public string Name;
            public string Type;
            public string Definition;
            public string ParentSchema;
            public string ParentName;
            public int Id;
        }
    }
}
