// Stand-in for SSMS's Object Explorer tool window and service (SqlWorkbench.Interfaces): a WinForms tree with
// one hierarchy per connected server, reached as SSMS's is by the property "Tree", whose "Hierarchies" map a
// server to its hierarchy; its nodes (ExplorerHierarchyNode) hold their navigable item in the field
// "containedItem" and read the items below them with EnumerateChildren. Like the WinForms TreeView of .NET,
// the tree keeps its AfterSelect handlers in the field "onAfterSelect" (Mono's TreeView has no such field), so
// handlers put there are called first; the public AfterSelect event is Mono's own. A right click selects the
// node and shows its context menu. The context service hears of each change as a NavigationContext. SSMS 2005
// hands its selection out as NotificationContexts, raises SelectionChanged on the service itself and keeps the
// hierarchies in the service's field "hierarchies"; its menus are WinForms MenuItems.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    /// <summary>Object Explorer: its tree and its selection.</summary>
    internal sealed class ObjectExplorerService : IObjectExplorerService
#if SSMS2005
        , IObjectExplorerEventProvider
#endif
    {
        private readonly ExplorerTree tree;
#if SSMS2005
        /// <summary>SSMS 2005 keeps the servers' hierarchies on the service (the tree's Hierarchies).</summary>
        private readonly System.Collections.IDictionary hierarchies;

        public event NodesChangedEventHandler SelectionChanged;
#endif

        internal ObjectExplorerService(ContextService contextService)
        {
            tree = new ExplorerTree(contextService) { Dock = DockStyle.Fill };
#if SSMS2005
            hierarchies = tree.Hierarchies;
            tree.AfterSelect += delegate
            {
                if (SelectionChanged != null)
                {
                    int count;
                    INodeInformation[] nodes;
                    GetSelectedNodes(out count, out nodes);
                    SelectionChanged(this, new NodesChangedEventArgs(nodes));
                }
            };
#endif
        }

        /// <summary>The tree view.</summary>
        internal TreeView Tree
        {
            get { return tree; }
        }

        public void GetSelectedNodes(out int count, out INodeInformation[] nodes)
        {
            ExplorerHierarchyNode selected = tree.SelectedNode as ExplorerHierarchyNode;
#if SSMS2005
            nodes = selected == null ? new INodeInformation[0] : new INodeInformation[] { new NotificationContext(selected.Item.Context) };
#else
            nodes = selected == null ? new INodeInformation[0] : new INodeInformation[] { new NavigationContext(selected.Item.Context) };
#endif
            count = nodes.Length;
        }

        /// <summary>Shows a connected server with its databases; its objects are read from it as its nodes open.</summary>
        internal void AddServer(SqlConnectionInfoWithConnection connection, string version, IEnumerable<string> databases)
        {
            tree.Add(new ServerItems(connection, version, databases));
        }

#if SSMS2005
        /// <summary>The context menu of the selected node, as a right click shows it.</summary>
        internal ContextMenu Menu()
        {
            return tree.Menu(tree.SelectedNode as ExplorerHierarchyNode);
        }
#else
        /// <summary>The context menu of the selected node, shown at the node.</summary>
        internal ContextMenuStrip ShowMenu()
        {
            return tree.ShowMenu(tree.SelectedNode as ExplorerHierarchyNode);
        }
#endif
    }

    /// <summary>The Object Explorer tree view.</summary>
    internal sealed class ExplorerTree : TreeView
    {
        private readonly ContextService contextService;
        private TreeViewEventHandler onAfterSelect;

        internal ExplorerTree(ContextService contextService)
        {
            this.contextService = contextService;
            Hierarchies = new Dictionary<string, IExplorerHierarchy>();
            HideSelection = false;
        }

        /// <summary>The servers' hierarchies by server and login.</summary>
        internal Dictionary<string, IExplorerHierarchy> Hierarchies { get; private set; }

        internal void Add(ServerItems server)
        {
            ExplorerHierarchy hierarchy = new ExplorerHierarchy(new ExplorerHierarchyNode(server.Root));
            Hierarchies[server.Connection.ServerName + "|" + server.Connection.UserName] = hierarchy;
            Nodes.Add(hierarchy.Root);
            contextService.Changed(new NavigationContext(server.Root.Context));
        }

#if SSMS2005
        internal ContextMenu Menu(ExplorerHierarchyNode node)
        {
            HierarchyObject menu = (HierarchyObject)node.Item.Context.GetService(typeof(IMenuHandler));
            return new ContextMenu(menu.MenuItems());
        }
#else
        internal ContextMenuStrip ShowMenu(ExplorerHierarchyNode node)
        {
            HierarchyObject menu = (HierarchyObject)node.Item.Context.GetService(typeof(IMenuHandler));
            ContextMenuStrip strip = new ContextMenuStrip();
            strip.Items.AddRange(menu.MenuItems());
            strip.Show(this, new Point(node.Bounds.Left, node.Bounds.Bottom));
            return strip;
        }
#endif

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if (onAfterSelect != null)
            {
                onAfterSelect(this, e);
            }
            base.OnAfterSelect(e);
            ExplorerHierarchyNode node = e.Node as ExplorerHierarchyNode;
            if (node != null)
            {
                contextService.Changed(new NavigationContext(node.Item.Context));
            }
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            ExplorerHierarchyNode node = e.Node as ExplorerHierarchyNode;
            if (node != null)
            {
                node.EnumerateChildren(false);
            }
            base.OnBeforeExpand(e);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            if (e.Button == MouseButtons.Right && e.Node is ExplorerHierarchyNode)
            {
                SelectedNode = e.Node;
#if SSMS2005
                Menu((ExplorerHierarchyNode)e.Node).Show(this, e.Location);
#else
                ShowMenu((ExplorerHierarchyNode)e.Node);
#endif
            }
        }
    }

    /// <summary>One server's hierarchy.</summary>
    internal sealed class ExplorerHierarchy : IExplorerHierarchy
    {
        internal ExplorerHierarchy(HierarchyTreeNode root)
        {
            Root = root;
        }

        public HierarchyTreeNode Root { get; private set; }
    }

    /// <summary>A tree node showing a navigable item; until its items are read it holds one empty node, so it can be expanded.</summary>
    internal sealed class ExplorerHierarchyNode : HierarchyTreeNode
    {
        private readonly NavigableItem containedItem;
        private bool enumerated;

        internal ExplorerHierarchyNode(NavigableItem item)
            : base(item.Context.NodeName)
        {
            containedItem = item;
            item.Node = this;
            Forget();
        }

        internal NavigableItem Item
        {
            get { return containedItem; }
        }

        /// <summary>Reads the items below (from the server where needed) and shows them; once only until refreshed.</summary>
        public void EnumerateChildren(bool background)
        {
            if (enumerated)
            {
                return;
            }
            enumerated = true;
            Nodes.Clear();
            Nodes.AddRange(containedItem.Children().Select(c => (TreeNode)new ExplorerHierarchyNode(c)).ToArray());
        }

        /// <summary>Drops the shown items; they are read again when the node next opens.</summary>
        internal void Forget()
        {
            enumerated = false;
            Nodes.Clear();
            if (containedItem.Expandable)
            {
                Nodes.Add(new TreeNode());
            }
            Collapse();
        }
    }
}
