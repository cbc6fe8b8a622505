/*
 * Fetches a COM service from the DTE2 host through the OLE IServiceProvider, using the GUIDs of
 * the given service and interface types, and returns null when no pointer comes back.
 */
using System;
using System.Runtime.InteropServices;
using EnvDTE80;

namespace ZalriLio.SharedSSMS.Util
{
	public class ServiceProvider
	{
		public static object GetService(DTE2 application, Type serviceType, Type interfaceType)
		{
			Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)application;
		    IntPtr pService;
			Guid serviceGuid = serviceType.GUID;
			Guid interfaceGuid = interfaceType.GUID;
			serviceProvider.QueryService(ref serviceGuid, ref interfaceGuid, out pService);
			if (pService != IntPtr.Zero) {
				try {
					return Marshal.GetObjectForIUnknown(pService);
				} finally {
					// Done in finally, so the raw pointer's reference is dropped even if wrapping
					// it throws.
					Marshal.Release(pService);
				}
			}
			return null;
		}
	}
}
