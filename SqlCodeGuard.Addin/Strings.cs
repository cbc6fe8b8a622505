namespace SqlCodeGuard.Addin
{
    /// <summary>
    /// Texts of the Dependencies window.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// The key an outer (fake) object is kept under; {0} is its name, so it is found again by name.
        /// </summary>
        public const string DependenciesView_AddOutFakeReference = "{0}";

        public const string Dependencies_CommonProceduresGroupName = "Procedures";
        public const string Dependencies_CommonFunctionsGroupName = "Functions";
        public const string Dependencies_CommonTablesGroupName = "Tables";
        public const string Dependencies_CommonViewsGroupName = "Views";
        public const string Dependencies_CommonSequencesGroupName = "Sequences";
        public const string Dependencies_CommonTriggersGroupName = "Triggers";
        public const string Dependencies_CommonObjectsGroupName = "Other objects";
        public const string Dependencies_CommonClarificationGroupName = "Outer objects";

        public const string DependenciesView_FillTree_LoadingLayout = "Building the tree...";
        /// <summary>{0} the object's position, {1} the number of objects.</summary>
        public const string DependenciesView_ObjectLoaded_Message = "Object {0} of {1} loaded...";
        /// <summary>{0} the object's position, {1} the number of objects, {2} the issues found.</summary>
        public const string DependenciesView_ObjectProcessed_Message = "Object {0} of {1} analysed. Issues found: {2}";

        /// <summary>
        /// The text of a node whose references are still to be loaded; the placeholder below is the
        /// same text, so expanding a placeholder does nothing.
        /// </summary>
        public const string DependenciesView_References_LoadingMessage = "Loading references...";
        public const string DependenciesView_BeforeExpand_LoadingReferencesPlaceHolder = DependenciesView_References_LoadingMessage;
        /// <summary>{0} the object's name.</summary>
        public const string DependenciesView_BeforeExpand_LoadingReferences = "Loading the references of {0}...";

        /// <summary>
        /// Opens the Dependencies element that the export closes.
        /// </summary>
        public const string References_XmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Dependencies>";
        public const string XmlTrue = "true";

        public const string Dependencies_ExportErrorMessageBoxText = "Export failed: ";
        public const string Dependencies_ExportErrorMessageBoxTitle = "SQL Code Guard";
    }
}
