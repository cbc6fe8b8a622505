namespace ZalriLio.SharedSSMS.ObjectExplorer
{
    /// <summary>
    /// Can be a table name, a database name or a server name ... !!
    /// </summary>
    public interface IName
    {
        /// <summary>
        /// Only the database is exposed, whatever level the name points at.
        /// </summary>
        string Database { get; }
    }
}
