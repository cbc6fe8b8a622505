// Stand-in for SSMS's own assembly SqlWorkbench.Interfaces: the navigable items behind the Object Explorer
// tree (INavigableItem, ItemScope), the tree's hierarchies (IExplorerHierarchy, HierarchyTreeNode) and the
// context change events (IContextService, IObjectExplorerContext, NodesChangedEventArgs).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    /// <summary>How far GetChildren looks below an item.</summary>
    public enum ItemScope
    {
#if SSMS2008R2
        /// <summary>The item's children only.</summary>
        OneLevel
#elif SSMS2011
        /// <summary>The item's children only.</summary>
        Immediates
#endif
    }

    /// <summary>An item of Object Explorer: a server, a folder, a database or an object.</summary>
    public interface INavigableItem
    {
        /// <summary>The node the item stands for.</summary>
        INodeInformation Context { get; }

        /// <summary>The invariant names from the server down to this item, joined with "/".</summary>
        string InvariantPath { get; }

#if SSMS2008R2 || SSMS2011
        /// <summary>The items below this one, read from the server on first need.</summary>
        IList<INavigableItem> GetChildren(ItemScope scope);
#endif
#if SSMS2008R2
        /// <summary>Whether the item can have items below it.</summary>
        bool IsExpandable(ItemScope scope);
#elif SSMS2005
        /// <summary>The items below this one, read from the server on first need.</summary>
        IList<INavigableItem> GetChildren();

        /// <summary>Whether the item can have items below it.</summary>
        bool IsExpandable { get; }
#endif

        /// <summary>Forgets the items below this one, so they are read again.</summary>
        void Refresh();
    }

    /// <summary>One server's part of the Object Explorer tree.</summary>
    public interface IExplorerHierarchy
    {
        /// <summary>The server's tree node.</summary>
        HierarchyTreeNode Root { get; }
    }

    /// <summary>A node of the Object Explorer tree view.</summary>
    public class HierarchyTreeNode : TreeNode
    {
        public HierarchyTreeNode(string text)
            : base(text)
        {
        }
    }

    /// <summary>The nodes whose context changed.</summary>
    public class NodesChangedEventArgs : EventArgs
    {
        public NodesChangedEventArgs(IList<INodeInformation> changedNodes)
        {
            ChangedNodes = changedNodes;
        }

        /// <summary>The changed nodes; one null entry when a server went away.</summary>
        public IList<INodeInformation> ChangedNodes { get; private set; }
    }

    public delegate void NodesChangedEventHandler(object sender, NodesChangedEventArgs args);

    /// <summary>Object Explorer's current context.</summary>
    public interface IObjectExplorerContext
    {
        /// <summary>Raised when a server connects or disconnects and when the selection moves.</summary>
        event NodesChangedEventHandler CurrentContextChanged;
    }
#if SSMS2005

    /// <summary>Object Explorer's events (SSMS 2005): the service itself raises them.</summary>
    public interface IObjectExplorerEventProvider
    {
        /// <summary>Raised when the selection moves; the changed nodes are the selected ones.</summary>
        event NodesChangedEventHandler SelectionChanged;
    }
#endif
}

namespace Microsoft.SqlServer.Management
{
    /// <summary>SSMS's context service: the contexts of its tool windows. As a service it has a GUID of its own (the
    /// stand-in's), by which the DTE's QueryService finds it.</summary>
    [System.Runtime.InteropServices.Guid("76ba0353-ba42-4bf7-9bfa-a35197826b46")]
    public interface IContextService
    {
        IObjectExplorerContext ObjectExplorerContext { get; }
    }
}
