namespace ZalriLio.SharedSSMS.ObjectExplorer
{
    /// <summary>
    /// 1:1 mapping with the object explorer sys_object_type - this is the
    /// Image Index that the node gets assigned when SS generates it - it's a 
    /// great help when determining what the nature of the object is.
    /// The order is kept deliberately because each member maps to an image index. Inserting a
    /// value shifts every mapping after it.
    /// </summary>
    public enum SysObjectType
    {
        Unknown,

        UserTable,
        SystemTable,
        InternalTable,

        View,
        
        StoredProcedure,
        ExtendedStoredProcedure,
        ClrStoredProcedure,
        
        CheckConstraint,
        DefaultConstraint,
        ForeignKeyConstraint,
        PrimaryKeyConstraint,
        UniqueConstraint,
        
        Rule,
        Trigger,
        ClrTrigger,
        
        ScalarFunction,
        TableValuedFunction,
        InlineTableValueFunction,
        ClrScalarFunction,
        ClrTableValuedFunction,
        
        Synonym,
        PlanGuide,
        ServiceQueue,
        TableType,
        Aggregate
    }
}
