// Stand-in for SSMS's own assembly SqlWorkbench.Interfaces: the Object Explorer service and the node
// interfaces its selection is read through (011 DTEHelper, 001 DTEHelper).
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    /// <summary>SSMS's Object Explorer.</summary>
    public interface IObjectExplorerService
    {
        /// <summary>The nodes selected in Object Explorer, and their number.</summary>
        void GetSelectedNodes(out int count, out INodeInformation[] nodes);
    }

    /// <summary>A node of the Object Explorer tree.</summary>
    public interface INodeInformation
    {
        /// <summary>The node above this one; null at the top.</summary>
        INodeInformation Parent { get; }
    }

    /// <summary>What a node stands for: the server connection it lives under and its URN.</summary>
    public interface INodeContext
    {
        /// <summary>The connection of the server the node belongs to.</summary>
        SqlOlapConnectionInfoBase Connection { get; }

        /// <summary>The node's URN, e.g. Server[@Name='x']/Database[@Name='y'].</summary>
        string Context { get; }
    }
}
