using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlCodeGuard.Parser.XTree;

namespace SqlCodeGuard.Core.Formatters
{
    /// <summary>
    /// The text span a tree node stands for: start and end line (Y) and display column (X), the end
    /// at the last character; -1 means no position.
    /// </summary>
    public class RegionInfo
    {
        public int StartX = -1;
        public int StartY = -1;
        public int EndX = -1;
        public int EndY = -1;
    }

    /// <summary>
    /// Builds the code outline of a parsed text: a node per batch and per statement, statements
    /// nested as in the text. A node's text is the statement's first line, its keywords followed by
    /// \u0007; a CREATE shows the kind of object followed by \u0008, its name and, with
    /// IncludeComplexity, its complexity. Each node's Tag is its RegionInfo.
    /// </summary>
    public static class OutlineBuilder
    {
        public static bool IncludeComplexity;

        private const int MaxTokens = 16;

        public static void Execute(TreeNode root, XNode parsed)
        {
            int batch = 0;
            foreach (XNode node in parsed.GetAllNodesByName("t_sql_batch"))
                AddStatements(Add(root, string.Format("Batch {0}", ++batch), node), node);
        }

        private static void AddStatements(TreeNode parent, XNode node)
        {
            foreach (XNode child in node.Nodes)
            {
                if (child.Fragment is TSqlStatement)
                    AddStatements(Add(parent, Text(child), child), child);
                else
                    AddStatements(parent, child);
            }
        }

        private static TreeNode Add(TreeNode parent, string text, XNode node)
        {
            TreeNode treeNode = parent.Nodes.Add(text);
            treeNode.Tag = new RegionInfo { StartX = node.SOURCE_COLUMN, StartY = node.SOURCE_LINE, EndX = node.SOURCE_END_COLUMN, EndY = node.SOURCE_END_LINE };
            return treeNode;
        }

        /// <summary>
        /// DrawNode colours the text before each marker and draws the rest after the last marker in
        /// the default colour, so the marked words come first: a statement's leading keywords, then
        /// (for a CREATE) the kind of object it creates, then its name or the rest of its first line.
        /// </summary>
        private static string Text(XNode node)
        {
            TSqlFragment statement = node.Fragment;
            IList<TSqlParserToken> tokens = statement.ScriptTokenStream;
            SchemaObjectName created = CreatedName(statement);

            var text = new StringBuilder();
            int i = statement.FirstTokenIndex;
            bool kind = false;
            bool lineEnded = false;
            for (; i <= statement.LastTokenIndex && (tokens[i].IsKeyword() || Blank(tokens[i])); i++)
            {
                if (Blank(tokens[i]))
                {
                    lineEnded = created == null && text.Length > 0 && tokens[i].Text.Contains("\n");
                    if (lineEnded)
                        break;
                    continue;
                }
                bool verb = created == null || Verbs.Contains(tokens[i].TokenType);
                if (!verb && !kind && text.Length > 0)
                    text.Append('\u0007');
                kind |= !verb;
                text.Append(text.Length > 0 ? " " : string.Empty).Append(tokens[i].Text);
            }
            if (text.Length > 0)
                text.Append(kind ? '\u0008' : '\u0007');

            if (created != null)
            {
                text.Append(' ').Append(TokenText(tokens, created.FirstTokenIndex, created.LastTokenIndex));
                if (IncludeComplexity)
                    text.AppendFormat(" (complexity {0})", CodeGuardAnalyser.Complexity(node));
                return text.ToString();
            }

            bool space = true;
            for (int taken = 0; !lineEnded && i <= statement.LastTokenIndex && taken < MaxTokens; i++)
            {
                if (Blank(tokens[i]))
                {
                    if (tokens[i].Text.Contains("\n"))
                        break;
                    space = true;
                    continue;
                }
                text.Append(space ? " " : string.Empty).Append(tokens[i].Text);
                space = false;
                taken++;
            }
            return text.ToString();
        }

        private static readonly HashSet<TSqlTokenType> Verbs = new HashSet<TSqlTokenType> { TSqlTokenType.Create, TSqlTokenType.Alter, TSqlTokenType.Or };

        private static bool Blank(TSqlParserToken token)
        {
            return token.TokenType == TSqlTokenType.WhiteSpace || token.TokenType == TSqlTokenType.SingleLineComment || token.TokenType == TSqlTokenType.MultilineComment;
        }

        /// <summary>
        /// The name a CREATE or ALTER of a procedure, function, trigger, view or table gives.
        /// </summary>
        private static SchemaObjectName CreatedName(TSqlFragment statement)
        {
            if (statement is ProcedureStatementBody)
                return ((ProcedureStatementBody)statement).ProcedureReference.Name;
            if (statement is FunctionStatementBody)
                return ((FunctionStatementBody)statement).Name;
            if (statement is TriggerStatementBody)
                return ((TriggerStatementBody)statement).Name;
            if (statement is ViewStatementBody)
                return ((ViewStatementBody)statement).SchemaObjectName;
            if (statement is CreateTableStatement)
                return ((CreateTableStatement)statement).SchemaObjectName;
            return null;
        }

        private static string TokenText(IList<TSqlParserToken> tokens, int first, int last)
        {
            var text = new StringBuilder();
            for (int i = first; i <= last; i++)
                text.Append(tokens[i].Text);
            return text.ToString();
        }
    }
}
