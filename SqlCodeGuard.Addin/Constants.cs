namespace SqlCodeGuard.Addin
{
    /// <summary>
    /// The add-in's fixed texts and numbers: the settings file under the user's application data
    /// folder, the texts of the dependency tree's fixed nodes, and the indexes of the object icons
    /// in the windows' image lists (Constraint, ConstraintFK, Image, View, Unknown, Document,
    /// XmlSchema, Function, Sequence, Trigger).
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Appended to the application data folder; the same file the Visual Studio add-in uses.
        /// </summary>
        public const string SqlCodeGuardSettingsXml = @"\SQL Code Guard\CodeGuard.Settings.xml";

        public const string EMPTY_NODE_TEXT = "Loading references...";
        public const string REFERENCED_BY_NODE_TEXT = "Referenced by";
        public const string INSERT_NODE_TEXT = "Insert";
        public const string UPDATE_NODE_TEXT = "Update";
        public const string DELETE_NODE_TEXT = "Delete";
        public const string DDL_NODE_TEXT = "DDL";

        public const int CONSTRAINT_IMAGE_INDEX = 0;
        public const int FK_IMAGE_INDEX = 1;
        public const int TABLE_IMAGE_INDEX = 6;
        public const int VIEW_IMAGE_INDEX = 3;
        public const int PROCEDURE_IMAGE_INDEX = 5;
        public const int FUNCTION_IMAGE_INDEX = 7;
        public const int TRIGGER_IMAGE_INDEX = 9;

        /// <summary>
        /// An object whose code did not parse shows the Unknown icon, whatever its type.
        /// </summary>
        public const int PROC_UNPARSED = 4;
        public const int TRIGGER_UNPARSED = 4;
        public const int CONSTRAINT_UNPARSED = 4;
        public const int FOREIGNKEY_UNPARSED = 4;
        public const int FUNCTION_UNPARSED = 4;
        public const int VIEW_UNPARSED = 4;
        public const int TABLE_UNPARSED = 4;
    }
}
