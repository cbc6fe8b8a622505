// Stand-in for the Visual Studio shell services SSMS runs on, as the SSMS library asks the DTE for them
// (QueryService): IVsUIShell (the document window frames), IVsWindowFrame (a frame's caption, with "*" while
// its text has unsaved changes, and its view), IVsMonitorSelection (the active document frame and the frame
// with the focus), IVsShell (the install directory) and IVsExternalFilesManager with its project of loose files
// (unique names; AddItem cloning a template into a new document of the DTE with a query editor as its view).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Microsoft.VisualStudio.Shell.Interop;
using Constants = Microsoft.VisualStudio.Shell.Interop.Constants;

namespace SqlWorkbench.StandIn
{
    /// <summary>The shell: its window frames over the DTE's documents.</summary>
    internal sealed class Shell
    {
        private readonly DTE2 dte;
        private readonly string documentFolder;
        private int clones;

        internal readonly List<WindowFrame> Frames = new List<WindowFrame>();

        internal Shell(DTE2 dte, string installDirectory, WindowFrame objectExplorer)
        {
            this.dte = dte;
            InstallDirectory = installDirectory;
            documentFolder = Path.Combine(installDirectory, "Documents");
            ObjectExplorer = objectExplorer;
            UiShell = new UiShellService(this);
            Selection = new MonitorSelection(this);
            VsShell = new ShellService(this);
            ExternalFiles = new ExternalFilesManager(new ExternalFilesProject(this));
        }

        internal string InstallDirectory { get; private set; }

        internal WindowFrame ObjectExplorer { get; private set; }

        internal UiShellService UiShell { get; private set; }

        internal MonitorSelection Selection { get; private set; }

        internal ShellService VsShell { get; private set; }

        internal ExternalFilesManager ExternalFiles { get; private set; }

        /// <summary>Raised when a document frame opened.</summary>
        internal event Action<WindowFrame> Opened;

        /// <summary>The frame of the DTE's active document; null when no query window is active.</summary>
        internal WindowFrame ActiveDocumentFrame()
        {
            Document active = dte.ActiveDocument;
            return active == null ? null : Frames.FirstOrDefault(f => ReferenceEquals(f.Document, active));
        }

        internal QueryEditor ActiveEditor()
        {
            WindowFrame frame = ActiveDocumentFrame();
            return frame == null ? null : frame.Editor;
        }

        /// <summary>Whether an open document already has the name.</summary>
        internal bool IsOpen(string name)
        {
            return dte.Documents.Cast<Document>().Any(d => d.Name == name);
        }

        /// <summary>Copies the file into a new document named name, opens it in the DTE with a query editor; the new document is active.</summary>
        internal void OpenClone(string name, string file)
        {
            // Windows paths (as the code builds them) are read with this system's separator.
            string text = File.ReadAllText(file.Replace('\\', Path.DirectorySeparatorChar));
            string path = Path.Combine(documentFolder, (++clones).ToString(), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            Window window = dte.OpenFile(null, path);
            WindowFrame frame = new WindowFrame(window.Document, new QueryEditor(window.Caption, text));
            Frames.Add(frame);
            if (Opened != null)
            {
                Opened(frame);
            }
        }
    }

    /// <summary>A window frame: a query window's (with its DTE document) or a tool window's.</summary>
    internal sealed class WindowFrame : ComStandIn
    {
        private readonly string caption;

        internal WindowFrame(Document document, QueryEditor editor)
            : base(typeof(IVsWindowFrame))
        {
            Document = document;
            Editor = editor;
            View = editor;
        }

        internal WindowFrame(string caption, Control view)
            : base(typeof(IVsWindowFrame))
        {
            this.caption = caption;
            View = view;
        }

        internal Document Document { get; private set; }

        internal QueryEditor Editor { get; private set; }

        internal Control View { get; private set; }

        /// <summary>The caption; a query window with unsaved changes ends with "*".</summary>
        internal string Caption
        {
            get { return Editor == null ? caption : Editor.Caption + (Editor.Buffer.Dirty ? "*" : string.Empty); }
        }

        public int GetProperty(int propid, out object pvar)
        {
            switch (propid)
            {
                case (int)__VSFPROPID.VSFPROPID_Caption:
                    pvar = Caption;
                    return 0;
                case (int)__VSFPROPID.VSFPROPID_DocView:
                    pvar = View;
                    return 0;
                default:
                    pvar = null;
                    return unchecked((int)0x80004001);
            }
        }
    }

    /// <summary>IVsUIShell: the document window frames.</summary>
    internal sealed class UiShellService : ComStandIn
    {
        private readonly Shell shell;

        internal UiShellService(Shell shell)
            : base(typeof(IVsUIShell))
        {
            this.shell = shell;
        }

        public int GetDocumentWindowEnum(out object ppenum)
        {
            ppenum = new FrameEnumerator(shell.Frames.ToList());
            return 0;
        }
    }

    /// <summary>IEnumWindowFrames over the frames open when it was made.</summary>
    internal sealed class FrameEnumerator : ComStandIn
    {
        private readonly List<WindowFrame> frames;
        private int next;

        internal FrameEnumerator(List<WindowFrame> frames)
            : base(typeof(IEnumWindowFrames))
        {
            this.frames = frames;
        }

        public int Next(uint celt, IVsWindowFrame[] rgelt, out uint pceltFetched)
        {
            pceltFetched = 0;
            while (pceltFetched < celt && next < frames.Count)
            {
                rgelt[pceltFetched++] = (IVsWindowFrame)frames[next++].Proxy;
            }
            return pceltFetched == celt ? 0 : 1;
        }
    }

    /// <summary>IVsMonitorSelection: the active document frame and the frame that has the focus.</summary>
    internal sealed class MonitorSelection : ComStandIn
    {
        private readonly Shell shell;

        internal MonitorSelection(Shell shell)
            : base(typeof(IVsMonitorSelection))
        {
            this.shell = shell;
        }

        public int GetCurrentElementValue(uint elementid, out object pvarValue)
        {
            WindowFrame document = shell.ActiveDocumentFrame();
            switch ((Constants)elementid)
            {
                case Constants.SEID_DocumentFrame:
                    pvarValue = document;
                    return 0;
                case Constants.SEID_WindowFrame:
                    pvarValue = shell.ObjectExplorer.View.ContainsFocus ? shell.ObjectExplorer : document;
                    return 0;
                default:
                    pvarValue = null;
                    return unchecked((int)0x80070057);
            }
        }
    }

    /// <summary>IVsShell: the install directory, which holds SSMS's templates.</summary>
    internal sealed class ShellService : ComStandIn
    {
        private readonly Shell shell;

        internal ShellService(Shell shell)
            : base(typeof(IVsShell))
        {
            this.shell = shell;
        }

        public int GetProperty(int propid, out object pvar)
        {
            pvar = propid == (int)__VSSPROPID.VSSPROPID_InstallDirectory ? shell.InstallDirectory : null;
            return pvar == null ? unchecked((int)0x80004001) : 0;
        }
    }

    /// <summary>IVsExternalFilesManager: the project of files opened outside any project.</summary>
    internal sealed class ExternalFilesManager : ComStandIn
    {
        private readonly ExternalFilesProject project;

        internal ExternalFilesManager(ExternalFilesProject project)
            : base(typeof(IVsExternalFilesManager))
        {
            this.project = project;
        }

        public int GetExternalFilesProject(out object ppProject)
        {
            ppProject = project;
            return 0;
        }
    }

    /// <summary>The loose files project (IVsProject): unique new names; AddItem clones a template into a new document.</summary>
    internal sealed class ExternalFilesProject : ComStandIn
    {
        private readonly Shell shell;

        internal ExternalFilesProject(Shell shell)
            : base(typeof(IVsProject))
        {
            this.shell = shell;
        }

        /// <summary>The root followed by the first number that no open document's name has, then the extension.</summary>
        public int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            int n = 1;
            while (shell.IsOpen(pszSuggestedRoot + n + pszExt))
            {
                n++;
            }
            pbstrItemName = pszSuggestedRoot + n + pszExt;
            return 0;
        }

        public int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen,
            string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult)
        {
            if (dwAddItemOperation != VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE || cFilesToOpen != 1)
            {
                throw new NotImplementedException("The shell stand-in clones one template file only.");
            }
            shell.OpenClone(pszItemName, rgpszFilesToOpen[0]);
            pResult[0] = VSADDRESULT.ADDRESULT_Success;
            return 0;
        }
    }
}
