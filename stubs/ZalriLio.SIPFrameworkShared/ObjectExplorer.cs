// Stand-in for ZalriLio.SIPFrameworkShared's Object Explorer types: the node descriptors the host
// reports to a plug-in and the base classes of the plug-in's Object Explorer menu items.
using System.Linq;

namespace ZalriLio.SIPFrameworkShared
{
    public class ObjectExplorerNodeDescriptorBase
    {
    }

    /// <summary>
    /// The connection of a node's server.
    /// </summary>
    public class ObjectExplorerConnection
    {
        public string ServerName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IntegratedSecurity { get; set; }
    }

    public class ObjectExplorerNodeDescriptorWithConnection : ObjectExplorerNodeDescriptorBase
    {
        public ObjectExplorerConnection Connection { get; set; }
    }

    public class ObjectExplorerDatabaseNodeDescriptor : ObjectExplorerNodeDescriptorWithConnection
    {
        public string DatabaseName { get; set; }
    }

    /// <summary>
    /// An item of the Object Explorer context menu, shown for the nodes it applies to.
    /// </summary>
    public abstract class SimpleOeMenuItemBase
    {
        public abstract string ItemText { get; }
        public abstract bool AppliesTo(ObjectExplorerNodeDescriptorBase node);
    }

    /// <summary>
    /// An item that does something when chosen.
    /// </summary>
    public abstract class ActionSimpleOeMenuItemBase : SimpleOeMenuItemBase
    {
        public abstract void OnAction(ObjectExplorerNodeDescriptorBase node);
    }

    /// <summary>
    /// An item that opens a submenu of other items.
    /// </summary>
    public abstract class SubmenuSimpleOeMenuItemBase : SimpleOeMenuItemBase
    {
        private readonly SimpleOeMenuItemBase[] children;

        protected SubmenuSimpleOeMenuItemBase(SimpleOeMenuItemBase[] children)
        {
            this.children = children;
        }

        /// <summary>
        /// The children that apply to the node, in their order.
        /// </summary>
        public SimpleOeMenuItemBase[] GetApplicableChildren(ObjectExplorerNodeDescriptorBase node)
        {
            return children.Where(child => child.AppliesTo(node)).ToArray();
        }
    }
}
