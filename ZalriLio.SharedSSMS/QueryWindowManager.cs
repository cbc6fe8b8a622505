using System;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using JetBrains.Annotations;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS
{
    /// <summary>
    ///     Provides methods that manipulate the SSMS text editor in various ways.
    ///     Expect the editor returned from SSMS to be usable from one method to the next only when you're doing so on the
    ///     main thread.
    /// </summary>
    public class QueryWindowManager : VersionSpecificClass<IQueryWindowManager>
    {
        private QueryWindowManager()
        {
        }

        /// <summary>
        ///     Creates a new, unsaved query window into which you can insert your own text to display.
        /// </summary>
        /// <param name="application">The SSMS application.</param>
        /// <param name="connectionProperties">The properties of the connection, such as the server name</param>
        /// <param name="scriptName">A name which will form part of the name given to the new query window.</param>
        /// <returns>A TextWriter for the text of the new Query Window.</returns>
        [CanBeNull]
        public static TextWriter CreateNewQueryWindow(DTE2 application, [NotNull] IConnectionProperties connectionProperties, string scriptName)
        {
            // Passes no augmented control and leaves naming of the window to the studio.
            return Implementation.CreateNewQueryWindow(application, connectionProperties, scriptName, null, NameGenerationStrategy.DeferToSsms);
        }

        /// <summary>
        ///     Creates a new, unsaved query window into which you can insert your own text to display.
        /// </summary>
        /// <param name="application">The SSMS application.</param>
        /// <param name="connectionProperties">The properties of the connection, such as the server name</param>
        /// <param name="scriptName">A name which will form part of the name given to the new query window.</param>
        /// <param name="control">A control to be added to the top right. Pass null if you don't want a control added.</param>
        /// <param name="strategy">Whether to take control of the window naming or defer to SSMS.</param>
        /// <returns>A TextWriter for the text of the new Query Window.</returns>
        [CanBeNull]
        public static TextWriter CreateNewPimpedQueryWindow(DTE2 application,
            [NotNull] IConnectionProperties connectionProperties, [NotNull] string scriptName, [CanBeNull] Control control, 
            NameGenerationStrategy strategy)
        {
            return Implementation.CreateNewQueryWindow(application, connectionProperties, scriptName, control, strategy);
        }

        /// <summary>
        /// Searches the accessible query windows, looking for the first whose window matches the predicate.
        /// The window's current contents are then passed to the second predicate which may decide to replace them.
        /// </summary>
        /// <typeparam name="T">A type that inherits from Control.</typeparam>
        /// <param name="application">SSMS</param>
        /// <param name="doesWindowMatch">Returns true if the window matches what you're looking for, probably because the window
        /// contains an Augmented Control which can be cast to an instance of T without failure.</param>
        /// <param name="shallReplaceContents">Returns true if the window's contents are to be replaced with those written to the writer.
        /// Returns false to do nothing, in which case don't rely on the writes to go anywhere.</param>
        /// <param name="textWriter">If a window is found, is replaced by a writer to that window's contents.</param>
        /// <returns>False if no window is found.</returns>
        [ContractAnnotation("=> false, textWriter : null; => true, textWriter : notnull")]
        public static bool TryFindQueryWindowWithAugmentedControl<T>(DTE2 application,
            [NotNull, InstantHandle, RequireStaticDelegate] Predicate<T> doesWindowMatch, 
            [NotNull, InstantHandle, RequireStaticDelegate] Func<T, TextReader, bool> shallReplaceContents,
            out TextWriter textWriter) where T : Control
        {
            // Both delegates are applied straight away and not retained.
            return Implementation.TryFindQueryWindowWithAugmentedControl(application, doesWindowMatch, shallReplaceContents, out textWriter);
        }

        /// <summary>
        /// Tests whether we see a Query Window (which on SQL Server 2012 is the new Query Window which
        /// doesn't necessarily have an SQL file attached) as the active window.
        /// </summary>
        /// <param name="application">SSMS</param>
        /// <returns>True if active window is a Query Window.</returns>
        public static bool QueryWindowSelected(DTE2 application)
        {
            return Implementation.QueryWindowSelected(application);
        }

        /// <summary>
        /// Tests whether a tool window is currently active.
        /// </summary>
        /// <param name="application">SSMS.</param>
        /// <returns>True if a tool window is currently active.</returns>
        public static bool ToolWindowSelected(DTE2 application)
        {
            return Implementation.ToolWindowSelected(application);
        }

        /// <summary>
        /// Returns false and a default control when the active window has no augmented control of
        /// type T.
        /// </summary>
        public static bool TryGetActiveQueryWindowAugmentedControl<T>(DTE2 application, out T control)
            where T : Control
        {
            return Implementation.TryGetActiveQueryWindowAugmentedControl(application, out control);
        }

        /// <summary>
        /// A TextReader for the contents of the active query window. This uses the entire active
        /// text buffer, it is not limited to the visible lines of text in the window.
        /// Returns null if the active window is not a query window.
        /// </summary>
        /// <param name="application">SSMS.</param>
        /// <returns>A TextReader for all SQL in the active query window, or null if active window is not a query window.</returns>
        [CanBeNull]
        public static TextReader GetActiveQueryWindowContents(DTE2 application)
        {
            return Implementation.GetActiveQueryWindowContents(application);
        }

        /// <summary>
        ///     Iterates over all open Query Windows, applying the provided action to each one that has an augmented control the right type.
        /// </summary>
        /// <typeparam name="T">The type of augmented control.</typeparam>
        /// <param name="application">The SSMS application.</param>
        /// <param name="action">The action to apply.</param>
        public static void ForEachAugmentedWindow<T>(DTE2 application, Action<T, Document> action) where T : Control
        {
            // Windows without a control of type T are skipped.
            Implementation.ForEachAugmentedWindow(application, action);
        }

        /// <summary>
        ///     If the query window contains an augmented control that's the right type and matches the predicate, restores the window.
        /// </summary>
        /// <typeparam name="T">The type of the augmented control.</typeparam>
        ///<param name="application">The SSMS application.</param>
        /// <param name="actionOnParentWithChild">A predicate over instances of the augmented control class.</param>
        public static void UnaugmentWindowIf<T>(DTE2 application, Predicate<T> actionOnParentWithChild) where T : Control
        {
            Implementation.UnaugmentWindowIf(application, actionOnParentWithChild);
        }

        /// <summary>
        /// Gets the active query window's currently selected text.  This uses the currently selected, and
        /// not necessarily visible, text area.
        /// Returns null if the active window is not a query window.
        /// </summary>
        /// <param name="application">The SSMS application.</param>
        /// <returns>The selected text in the active query window or null if the active window is not a query window</returns>
        [CanBeNull]
        public static string GetActiveQuerySelectedText(DTE2 application)
        {
            return Implementation.GetActiveQuerySelectedText(application);
        }

        /// <summary>
        /// Gets the entire contents of the active query window, rather than just the visible window area.
        /// Returns null if the active window is not a query window.
        /// </summary>
        /// <param name="application">The SSMS application.</param>
        /// <returns>The entire contents of the active Query Window, or null if active window is not a query window</returns>
        [CanBeNull]
        public static string GetActiveQueryAllText(DTE2 application)
        {
            return Implementation.GetActiveQueryAllText(application);
        }

        /// <summary>
        ///     Marks the file in the Query Window as saved.
        /// </summary>
        /// <param name="queryWindowWriter">The writer representing the Query Window.</param>
        public static void MarkAsSaved(TextWriter queryWindowWriter)
        {
            Implementation.MarkAsSaved(queryWindowWriter);
        }
    }
}
