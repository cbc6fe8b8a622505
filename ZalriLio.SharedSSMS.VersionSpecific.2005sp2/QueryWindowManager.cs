/*
 * Manages SSMS query windows through the DTE automation model and Visual Studio shell services: it
 * creates new query windows, finds open document windows that host an added child control of type
 * T, reads their text or selection, and removes such controls. A DTE Document is tied to its code
 * window by matching its ActiveWindow caption against the shell's document frames
 * (FindCodeWindow), while the active windows come from the selection service's element ids. The
 * active-view helpers throw SsmsIntegrationException when no suitable view exists, and the boolean
 * members turn that into false. ProjectWithZalriLioNameGenerator wraps an IVsProject to control
 * generated item names according to a NameGenerationStrategy.
 */
using System;
using System.ComponentModel;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using JetBrains.Annotations;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using ZalriLio.Shared.Utils;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.Util;
using System.Windows.Forms;
using IServiceProvider=System.IServiceProvider;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using System.IO;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    /// <summary>
    /// Holds no state beyond two constants, so every member resolves windows afresh from the DTE
    /// instance it is given.
    /// </summary>
    [UsedImplicitly]
    public class QueryWindowManager : IQueryWindowManager
    {
        /// <summary>
        /// Selection element ids passed to IVsMonitorSelection.GetCurrentElementValue. The window
        /// frame is the frame that currently has focus, which may be a tool window; the document
        /// frame is the active document frame.
        /// </summary>
        const uint WindowFrameElementId = (uint)VSConstants.VSSELELEMID.SEID_WindowFrame;
        const uint DocumentFrameElementId = (uint)VSConstants.VSSELELEMID.SEID_DocumentFrame;

        /// <summary>
        /// A null connectionProperties passes a null connection info on to NewQueryWriter; the
        /// control and name strategy go to NewQueryWriter as well.
        /// </summary>
        public TextWriter CreateNewQueryWindow(DTE2 application, IConnectionProperties connectionProperties, String scriptName,
                                               Control control, NameGenerationStrategy nameGenerationStrategy)
        {
            UIConnectionInfo connectionInfo = connectionProperties == null ? null : ConnectionManager.ConvertConnectionProperties(connectionProperties);
            return new NewQueryWriter(application, connectionInfo, scriptName, control, nameGenerationStrategy);
        }

        /// <summary>
        /// Captures overwrite one another in ForEachAugmentedWindow, so if several windows match,
        /// the last document enumerated wins. The chosen document is activated, and its current
        /// text is offered to shallReplaceContents. A writer over the same code window is returned
        /// only when the callback answers true.
        /// </summary>
        public bool TryFindQueryWindowWithAugmentedControl<T>(DTE2 application, Predicate<T> doesWindowMatch, Func<T, TextReader, bool> shallReplaceContents, out TextWriter textWriter) where T : Control
        {
            T capturedControl = default(T);
            Document capturedDocument = null;
            ForEachAugmentedWindow<T>(application, (control, document) =>
                                                       {
                                                           if (doesWindowMatch(control))
                                                           {
                                                               capturedControl = control;
                                                               capturedDocument = document;
                                                           }
                                                       });
            if (capturedDocument == null)
            {
                Aver.Null(capturedControl, "Are set together");
                textWriter = null;
                return false;
            }
            Aver.NotNull(capturedControl, "One set implies the other is set");
            IVsCodeWindow vsCodeWindow;
            // ignoreSaveState is true, so a frame caption ending in '*' for unsaved changes still
            // matches the document window.
            Aver.True(FindCodeWindow(application, capturedDocument.ActiveWindow, true, out vsCodeWindow), "A document's ActiveWindow must have an associated IvsCodeWindow");
            capturedDocument.Activate();
            bool replace;
            // The reader is disposed as soon as the callback returns, before any writer is created
            // over the same buffer.
            using (var reader = GetQueryWindowContents(vsCodeWindow))
                replace = shallReplaceContents(capturedControl, reader);
            if (replace)
            {
                textWriter = new NewQueryWriter(vsCodeWindow, true);
                return true;
            }
            textWriter = null;
            return false;
        }

        /// <summary>
        /// Compares the view of the active document frame with the view of the frame that has
        /// focus, by reference. They are equal only when the focused window is the query document
        /// itself. A missing view throws SsmsIntegrationException, which lands here as false.
        /// </summary>
        public bool QueryWindowSelected(DTE2 application)
        {
            try
            {
                return ActiveQueryDocumentView(application) == ActiveDocumentView(application);
            }
            catch (Exception)
            {
                // Things can go horribly wrong - but out job is just to return true or false.
                return false;
            }
        }

        /// <summary>
        /// Returns false when the focused frame has no SQL tools view. It returns true when there
        /// is no query document, or when the focused view is a different window from the query
        /// document. For example, a focused tool window with such a view, while a query is open,
        /// gives true.
        /// </summary>
        public bool ToolWindowSelected(DTE2 application)
        {
            ISqlToolsWindowWithConnectionState selectedWindow;
            try
            {
                selectedWindow = ActiveDocumentView(application);
            }
            catch (Exception)
            {
                // Things can go horribly wrong - but out job is just to return true or false.
                return false;
            }

            ISqlToolsWindowWithConnectionState queryWindow;
            // Query window won't always be available ....

            try
            {
                queryWindow = ActiveQueryDocumentView(application);
            }
            catch (Exception)
            {
                // No query document at all means whatever has focus cannot be the query window.
                return true;
            }

            return queryWindow != selectedWindow;
        }

        /// <summary>
        /// Only direct children of the query view are searched. SingleOrDefault throws
        /// InvalidOperationException if more than one child of type T is present. Any failure other
        /// than SsmsIntegrationException propagates.
        /// </summary>
        public bool TryGetActiveQueryWindowAugmentedControl<T>(DTE2 application, out T control) where T : Control
        {
            ISqlToolsWindowWithConnectionState queryDocument;
            if (TryGetActiveQueryDocumentView(application, out queryDocument))
            {
                var panel = (Control)queryDocument;
                control =
                    panel.Controls.OfType<T>().
                    SingleOrDefault();
            }
            else
            {
                control = default(T);
            }
            return control != null;
        }

        /// <summary>
        /// Casts the active query view to IVsCodeWindow; SsmsIntegrationException propagates when
        /// no query document is active.
        /// </summary>
        public TextReader GetActiveQueryWindowContents(DTE2 application)
        {
            return GetQueryWindowContents((IVsCodeWindow)ActiveQueryDocumentView(application));
        }

        /// <summary>
        /// The returned reader reads the window's text buffer, and disposal is left to the caller.
        /// </summary>
        static TextReader GetQueryWindowContents(IVsCodeWindow vsCodeWindow)
        {
            IVsTextLines docData;
            vsCodeWindow.GetBuffer(out docData);
            return new ExistingQueryReader(docData);
        }

        static String GetQueryWindowAllText(IVsCodeWindow vsCodeWindow)
        {
            IVsTextLines docData;
            vsCodeWindow.GetBuffer(out docData);
            return new ExistingQueryReader(docData).ReadToEnd();
        }

        /// <summary>
        /// Reads the selection from the code window's primary view; returned HRESULTs are not
        /// checked.
        /// </summary>
        static String GetQueryWindowSelected(IVsCodeWindow vsCodeWindow)
        {
            IVsTextView docView;
            vsCodeWindow.GetPrimaryView(out docView);
            string result;
            docView.GetSelectedText(out result);
            return result;
        }       

        /// <summary>
        /// Documents whose window has no matching shell frame, or whose view is not a Control, are
        /// skipped silently. So are windows with no child of type T. SingleOrDefault throws if a
        /// window holds two such children.
        /// </summary>
        public void ForEachAugmentedWindow<T>(DTE2 application, Action<T, Document> action) where T : Control
        {
            foreach(var document in application.Documents.Cast<Document>())
            {
                IVsCodeWindow codewindow;
                if(FindCodeWindow(application, document.ActiveWindow, true, out codewindow) && (codewindow is Control))
                {
                    var control = (Control) codewindow;
                    var augmentedControl =
                        control.Controls.OfType<T>().
                        SingleOrDefault();
                    if (augmentedControl != null)
                        action(augmentedControl, document);
                }
            }
        }

        /// <summary>
        /// Works like ForEachAugmentedWindow, but only the augmented control is removed and
        /// disposed when the predicate holds. The document and its window stay open.
        /// </summary>
        public void UnaugmentWindowIf<T>(DTE2 application, Predicate<T> unaugmentWindowPredicate) where T : Control
        {
            foreach (var document in application.Documents.Cast<Document>())
            {
                IVsCodeWindow codewindow;
                if (FindCodeWindow(application, document.ActiveWindow, true, out codewindow) && (codewindow is Control))
                {
                    var control = (Control)codewindow;
                    var augmentedControl =
                        control.Controls.OfType<T>().
                        SingleOrDefault();
                    if(augmentedControl==null)
                        continue;
                    if (unaugmentWindowPredicate(augmentedControl))
                    {
                        Aver.True(control.Controls.Contains(augmentedControl), "Control is a parent of the augmented control");
                        // Removing the control from its parent first detaches it from the window's
                        // layout before Dispose releases its handle.
                        control.Controls.Remove(augmentedControl);
                        augmentedControl.Dispose();
                    }
                }
            }
        }

        public String GetActiveQuerySelectedText(DTE2 application)
        {
           return GetQueryWindowSelected((IVsCodeWindow)ActiveQueryDocumentView(application));
        }

        public String GetActiveQueryAllText(DTE2 application)
        {
           return GetQueryWindowAllText((IVsCodeWindow)ActiveQueryDocumentView(application));
        }

        /// <summary>
        /// Only writers created by this class are accepted. Clearing Dirty marks the window's
        /// contents as saved through the writer.
        /// </summary>
        public void MarkAsSaved(TextWriter queryWindowWriter)
        {
            var newQueryWriter = queryWindowWriter as NewQueryWriter;
            Aver.NotNull(newQueryWriter, "The TextWriter provided isn't associated with a query window");
            newQueryWriter.Dirty = false;
        }

        /// <summary>
        /// Enumerates the shell's document frames and compares each frame caption with the DTE
        /// window caption. With ignoreSaveState, a frame caption "Query1.sql*" matches a window
        /// caption "Query1.sql". The first caption match decides the result: if that frame's view
        /// is not an IVsCodeWindow, false is returned without trying later frames.
        /// </summary>
        static bool FindCodeWindow(DTE2 application, Window window, bool ignoreSaveState, out IVsCodeWindow codeWindow)
        {
            if (window==null)
            {
                codeWindow = null;
                return false;       
            }
            var windowManager = ServiceProvider.GetService(application, typeof (SVsUIShell), typeof (IVsUIShell)) as IVsUIShell;
            IEnumWindowFrames enumWindowFrames;
            Aver.Equals(VSConstants.S_OK, windowManager.GetDocumentWindowEnum(out enumWindowFrames), "Unable to get the frames enumerator");
            // The buffer is sized to the DTE's total window count, and Next fills at most that
            // many frames. count reports how many frames were actually returned, so only that many
            // are read.
            var frames = new IVsWindowFrame[window.DTE.Windows.Count];
            uint count;
            enumWindowFrames.Next(Convert.ToUInt32(window.DTE.Windows.Count), frames, out count);
            for (int i = 0; i < count; ++i)
            {
                object caption;
                frames[i].GetProperty((int) __VSFPROPID.VSFPROPID_Caption, out caption);
                string captionString = caption.ToString();
                String trimmedCaption = captionString.EndsWith("*")
                                            ? captionString.Substring(0, captionString.Length - 1)
                                            : captionString;
                String requiredCaption = window.Caption;
                if (captionString == requiredCaption || (ignoreSaveState && trimmedCaption==requiredCaption)) // '*' indicates unsaved.
                {
                    object docView;
                    frames[i].GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out docView);
                    codeWindow = docView as IVsCodeWindow;
                    return codeWindow != null;
                }
            }
            codeWindow = null;
            return false;
        }

        /// <summary>
        /// Turns only SsmsIntegrationException into false; any other exception still propagates.
        /// </summary>
        static bool TryGetActiveQueryDocumentView(DTE2 application, out ISqlToolsWindowWithConnectionState queryDocumentView)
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

        /// <summary>
        /// Uses the active document frame, which stays the query document even while a tool window
        /// has focus.
        /// </summary>
        internal static ISqlToolsWindowWithConnectionState ActiveQueryDocumentView(DTE2 application)
        {
            return DocumentView(GetWindowFrame(application, DocumentFrameElementId));
        }

        /// <summary>
        /// Uses the frame that currently has focus, which may be a tool window rather than a
        /// document.
        /// </summary>
        internal static ISqlToolsWindowWithConnectionState ActiveDocumentView(DTE2 application)
        {
            return DocumentView(GetWindowFrame(application, WindowFrameElementId));
        }

        /// <summary>
        /// Throws when the frame's view does not implement ISqlToolsWindowWithConnectionState, such
        /// as a plain tool window or an editor that is not a query window.
        /// </summary>
        static ISqlToolsWindowWithConnectionState DocumentView(IVsWindowFrame frame)
        {
            object docView;
            frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out docView);
            var window = docView as ISqlToolsWindowWithConnectionState;
            if (window == null)
                throw new SsmsIntegrationException("DocumentView unavailable for the supplied frame");
            return window;
        }

        /// <summary>
        /// Throws if the selection service cannot be obtained or has no current value for the
        /// element id. Callers therefore get an exception rather than null.
        /// </summary>
        static IVsWindowFrame GetWindowFrame(DTE2 application, uint frameId)
        {
            Object frame;
            var selectionService = ServiceProvider.GetService(application, typeof(IVsMonitorSelection), typeof(IVsMonitorSelection)) as IVsMonitorSelection;
            if (selectionService == null) throw new SsmsIntegrationException("Selection service is not available");
            selectionService.GetCurrentElementValue(frameId, out frame);
            if (frame == null)
                throw new SsmsIntegrationException("Active window frame for " + frameId + " not available");

            return (IVsWindowFrame) frame;
        }
    }

    /// <summary>
    /// Wraps an IVsProject and takes ownership of it for item-name generation and item addition.
    /// Members it does not expect to be called throw InvalidStateException.
    /// </summary>
    internal class ProjectWithZalriLioNameGenerator : DisposableBase, IVsProject
    {
        readonly IVsProject m_Wrapped;
        readonly NameGenerationStrategy m_NameGenerationStrategy;

        internal ProjectWithZalriLioNameGenerator(IVsProject wrapped, NameGenerationStrategy nameGenerationStrategy)
        {
            Aver.ArgumentNotNull(wrapped, "wrapped");
            m_Wrapped = wrapped;
            m_NameGenerationStrategy = nameGenerationStrategy;
        }

        public int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            CheckDisposed();
            throw new InvalidStateException("SSMS API has changed. Didn't expect this to be called");
        }

        public int GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            CheckDisposed();
            throw new InvalidStateException("SSMS API has changed. Didn't expect this to be called");
        }

        public int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            CheckDisposed();
            throw new InvalidStateException("SSMS API has changed. Didn't expect this to be called");
        }

        public int GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP)
        {
            CheckDisposed();
            throw new InvalidStateException("SSMS API has changed. Didn't expect this to be called");
        }

        /// <summary>
        /// With suggested root "Query1" and extension ".sql", Provided yields "Query1.sql" and
        /// SuppressSsms yields "Query1". DeferToSsms asks the wrapped project instead. Any other
        /// enum value throws InvalidEnumArgumentException.
        /// </summary>
        public int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            CheckDisposed();
            switch (m_NameGenerationStrategy)
            {
                case NameGenerationStrategy.DeferToSsms:
                    return m_Wrapped.GenerateUniqueItemName(itemidLoc, pszExt, pszSuggestedRoot, out pbstrItemName);
                case NameGenerationStrategy.Provided:
                    pbstrItemName = pszSuggestedRoot + pszExt;
                    return VSConstants.S_OK;
                case NameGenerationStrategy.SuppressSsms:
                    pbstrItemName = pszSuggestedRoot;
                    return VSConstants.S_OK;
                default:
                    throw new InvalidEnumArgumentException("m_NameGenerationStrategy", (int)m_NameGenerationStrategy, typeof(NameGenerationStrategy));
            }
        }

        /// <summary>
        /// Passed through unchanged to the wrapped project after the disposal check.
        /// </summary>
        public int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult)
        {
            CheckDisposed();
            return m_Wrapped.AddItem(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, pResult);
        }

        /// <summary>
        /// When disposing, the runtime callable wrapper of the wrapped project is released if it is
        /// a COM object. After that, m_Wrapped must not be used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CheckDisposed();
                if (System.Runtime.InteropServices.Marshal.IsComObject(m_Wrapped)) System.Runtime.InteropServices.Marshal.ReleaseComObject(m_Wrapped);
            }
            base.Dispose(disposing);
        }
    }
}
