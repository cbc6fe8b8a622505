// Stand-in for SSMS's own assembly SqlWorkbench.Interfaces: a document window of SSMS that is connected to a
// server (the query editor), as the SSMS library reads its connection.
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
    /// <summary>An SSMS window with a connection.</summary>
    public interface ISqlToolsWindowWithConnectionState
    {
        /// <summary>The window's connection; null when it is not connected.</summary>
        UIConnectionInfo Connection { get; }
    }
}
