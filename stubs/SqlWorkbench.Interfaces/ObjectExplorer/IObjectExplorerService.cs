// Stand-in for SSMS's own assembly SqlWorkbench.Interfaces: the Object Explorer service and the node
// interfaces its selection and tree are read through (011 DTEHelper, 001 DTEHelper, the SSMS library's
// version-specific sets).
using System;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    /// <summary>SSMS's Object Explorer. As a service it has a GUID of its own (the stand-in's), by which the DTE's
    /// QueryService finds it.</summary>
    [System.Runtime.InteropServices.Guid("c9078d82-e745-4d2f-9980-70bade5761b6")]
    public interface IObjectExplorerService
    {
        /// <summary>The nodes selected in Object Explorer, and their number.</summary>
        void GetSelectedNodes(out int count, out INodeInformation[] nodes);
    }

    /// <summary>
    /// A node of the Object Explorer tree: what it stands for (its context), its place and its properties
    /// by name; as a service provider it hands out the node's menu handler (IMenuHandler).
    /// </summary>
    public interface INodeInformation : INodeContext, IServiceProvider
    {
        /// <summary>The node above this one; null at the top.</summary>
        INodeInformation Parent { get; }

        /// <summary>The name of the object the node stands for (a database's name, a table's name).</summary>
        string Name { get; }

        /// <summary>The node's name in invariant paths, the same in every language (e.g. "Databases").</summary>
        string InvariantName { get; }

        /// <summary>The kind of view the node is shown with (e.g. "Server").</summary>
        string ViewIdentity { get; }

        /// <summary>A property of the node by name (e.g. "UniqueName", "IsSystemObject"); null when it has none.</summary>
        object this[string name] { get; }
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
