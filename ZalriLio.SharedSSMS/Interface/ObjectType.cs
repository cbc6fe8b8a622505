namespace ZalriLio.SharedSSMS.Interface
{
    /// <summary>
    /// Mapped to SMO ObjectType
    /// The names follow SMO ObjectType. An underscore separates a general kind from its
    /// subtype.
    /// </summary>
    public enum ObjectType
    {
        Assembly,
        AsymmetricKey,
        Certificate,
        Contract,
        DdlTrigger,
        Default,
        EventNotification,
        FullTextCatalog,
        FullTextStoplist,
        Function_Aggregate,
        Function_UserDefinedFunction_Table,
        Function_UserDefinedFunction_Scalar,
        MessageType,
        PartitionFunction,
        PartitionScheme,
        Queue,
        Role_ApplicationRole,
        Role_Role,
        Route,
        Rule,
        Schema,
        Service,
        ServiceBinding,
        StoredProcedure,
        SymmetricKey,
        Synonym,
        Table,
        User,
        UserDefinedType_UserDefinedDataType,
        UserDefinedType_UserDefinedTableType,
        UserDefinedType_UserDefinedType,
        View,
        XmlSchemaCollection
    }
}
