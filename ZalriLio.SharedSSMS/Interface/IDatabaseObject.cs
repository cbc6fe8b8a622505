namespace ZalriLio.SharedSSMS.Interface
{
    /// <summary>
    /// This is much like SMO's SqlSmoObject, but is independent of SQL Version
    /// and therefore makes no reference to SMO.
    /// </summary>
    public interface IDatabaseObject
    {
        /// <summary>
        /// The schema and name together identify the object inside its database.
        /// </summary>
        string Schema { get; }
        string Name { get; }
        ObjectType Type { get; }
    }
}
