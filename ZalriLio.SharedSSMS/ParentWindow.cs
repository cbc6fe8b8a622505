using System;
using System.Windows.Forms;
using EnvDTE;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS
{
	/// <summary>
	///   Class for passing SSMS dialog boxes the correct parent so that they are owned by SSMS.
	///   
	///   See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/programmersguide/windowing/windowing.asp "Windows 
	///   that span a process".
	/// </summary>
	public class ParentWindow : NativeWindow
	{
		///<summary>
		///  Assigns the handle of the SSMS main window to this window.
		///</summary>
		///<param name="dte"> DTE object of the SSMS instance.</param>
		public ParentWindow(DTE dte)
		{
			//Get the SSMS MainWindow as a IWin32Window, which .NET uses to parent form windows

		    var hwnd = dte.MainWindow.HWnd;
		    // Wraps the existing main window handle; the window is not created here, so this
		    // object does not own its lifetime.
		    AssignHandle(hwnd);
		}
	}
}
