namespace SqlCodeGuard.Core.Database
{
    /// <summary>
    /// The Tag of a dependency tree node: the object it stands for, and whether its children were
    /// filled.
    /// </summary>
    public class TreeViewNodeInfo
    {
        public readonly DatabaseObject sqlmodule;
        public bool Filled;

        public TreeViewNodeInfo(DatabaseObject sqlmodule)
        {
            this.sqlmodule = sqlmodule;
        }
    }
}
