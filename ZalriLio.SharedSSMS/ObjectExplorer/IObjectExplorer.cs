using System;
using System.Collections.Generic;
using EnvDTE80;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.Shared.Utils.SmartAssembly;

namespace ZalriLio.SharedSSMS.ObjectExplorer
{
    /// <summary>
    /// Utility class for talking to SSMS Object Explorer Pane.
    /// </summary>
    public interface IObjectExplorer
    {
        /// <summary>
        /// Subscribe before reading events. The overload with a DTE2 argument takes the host
        /// explicitly.
        /// </summary>
        void HookUpEvents();
        void HookUpEvents(DTE2 application);

        /// <summary>
        /// Call when unloading so that the handlers stop referencing this add-in.
        /// </summary>
        void UnHookEvents();
        void Select(IName name, IConnectionProperties connProp);
        
        /// <summary>
        /// Returns all the server nodes (i.e. servers in the object explorer).
        /// </summary>
        IEnumerable<IObjectExplorerNodeWithAssociatedConnection> ServerNodes { [DoNotCaptureVariables]get; }

        /// <summary>
        /// Returns an IEnumerable that enumerates the databases below a particular server.
        /// </summary>
        /// <returns></returns>
        [DoNotCaptureVariables]
        IEnumerable<IObjectExplorerDatabaseNode> GetDatabasesFromServerNode(IObjectExplorerNodeWithAssociatedConnection serverNode);

        /// <summary>
        /// Raised when the selected node changes.
        /// </summary>
        event EventHandler<ObjectExplorerSelectionChangedEvent> OnSelectionChanged;

        /// <summary>
        /// Raised when servers connect or disconnect.
        /// </summary>
        event EventHandler<ObjectExplorerConnectionsChangedEvent> OnConnectionsChanged;

        /// <summary>
        /// Gets the current value of ObjectExplorer.SelectedItem
        /// </summary>
        IObjectExplorerNode ObjectExplorerSelection { get; }
	    /// <summary>
	    /// Refreshes the database nodes, as the name says, only on the 2008 R2 host.
	    /// </summary>
	    void RefreshDatabasesOnlyIn2008R2();
    }

    public interface IObjectExplorerColumnNode : IObjectExplorerNodeWithAssociatedObject
    {
        string Column { get; }
    }

    public interface IObjectExplorerFolderNode : IObjectExplorerNodeWithAssociatedConnection
    {
        FolderType FolderType { get; }
    }

    public interface IObjectExplorerMenuManager
    {
        /// <summary>
        /// Adds the explorer menu items to the given handler, unless they are already present.
        /// </summary>
        void AddToMenuIfNeeded(object menuHandler);
	    IList<ZalriLio.SharedSSMS.Menu.ExplorerMenuItemBase> ExplorerMenuItems { get; }
    }

    /// <summary>
    /// This gives access to the name ('Name'), 'Path' and
    /// 'Type' of a node.
    /// </summary>
    public interface IObjectExplorerNode
    {
        string Name { get; set; }
        string Path { get; set; }
        string Type { get; set; }
    }

    /// <summary>
    /// The assumptions that can be made about an object explorer node
    /// vary massively depending on where in the heirarchy the node sits.
    /// This allows consistent naming of the various nodes irrespective
    /// of the version of SSMS/VS it's working with. 
    /// </summary>
    public interface IObjectExplorerNodeWithAssociatedConnection : IObjectExplorerNode
    {
        IConnectionProperties ConnectionProperties { get; }

        /// <summary>
        /// Every node will belong to some folder type - unless it is itself a folder,
        /// in which case its parent belongs to that folder type.
        /// </summary>
        FolderType ParentFolderType { get; }

        bool IsSystemNode { get; }
    }

    public interface IObjectExplorerNodeWithAssociatedObject : IObjectExplorerNodeWithAssociatedConnection
    {
        IDatabaseObject DatabaseObject { get; }
    }

    public interface IObjectExplorerParameterNode : IObjectExplorerNodeWithAssociatedObject
    {
        string Parameter { get; }
    }
}
