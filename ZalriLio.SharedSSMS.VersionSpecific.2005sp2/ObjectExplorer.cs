using System;
using ZalriLio.SharedSSMS.ObjectExplorer;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    /// <summary>
    /// Object Explorer before 2008 R2: the shared implementation over the service's "hierarchies", with node
    /// contexts parsed as SMO URNs.
    /// </summary>
    public sealed class ObjectExplorer : ObjectExplorerSharedExceptR2, IObjectExplorer
    {
        protected override Type UrnType
        {
            get { return ReflectionUtils.GetType("Microsoft.SqlServer.Management.Sdk.Sfc", "Microsoft.SqlServer.Management.Sdk.Sfc.Urn"); }
        }
    }
}
