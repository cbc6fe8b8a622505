/*
 * Exposes a query window's IVsTextLines buffer as a line-by-line TextReader. The constructor locks
 * the buffer and caches its line count. ReadLine walks the lines from zero up to that count and
 * returns null at the end; ReadToEnd is built on ReadLine. Dispose releases the lock, and Close is
 * unsupported, so callers must dispose the reader.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.VisualStudio.TextManager.Interop;
using ZalriLio.Shared.Utils;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    /// <summary>
    /// Reads the lines of an existing query window's text buffer, keeping the buffer locked until disposed
    /// </summary>
    internal class ExistingQueryReader : TextReader
    {
        private readonly IVsTextLines m_VsTextLines;
        private readonly int m_NumberOfLines;
        /// <summary>
        /// Index of the next line to return, kept between 0 and m_NumberOfLines; equality means end
        /// of text.
        /// </summary>
        private int m_NextLine;

        internal ExistingQueryReader(IVsTextLines vsTextLines)
        {
            Aver.ArgumentNotNull(vsTextLines, "vsTextLines");

            m_VsTextLines = vsTextLines;
            // The count is read once while the buffer is locked, and the lock keeps it valid for
            // every later ReadLine.
            m_NumberOfLines = LockBufferAndGetLineCount();
            m_NextLine = 0;
        }

        private int LockBufferAndGetLineCount()
        {
            m_VsTextLines.LockBuffer();
            try
            {
                int num_lines;
                // A nonzero return code is treated as failure.
                if (m_VsTextLines.GetLineCount(out num_lines) != 0)
                    throw new SsmsIntegrationException("LineCount unavailable for the supplied query window");
                Aver.NotEquals(0, num_lines, "SSMS should always report at least one line");

                return num_lines;
            }
            catch
            {
                // The constructor is failing, so no instance will be disposed; the lock must be
                // released here instead.
                m_VsTextLines.UnlockBuffer();
                throw;
            }
        }

        public override string ReadLine()
        {
            if (m_NextLine > m_NumberOfLines)
                throw new InvalidStateException("How did m_NextLine become greater than m_NumberOfLines?");
            if (m_NextLine == m_NumberOfLines)
                return null;

            int lineNumber = m_NextLine++;
            int lengthOfLine;
            if (m_VsTextLines.GetLengthOfLine(lineNumber, out lengthOfLine) != 0)
                throw new SsmsIntegrationException("GetLengthOfLine failed for the supplied query window");
            string query;
            // Text runs from column 0 to the line's length, which yields the line without its
            // terminator.
            if (m_VsTextLines.GetLineText(lineNumber, 0, lineNumber, lengthOfLine, out query) != 0)
                throw new SsmsIntegrationException("GetLineText failed for the supplied query window");

            return query;
        }

        #region Unsupported TextReader members

        public override void Close()
        {
            throw new NotSupportedException("Please use Dispose instead");
        }

        public override int Peek()
        {
            throw new NotSupportedException();
        }

        public override int Read()
        {
            throw new NotSupportedException("Please use ReadLine instead");
        }

        public override int Read(char[] buffer, int index, int count)
        {
            throw new NotSupportedException("Please use ReadLine instead");
        }

        public override int ReadBlock(char[] buffer, int index, int count)
        {
            throw new NotSupportedException("Please use ReadLine instead");
        }

	    public override string ReadToEnd()
	    {
		    StringBuilder builder = new StringBuilder();
		    // Starts from the current position and adds a newline after every line, including the
		    // last.
		    for (string next_line = ReadLine(); next_line != null; next_line = ReadLine())
			    builder.AppendLine(next_line);
		    return builder.ToString();
	    }

	    #endregion

        protected override void Dispose(bool disposing)
        {
            // The lock is released only on explicit disposal, not from a finalizer.
            if (disposing)
                m_VsTextLines.UnlockBuffer();

            base.Dispose(disposing);
        }
    }
}
