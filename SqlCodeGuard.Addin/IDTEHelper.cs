using EnvDTE;


namespace SqlCodeGuard.Addin
{
    /// <summary>
    /// This abstracts the host tool calls so that WindowManager does not depend on a particular
    /// version of the tool.
    /// </summary>
    public interface IDTEHelper
    {
        ConnectionInfo GetActiveWindowConnection();
        Window OpenDatabaseObject(string databasename, string objectname, string definition);

		TextDocument OpenNewScriptWindow(string text);

		int GetTabSize(DTE dte);
    }

    /// <summary>
    /// SSMS version enumerator
    /// </summary>
    public enum SSMSversionEnum
    {
        /// <summary>
        /// Base ssms 2005
        /// </summary>
        SSMSBase = 0,
        /// <summary>
        /// Ssms 2005
        /// </summary>
        SSMS2005 = 1,
        /// <summary>
        /// Ssms 2008
        /// </summary>
        SSMS2008 = 2,
        /// <summary>
        /// WindowManager skips tool window sizing and docking for this value.
        /// </summary>
        SSMS2012 = 3
    }
}
