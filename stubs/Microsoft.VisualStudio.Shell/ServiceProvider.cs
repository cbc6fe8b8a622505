// Stand-in for Microsoft.VisualStudio.Shell.ServiceProvider of the Visual Studio 2010 SDK: a
// System.IServiceProvider over the host's OLE service provider.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell
{
    public class ServiceProvider : IServiceProvider
    {
        private static readonly Guid IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private readonly OLE.Interop.IServiceProvider provider;

        public ServiceProvider(OLE.Interop.IServiceProvider provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// The service registered under the type's GUID, or null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            Guid service = serviceType.GUID;
            Guid unknown = IUnknown;
            IntPtr pointer;
            if (provider == null || provider.QueryService(ref service, ref unknown, out pointer) != 0 || pointer == IntPtr.Zero)
                return null;
            try
            {
                return Marshal.GetObjectForIUnknown(pointer);
            }
            finally
            {
                Marshal.Release(pointer);
            }
        }
    }
}
