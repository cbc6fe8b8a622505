/*
 * Parses T-SQL with ScriptDom's TSql160Parser and mirrors the fragment tree as XNodes under an
 * XDocument, which also keeps the text and the parse errors. Child fragments are found by
 * reflection over fragment-typed properties. These property lists, and the node names, are cached
 * per type in static dictionaries guarded by locks. Each node is named by turning its type name
 * into lower snake case. Offsets on nodes are shifted by the caller's base offset. The base offset
 * and the current document live in instance fields, so concurrent calls on one instance would
 * share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlCodeGuard.Parser.XTree;

namespace SqlCodeGuard.Parser.SqlServerParser
{
    /// <summary>
    /// Hands T-SQL text to ScriptDom and turns the fragments into an XTree.
    /// </summary>
    public class SqlServerParser
    {
        /// <summary>
        /// Shared by all instances and threads, which is why every read and write of it takes a
        /// lock.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo[]> childProperties = new Dictionary<Type, PropertyInfo[]>();
        private static readonly Dictionary<Type, string> names = new Dictionary<Type, string>();

        private int tabSize = 4;
        private int offset;
        private XDocument document;

        public int TabSize
        {
            get { return tabSize; }
            // Zero or negative sizes fall back to 4.
            set { tabSize = value > 0 ? value : 4; }
        }

        /// <summary>
        /// Parses text that starts at the given offset of a larger document; the offset is added to
        /// every node's offsets, lines and columns are counted within the text.
        /// </summary>
        public XDocument ParseDocument(string text, int offset)
        {
            text = text ?? string.Empty;
            this.offset = offset;
            IList<ParseError> errors;
            // Errors come back through the out list rather than as exceptions; when the fragment
            // is null, the document holds only the text and the errors.
            TSqlFragment fragment = new TSql160Parser(true).Parse(new StringReader(text), out errors);
            document = new XDocument(text, errors, tabSize);
            if (fragment != null)
                Add(document, fragment);
            return document;
        }

        /// <summary>
        /// Adds the node of a fragment and its children. A fragment the parser gave no position (such
        /// as the statement list of BEGIN ... END) takes the span of its children.
        /// </summary>
        private void Add(XNode parent, TSqlFragment fragment)
        {
            XNode node = new XNode(NameOf(fragment.GetType())) { Parent = parent, Fragment = fragment };
            parent.Nodes.Add(node);

            List<TSqlFragment> children = new List<TSqlFragment>();
            foreach (PropertyInfo property in ChildProperties(fragment.GetType()))
            {
                object value = property.GetValue(fragment, null);
                if (value is TSqlFragment)
                    children.Add((TSqlFragment)value);
                else if (value is IList)
                    foreach (object item in (IList)value)
                        if (item is TSqlFragment)
                            children.Add((TSqlFragment)item);
            }
            // A fragment may be reachable through two properties (a name's Identifiers and its
            // BaseIdentifier); it gets one node.
            children = children.Distinct().ToList();
            // Children are visited in source order, so the first and last child bound the node's
            // span, which the position-less case below relies on.
            children.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            foreach (TSqlFragment child in children)
                Add(node, child);

            int start = fragment.StartOffset;
            // The end is inclusive: a fragment at offset 10 with length 5 ends at 14; a zero
            // length counts as 1, so the end never comes before the start.
            int end = start + Math.Max(fragment.FragmentLength, 1) - 1;
            // A fragment without a position and without children keeps its node but gets no
            // offsets, lines or columns.
            if (start < 0)
            {
                if (node.Nodes.Count == 0)
                    return;
                // Child offsets already include the base offset, so it is taken off here and added
                // back below; with base 100 and a first child at 112, start becomes 12.
                start = node.Nodes[0].SOURCE_BEGIN_OFFSET - offset;
                end = node.Nodes[node.Nodes.Count - 1].SOURCE_END_OFFSET - offset;
            }
            node.SOURCE_BEGIN_OFFSET = start + offset;
            node.SOURCE_END_OFFSET = end + offset;
            document.Position(start, out node.SOURCE_LINE, out node.SOURCE_COLUMN);
            document.Position(end, out node.SOURCE_END_LINE, out node.SOURCE_END_COLUMN);
        }

        private static PropertyInfo[] ChildProperties(Type type)
        {
            lock (childProperties)
            {
                PropertyInfo[] result;
                if (!childProperties.TryGetValue(type, out result))
                {
                    List<PropertyInfo> list = new List<PropertyInfo>();
                    foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        // Indexers are skipped because Add reads each property with a null index
                        // array, which an indexer would reject.
                        if (property.GetIndexParameters().Length > 0 || property.Name == "ScriptTokenStream")
                            continue;
                        Type t = property.PropertyType;
                        // A property qualifies when its type is a fragment or a generic type whose
                        // first type argument is one, such as a list of identifiers.
                        if (typeof(TSqlFragment).IsAssignableFrom(t) ||
                            (t.IsGenericType && typeof(TSqlFragment).IsAssignableFrom(t.GetGenericArguments()[0])))
                            list.Add(property);
                    }
                    childProperties[type] = result = list.ToArray();
                }
                return result;
            }
        }

        private static string NameOf(Type type)
        {
            lock (names)
            {
                string name;
                if (!names.TryGetValue(type, out name))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (char c in type.Name)
                    {
                        // Every capital after the first starts a new word: SelectStatement gives
                        // select_statement and TSqlScript gives t_sql_script, the form that
                        // lookups such as GetAllNodesByName("insert_statement") expect.
                        if (char.IsUpper(c) && sb.Length > 0)
                            sb.Append('_');
                        sb.Append(char.ToLowerInvariant(c));
                    }
                    names[type] = name = sb.ToString();
                }
                return name;
            }
        }
    }
}
