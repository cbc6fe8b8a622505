// Stand-in for SSMS's own assembly SqlWorkbench.Interfaces: ServiceCache, through which SSMS hands its
// services to add-ins. The host stand-in sets ServiceProvider when it starts.
using System;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
    /// <summary>The host's services, as the add-ins look them up.</summary>
    public static class ServiceCache
    {
        /// <summary>Answers GetService for the host's services (e.g. IObjectExplorerService).</summary>
        public static IServiceProvider ServiceProvider { get; set; }
    }
}
