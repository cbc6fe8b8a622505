/*
 * Bridges the Object Explorer tree and this add-in's own node, connection and event types, and
 * reaches the tree's non-public members through reflection. HookUpEvents must run first: it
 * resolves the explorer and context services and captures the tree view that nearly every other
 * member reads. Tree selections and context changes update the stored selection and raise
 * selection or connection events. The rest walks each server hierarchy (server root, then its
 * "Databases" child, then database items) to list server nodes and databases, refresh database
 * folders, or expand and select the tree path for a named object.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SqlServer.Management;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.ObjectExplorer;
using ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation;
using ZalriLio.SharedSSMS.Util;

#endregion

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    public sealed class ObjectExplorer : ObjectExplorerShared, IObjectExplorer
    {
        /// <summary>
        /// Compared with a context's runtime full type name in GetNodeContext to decide whether it
        /// can be turned into a node context directly or needs another conversion step first.
        /// </summary>
        private const string c_NavigationContextType =
            "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.NavigationContext";

        private const string c_SearchContextType = "Microsoft.SqlServer.Management.SqlStudio.Explorer.SearchContext";

        /// <summary>
        /// Context of the last tree selection that mapped to a navigable item; null until one
        /// happens, and ObjectExplorerSelection then returns an empty node.
        /// </summary>
        private INodeInformation m_SelectedNode;
        private ContextService m_ContextService;
        /// <summary>
        /// Set only in HookUpEvents, so the listing, refresh and Select members need that call to
        /// have happened first.
        /// </summary>
        private TreeView m_TreeView;

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
            Justification = "This really is the intended behaviour")]
        protected override Type UrnType
        {
            // Resolved by reflection from the Sfc assembly each time the property is read, rather
            // than through a compile-time reference.
            get { return ReflectionUtils.GetType("Microsoft.SqlServer.Management.Sdk.Sfc", "Microsoft.SqlServer.Management.Sdk.Sfc.Urn"); }
        }

        /// <summary>
        /// Services must be resolved before subscribing, because the context subscription
        /// dereferences m_ContextService.
        /// </summary>
        public override void HookUpEvents()
        {
            m_ObjectExplorerService =
                    (IObjectExplorerService) ServiceCache.ServiceProvider.GetService(
                        typeof(IObjectExplorerService));
            m_ContextService = (ContextService) ServiceCache.ServiceProvider.GetService(typeof(IContextService));

            m_ContextService.ObjectExplorerContext.CurrentContextChanged +=
                OnObjectExplorerContextChanged;
            m_TreeView = ReflectionUtils.GetPropertyValue<IObjectExplorerService, TreeView>(m_ObjectExplorerService,
                "Tree");
            // The handler is registered through ReflectionUtils.ListenFirstForEvent against the
            // tree's "onAfterSelect" member so that AfterSelect runs first.
            ReflectionUtils.ListenFirstForEvent(m_TreeView, "onAfterSelect", new TreeViewEventHandler(AfterSelect));
        }

        public override void UnHookEvents()
        {
            m_ContextService.ObjectExplorerContext.CurrentContextChanged -=
                OnObjectExplorerContextChanged;
            m_TreeView.AfterSelect -= AfterSelect;
        }

        /// <summary>
        /// Loops until a navigation context is reached: a search context is converted and checked
        /// again, a navigation context is converted to the node context and returned, and any other
        /// type throws ArgumentOutOfRangeException.
        /// </summary>
        protected override INodeInformation GetNodeContext(INodeInformation someContext)
        {
            if (someContext == null)
            {
                throw new ArgumentNullException("someContext");
            }

            var seen = new Shared.Utils.Collections.Set<INodeInformation>();
            while (true)
            {
                // AddIfNotExists fails only for a context already visited, so a search context
                // that converts back to one already seen raises the assertion instead of looping
                // forever.
                Shared.Utils.Aver.False(!seen.AddIfNotExists(someContext), "A cycle was detected whilst getting the node context");
                switch (someContext.GetType().FullName)
                {
                    case c_SearchContextType:
                        someContext = ConvertSearchContextToNavigationOrSearchContext(someContext);
                        break;
                    case c_NavigationContextType:
                        return ConvertNavigationContextToNodeContext(someContext);

                    default:
                        throw new ArgumentOutOfRangeException("someContext", someContext, string.Format("Unexpected context type: {0}", someContext.GetType().FullName));
                }
            }
        }

        private INodeInformation ConvertSearchContextToNavigationOrSearchContext(INodeInformation searchContext)
        {
            // Both the navigation and search type names are passed as allowed results, so the
            // result may still be a search context, and GetNodeContext's loop goes around again in
            // that case.
            return ConvertContextAToContextB(searchContext, c_SearchContextType,
                                                    c_NavigationContextType, c_SearchContextType);
        }

        private INodeInformation ConvertNavigationContextToNodeContext(INodeInformation navigationContext)
        {
            return ConvertContextAToContextB(navigationContext, c_NavigationContextType, c_NodeContextType);
        }

        public override IObjectExplorerNode ObjectExplorerSelection
        {
            get
            {
                // Parsed on every read from the stored context, so callers get a fresh node object
                // each time.
                return m_SelectedNode == null
                    ? new ObjectExplorerNode()
                    : ParseNodeInformation(m_SelectedNode);
            }
        }

        /// <summary>
        /// A null node clears the stored selection without raising a selection event or touching
        /// menus.
        /// </summary>
        private void SetSelectedNode(INodeInformation node)
        {
            m_SelectedNode = node;
            if (node != null)
            {
                InvokeOnSelectionChanged(new ObjectExplorerSelectionChangedEvent(ParseNodeInformation(node)));

                // This is required so we add the Shift-F10 menu to forms that don't exist at load time.
                var menuHandler = (IMenuHandler)node.GetService(typeof(IMenuHandler));
                ObjectExplorerMenuManager.AddToMenuIfNeeded(menuHandler);
            }
        }

        private void AfterSelect(object sender, TreeViewEventArgs e)
        {
            INavigableItem item;
            // Tree nodes that yield no navigable item leave the current selection unchanged.
            if (TryGetNavigableItem(e.Node, out item))
            {
                SetSelectedNode(item.Context);
            }
        }

        private void OnObjectExplorerContextChanged(object sender, NodesChangedEventArgs args)
        {
            // Connection changes are checked only when exactly one node changed and it is either
            // null or has a "Server" view identity; any other change set is ignored.
            if (args.ChangedNodes == null)
            {
                return;
            }
            if ((args.ChangedNodes.Count == 1 && args.ChangedNodes[0] == null) ||
                (args.ChangedNodes.Count == 1 && args.ChangedNodes[0].ViewIdentity.Equals("Server")))
            {
                // Raised only when HaveServerConnectionsChanged reports a difference, so repeated
                // context events with the same connections do not fire duplicate notifications.
                if (HaveServerConnectionsChanged())
                {
                    InvokeOnConnectionsChanged(new ObjectExplorerConnectionsChangedEvent(CurrentConnections));
                }
            }
        }

        /// <summary>
        /// For each server node, every hierarchy whose root connection fully equals that node's
        /// connection gets its "Databases" child refreshed; the hierarchy dictionary is read again
        /// on each outer pass.
        /// </summary>
        public void RefreshDatabasesOnlyIn2008R2()
        {
            foreach (IObjectExplorerNodeWithAssociatedConnection svrNode in ServerNodes)
            {
                var hierarchies = ReflectionUtils.GetPropertyValue<object, IDictionary>(m_TreeView, "Hierarchies");
                foreach (IExplorerHierarchy hier in hierarchies.Values)
                {
                    if (UsesSameServerConnection(svrNode, hier))
                    {
                        RefreshDatabasesForServer(hier);
                    }
                }
            }
        }

        /// <summary>
        /// Children are enumerated first so that GetChildren on the server item sees the current
        /// child items; each child whose invariant name is "Databases" is refreshed.
        /// </summary>
        private void RefreshDatabasesForServer(IExplorerHierarchy serverHierarchy)
        {
            EnumerateChildrenSynchronously(serverHierarchy.Root);

            INavigableItem serverNavItem;
            var hierNode = serverHierarchy.Root;
            if (TryGetNavigableItem(hierNode, out serverNavItem))
            {
                IList<INavigableItem> childrenItems = serverNavItem.GetChildren(ItemScope.OneLevel);
                foreach (INavigableItem childItem in childrenItems)
                {
                    if (childItem.Context.InvariantName == "Databases")
                    {
                        childItem.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields one node per hierarchy whose root maps to a navigable item and whose root
        /// text contains "SQL Server" but not "SQL Server Compact"; a root labelled "SQL Server
        /// Compact" therefore is left out.
        /// </summary>
        public override IEnumerable<IObjectExplorerNodeWithAssociatedConnection> ServerNodes
        {
            get
            {
                var hierarchies = ReflectionUtils.GetPropertyValue<object, object>(m_TreeView, "Hierarchies");
                var values =
                    ReflectionUtils.GetPropertyValue<object, Dictionary<string, IExplorerHierarchy>.ValueCollection>(
                        hierarchies, "Values");
                foreach (IExplorerHierarchy hier in values)
                {
                    INavigableItem ni;
                    // Only include SQL Server nodes, do include local servers
                    if (TryGetNavigableItem(hier.Root, out ni)
                        && hier.Root.Text.Contains("SQL Server")
                        && !hier.Root.Text.Contains("SQL Server Compact"))
                    {
                        yield return ConvertServerNode(ni.Context);
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We don't want to catch if anything bad happens, just empty connections")]
        private IEnumerable<IObjectExplorerDatabaseNode> GetSystemDatabasesFromServerHierarchy(
            IExplorerHierarchy serverHierarchy)
        {
            // Path walked: server root, then the "Databases" child, then its static
            // "SystemDatabases" folder, then each database item in that folder. Items are matched
            // by runtime type name and invariant name.
            EnumerateChildrenSynchronously(serverHierarchy.Root);

            INavigableItem serverNavItem;
            var hierNode = serverHierarchy.Root;
            if (TryGetNavigableItem(hierNode, out serverNavItem))
            {
                IList<INavigableItem> childrenItems = serverNavItem.GetChildren(ItemScope.OneLevel);
                foreach (INavigableItem childItem in childrenItems)
                {
                    if (childItem.Context.InvariantName == "Databases")
                    {
                        IList<INavigableItem> grandChildrenItems = childItem.GetChildren(ItemScope.OneLevel);

                        foreach (INavigableItem grandChildrenItem in grandChildrenItems)
                        {
                            if (grandChildrenItem.GetType().Name == "StaticNavigableItem")
                            {
                                if (grandChildrenItem.Context.InvariantName == "SystemDatabases")
                                {
                                    IList<INavigableItem> greatGrandChildrenItems =
                                        grandChildrenItem.GetChildren(ItemScope.OneLevel);

                                    foreach (INavigableItem greatGrandChildrenItem in greatGrandChildrenItems)
                                    {
                                        if (greatGrandChildrenItem.GetType().Name == "DatabaseNavigableItem")
                                        {
                                            // ConvertDBNode returns null when the connection
                                            // cannot be converted, so callers can receive null
                                            // entries.
                                            yield return ConvertDBNode(greatGrandChildrenItem.Context);
                                        }
                                    }
                                }
                            }
                        }
                        // Only the first "Databases" child is searched; iteration ends after it
                        // even if no system folder was found.
                        yield break;
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We don't want to catch if anything bad happens, just empty connections")]
        private IEnumerable<IObjectExplorerDatabaseNode> GetUserDatabasesFromServerHierarchy(
            IExplorerHierarchy serverHierarchy)
        {
            // Same walk as the system-database search, but database items are taken directly under
            // "Databases"; items of other types, such as the static system folder, are skipped.
            EnumerateChildrenSynchronously(serverHierarchy.Root);

            INavigableItem serverNavItem;
            var hierNode = serverHierarchy.Root;
            if (TryGetNavigableItem(hierNode, out serverNavItem))
            {
                IList<INavigableItem> childrenItems = serverNavItem.GetChildren(ItemScope.OneLevel);

                foreach (INavigableItem childItem in childrenItems)
                {
                    if (childItem.Context.InvariantName == "Databases")
                    {

                        IList<INavigableItem> grandChildrenItems = childItem.GetChildren(ItemScope.OneLevel);

                        foreach (INavigableItem grandChildrenItem in grandChildrenItems)
                        {
                            if (grandChildrenItem.GetType().Name == "DatabaseNavigableItem")
                            {
                                yield return ConvertDBNode(grandChildrenItem.Context);
                            }
                        }
                        yield break;
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We don't want to catch if anything bad happens, just empty connections")]
        public IEnumerable<IObjectExplorerDatabaseNode> GetDatabasesFromServerNode(
            IObjectExplorerNodeWithAssociatedConnection serverNode)
        {
            // System databases are yielded before user databases, and only the first hierarchy
            // whose connection equals serverNode's is used; no match yields nothing.
            var hierarchies = ReflectionUtils.GetPropertyValue<object, IDictionary>(m_TreeView, "Hierarchies");
            foreach (IExplorerHierarchy serverHierarchy in hierarchies.Values)
            {
                if (UsesSameServerConnection(serverNode, serverHierarchy))
                {
                    foreach (var dbNode in
                        GetSystemDatabasesFromServerHierarchy(serverHierarchy))
                    {
                        yield return dbNode;
                    }

                    foreach (var dbNode in
                        GetUserDatabasesFromServerHierarchy(serverHierarchy))
                    {
                        yield return dbNode;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Requires full equality of connection properties, which is stricter than the
        /// server-and-user match that GetHierarchyFromConnProp uses for Select.
        /// </summary>
        private bool UsesSameServerConnection(IObjectExplorerNodeWithAssociatedConnection svrNode,
            IExplorerHierarchy explorerHierarchy)
        {
            INavigableItem item;
            if (TryGetNavigableItem(explorerHierarchy.Root, out item))
            {
                IConnectionProperties hierarchyConnProp;
                // A hierarchy whose root connection cannot be converted never matches.
                var success = ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(
                    item.Context.Connection, out hierarchyConnProp);

                if (success && svrNode.ConnectionProperties.Equals(hierarchyConnProp))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The connection is read by reflection and copied with DatabaseName set to the node's
        /// name, so the server node's own properties are not changed.
        /// </summary>
        private IObjectExplorerDatabaseNode ConvertDBNode(INodeInformation dbNode)
        {
            var connectionInfo = ReflectionUtils.GetPropertyValue<object, object>(dbNode, "Connection");

            IConnectionProperties connectionProperties;
            var success = ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(connectionInfo, out connectionProperties);
            if (success)
            {
                connectionProperties = new ConnectionProperties(connectionProperties)
                                            {
                                                DatabaseName = dbNode.Name
                                            };
                return new ObjectExplorerDatabaseNode(connectionProperties);
            }
            return null;
        }

        /// <summary>
        /// Looks up a public EnumerateChildren(bool) on the node's runtime type and calls it with
        /// false; nodes without such a method are left as they are.
        /// </summary>
        private static void EnumerateChildrenSynchronously(TreeNode node)
        {
            Type t = node.GetType();
            MethodInfo mi = t.GetMethod("EnumerateChildren", new Type[] { typeof(bool) });
            if (mi != null)
            {
                mi.Invoke(node, new object[] { false });
            }
        }

        /// <summary>
        /// Does nothing if no hierarchy matches the connection. Otherwise the visitor builds a
        /// '/'-separated invariant path for the name, and the loop walks the tree level by level,
        /// selecting each matching node on the way.
        /// </summary>
        public void Select(IName name, IConnectionProperties connProp)
        {
            var serverHierarchy = GetHierarchyFromConnProp(connProp);
            if (serverHierarchy == null)
            {
                return;
            }
            var tmpConnProp = new ConnectionProperties(connProp);
            // The copy carries the object's database so the visitor gets it, while the caller's
            // connProp is not modified.
            tmpConnProp.DatabaseName = name.Database;
            var v = new GetInvarientTreePathFromObjectNameVisitor(GetSystemDatabasesFromServerHierarchy);
            var paths = v.Visit(name, tmpConnProp, serverHierarchy).Split('/');

            INavigableItem navItem;
            TreeNode rootNode = serverHierarchy.Root;
            TreeNode currNode = rootNode;
            int depth = 0;
            while (currNode != null)
            {
                // A node that yields no navigable item, such as a placeholder, is passed over.
                if (TryGetNavigableItem(currNode, out navItem))
                {
                    var pathItems = navItem.InvariantPath.Split('/');
                    // The root is always accepted at depth 0; below that, a node matches when its
                    // own invariant-path segment at the current depth equals the target's. For a
                    // target of "R/B/C", the root matches, then its children are compared on
                    // segment "B", and the first "B" child's children are compared on "C".
                    if (paths[depth] == pathItems[depth] || depth == 0)
                    {
                        // Children are enumerated before expanding so that FirstNode exists when
                        // the walk moves down a level.
                        if (navItem.IsExpandable(default(ItemScope)) && !currNode.IsExpanded)
                        {
                            EnumerateChildrenSynchronously(currNode);
                            currNode.Expand();
                        }
                        depth++;
                        currNode.EnsureVisible();
                        // Each matched node is selected as the walk goes, so if a later level
                        // finds no match, the deepest matched node remains selected.
                        rootNode.TreeView.SelectedNode = currNode;
                        // Stops once every path segment has been matched; otherwise the walk moves
                        // to the first child. With "R/B/C", depth reaches 3 on the "C" node and
                        // the loop ends there.
                        if (depth == paths.Length)
                        {
                            break;
                        }
                        currNode = currNode.FirstNode;
                    }
                    else
                    {
                        // A mismatch moves to the next sibling; when no siblings remain, currNode
                        // becomes null and the walk ends.
                        currNode = currNode.NextNode;
                    }
                }
                else
                {
                    currNode = currNode.NextNode;
                }
            }
            // Gives the tree view focus after the walk, whether or not the full path was matched.
            rootNode.TreeView.Select();
        }

        /// <summary>
        /// Returns the first hierarchy whose root connection converts and matches the given server
        /// and user, or null if none does.
        /// </summary>
        private IExplorerHierarchy GetHierarchyFromConnProp(IConnectionProperties connProp)
        {
            var hierarchies = ReflectionUtils.GetPropertyValue<object, object>(m_TreeView, "Hierarchies");
            var values =
                ReflectionUtils.GetPropertyValue<object, Dictionary<string, IExplorerHierarchy>.ValueCollection>(
                    hierarchies, "Values");
            foreach (IExplorerHierarchy hier in values)
            {
                INavigableItem item;
                if (TryGetNavigableItem(hier.Root, out item))
                {
                    IConnectionProperties hierarchyConnProp;
                    var success =
                        ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(
                            item.Context.Connection, out hierarchyConnProp);
                    if (success && UseSameServerAndUser(connProp, hierarchyConnProp))
                    {
                        return hier;
                    }
                }
            }
            return null;
        }

        private static bool UseSameServerAndUser(IConnectionProperties connA, IConnectionProperties connB)
        {
            // When both sides use integrated security only the server names are compared.
            // Otherwise server, security mode, user name and password must all be equal. For
            // example, A integrated and B not falls through and fails on the IntegratedSecurity
            // comparison.
            if (connA.IntegratedSecurity && connB.IntegratedSecurity)
            {
                return connA.ServerName == connB.ServerName;
            }
            return (connA.ServerName == connB.ServerName)
                   && (connA.IntegratedSecurity == connB.IntegratedSecurity)
                   && (connA.UserName == connB.UserName)
                   && (connA.Password == connB.Password);
        }
    }
}
