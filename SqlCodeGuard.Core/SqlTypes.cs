/*
 * Maps sys.objects type codes to the type names used for database objects, and holds those names
 * as constants.
 */
namespace SqlCodeGuard.Core
{
    /// <summary>
    /// The Type strings of database objects (SMO-style names).
    /// </summary>
    public static class SqlTypes
    {
        public const string StoredProcedure = "StoredProcedure";
        public const string ExtProcedure = "ExtendedStoredProcedure";
        public const string Table = "Table";
        public const string View = "View";
        public const string Sequence = "Sequence";
        public const string Trigger = "Trigger";
        public const string UserDefinedFunction = "UserDefinedFunction";
        public const string CheckConstraint = "CheckConstraint";
        public const string DefaultConstraint = "DefaultConstraint";
        public const string ForeignKey = "ForeignKey";

        /// <summary>
        /// The Type of a sys.objects type code, or null for kinds that are not read.
        /// </summary>
        public static string FromCatalogue(string code)
        {
            // The code is trimmed because sys.objects.type is char(2), so one-letter codes arrive
            // padded: "P " becomes "P"; null is treated as empty and reaches the default case.
            switch ((code ?? string.Empty).Trim())
            {
                case "P": return StoredProcedure;
                case "X": return ExtProcedure;
                case "U": return Table;
                case "V": return View;
                case "SO": return Sequence;
                case "TR": return Trigger;
                // All five function codes map to one type, so the result does not tell scalar,
                // inline and table-valued functions apart.
                case "FN":
                case "IF":
                case "TF":
                case "FS":
                case "FT": return UserDefinedFunction;
                case "C": return CheckConstraint;
                case "D": return DefaultConstraint;
                case "F": return ForeignKey;
                // Any other code, including the empty one, gives null.
                default: return null;
            }
        }
    }
}
