// Stand-in for SSMS's Object Explorer nodes (SqlWorkbench.Interfaces): the navigable items of a server's
// tree (NavigableItem, StaticNavigableItem for folders, DatabaseNavigableItem) and their node contexts
// (NodeContext, and the NavigationContext the selection hands out - SSMS 2005's NotificationContext - which
// wraps a NodeContext in its field "source"), with the URNs, invariant names and properties ("UniqueName",
// "IsSystemObject", "FunctionType") SSMS gives them. Items below a node are read on first need.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Sdk.Sfc;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    /// <summary>What a node stands for, with its properties by name.</summary>
    internal sealed class NodeContext : INodeInformation
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private HierarchyObject menu;

        internal NodeContext(NavigableItem item, string nodeName, string invariantName, string urn, string viewIdentity)
        {
            Navigable = item;
            NodeName = nodeName;
            InvariantName = invariantName;
            Context = urn;
            ViewIdentity = viewIdentity;
        }

        internal NavigableItem Navigable { get; private set; }

        /// <summary>The text the tree shows.</summary>
        public string NodeName { get; private set; }

        public INodeInformation Parent
        {
            get { return Navigable.Parent == null ? null : Navigable.Parent.Context; }
        }

        public SqlOlapConnectionInfoBase Connection
        {
            get { return Navigable.Server.Connection; }
        }

        public string Context { get; private set; }

        /// <summary>The name in the URN's last step; a folder's is its invariant name.</summary>
        public string Name
        {
            get { return ViewIdentity == "Folder" ? InvariantName : new Urn(Context).GetAttribute("Name"); }
        }

        public string InvariantName { get; private set; }

        public string ViewIdentity { get; private set; }

        public object this[string name]
        {
            get
            {
                object value;
                properties.TryGetValue(name, out value);
                return value;
            }
            internal set { properties[name] = value; }
        }

        /// <summary>The node's menu handler (IMenuHandler: its HierarchyObject); nothing else.</summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuHandler))
            {
                return menu ?? (menu = new HierarchyObject(this));
            }
            return null;
        }

        public override string ToString()
        {
            return Context;
        }
    }

    /// <summary>A node as the selection and the context service hand it out: it wraps the node's context.</summary>
    internal sealed class NavigationContext : WrappedContext
    {
        internal NavigationContext(INodeInformation source)
            : base(source)
        {
        }
    }
#if SSMS2005

    /// <summary>A node as SSMS 2005's selection hands it out: it wraps the node's context.</summary>
    internal sealed class NotificationContext : WrappedContext
    {
        internal NotificationContext(INodeInformation source)
            : base(source)
        {
        }
    }
#endif

    /// <summary>A context wrapping the node's context in its field "source".</summary>
    internal abstract class WrappedContext : INodeInformation
    {
        private readonly INodeInformation source;

        protected WrappedContext(INodeInformation source)
        {
            this.source = source;
        }

        public INodeInformation Parent { get { return source.Parent; } }

        public SqlOlapConnectionInfoBase Connection { get { return source.Connection; } }

        public string Context { get { return source.Context; } }

        public string Name { get { return source.Name; } }

        public string InvariantName { get { return source.InvariantName; } }

        public string ViewIdentity { get { return source.ViewIdentity; } }

        public object this[string name] { get { return source[name]; } }

        public object GetService(Type serviceType)
        {
            return source.GetService(serviceType);
        }
    }

    /// <summary>An object or a server; folders and databases are the subclasses.</summary>
    internal class NavigableItem : INavigableItem
    {
        private readonly Func<NavigableItem, IEnumerable<NavigableItem>> readChildren;
        private List<NavigableItem> children;

        /// <summary>An item; readChildren is null for an item with nothing below it.</summary>
        internal NavigableItem(ServerItems server, NavigableItem parent, string text, string invariantName, string urn,
            string viewIdentity, Func<NavigableItem, IEnumerable<NavigableItem>> readChildren)
        {
            Server = server;
            Parent = parent;
            this.readChildren = readChildren;
            Context = new NodeContext(this, text, invariantName, urn ?? parent.Context.Context, viewIdentity);
        }

        internal ServerItems Server { get; private set; }

        internal NavigableItem Parent { get; private set; }

        /// <summary>The tree node showing the item, once shown.</summary>
        internal ExplorerHierarchyNode Node { get; set; }

        internal NodeContext Context { get; private set; }

        INodeInformation INavigableItem.Context
        {
            get { return Context; }
        }

        public string InvariantPath
        {
            get { return Parent == null ? Context.InvariantName : Parent.InvariantPath + "/" + Context.InvariantName; }
        }

        internal bool Expandable
        {
            get { return readChildren != null; }
        }

        internal IList<NavigableItem> Children()
        {
            if (children == null)
            {
                children = readChildren == null ? new List<NavigableItem>() : readChildren(this).ToList();
            }
            return children;
        }

#if SSMS2008R2 || SSMS2011
        public IList<INavigableItem> GetChildren(ItemScope scope)
        {
            return Children().Cast<INavigableItem>().ToList();
        }
#endif
#if SSMS2008R2
        public bool IsExpandable(ItemScope scope)
        {
            return Expandable;
        }
#elif SSMS2005
        public IList<INavigableItem> GetChildren()
        {
            return Children().Cast<INavigableItem>().ToList();
        }

        public bool IsExpandable
        {
            get { return Expandable; }
        }
#endif

        public void Refresh()
        {
            children = null;
            if (Node != null)
            {
                Node.Forget();
            }
        }
    }

    /// <summary>A folder: it shares its parent's URN and has a unique name telling its kind.</summary>
    internal sealed class StaticNavigableItem : NavigableItem
    {
        internal StaticNavigableItem(NavigableItem parent, string text, string invariantName, string uniqueName,
            Func<NavigableItem, IEnumerable<NavigableItem>> readChildren)
            : base(parent.Server, parent, text, invariantName, null, "Folder", readChildren)
        {
            Context["UniqueName"] = uniqueName;
        }
    }

    /// <summary>A database.</summary>
    internal sealed class DatabaseNavigableItem : NavigableItem
    {
        internal DatabaseNavigableItem(NavigableItem parent, string name, Func<NavigableItem, IEnumerable<NavigableItem>> readChildren)
            : base(parent.Server, parent, name, name, parent.Context.Context + "/Database[@Name=" + ServerItems.Quote(name) + "]", "Database", readChildren)
        {
        }
    }
}
