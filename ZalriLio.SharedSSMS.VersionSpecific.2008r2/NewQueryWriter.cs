/*
 * Makes the text buffer of an SSMS query editor window usable as a TextWriter that accepts only
 * Write(string), which appends each string at the end of the buffer. The public-facing constructor
 * opens a new query window from the SQL template, wrapping the external files project in a name
 * generator. It can also dock a caller's control inside the editor, then passes the code window to
 * the buffer constructor. That constructor turns off undo recording and can clear the buffer;
 * Dispose turns undo back on, and Dirty reads or changes the buffer's modified flag.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using ZalriLio.Shared.Utils;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
	/// <summary>
	/// This is a TextWriter for a new query window.  Intended use is that a new query writer
	/// is constructed, text is written, and then the object is immediately disposed of.  The disposal
	/// will undo the query editing suspension.
	/// </summary>
	public sealed class NewQueryWriter : TextWriter
	{
		/// <summary>
		/// Taken from the code window once in the constructor; Write, Dirty and Dispose all work on
		/// this buffer.
		/// </summary>
		private readonly IVsTextLines m_TextBuffer;

		private static string GetTemplatePath(DTE2 application)
		{
			object oInstallDir;
			// The template path is built from the shell's install directory property, cast to
			// string.
			IVsShell shell = (IVsShell)ServiceProvider.GetService(application, typeof(IVsShell), typeof(IVsShell));
			shell.GetProperty((int)__VSSPROPID.VSSPROPID_InstallDirectory, out oInstallDir);
			String templatePath = (string)oInstallDir + "\\SqlWorkbenchProjectItems\\SQL\\SQLFile.sql";
			return templatePath;
		}

		/// <summary>
		/// Chains with deleteContents false, so the template's text stays and later writes go after
		/// it.
		/// </summary>
		internal NewQueryWriter(DTE2 application, UIConnectionInfo connection, string scriptName, Control control, NameGenerationStrategy strategy) : this(CreateNewQueryWindow(application, connection, scriptName, control, strategy), false)
		{
		
		}

		static IVsCodeWindow CreateNewQueryWindow(DTE2 application, UIConnectionInfo connection, string scriptName, Control control, NameGenerationStrategy nameGenerationStrategy)
		{
			IVsExternalFilesManager externalFilesManager = (IVsExternalFilesManager)ServiceProvider.GetService(application, typeof(IVsExternalFilesManager), typeof(IVsExternalFilesManager));
			IVsProject externalFiles;
			externalFilesManager.GetExternalFilesProject(out externalFiles);
			object oQueryEditor;
			// The wrapper is disposed as soon as the query exists, so it is only in use while
			// CreateNewQueryFromTemplate runs.
			using (ProjectWithZalriLioNameGenerator projectWithZalriLioNameGenerator = new ProjectWithZalriLioNameGenerator(externalFiles, nameGenerationStrategy))
			{
				ScriptFactory scriptFactory = ScriptFactory.Instance;
				scriptFactory.CreateNewQueryFromTemplate(GetTemplatePath(application), projectWithZalriLioNameGenerator, connection, null, scriptName, connection, out oQueryEditor);
				Aver.NotNull(oQueryEditor, "SSMS should have created a new query window");
			}
			// The same editor object is used both as a WinForms Control here and as an
			// IVsCodeWindow on return.
			var editorControl = (Control) oQueryEditor;
			// Reports the editor's child controls before the caller's control is added, so the
			// report lists only what the new window already had.
			ReportChildControls(editorControl);
			if (control != null)
			{
				control.Dock = DockStyle.Top;
				editorControl.Controls.Add(control);
				// Moves the added control to index 1, placing it just after the editor's first
				// child in the collection.
				editorControl.Controls.SetChildIndex(control,1);
			}

			return (IVsCodeWindow) oQueryEditor;
		}

		internal NewQueryWriter(IVsCodeWindow codeWindow, bool deleteContents)
		{
			codeWindow.GetBuffer(out m_TextBuffer);
			IOleUndoManager undomanager;
			m_TextBuffer.GetUndoManager(out undomanager);
			// Enable(0) stops undo recording, so the text written through this writer cannot be
			// undone. Undo stays off until Dispose calls Enable(1).
			undomanager.Enable(0);
			if (deleteContents)
			{
				m_TextBuffer.LockBuffer();
				try
				{
					int lines;
					m_TextBuffer.GetLineCount(out lines);
					lines--;
					int line;
					m_TextBuffer.GetLengthOfLine(lines, out line);
					TextSpan[] changes = new TextSpan[1];
					m_TextBuffer.ReplaceLines(0, 0, lines, line, Marshal.StringToBSTR(""), 0, changes);
				}
				finally
				{
					// Unlocking in finally releases the lock even if measuring or replacing
					// throws.
					m_TextBuffer.UnlockBuffer();
				}
			}
		}

		private static void ReportChildControls(Control parent)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Control child in parent.Controls)
			{
				Type childType = child.GetType();
				// Each entry reads "[index] type, assembly; ", and all entries are sent as a
				// single usage report.
				sb.AppendFormat("[{0}] {1}, {2}; ", parent.Controls.GetChildIndex(child), childType, childType.Assembly);
			}
			//remove the final "; "
			sb.Length -= 2;
			SmartAssembly.ReportUsage.UsageCounter.ReportUsage(sb.ToString());
		}

		public override Encoding Encoding
		{
			// Text goes into the buffer as .NET strings, and no bytes are encoded here.
			get { return Encoding.Unicode; }
		}

		/// <summary>
		/// BSF_MODIFIED of the buffer state flags is the dirty flag; the setter changes only that bit
		/// and keeps the others.
		/// </summary>
		public bool Dirty
		{
			get
			{
				uint i;
				m_TextBuffer.GetStateFlags(out i);
				// Masks out every flag but BSF_MODIFIED, so the other state bits do not affect the
				// result.
				return ((i & (uint)BUFFERSTATEFLAGS.BSF_MODIFIED) != 0);
			}
			set
			{
				uint flags;
				m_TextBuffer.GetStateFlags(out flags);

				if (value)
				{
					flags |= (uint)BUFFERSTATEFLAGS.BSF_MODIFIED;
				}
				else
				{
					flags &= ~(uint)BUFFERSTATEFLAGS.BSF_MODIFIED;
				}
				// Writes back the flags that were just read, with only the modified bit changed.
				m_TextBuffer.SetStateFlags(flags);
			}
		}

		public override void Write(string value)
		{
			m_TextBuffer.LockBuffer();
			try
			{
				int lastLine;
				// The insertion point is the end of the last line, which is the end of the buffer.
				// For 2 lines where the second is 5 characters long, the edit point is (1,5).
				m_TextBuffer.GetLineCount(out lastLine);
				int length;
				m_TextBuffer.GetLengthOfLine(lastLine - 1, out length);

				object oPoint;
				m_TextBuffer.CreateEditPoint(lastLine - 1, length, out oPoint);
				// The buffer's edit point is used as an EnvDTE EditPoint, and the string goes in
				// at that position.
				EditPoint point = (EditPoint)oPoint;
				point.Insert(value);

			}
			finally
			{
				// Released in finally so a failed insert does not leave the buffer locked.
				m_TextBuffer.UnlockBuffer();
			}
		}

		public override void Close()
		{
			// Close throws, so callers have to use Dispose, which is the only place undo is turned
			// back on.
			throw new NotSupportedException("Please use Dispose instead");
		}

		public override void Flush()
		{
			// There is nothing to flush: Write(string) puts its text straight into the buffer.
			throw new NotSupportedException();
		}

		public override void Write(bool value)
		{
			// This overload and every Write or WriteLine overload after it throw, including
			// WriteLine(string), so line breaks have to be put inside the string given to
			// Write(string).
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(char value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(char[] buffer)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(char[] buffer, int index, int count)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(decimal value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(double value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(float value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(int value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(long value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(object value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(string format, object arg0)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(string format, object arg0, object arg1)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(string format, object arg0, object arg1, object arg2)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(string format, params object[] arg)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(uint value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void Write(ulong value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine()
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(bool value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(char value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(char[] buffer)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(char[] buffer, int index, int count)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(decimal value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(double value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(float value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(int value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(long value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(object value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(string value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(string format, object arg0)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(string format, object arg0, object arg1)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(string format, object arg0, object arg1, object arg2)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(string format, params object[] arg)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(uint value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		public override void WriteLine(ulong value)
		{
			throw new NotSupportedException("Please use Write(string value) instead");
		}

		protected override void Dispose(bool disposing)
		{
			// Undo is turned back on only when disposing is true, so a call with false leaves the
			// buffer as it is.
			if (disposing)
			{
				IOleUndoManager undomanager;
				m_TextBuffer.GetUndoManager(out undomanager);
				undomanager.Enable(1);
			}
			base.Dispose(disposing);
		}
	}
}
