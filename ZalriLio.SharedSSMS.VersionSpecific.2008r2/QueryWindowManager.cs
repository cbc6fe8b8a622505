using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using JetBrains.Annotations;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using ZalriLio.Shared.Utils;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.Util;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using Constants = Microsoft.VisualStudio.Shell.Interop.Constants;
using System.Windows.Forms;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    /// <summary>
    /// Provides functionality for managed query windows (those that extend <see cref="SqlTextBoxBase"/>) in SSMS.
    /// </summary>
    [UsedImplicitly]
    public class QueryWindowManager : IQueryWindowManager
    {
        /// <summary>
        /// Create a new query window and populates it with the supplied contents. 
        /// </summary>
        /// <param name="application">The SSMS application instance.</param>
        /// <param name="connectionProperties">The connection associated with the query window.</param>
        /// <param name="scriptName">The semi-qualified name to be used for the window.</param>
        /// <param name="control">The control to place in the query window.</param>
        /// <param name="nameGenerationStrategy">Determines what naming conventions to use for the new query window. If <see cref="NameGenerationStrategy.SuppressSsms"/> then there may be multiple query windows with the same name open simultaneously.</param>
        /// <returns></returns>
        public TextWriter CreateNewQueryWindow(DTE2 application, IConnectionProperties connectionProperties, string scriptName, Control control, NameGenerationStrategy nameGenerationStrategy)
        {
            // A null connection yields a window with no connection info rather than an error;
            // conversion is only attempted for a supplied connection.
            var uiConnectionInfo = connectionProperties == null
                                       ? null
                                       : ConnectionManager.ConvertConnectionProperties(connectionProperties);

            return new NewQueryWriter(application, uiConnectionInfo, scriptName, control, nameGenerationStrategy);
        }

        /// <summary>
        /// Tries to find a query window that has our augmentation control.
        /// The callback is supplied the control,
        /// then the TextWriter that can be used to write to the window (if doesWindowMatch returned true).
        /// Note that we need both the DTE showing the window and the DTE that
        /// contained the augmented control. Sometimes these are for different windows. We can expect this to happen between ssms 2008r2 and 2012,
        /// when dealing with "fancy" stuff - like query modification: we have to create a new SqlToolsWindow and it gets associated with a new DTE.
        /// On the other hand, in these circumstances, the augmented control's instance belongs to the new SqlToolsWindow.
        /// </summary>
        /// <typeparam name="T">The type of control that has been augmented</typeparam>
        /// <param name="application">The SSMS application instance.</param>
        /// <param name="doesWindowMatch">Should return true if we've found the augmentation control that we're interested in.</param>
        /// <param name="shallReplaceContents">Will be supplied the control and the text that's currently in the query window, and should return false if the window should not be reused (i.e. because it's dirty.)</param>
        /// <param name="textWriter">Will be supplied the control and a TextWriter that will replace the currently-selected text.</param>
        /// <returns></returns>
        public bool TryFindQueryWindowWithAugmentedControl<T>(DTE2 application, Predicate<T> doesWindowMatch, Func<T, TextReader, bool> shallReplaceContents, out TextWriter textWriter)
            where T : Control
        {
            T capturedControl = null;
            Document capturedDocument = null;

            // Every augmented window is visited and a later match overwrites an earlier one, so
            // with several matches the last document in enumeration order wins.
            ForEachAugmentedWindow<T>(application, (control, document) =>
                {
                    if (doesWindowMatch(control))
                    {
                        capturedControl = control;
                        capturedDocument = document;
                    }
                });
            
            // Both captured values are assigned together inside the callback, so checking the
            // document alone is enough to know whether anything matched.
            if(capturedDocument == null)
            {
                Aver.Null(capturedControl, "Are set together");
                textWriter = null;
                return false;
            }

            Aver.NotNull(capturedControl, "One set implies the other is set");

            IVsCodeWindow codeWindow;
            // The dirty marker is ignored here, so a window with unsaved changes is still located
            // by its caption.
            Aver.True(FindCodeWindow(application, capturedDocument.ActiveWindow, true, out codeWindow), "A document's ActiveWindow must have an associated IvsCodeWindow");

            // The document is activated before the contents are read and before any writer is
            // handed back, so later writes land in the visible window.
            capturedDocument.Activate();

            bool replaceContents;
            // The reader is disposed before the writer is created, so the buffer is never held by
            // both at once.
            using(var existingReader = GetQueryWindowContents(codeWindow))
            {
                replaceContents = shallReplaceContents(capturedControl, existingReader);
            }

            if (replaceContents)
            {
                textWriter = new NewQueryWriter(codeWindow, true);
                return true;
            }

            textWriter = null;
            return false;
        }

        /// <summary>
        /// Reports whether a query window extends <see cref="SqlTextBoxBase"/> has focus.
        /// Returns true for SsmsMiniSqlQueryWindow and false for object search results (as they extend a different type).
        /// </summary>
        /// <param name="application">The SSMS application instance.</param>
        /// <returns></returns>
        public bool QueryWindowSelected(DTE2 application)
        {
            try
            {
                // Equal only when the focused frame is also the active document frame; any failure
                // to resolve either view, such as a non-query document, counts as not selected.
                return ReferenceEquals(ActiveQueryDocumentView(application), ActiveDocumentView(application));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reports whether a tool window (i.e. Object Explorer or results) has focus.
        /// </summary>
        /// <param name="application">The SSMS application instance.</param>
        /// <returns></returns>
        public bool ToolWindowSelected(DTE2 application)
        {
            ISqlToolsWindowWithConnectionState activeWindow;
            try
            {
                // If the focused frame has no SQL tools view at all, this is treated as no tool
                // window being selected.
                activeWindow = ActiveDocumentView(application);
            }
            catch (Exception)
            {
                return false;
            }

            ISqlToolsWindowWithConnectionState queryWindow;
            try
            {
                // A focused SQL tools view with no active query document can only be a tool
                // window, hence true on failure.
                queryWindow = ActiveQueryDocumentView(application);
            }
            catch (Exception)
            {
                return true;
            }
            return !ReferenceEquals(activeWindow, queryWindow);
        }

        /// <summary>
        /// Returns true if the active query window (with focus) has an augmentation control applied to it.
        /// </summary>
        /// <typeparam name="T">The type of control that has been augmented</typeparam>
        /// <param name="application">The SSMS application instance.</param>
        /// <param name="control">The augmented control that is attached to the active query window.</param>
        /// <returns></returns>
        public bool TryGetActiveQueryWindowAugmentedControl<T>(DTE2 application, out T control) where T : Control
        {
            ISqlToolsWindowWithConnectionState queryDocumentView;
            if (TryGetActiveQueryDocumentView(application, out queryDocumentView))
            {
                var docView = (Control)queryDocumentView;
                // SingleOrDefault throws if a window holds more than one control of type T, so at
                // most one augmentation of each type per window is assumed.
                control = docView.Controls.OfType<T>().SingleOrDefault();
            }
            else
                control = null;

            return control != null;
        }

        /// <summary>
        /// Returns a TextReader for reading the active query window.
        /// </summary>
        /// <param name="application">The SSMS application instance.</param>
        public TextReader GetActiveQueryWindowContents(DTE2 application)
        {
            return GetQueryWindowContents((IVsCodeWindow)ActiveQueryDocumentView(application));
        }

        private static TextReader GetQueryWindowContents(IVsCodeWindow vsCodeWindow)
        {
            IVsTextLines buffer;
            vsCodeWindow.GetBuffer(out buffer);
            return new ExistingQueryReader(buffer);
        }

        private static string GetQueryWindowAllText(IVsCodeWindow vsCodeWindow)
        {
            IVsTextLines buffer;
            vsCodeWindow.GetBuffer(out buffer);
            // The whole buffer is read from the start, independent of the current selection.
            var textReader = new ExistingQueryReader(buffer);

            return textReader.ReadToEnd();
        }

        private static string GetQueryWindowSelected(IVsCodeWindow vsCodeWindow)
        {
            IVsTextView view;
            vsCodeWindow.GetPrimaryView(out view);
            string text;
            view.GetSelectedText(out text);
            return text;
        }

        /// <summary>
        /// Iterates all query windows that have an associated augmentation control.
        /// </summary>
        /// <typeparam name="T">The control type that's been augmented.</typeparam>
        /// <param name="application">The SSMS application instance.</param>
        /// <param name="action">The callback that will be supplied the control and the active document.</param>
        public void ForEachAugmentedWindow<T>(DTE2 application, Action<T, Document> action) where T : Control
        {
            foreach (var document in application.Documents.Cast<Document>())
            {
                IVsCodeWindow codeWindow;
                // Documents whose caption matches no open code window frame are skipped silently.
                if (FindCodeWindow(application, document.ActiveWindow, true, out codeWindow))
                {
                    var control = codeWindow as Control;
                    if (control != null)
                    {
                        var augmentedControl = control.Controls.OfType<T>().SingleOrDefault();
                        if (augmentedControl != null)
                            action(augmentedControl, document);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the augmentation control from any matching windows (assuming unaugmentWindowPredicate returns true)
        /// </summary>
        /// <typeparam name="T">The type of control that has been augmented.</typeparam>
        /// <param name="application">The SSMS application instance.</param>
        /// <param name="unaugmentWindowPredicate">Returns true if the control should be removed from the window.</param>
        public void UnaugmentWindowIf<T>(DTE2 application, Predicate<T> unaugmentWindowPredicate) where T : Control
        {
            foreach (var document in application.Documents.Cast<Document>())
            {
                IVsCodeWindow codeWindow;
                if (FindCodeWindow(application, document.ActiveWindow, true, out codeWindow))
                {
                    var control = codeWindow as Control;
                    if (control != null)
                    {
                        var augmentedControl = control.Controls.OfType<T>().SingleOrDefault();
                        if (augmentedControl != null && unaugmentWindowPredicate(augmentedControl))
                        {
                            // The augmented control was found among these same Controls, so
                            // removal always succeeds; it is disposed only after being detached
                            // from its parent.
                            Aver.True(control.Controls.Contains(augmentedControl),
                                      "Control is a parent of the augmented control");
                            control.Controls.Remove(augmentedControl);
                            augmentedControl.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the currently selected text within the currently active query window.
        /// </summary>
        /// <param name="application">The SSMS application instance.</param>
        public string GetActiveQuerySelectedText(DTE2 application)
        {
            return GetQueryWindowSelected((IVsCodeWindow)ActiveQueryDocumentView(application));
        }

        /// <summary>
        /// Returns the text of the currently active query window.
        /// </summary>
        /// <param name="application">The SSMS application instance.</param>
        /// <returns></returns>
        public string GetActiveQueryAllText(DTE2 application)
        {
            return GetQueryWindowAllText((IVsCodeWindow)ActiveQueryDocumentView(application));
        }

        /// <summary>
        /// Forcibly marks the specified query window as saved, even if text has been changed without saving.
        /// </summary>
        /// <param name="queryWindowWriter">The writer to mark as saved.</param>
        public void MarkAsSaved(TextWriter queryWindowWriter)
        {
            var writer = queryWindowWriter as NewQueryWriter;
            Aver.NotNull(writer, "The TextWriter provided isn't associated with a query window");
            // Clearing the flag affects only the writer passed in; a writer not created by this
            // class fails the check above.
            writer.Dirty = false;
        }

        private static bool FindCodeWindow(DTE2 application, Window window, bool ignoreSaveState, out IVsCodeWindow codeWindow)
        {
            if (window == null)
            {
                codeWindow = null;
                return false;
            }

            // The shell is queried on every call, so frame enumeration reflects the windows open
            // at that moment.
            var uiShell = (IVsUIShell)ServiceProvider.GetService(application,typeof(SVsUIShell),typeof(IVsUIShell));
            IEnumWindowFrames enumerator;

            Aver.Equals(0, uiShell.GetDocumentWindowEnum(out enumerator), "Unable to get the frames enumerator");

            // The buffer is sized by the DTE window count, so frames beyond that count are never
            // examined.
            IVsWindowFrame[] frameList = new IVsWindowFrame[window.DTE.Windows.Count];
            uint fetched;
            enumerator.Next(Convert.ToUInt32(window.DTE.Windows.Count), frameList, out fetched);

            for (int currentFrame = 0; currentFrame < fetched; ++currentFrame)
            {
                object frameCaption;
                frameList[currentFrame].GetProperty((int)__VSFPROPID.VSFPROPID_Caption, out frameCaption);

                var frameCaptionString = frameCaption.ToString();
                // Only a single trailing '*' is stripped. For example, "Query1.sql*" becomes
                // "Query1.sql", which matches a window captioned "Query1.sql".
                var frameCaptionWithoutDirtyMarker = frameCaptionString.EndsWith("*")
                                                         ? frameCaptionString.Substring(0, frameCaptionString.Length - 1)
                                                         : frameCaptionString;
                var windowCaption = window.Caption;

                // The first frame whose caption matches decides the result; if its view is not a
                // code window the search stops with false rather than trying later frames.
                if (frameCaptionString == windowCaption || (ignoreSaveState && frameCaptionWithoutDirtyMarker == windowCaption))
                {
                    object docView;
                    frameList[currentFrame].GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out docView);

                    codeWindow = docView as IVsCodeWindow;

                    return codeWindow != null;
                }
            }

            codeWindow = null;
            return false;
        }

        private static bool TryGetActiveQueryDocumentView(DTE2 application, out ISqlToolsWindowWithConnectionState queryDocumentView)
        {
            try
            {
                queryDocumentView = ActiveQueryDocumentView(application);
                return true;
            }
            catch (SsmsIntegrationException)
            {
                queryDocumentView = null;
                return false;
            }
        }

        internal static ISqlToolsWindowWithConnectionState ActiveQueryDocumentView(DTE2 application)
        {
            var frame = GetWindowFrame(application, Constants.SEID_DocumentFrame);
            return DocumentView(frame);
        }

        internal static ISqlToolsWindowWithConnectionState ActiveDocumentView(DTE2 application)
        {
            var frame = GetWindowFrame(application, Constants.SEID_WindowFrame);
            return DocumentView(frame);
        }

        private static ISqlToolsWindowWithConnectionState DocumentView(IVsWindowFrame frame)
        {
            const int docView = (int)__VSFPROPID.VSFPROPID_DocView;
            object value;
            frame.GetProperty(docView, out value);

            var window = value as ISqlToolsWindowWithConnectionState;

            if (window == null)
            {
                throw new SsmsIntegrationException("DocumentView unavailable for the supplied frame");
            }
            return window;
        }

        private static IVsWindowFrame GetWindowFrame(DTE2 application, Constants frameId)
        {
            var selection = ServiceProvider.GetService(application, typeof(IVsMonitorSelection), typeof(IVsMonitorSelection)) as IVsMonitorSelection;

            if (selection == null)
            {
                throw new SsmsIntegrationException("Selection service is not available");
            }

            object selectionValue;
            // The value is read from the selection service for the element given by frameId, so
            // document frame and window frame can differ when a tool window has focus.
            selection.GetCurrentElementValue((uint)frameId, out selectionValue);

            if (selectionValue == null)
            {
                throw new SsmsIntegrationException(string.Format("Active window frame for {0} not available", frameId));
            }

            return (IVsWindowFrame)selectionValue;
        }
    }
}
