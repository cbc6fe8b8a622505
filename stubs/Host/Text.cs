// Stand-in for the host's text editor objects (EnvDTE TextDocument, TextPoint, EditPoint, VirtualPoint,
// TextSelection) over in-memory text: lines and columns are 1-based, display columns count a tab up to
// the next multiple of the document's TabSize.
using System;
using System.Collections.Generic;
using EnvDTE;

namespace HostStandIn
{
    /// <summary>The text of one document and the points that move with it.</summary>
    internal sealed class TextBuffer
    {
        private readonly List<TextPointObject> points = new List<TextPointObject>();

        internal TextBuffer(string text, int tabSize)
        {
            Text = text ?? string.Empty;
            TabSize = tabSize;
        }

        internal string Text { get; private set; }

        internal int TabSize { get; private set; }

        /// <summary>Raised after the text or the selection changed.</summary>
        internal event EventHandler Changed;

        internal void Track(TextPointObject point)
        {
            points.Add(point);
        }

        /// <summary>Inserts text; points after the offset keep their place in the text.</summary>
        internal void Insert(int offset, string text)
        {
            Text = Text.Insert(offset, text);
            foreach (TextPointObject point in points)
            {
                if (point.Offset > offset)
                {
                    point.Offset += text.Length;
                }
            }
            OnChanged();
        }

        internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        /// <summary>The offsets at which lines start; a line ends at CR LF, LF or CR.</summary>
        internal List<int> LineStarts()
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

        /// <summary>The 1-based line of an offset.</summary>
        internal int LineOf(int offset)
        {
            List<int> starts = LineStarts();
            int line = starts.FindLastIndex(s => s <= offset);
            return line + 1;
        }

        internal int LineStart(int line)
        {
            return LineStarts()[line - 1];
        }

        /// <summary>The offset where a line's text ends, before its line break.</summary>
        internal int LineEnd(int line)
        {
            int end = LineStart(line);
            while (end < Text.Length && Text[end] != '\r' && Text[end] != '\n')
            {
                end++;
            }
            return end;
        }

        /// <summary>The 1-based display column of an offset.</summary>
        internal int DisplayColumnOf(int offset)
        {
            int column = 1;
            for (int i = LineStart(LineOf(offset)); i < offset; i++)
            {
                column = NextColumn(column, Text[i]);
            }
            return column;
        }

        /// <summary>The offset at a display column of a line; both are kept inside the text.</summary>
        internal int OffsetOfDisplayColumn(int line, int displayColumn)
        {
            line = Math.Max(1, Math.Min(line, LineStarts().Count));
            int offset = LineStart(line);
            int end = LineEnd(line);
            int column = 1;
            while (offset < end && NextColumn(column, Text[offset]) <= displayColumn)
            {
                column = NextColumn(column, Text[offset]);
                offset++;
            }
            return offset;
        }

        private int NextColumn(int column, char c)
        {
            return c == '\t' ? column + TabSize - (column - 1) % TabSize : column + 1;
        }
    }

    /// <summary>The text view of a document (Document.Object("TextDocument")).</summary>
    internal sealed class TextDocumentObject : ComObject
    {
        private readonly TextBuffer buffer;

        internal TextDocumentObject(TextBuffer buffer)
            : base(typeof(TextDocument))
        {
            this.buffer = buffer;
            StartPoint = new TextPointObject(buffer, TextPointObject.Kind.Start);
            EndPoint = new TextPointObject(buffer, TextPointObject.Kind.End);
            Selection = new TextSelectionObject(buffer);
        }

        public TextPointObject StartPoint { get; private set; }

        public TextPointObject EndPoint { get; private set; }

        public TextSelectionObject Selection { get; private set; }

        public int TabSize
        {
            get { return buffer.TabSize; }
        }

        public TextPointObject CreateEditPoint(TextPointObject point)
        {
            return (point ?? StartPoint).CreateEditPoint();
        }
    }

    /// <summary>A place in the text: the fixed start, the moving end, or an edit point.</summary>
    internal sealed class TextPointObject : ComObject
    {
        internal enum Kind
        {
            Start,
            End,
            Free
        }

        private readonly TextBuffer buffer;
        private readonly Kind kind;
        private int offset;

        internal TextPointObject(TextBuffer buffer, Kind kind, int offset = 0)
            : base(typeof(EditPoint), typeof(TextPoint), typeof(VirtualPoint))
        {
            this.buffer = buffer;
            this.kind = kind;
            this.offset = offset;
            if (kind == Kind.Free)
            {
                buffer.Track(this);
            }
        }

        /// <summary>The 0-based offset in the text.</summary>
        internal int Offset
        {
            get { return kind == Kind.Start ? 0 : kind == Kind.End ? buffer.Text.Length : offset; }
            set { offset = Math.Max(0, Math.Min(value, buffer.Text.Length)); }
        }

        public int Line
        {
            get { return buffer.LineOf(Offset); }
        }

        public int LineCharOffset
        {
            get { return Offset - buffer.LineStart(Line) + 1; }
        }

        public int DisplayColumn
        {
            get { return buffer.DisplayColumnOf(Offset); }
        }

        public TextPointObject CreateEditPoint()
        {
            return new TextPointObject(buffer, Kind.Free, Offset);
        }

        /// <summary>The text up to another point, or the given number of characters on (back if negative).</summary>
        public string GetText(object pointOrCount)
        {
            TextPointObject point = pointOrCount as TextPointObject;
            int other = point != null ? point.Offset : Math.Max(0, Math.Min(Offset + Convert.ToInt32(pointOrCount), buffer.Text.Length));
            return buffer.Text.Substring(Math.Min(Offset, other), Math.Abs(Offset - other));
        }

        /// <summary>Inserts the text here and moves past it.</summary>
        public void Insert(string text)
        {
            int at = Offset;
            buffer.Insert(at, text);
            Offset = at + text.Length;
        }
    }

    /// <summary>The document's selection: an anchor and an active point.</summary>
    internal sealed class TextSelectionObject : ComObject
    {
        private readonly TextBuffer buffer;

        internal TextSelectionObject(TextBuffer buffer)
            : base(typeof(TextSelection))
        {
            this.buffer = buffer;
            AnchorPoint = new TextPointObject(buffer, TextPointObject.Kind.Free);
            ActivePoint = new TextPointObject(buffer, TextPointObject.Kind.Free);
        }

        public TextPointObject AnchorPoint { get; private set; }

        public TextPointObject ActivePoint { get; private set; }

        public string Text
        {
            get { return AnchorPoint.GetText(ActivePoint); }
        }

        public void MoveToDisplayColumn(int line, int column, bool extend)
        {
            ActivePoint.Offset = buffer.OffsetOfDisplayColumn(line, column);
            if (!extend)
            {
                AnchorPoint.Offset = ActivePoint.Offset;
            }
            buffer.OnChanged();
        }

        public void MoveTo(int line, int column, bool extend)
        {
            MoveToDisplayColumn(line, column, extend);
        }
    }
}
