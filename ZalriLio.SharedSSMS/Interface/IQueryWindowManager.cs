using System;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;

namespace ZalriLio.SharedSSMS.Interface
{
    public interface IQueryWindowManager
    {
        /// <summary>
        /// Takes a control and all the scripting that goes with it, creates
        /// a window to host them on, and returns a textwriter to be used to
        /// write the output of your script.
        /// </summary>
        TextWriter CreateNewQueryWindow(DTE2 application,
            IConnectionProperties connectionProperties, string scriptName, Control control,
            NameGenerationStrategy nameGenerationStrategy);

        /// <summary>
        /// Looks for an open query window whose augmented control of type T satisfies
        /// doesWindowMatch. When shallReplaceContents returns true, a writer over that window is
        /// handed back.
        /// </summary>
        bool TryFindQueryWindowWithAugmentedControl<T>(DTE2 application, Predicate<T> doesWindowMatch, Func<T,TextReader,bool> shallReplaceContents, out TextWriter textWriter)
            where T : Control;

        /// <summary>
        /// Is the selected window a query window?
        /// </summary>
        bool QueryWindowSelected(DTE2 application);

        /// <summary>
        /// Is the current window a special add-in tool window?
        /// </summary>
        bool ToolWindowSelected(DTE2 application);

        /// <summary>
        /// Gets the control (usually an output window) that is currently active. It 
        /// doesn't of course need to be of type Control, but this is convenient.
        /// </summary>
        bool TryGetActiveQueryWindowAugmentedControl<T>(DTE2 application, out T control)
            where T : Control;

        /// <summary>
        /// Gets a reader over the text of the currently active query window, or a
        /// window associated with it (i.e the output window pane).
        /// </summary>
        TextReader GetActiveQueryWindowContents(DTE2 application);

        /// <summary>
        /// Iterate over all open windows of the specified type and perform an action on each of them.
        /// </summary>
        /// <typeparam name="T">Type of Control we want to work with.</typeparam>
        /// <param name="application"></param>
        /// <param name="action"></param>
        void ForEachAugmentedWindow<T>(DTE2 application, Action<T, Document> action)
            where T : Control;

        /// <summary>
        /// Removes augmentation from all windows matching the given predicate.
        /// Useful e.g. to clear results in all tab windows.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="application"></param>
        void UnaugmentWindowIf<T>(DTE2 application, Predicate<T> unaugmentWindowPredicate)
            where T : Control;

        /// <summary>
        /// If the currently active window is a query output window, returns the
        /// text of the currently selected text within it.
        /// </summary>
        string GetActiveQuerySelectedText(DTE2 application);

        /// <summary>
        /// Returns whole text of the active query window or an empty string if such window doesn't exist.
        /// </summary>
        string GetActiveQueryAllText(DTE2 application);
	    /// <summary>
	    /// Takes a writer obtained from this manager, so that the window no longer shows unsaved
	    /// changes.
	    /// </summary>
	    void MarkAsSaved(TextWriter queryWindowWriter);
    }
}
