namespace ZalriLio.SharedSSMS.ObjectExplorer
{
    /// <summary>
    /// A database node; its ConnectionProperties name the database.
    /// </summary>
    public interface IObjectExplorerDatabaseNode : IObjectExplorerNodeWithAssociatedConnection
    {
    }

    /// <summary>
    /// A node of a database object such as a table or a procedure.
    /// </summary>
    public interface IObjectExplorerObjectNode : IObjectExplorerNodeWithAssociatedObject
    {
    }
}
