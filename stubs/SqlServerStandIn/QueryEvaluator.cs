// Stand-in for SQL Server: the query processor. It parses a batch with ScriptDom and runs each SELECT over the
// in-memory catalogue tables for real: select list (columns, aliases, *), FROM with aliases, comma joins, INNER and
// LEFT OUTER JOIN, WHERE (comparisons, AND, OR, NOT, IN (list), IS [NOT] NULL), literals, @parameters, ORDER BY
// (columns, aliases, positions; ASC/DESC), and SELECTs without FROM of literals, @@VERSION, DB_NAME() and
// SERVERPROPERTY('...'). SET options are taken and ignored. Not served: anything else (TOP, DISTINCT, GROUP BY,
// aggregates, subqueries, UNION, LIKE, expressions with operators, DML, DDL, USE, EXEC); those give an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>An error the stand-in sends to the client as an ERROR token.</summary>
    internal sealed class QueryException : Exception
    {
        public QueryException(int number, string message, byte severity = 16, int line = 1)
            : base(message)
        {
            Number = number;
            Severity = severity;
            Line = line;
        }

        public int Number { get; }
        public byte Severity { get; }
        public int Line { get; }
    }

    /// <summary>The answer to one statement: columns and rows, or no columns for a statement without rows.</summary>
    internal sealed class ResultSet
    {
        public List<Column> Columns { get; } = new List<Column>();
        public List<object[]> Rows { get; } = new List<object[]>();
    }

    /// <summary>Runs the statements of one batch against the catalogue, with the values of its @parameters.</summary>
    internal sealed class QueryEvaluator
    {
        public const string Version = "Microsoft SQL Server 2019 (RTM) - 15.0.2000.5 (X64) - SqlServerStandIn, a stand-in serving CREATE scripts";

        private readonly Catalogue catalogue;
        private readonly IDictionary<string, object> parameters;
        private readonly List<Source> sources = new List<Source>();
        private readonly Dictionary<ColumnReferenceExpression, Tuple<int, int>> bound = new Dictionary<ColumnReferenceExpression, Tuple<int, int>>();

        public QueryEvaluator(Catalogue catalogue, IDictionary<string, object> parameters)
        {
            this.catalogue = catalogue;
            this.parameters = parameters;
        }

        /// <summary>Runs the batch, adding one result per statement; throws <see cref="QueryException"/> at the first error.</summary>
        public void Run(string sql, List<ResultSet> results)
        {
            IList<ParseError> errors;
            var script = new TSql160Parser(true).Parse(new StringReader(sql), out errors) as TSqlScript;
            if (errors.Count > 0)
                throw new QueryException(102, errors[0].Message, 15, errors[0].Line);
            foreach (var statement in script.Batches.SelectMany(b => b.Statements))
            {
                sources.Clear();
                bound.Clear();
                // SET statements answer with an empty result and change nothing here, so options
                // such as ANSI_NULLS do not alter how later statements run, whereas SQL Server
                // applies them to the session.
                if (statement is SetOnOffStatement)
                    results.Add(new ResultSet());
                else if (statement is SelectStatement select && select.Into == null && select.WithCtesAndXmlNamespaces == null
                    && select.QueryExpression is QuerySpecification query)
                    results.Add(Select(query));
                else
                    throw NotServed(statement);
            }
        }

        private ResultSet Select(QuerySpecification query)
        {
            if (query.GroupByClause != null || query.HavingClause != null || query.TopRowFilter != null || query.OffsetClause != null
                || query.UniqueRowFilter == UniqueRowFilter.Distinct || query.ForClause != null)
                throw NotServed(query);
            var rows = new List<object[][]> { new object[0][] };
            if (query.FromClause != null)
                foreach (var reference in query.FromClause.TableReferences)
                {
                    var right = From(reference);
                    rows = rows.SelectMany(l => right.Select(r => l.Concat(r).ToArray())).ToList();
                }
            if (query.WhereClause != null)
                rows = rows.Where(r => Test(query.WhereClause.SearchCondition, r) == true).ToList();

            // Output columns: a name, a declared column (null where taken from the values) and a getter.
            var names = new List<string>();
            var declared = new List<Column>();
            var getters = new List<Func<object[][], object>>();
            foreach (var element in query.SelectElements)
            {
                if (element is SelectStarExpression star)
                {
                    var qualifier = star.Qualifier?.Identifiers.Last().Value;
                    for (int k = 0; k < sources.Count; k++)
                    {
                        if (qualifier != null && !sources[k].Alias.Equals(qualifier, StringComparison.OrdinalIgnoreCase))
                            continue;
                        for (int c = 0; c < sources[k].Table.Columns.Count; c++)
                        {
                            int sk = k, sc = c;
                            names.Add(sources[k].Table.Columns[c].Name);
                            declared.Add(sources[k].Table.Columns[c]);
                            getters.Add(r => r[sk]?[sc]);
                        }
                    }
                    if (qualifier == null && sources.Count == 0)
                        throw new QueryException(263, "Must specify table to select from.");
                }
                else if (element is SelectScalarExpression scalar)
                {
                    var column = scalar.Expression as ColumnReferenceExpression;
                    names.Add(scalar.ColumnName?.Value ?? column?.MultiPartIdentifier.Identifiers.Last().Value ?? "");
                    declared.Add(column == null ? null : Bind(column));
                    getters.Add(r => Eval(scalar.Expression, r));
                }
                else
                    throw NotServed(element);
            }

            var output = rows.Select(r => Tuple.Create(r, getters.Select(g => g(r)).ToArray())).ToList();
            if (query.OrderByClause != null)
            {
                var keys = query.OrderByClause.OrderByElements.Select(e => OrderKey(e.Expression, names)).ToList();
                var descending = query.OrderByClause.OrderByElements.Select(e => e.SortOrder == SortOrder.Descending).ToArray();
                // LINQ's OrderBy is stable, so rows with equal keys keep their FROM order here;
                // SQL Server leaves the order of such ties undefined.
                output = output.OrderBy(o => o, Comparer<Tuple<object[][], object[]>>.Create((a, b) =>
                {
                    for (int i = 0; i < keys.Count; i++)
                    {
                        int c = CompareForSort(keys[i](a.Item1, a.Item2), keys[i](b.Item1, b.Item2));
                        if (c != 0)
                            return descending[i] ? -c : c;
                    }
                    return 0;
                })).ToList();
            }

            var result = new ResultSet();
            for (int i = 0; i < names.Count; i++)
                result.Columns.Add(declared[i] == null ? ColumnFromValues(names[i], output.Select(o => o.Item2[i])) : new Column(names[i], declared[i].Kind, declared[i].Length));
            result.Rows.AddRange(output.Select(o => o.Item2));
            return result;
        }

        private Func<object[][], object[], object> OrderKey(ScalarExpression expression, List<string> names)
        {
            if (expression is IntegerLiteral position)
            {
                int p = int.Parse(position.Value, CultureInfo.InvariantCulture);
                if (p < 1 || p > names.Count)
                    throw new QueryException(108, string.Format("The ORDER BY position number {0} is out of range of the number of items in the select list.", p));
                return (r, o) => o[p - 1];
            }
            var column = expression as ColumnReferenceExpression;
            if (column != null && column.MultiPartIdentifier.Count == 1)
            {
                int i = names.FindIndex(n => n.Equals(column.MultiPartIdentifier[0].Value, StringComparison.OrdinalIgnoreCase));
                if (i >= 0)
                    return (r, o) => o[i];
            }
            return (r, o) => Eval(expression, r);
        }

        /// <summary>Rows of one FROM item, each an array of one row per source (null for the missing side of an outer join).</summary>
        private List<object[][]> From(TableReference reference)
        {
            if (reference is NamedTableReference named)
            {
                var name = named.SchemaObject;
                var database = name.DatabaseIdentifier?.Value;
                Table table;
                // A three-part name for another database fails with error 208 here, while SQL
                // Server reads that database if it exists; an unqualified name is looked up only
                // in dbo.
                if ((database != null && !database.Equals(catalogue.DatabaseName, StringComparison.OrdinalIgnoreCase))
                    || !catalogue.Tables.TryGetValue((name.SchemaIdentifier?.Value ?? "dbo") + "." + name.BaseIdentifier.Value, out table))
                    throw new QueryException(208, string.Format("Invalid object name '{0}'.", string.Join(".", name.Identifiers.Select(i => i.Value))));
                sources.Add(new Source { Alias = named.Alias?.Value ?? name.BaseIdentifier.Value, Table = table });
                return table.Rows.Select(r => new[] { r }).ToList();
            }
            var join = reference as QualifiedJoin;
            if (join == null || (join.QualifiedJoinType != QualifiedJoinType.Inner && join.QualifiedJoinType != QualifiedJoinType.LeftOuter))
                throw NotServed(reference);
            var left = From(join.FirstTableReference);
            int before = sources.Count;
            var right = From(join.SecondTableReference);
            var missing = new object[sources.Count - before][];
            var rows = new List<object[][]>();
            foreach (var l in left)
            {
                var matches = right.Select(r => l.Concat(r).ToArray()).Where(row => Test(join.SearchCondition, row) == true).ToList();
                if (matches.Count == 0 && join.QualifiedJoinType == QualifiedJoinType.LeftOuter)
                    matches.Add(l.Concat(missing).ToArray());
                rows.AddRange(matches);
            }
            return rows;
        }

        /// <summary>SQL's three-valued test: null stands for unknown.</summary>
        private bool? Test(BooleanExpression expression, object[][] row)
        {
            switch (expression)
            {
                case BooleanComparisonExpression comparison:
                {
                    var a = Eval(comparison.FirstExpression, row);
                    var b = Eval(comparison.SecondExpression, row);
                    if (a == null || b == null)
                        return null;
                    int c = Compare(a, b);
                    switch (comparison.ComparisonType)
                    {
                        case BooleanComparisonType.Equals: return c == 0;
                        case BooleanComparisonType.NotEqualToBrackets:
                        case BooleanComparisonType.NotEqualToExclamation: return c != 0;
                        case BooleanComparisonType.GreaterThan: return c > 0;
                        case BooleanComparisonType.GreaterThanOrEqualTo: return c >= 0;
                        case BooleanComparisonType.LessThan: return c < 0;
                        case BooleanComparisonType.LessThanOrEqualTo: return c <= 0;
                    }
                    break;
                }
                case BooleanBinaryExpression binary:
                {
                    var a = Test(binary.FirstExpression, row);
                    var b = Test(binary.SecondExpression, row);
                    if (binary.BinaryExpressionType == BooleanBinaryExpressionType.And)
                        return a == false || b == false ? false : (a == null || b == null ? (bool?)null : true);
                    return a == true || b == true ? true : (a == null || b == null ? (bool?)null : false);
                }
                case BooleanParenthesisExpression parenthesis:
                    return Test(parenthesis.Expression, row);
                case BooleanNotExpression not:
                    return !Test(not.Expression, row);
                case BooleanIsNullExpression isNull:
                    return (Eval(isNull.Expression, row) == null) != isNull.IsNot;
                case InPredicate predicate when predicate.Subquery == null:
                {
                    var value = Eval(predicate.Expression, row);
                    if (value == null)
                        return null;
                    bool found = predicate.Values.Select(v => Eval(v, row)).Any(v => v != null && Compare(value, v) == 0);
                    return found != predicate.NotDefined;
                }
            }
            throw NotServed(expression);
        }

        private object Eval(ScalarExpression expression, object[][] row)
        {
            switch (expression)
            {
                case ColumnReferenceExpression column:
                    Bind(column);
                    var at = bound[column];
                    return row[at.Item1]?[at.Item2];
                case IntegerLiteral integer:
                    long l = long.Parse(integer.Value, CultureInfo.InvariantCulture);
                    // An integer literal beyond the int range becomes bigint here, while SQL
                    // Server types it as numeric.
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case NumericLiteral numeric:
                    // Decimal literals such as 1.5 are read as float here, while SQL Server types
                    // them as numeric with their own precision and scale.
                    return double.Parse(numeric.Value, CultureInfo.InvariantCulture);
                case RealLiteral real:
                    return double.Parse(real.Value, CultureInfo.InvariantCulture);
                case StringLiteral text:
                    return text.Value;
                case NullLiteral _:
                    return null;
                case VariableReference variable:
                    object value;
                    if (parameters == null || !parameters.TryGetValue(variable.Name, out value))
                        throw new QueryException(137, string.Format("Must declare the scalar variable \"{0}\".", variable.Name), 15);
                    return value;
                case GlobalVariableExpression global when global.Name.Equals("@@VERSION", StringComparison.OrdinalIgnoreCase):
                    return Version;
                case FunctionCall call when call.CallTarget == null:
                    var name = call.FunctionName.Value.ToUpperInvariant();
                    if (name == "DB_NAME" && call.Parameters.Count == 0)
                        return catalogue.DatabaseName;
                    if (name == "SERVERPROPERTY" && call.Parameters.Count == 1)
                        return ServerProperty(Convert.ToString(Eval(call.Parameters[0], row), CultureInfo.InvariantCulture));
                    break;
                case ParenthesisExpression parenthesis:
                    return Eval(parenthesis.Expression, row);
                case UnaryExpression unary when unary.UnaryExpressionType == UnaryExpressionType.Negative:
                    var operand = Eval(unary.Expression, row);
                    if (operand is int i)
                        return -i;
                    if (operand is long n)
                        return -n;
                    if (operand is double d)
                        return -d;
                    break;
            }
            throw NotServed(expression);
        }

        private static object ServerProperty(string property)
        {
            switch ((property ?? "").ToUpperInvariant())
            {
                case "PRODUCTVERSION": return "15.0.2000.5";
                case "PRODUCTLEVEL": return "RTM";
                case "EDITION": return "Developer Edition (64-bit)";
                case "ENGINEEDITION": return 3;
                // SERVERNAME gives only the machine name, while SQL Server adds \instance for a
                // named instance.
                case "SERVERNAME":
                case "MACHINENAME": return Environment.MachineName;
                default: return null;
            }
        }

        /// <summary>Finds the source and column a column reference names; returns the column.</summary>
        private Column Bind(ColumnReferenceExpression reference)
        {
            Tuple<int, int> at;
            if (!bound.TryGetValue(reference, out at))
            {
                if (reference.ColumnType != ColumnType.Regular)
                    throw NotServed(reference);
                var parts = reference.MultiPartIdentifier.Identifiers.Select(i => i.Value).ToList();
                var qualifier = parts.Count > 1 ? parts[parts.Count - 2] : null;
                var matches = new List<Tuple<int, int>>();
                for (int k = 0; k < sources.Count; k++)
                {
                    if (qualifier != null && !sources[k].Alias.Equals(qualifier, StringComparison.OrdinalIgnoreCase))
                        continue;
                    int c = sources[k].Table.Columns.FindIndex(col => col.Name.Equals(parts.Last(), StringComparison.OrdinalIgnoreCase));
                    if (c >= 0)
                        matches.Add(Tuple.Create(k, c));
                }
                var written = string.Join(".", parts);
                if (matches.Count > 1)
                    throw new QueryException(209, string.Format("Ambiguous column name '{0}'.", written));
                if (matches.Count == 0 && qualifier != null && !sources.Any(s => s.Alias.Equals(qualifier, StringComparison.OrdinalIgnoreCase)))
                    throw new QueryException(4104, string.Format("The multi-part identifier \"{0}\" could not be bound.", written));
                if (matches.Count == 0)
                    throw new QueryException(207, string.Format("Invalid column name '{0}'.", parts.Last()));
                at = matches[0];
                bound.Add(reference, at);
            }
            return sources[at.Item1].Table.Columns[at.Item2];
        }

        /// <summary>
        /// A string result is typed nvarchar of its longest value (at least 1, and max beyond
        /// 4000), whereas SQL Server types a literal without N as varchar, DB_NAME() as
        /// nvarchar(128) and SERVERPROPERTY as sql_variant.
        /// </summary>
        private static Column ColumnFromValues(string name, IEnumerable<object> values)
        {
            var first = values.FirstOrDefault(v => v != null);
            if (first is string)
            {
                int length = values.OfType<string>().Max(s => s.Length);
                return length > 4000 ? new Column(name, ColumnKind.NVarCharMax) : new Column(name, ColumnKind.NVarChar, Math.Max(1, length));
            }
            if (first is long)
                return new Column(name, ColumnKind.BigInt);
            if (first is bool)
                return new Column(name, ColumnKind.Bit);
            if (first is double)
                return new Column(name, ColumnKind.Float);
            return new Column(name, ColumnKind.Int);
        }

        private static int CompareForSort(object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            return Compare(a, b);
        }

        /// <summary>Compares two non-null values as SQL Server does under a case-insensitive collation.</summary>
        private static int Compare(object a, object b)
        {
            if (a is string sa && b is string sb)
                return string.Compare(sa.TrimEnd(' '), sb.TrimEnd(' '), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
            return Number(a).CompareTo(Number(b));
        }

        private static double Number(object value)
        {
            if (value is bool b)
                return b ? 1 : 0;
            if (value is string s)
            {
                double d;
                // A string compared with a number is read as a double, so comparing '1.5' with an
                // int column just compares 1.5 here, while SQL Server converts the string to int
                // and fails.
                if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    throw new QueryException(245, string.Format("Conversion failed when converting the nvarchar value '{0}' to data type int.", s));
                return d;
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static QueryException NotServed(TSqlFragment fragment)
        {
            // Everything the evaluator does not serve fails with error 50000, where SQL Server
            // would run it or reject it with its own error.
            return new QueryException(50000, string.Format("SqlServerStandIn does not serve this {0} (line {1}).", fragment.GetType().Name, fragment.StartLine), 16, fragment.StartLine);
        }

        private sealed class Source
        {
            public string Alias;
            public Table Table;
        }
    }
}
