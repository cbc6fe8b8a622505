// Stand-in for SSMS's own assembly SqlWorkbench.Interfaces: ServiceCache, through which SSMS hands its
// services to add-ins. The host stand-in sets ServiceProvider when it starts; SSMS 2011's DTE is set by SSMS
// (the stand-in's Ssms) when it starts in the host.
using System;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
    /// <summary>The host's services, as the add-ins look them up.</summary>
    public static class ServiceCache
    {
        /// <summary>Answers GetService for the host's services (e.g. IObjectExplorerService).</summary>
        public static IServiceProvider ServiceProvider { get; set; }
#if SSMS2005

        /// <summary>SSMS 2005's Object Explorer service.</summary>
        public static ObjectExplorer.IObjectExplorerService GetObjectExplorer()
        {
            return (ObjectExplorer.IObjectExplorerService)ServiceProvider.GetService(typeof(ObjectExplorer.IObjectExplorerService));
        }
#elif SSMS2011

        /// <summary>SSMS's DTE, whose QueryService hands out SSMS 2011's services.</summary>
        public static EnvDTE80.DTE2 ExtensibilityModel { get; set; }
#endif
    }
}
