namespace SqlCodeGuard.Core
{
    /// <summary>
    /// Severity of an issue code. Ignore turns the code off; the API casts by number, so the
    /// numbers stay.
    /// </summary>
    public enum IssueSeverityEnum
    {
        Ignore = 0,
        Warning = 1
    }

    /// <summary>
    /// One issue found in a script or a database object. Line and column are one based display
    /// positions; -1 and -1 mean no position.
    /// </summary>
    public class Issue
    {
        public string ErrorCode;
        public string ErrorText;
        public string ErrorMessage;
        public string ErrorDescription;

        public int Line = -1;
        public int Column = -1;

        public int SOURCE_LINE = -1;
        public int SOURCE_COLUMN = -1;
        public int SOURCE_BEGIN_OFFSET = -1;
        public int SOURCE_END_OFFSET = -1;

        public Database.DatabaseObject DatabaseObject;

        public string DatabaseObjectName
        {
            get { return DatabaseObject == null ? string.Empty : DatabaseObject.Name.ThreePartName; }
        }
    }
}
