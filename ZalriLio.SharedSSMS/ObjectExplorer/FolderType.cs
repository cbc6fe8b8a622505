/*
 * Lists the Object Explorer folder kinds that node interfaces report through FolderType and
 * ParentFolderType.
 */
namespace ZalriLio.SharedSSMS.ObjectExplorer
{
    /// <summary>
    /// Derived from values of the Object Explorer FolderType parameter
    /// </summary>
    public enum FolderType
    {
        /// <summary>
        /// Unknown is member zero, so a FolderType that is never assigned reads as Unknown.
        /// </summary>
        Unknown,
        Tables,
        Views,
        Synonyms,
        Programmability,
        ServiceBroker,
        Storage,
        Security,
        SystemTables,
        SystemViews,
        StoredProcedures,
        SystemStoredProcedures,
        Functions,
        DatabaseTriggers,
        Assemblies,
        Types,
        Rules,
        Defaults,
        Roles,
        Users,
        Schemas,
        MessageTypes,
        Contracts,
        Queues,
        Services,
        Routes,
        SystemDatabases,
        DatabaseRoles,
        ApplicationRoles,
        Triggers,
        Databases,
        Constraints,
        DatabaseDiagrams,
        Columns,
        Keys,
        Indexes,
        Statistics
    }
}
