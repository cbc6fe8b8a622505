// Stand-in for SSMS's query editor (SqlWorkbench.Interfaces / the SQL editors): a WinForms control that is the
// document view of a query window (IVsCodeWindow, ISqlToolsWindowWithConnectionState) over an in-memory text
// buffer. The buffer answers the IVsTextLines members the code calls (lines are 0-based, a line's length leaves
// out its line break; state flag 4 is "modified"), hands out EnvDTE edit points that insert text, and an undo
// manager that can be switched off; the view's selection is the text box's.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using SqlWorkbench.StandIn;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.Editors
{
    /// <summary>A query window's view: a text box over the window's buffer.</summary>
    internal sealed class QueryEditor : UserControl, IVsCodeWindow, ISqlToolsWindowWithConnectionState
    {
        private readonly TextBox text = new TextBox
        {
            Multiline = true,
            WordWrap = false,
            HideSelection = false,
            ScrollBars = ScrollBars.Both,
            Dock = DockStyle.Fill,
            Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 10)
        };
        private readonly QueryBuffer buffer;
        private readonly QueryView view;
        private bool showing;

        internal QueryEditor(string caption, string initialText)
        {
            Caption = caption;
            buffer = new QueryBuffer(initialText);
            view = new QueryView(text);
            Controls.Add(text);
            ShowText();
            buffer.Changed += delegate { ShowText(); };
            text.TextChanged += delegate
            {
                if (!showing)
                {
                    buffer.Replace(0, buffer.Text.Length, text.Text);
                }
            };
        }

        /// <summary>The window's caption, without the mark of unsaved changes.</summary>
        internal string Caption { get; private set; }

        internal QueryBuffer Buffer
        {
            get { return buffer; }
        }

        internal TextBox TextBox
        {
            get { return text; }
        }

        public UIConnectionInfo Connection { get; private set; }

        /// <summary>Connects the window (null: not connected).</summary>
        internal void Connect(UIConnectionInfo connection)
        {
            Connection = connection;
        }

        private void ShowText()
        {
            if (text.Text != buffer.Text)
            {
                showing = true;
                text.Text = buffer.Text;
                showing = false;
            }
        }

        public int GetBuffer(out IVsTextLines ppBuffer)
        {
            ppBuffer = (IVsTextLines)buffer.Proxy;
            return 0;
        }

        public int GetPrimaryView(out IVsTextView ppView)
        {
            ppView = (IVsTextView)view.Proxy;
            return 0;
        }

        public int GetLastActiveView(out IVsTextView ppView)
        {
            return GetPrimaryView(out ppView);
        }

        public int SetBuffer(IVsTextLines pBuffer)
        {
            throw new NotImplementedException("The SSMS stand-in's query editor keeps its own buffer.");
        }

        public int GetSecondaryView(out IVsTextView ppView)
        {
            ppView = null;
            return 0;
        }

        public int SetViewClassID(ref Guid clsidView)
        {
            throw new NotImplementedException();
        }

        public int GetViewClassID(out Guid pclsidView)
        {
            throw new NotImplementedException();
        }

        public int SetBaseEditorCaption(string[] pszBaseEditorCaption)
        {
            throw new NotImplementedException();
        }

        public int GetEditorCaption(READONLYSTATUS dwReadOnly, out string pbstrEditorCaption)
        {
            pbstrEditorCaption = Caption;
            return 0;
        }

        public int Close()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>A query window's text (IVsTextLines).</summary>
    internal sealed class QueryBuffer : ComStandIn
    {
        /// <summary>The buffer state flag of unsaved changes.</summary>
        internal const uint Modified = 4;

        private readonly UndoManager undo = new UndoManager();
        private uint stateFlags;

        internal QueryBuffer(string text)
            : base(typeof(IVsTextLines), typeof(IVsTextBuffer))
        {
            Text = text ?? string.Empty;
        }

        internal string Text { get; private set; }

        /// <summary>How many times the buffer is locked and not yet unlocked.</summary>
        internal int Locks { get; private set; }

        /// <summary>Raised after the text or the state flags changed.</summary>
        internal event EventHandler Changed;

        /// <summary>Replaces part of the text; the buffer then has unsaved changes.</summary>
        internal void Replace(int offset, int length, string value)
        {
            Text = Text.Remove(offset, length).Insert(offset, value);
            stateFlags |= Modified;
            OnChanged();
        }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        /// <summary>The offsets at which the lines start; a line ends at CR LF, LF or CR.</summary>
        private List<int> LineStarts()
        {
            List<int> starts = new List<int> { 0 };
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] == '\r' && i + 1 < Text.Length && Text[i + 1] == '\n')
                {
                    i++;
                }
                if (Text[i] == '\r' || Text[i] == '\n')
                {
                    starts.Add(i + 1);
                }
            }
            return starts;
        }

        private int LineLength(List<int> starts, int line)
        {
            int end = starts[line];
            while (end < Text.Length && Text[end] != '\r' && Text[end] != '\n')
            {
                end++;
            }
            return end - starts[line];
        }

        /// <summary>The offset of a line and column; E_INVALIDARG (as -1) outside the text.</summary>
        private int Offset(int line, int column)
        {
            List<int> starts = LineStarts();
            if (line < 0 || line >= starts.Count || column < 0 || column > LineLength(starts, line))
            {
                return -1;
            }
            return starts[line] + column;
        }

        public int GetUndoManager(out object ppUndoManager)
        {
            ppUndoManager = undo;
            return 0;
        }

        public int LockBuffer()
        {
            Locks++;
            return 0;
        }

        public int UnlockBuffer()
        {
            if (Locks == 0)
            {
                throw new InvalidOperationException("The buffer is not locked.");
            }
            Locks--;
            return 0;
        }

        public int GetLineCount(out int piLineCount)
        {
            piLineCount = LineStarts().Count;
            return 0;
        }

        public int GetLengthOfLine(int iLine, out int piLength)
        {
            List<int> starts = LineStarts();
            piLength = iLine >= 0 && iLine < starts.Count ? LineLength(starts, iLine) : 0;
            return iLine >= 0 && iLine < starts.Count ? 0 : unchecked((int)0x80070057);
        }

        public int GetLineText(int iStartLine, int iStartIndex, int iEndLine, int iEndIndex, out string pbstrBuf)
        {
            int start = Offset(iStartLine, iStartIndex);
            int end = Offset(iEndLine, iEndIndex);
            pbstrBuf = start < 0 || end < start ? null : Text.Substring(start, end - start);
            return pbstrBuf == null ? unchecked((int)0x80070057) : 0;
        }

        /// <summary>Replaces the text between two places with the BSTR given.</summary>
        public int ReplaceLines(int iStartLine, int iStartIndex, int iEndLine, int iEndIndex, IntPtr pszText, int iNewLen, TextSpan[] pChangedSpan)
        {
            int start = Offset(iStartLine, iStartIndex);
            int end = Offset(iEndLine, iEndIndex);
            if (start < 0 || end < start)
            {
                return unchecked((int)0x80070057);
            }
            string value = pszText == IntPtr.Zero ? string.Empty : Marshal.PtrToStringBSTR(pszText);
            Replace(start, end - start, iNewLen < value.Length ? value.Substring(0, iNewLen) : value);
            return 0;
        }

        public int GetStateFlags(out uint pdwReadOnlyFlags)
        {
            pdwReadOnlyFlags = stateFlags;
            return 0;
        }

        public int SetStateFlags(uint dwReadOnlyFlags)
        {
            stateFlags = dwReadOnlyFlags;
            OnChanged();
            return 0;
        }

        internal bool Dirty
        {
            get { return (stateFlags & Modified) != 0; }
        }

        /// <summary>An EnvDTE edit point at the line and column.</summary>
        public int CreateEditPoint(int iLine, int iIndex, out object ppEditPoint)
        {
            int offset = Offset(iLine, iIndex);
            ppEditPoint = offset < 0 ? null : new QueryEditPoint(this, offset);
            return offset < 0 ? unchecked((int)0x80070057) : 0;
        }
    }

    /// <summary>A place in a query buffer (EnvDTE EditPoint) that inserts text.</summary>
    internal sealed class QueryEditPoint : ComStandIn
    {
        private readonly QueryBuffer buffer;
        private int offset;

        internal QueryEditPoint(QueryBuffer buffer, int offset)
            : base(typeof(EditPoint), typeof(TextPoint))
        {
            this.buffer = buffer;
            this.offset = offset;
        }

        /// <summary>Inserts the text here and moves past it.</summary>
        public void Insert(string Text)
        {
            buffer.Replace(offset, 0, Text);
            offset += Text.Length;
        }
    }

    /// <summary>A buffer's undo manager (IOleUndoManager): it can be switched off and on.</summary>
    internal sealed class UndoManager : ComStandIn
    {
        internal UndoManager()
            : base(typeof(IOleUndoManager))
        {
            Enabled = true;
        }

        internal bool Enabled { get; private set; }

        public int Enable(int fEnable)
        {
            Enabled = fEnable != 0;
            return 0;
        }
    }

    /// <summary>A query window's text view (IVsTextView): its selection is the text box's.</summary>
    internal sealed class QueryView : ComStandIn
    {
        private readonly TextBox text;

        internal QueryView(TextBox text)
            : base(typeof(IVsTextView))
        {
            this.text = text;
        }

        public int GetSelectedText(out string pbstrText)
        {
            pbstrText = text.SelectedText;
            return 0;
        }
    }
}
