using System;
using System.IO;

namespace SqlCodeGuard.Core
{
    /// <summary>
    /// Process-wide settings and the error log.
    /// </summary>
    public static class SqlCodeGuardEnvironment
    {
        /// <summary>
        /// While set, database objects keep their definitions compressed.
        /// </summary>
        public static bool UseCompressedContent;

        /// <summary>
        /// The kind passed to Document.Object to get the text document.
        /// </summary>
        public const string TextDocumentKey = "TextDocument";

        /// <summary>
        /// The log file under the user's application data folder.
        /// </summary>
        public static string LogFile
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SQL Code Guard"), "SqlCodeGuard.log"); }
        }

        public static void LogException(Exception ex)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, string.Format("{0:u} {1}{2}", DateTime.Now, ex, Environment.NewLine));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
