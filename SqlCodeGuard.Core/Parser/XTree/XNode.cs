using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlCodeGuard.Parser.XTree
{
    /// <summary>
    /// One node of the parse tree. Its name is the ScriptDom class name in snake case
    /// (CreateProcedureStatement gives create_procedure_statement). Positions are taken from the
    /// source text: offsets are zero based, lines and columns one based, columns counted in display
    /// columns with the parser's tab size. SOURCE_END_OFFSET and the end line and column point at the
    /// node's last character.
    /// </summary>
    public class XNode
    {
        public string Name;
        public XNode Parent;
        public readonly List<XNode> Nodes = new List<XNode>();

        /// <summary>
        /// The ScriptDom fragment this node stands for; null for the document node.
        /// </summary>
        public TSqlFragment Fragment;

        public int SOURCE_BEGIN_OFFSET = -1;
        public int SOURCE_END_OFFSET = -1;
        public int SOURCE_LINE = -1;
        public int SOURCE_COLUMN = -1;
        public int SOURCE_END_LINE = -1;
        public int SOURCE_END_COLUMN = -1;

        public XNode(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Every node below this one, in source order, depth first.
        /// </summary>
        public IEnumerable<XNode> Descendants()
        {
            foreach (XNode child in Nodes)
            {
                yield return child;
                foreach (XNode node in child.Descendants())
                    yield return node;
            }
        }

        /// <summary>
        /// Every node below this one with the given name, in source order, depth first.
        /// </summary>
        public IEnumerable<XNode> GetAllNodesByName(string name)
        {
            return Descendants().Where(node => node.Name == name);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The root of a parsed text. Errors holds the parser's errors; the batches that parsed are
    /// still in the tree.
    /// </summary>
    public class XDocument : XNode
    {
        public readonly string Source;
        public readonly IList<ParseError> Errors;
        public readonly int TabSize;
        private readonly List<int> lineStarts = new List<int> { 0 };

        public XDocument(string source, IList<ParseError> errors, int tabSize)
            : base("document")
        {
            Source = source;
            Errors = errors;
            TabSize = tabSize;
            for (int i = 0; i < source.Length; i++)
                if (source[i] == '\n')
                    lineStarts.Add(i + 1);
        }

        /// <summary>
        /// Line and display column (a tab advances to the next multiple of TabSize) of an offset
        /// into Source.
        /// </summary>
        public void Position(int offset, out int line, out int column)
        {
            int index = lineStarts.BinarySearch(offset);
            if (index < 0)
                index = ~index - 1;
            line = index + 1;
            column = 1;
            for (int i = lineStarts[index]; i < offset && i < Source.Length; i++)
                column = Source[i] == '\t' ? ((column - 1) / TabSize + 1) * TabSize + 1 : column + 1;
        }

        public bool Unparsed
        {
            get { return Errors.Count > 0; }
        }
    }
}
