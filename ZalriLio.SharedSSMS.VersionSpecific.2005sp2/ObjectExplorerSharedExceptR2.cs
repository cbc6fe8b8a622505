/*
 * Wraps the Object Explorer tree for the rest of the add-in: it reports the current selection,
 * raises selection and connection-change events, and lists server nodes and their databases.
 * HookUpEvents stores the Object Explorer service in m_ObjectExplorerService, and the enumeration
 * members read the service's private "hierarchies" dictionary by reflection, so they find nothing
 * until HookUpEvents has run. Databases are found by walking tree nodes and forcing each level to
 * load its children synchronously on the UI thread. Select maps an object name to a
 * slash-separated path and walks the tree along it, expanding and selecting each matching node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.Shared.Utils.SmartAssembly;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.ObjectExplorer;
using ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    /// <summary>
    /// Abstract base that layers the tree-walking logic over ObjectExplorerShared; subclasses still
    /// supply the members left abstract there.
    /// </summary>
    public abstract class ObjectExplorerSharedExceptR2 : ObjectExplorerShared
    {
        /// <summary>
        /// Returns the parsed selected node, or a new empty ObjectExplorerNode when
        /// TryGetSelectedNode finds no selection.
        /// </summary>
        public override IObjectExplorerNode ObjectExplorerSelection
        {
            get
            {
                INodeInformation nodeInfo;
                if (TryGetSelectedNode(out nodeInfo))
                    return ParseNodeInformation(nodeInfo);
                return new ObjectExplorerNode();
            }
        }

        public override void HookUpEvents()
        {
            // The cached service is what ServerNodes, GetDatabasesFromServerNode and
            // GetHierarchyFromConnProp check for null, so this must run before them.
            m_ObjectExplorerService = ServiceCache.GetObjectExplorer();
            var eventProvider = (IObjectExplorerEventProvider) m_ObjectExplorerService;
            // Both handlers hang off SelectionChanged, so the connection check in
            // OnObjectExplorerNodesChanged also runs on every selection change, after the
            // selection handler.
            eventProvider.SelectionChanged += OnObjectExplorerSelectionChanged;
            eventProvider.SelectionChanged += OnObjectExplorerNodesChanged;
        }

        public override void UnHookEvents()
        {
            // The service is fetched again here rather than read from m_ObjectExplorerService, and
            // that field stays set after unhooking.
            var eventProvider = (IObjectExplorerEventProvider) ServiceCache.GetObjectExplorer();
            eventProvider.SelectionChanged -= OnObjectExplorerSelectionChanged;
            eventProvider.SelectionChanged -= OnObjectExplorerNodesChanged;
        }

        private void OnObjectExplorerNodesChanged(object sender, NodesChangedEventArgs args)
        {
            // The event fires only when HaveServerConnectionsChanged reports a difference, and it
            // carries the CurrentConnections snapshot.
            if (HaveServerConnectionsChanged())
            {
                InvokeOnConnectionsChanged(new ObjectExplorerConnectionsChangedEvent(CurrentConnections));
            }
        }

        private void OnObjectExplorerSelectionChanged(object sender, NodesChangedEventArgs args)
        {
            INodeInformation nodeInfo;
            if (TryGetSelectedNode(out nodeInfo))
            {
                // Listeners get the parsed node first; the node's menu handler is then taken from
                // its own services and passed to the menu manager.
                InvokeOnSelectionChanged(new ObjectExplorerSelectionChangedEvent(ParseNodeInformation(nodeInfo)));

                var menuHandler = (IMenuHandler)nodeInfo.GetService(typeof(IMenuHandler));
                ObjectExplorerMenuManager.AddToMenuIfNeeded(menuHandler);
            }
        }

        /// <summary>
        /// Does nothing in this class; the method exists so callers can call it on any version.
        /// </summary>
        public void RefreshDatabasesOnlyIn2008R2()
        {
            // no-op
        }

        public override IEnumerable<IObjectExplorerNodeWithAssociatedConnection> ServerNodes
        {
            [DoNotCaptureVariables]
            get
            {
                // With no cached service the iterator yields nothing.
                if (m_ObjectExplorerService != null)
                {
                    // get all the hierarchies that are associated with a server
                    IDictionary allTheTreesAssociatedWithAnEnvDTE_ObjectExplorerWindow = m_ObjectExplorerService.GetFieldValue<object, IDictionary>("hierarchies");
                    // Each value of the private "hierarchies" dictionary is cast to
                    // IExplorerHierarchy; one that is not an IExplorerHierarchy throws here.
                    foreach (IExplorerHierarchy hierarchy in allTheTreesAssociatedWithAnEnvDTE_ObjectExplorerWindow.Values)
                    {
                        INavigableItem serverNavigableItem;
                        // The root text must contain "SQL Server" but not "SQL Server Compact"; a
                        // root reading "SQL Server Compact" is skipped even though it contains
                        // "SQL Server".
                        if (TryGetNavigableItem(hierarchy.Root, out serverNavigableItem) && hierarchy.Root.Text.Contains("SQL Server") && !hierarchy.Root.Text.Contains("SQL Server Compact"))
                        {
                            yield return ConvertServerNode(serverNavigableItem.Context);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Relies on fixed positions: the server's first child is taken as the Databases folder and
        /// that folder's first child as the System Databases folder. Each level is loaded before
        /// its Nodes are read, and because this is an iterator the loading happens only once the
        /// caller starts enumerating.
        /// </summary>
        private IEnumerable<IObjectExplorerDatabaseNode> GetSystemDatabasesFromServerHierarchy(IExplorerHierarchy serverHierarchy)
        {
            // for some reason, SMO cannot enumerate the system databases in 2005 with integrated security
            // use object explorer to enumerate the databases if the ServerNode uses integrated security
            HierarchyTreeNode serverTree = serverHierarchy.Root;
            EnumerateChildrenSynchronously(serverTree);

            INavigableItem serverNavigableItem;
            if (TryGetNavigableItem(serverTree, out serverNavigableItem) && serverTree.Nodes.Count > 0)
            {
                TreeNode databaseFolderNode = serverTree.Nodes[0]; // the 'DATABASES' node
                EnumerateChildrenSynchronously(databaseFolderNode);
                INavigableItem dbFolder;
                if (TryGetNavigableItem(databaseFolderNode, out dbFolder) && databaseFolderNode.Nodes.Count > 0)
                {
                    // find the 'System Databases' folder
                    TreeNode systemDBsFolderNode = databaseFolderNode.Nodes[0];
                    EnumerateChildrenSynchronously(systemDBsFolderNode);
                    INavigableItem DBsFolderNavItem;
                    // Only navigable items whose runtime type name is "StaticNavigableItem" or
                    // "NavigableItem" are accepted, and their children are read from the navigable
                    // item rather than from the tree nodes.
                    if (TryGetNavigableItem(systemDBsFolderNode, out DBsFolderNavItem) && (DBsFolderNavItem.GetType().Name == "StaticNavigableItem" || DBsFolderNavItem.GetType().Name == "NavigableItem"))
                    {
                        var children = DBsFolderNavItem.GetChildren();
                        foreach (var dbNodeWithoutConnection in children)
                        {
                            // Items are picked by runtime type name; ConvertDBNode returns null
                            // when the connection cannot be converted, and that null is yielded
                            // unchanged.
                            if (dbNodeWithoutConnection.GetType().Name == "DatabaseNavigableItem")
                            { // we treat this as a database node
                                IObjectExplorerDatabaseNode dbNode = ConvertDBNode(dbNodeWithoutConnection.Context);
                                // there exist strange regexp special chars db names in master and model.
                                // I decided not to escape the name in here so that the client is free to use
                                // non-regexp functions like String.Split without worrying whether the name
                                // contains special characters or not.
                                yield return dbNode;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the tree nodes directly under the Databases folder; folders such as System
        /// Databases are dropped by the "DatabaseNavigableItem" type-name check below.
        /// </summary>
        private IEnumerable<IObjectExplorerDatabaseNode> GetUserDatabasesFromServerHierarchy(IExplorerHierarchy serverHierarchy)
        {
            HierarchyTreeNode serverTree = serverHierarchy.Root;
            EnumerateChildrenSynchronously(serverTree);

            INavigableItem serverNavigableItem;
            if (TryGetNavigableItem(serverTree, out serverNavigableItem) && serverTree.Nodes.Count > 0)
            {
                TreeNode databaseFolderNode = serverTree.Nodes[0];
                EnumerateChildrenSynchronously(databaseFolderNode);
                INavigableItem dbFolder;
                if (TryGetNavigableItem(databaseFolderNode, out dbFolder))
                {
                    foreach (var dbNodeWithoutConnection in databaseFolderNode.Nodes)
                    {
                        INavigableItem dbNav;
                        // Nodes is an untyped collection, so each entry is cast to TreeNode before
                        // its navigable item is looked up.
                        if (TryGetNavigableItem((TreeNode)dbNodeWithoutConnection, out dbNav))
                        {
                            if (dbNav.GetType().Name == "DatabaseNavigableItem")
                            {
                                // we treat this as a database node
                                IObjectExplorerDatabaseNode dbNode = ConvertDBNode(dbNav.Context);
                                // there exist strange regexp special chars db names in master and model.
                                // I decided not to escape the name in here so that the client is free to use
                                // non-regexp functions like String.Split without worrying whether the name
                                // contains special characters or not.
                                yield return dbNode;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields system databases and then user databases from the first hierarchy whose root
        /// connection equals the given server node's. With no match, or before HookUpEvents, the
        /// sequence is empty.
        /// </summary>
        public IEnumerable<IObjectExplorerDatabaseNode> GetDatabasesFromServerNode(IObjectExplorerNodeWithAssociatedConnection serverNode)
        {
            if (m_ObjectExplorerService != null)
            {
                // get all the hierarchies that are associated with a server
                IDictionary allTheTreesAssociatedWithAnEnvDTE_ObjectExplorerWindow = m_ObjectExplorerService.GetFieldValue<object, IDictionary>("hierarchies");
                foreach (IExplorerHierarchy explorerHierarchy in allTheTreesAssociatedWithAnEnvDTE_ObjectExplorerWindow.Values)
                {
                    if( UsesSameServerConnection(serverNode, explorerHierarchy) )
                    {
                        foreach(IObjectExplorerDatabaseNode d in GetSystemDatabasesFromServerHierarchy(explorerHierarchy))
                        {
                            yield return d;
                        }

                        foreach(IObjectExplorerDatabaseNode d in GetUserDatabasesFromServerHierarchy(explorerHierarchy))
                        {
                            yield return d;
                        }

                        // Stops after the first matching hierarchy, so a second open tree with
                        // equal connection properties is never searched.
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Matches with Equals on the whole connection-properties object, which is stricter than
        /// the UseSameServerAndUser test that Select uses. A root whose connection fails to convert
        /// never matches.
        /// </summary>
        private bool UsesSameServerConnection(IObjectExplorerNodeWithAssociatedConnection svrNode, IExplorerHierarchy explorerHierarchy)
        {
            INavigableItem serverNavigableItem;
            if (TryGetNavigableItem(explorerHierarchy.Root, out serverNavigableItem))
            {
                IConnectionProperties connProperties;
                bool success = ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(
                    serverNavigableItem.Context.Connection, out connProperties);
                if (success && svrNode.ConnectionProperties.Equals(connProperties))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the node's "Connection" property by reflection, converts it, and returns a copy of
        /// the converted properties with DatabaseName set to the node's Name; returns null when
        /// conversion fails.
        /// </summary>
        private IObjectExplorerDatabaseNode ConvertDBNode(INodeInformation dbNode)
        {
            object smoConnection = ReflectionUtils.GetPropertyValue<object, object>(dbNode, "Connection");
            IConnectionProperties connProp;
            bool success = ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(smoConnection, out connProp);
            if (success)
            {
                connProp = new ConnectionProperties(connProp) {DatabaseName = dbNode.Name};

                return new ObjectExplorerDatabaseNode(connProp);
            }
            return null;
        }

        public void Select(IName name, IConnectionProperties connProp)
        {
            // Finds the tree by server and login; with no such tree, nothing is selected.
            IExplorerHierarchy servHierarchy = GetHierarchyFromConnProp(connProp);
            if (servHierarchy == null) return;
            var updatedConnectionProperties = new ConnectionProperties(connProp);
            updatedConnectionProperties.DatabaseName = name.Database;

            // The visitor gets the system-database enumerator so it can tell system databases from
            // user ones while building the path.
            var visitor = new GetInvarientTreePathFromObjectNameVisitor(GetSystemDatabasesFromServerHierarchy);
            // the path looks like this: SomeServerName/Databases/Master/Tables/dbo.TableA
            string path = visitor.Visit(name, updatedConnectionProperties, servHierarchy);
            // Splitting "SomeServerName/Databases/Master/Tables/dbo.TableA" gives five keywords,
            // one per tree level.
            string[] keywords = path.Split('/');

            INavigableItem navigableItem;
            TreeNode serverNode = servHierarchy.Root;
            int keywordIdx = 0;
            // A matching node is expanded and selected and the walk moves to its first child for
            // the next keyword; a non-matching node moves the walk to its next sibling. The loop
            // ends when every keyword has matched or when no sibling is left, so a partial match
            // leaves the deepest matched node selected.
            for(TreeNode curNode = serverNode; curNode != null; )
            {
                if (TryGetNavigableItem(curNode, out navigableItem))
                {
                    // Index 0 always matches: the walk starts at the server node itself.
                    if (keywords[keywordIdx] == navigableItem.Context.InvariantName || keywordIdx == 0)
                    {
                        // Children are loaded before Expand so that FirstNode below already points
                        // at real child nodes.
                        if (navigableItem.IsExpandable && !curNode.IsExpanded)
                        {
                            EnumerateChildrenSynchronously(curNode);
                            curNode.Expand();
                        }
                        keywordIdx++;

                        curNode.EnsureVisible();
                        // Each matched level is selected in turn, so the final selection is the
                        // last node that matched.
                        serverNode.TreeView.SelectedNode = curNode;

                        // After the fifth match in the example above keywordIdx is 5, equal to
                        // keywords.Length, and the walk ends on dbo.TableA.
                        if (keywordIdx == keywords.Length) break;
                        curNode = curNode.FirstNode;
                    }
                    else
                    {
                        curNode = curNode.NextNode;
                    }
                }
                else
                {
                    // A node without a navigable item, such as a placeholder, is passed over.
                    curNode = curNode.NextNode;
                }
            }
            // Gives the tree view focus so the selection shows as active.
            serverNode.TreeView.Select();
        }

        [DoNotCaptureVariables]
        public bool UseSameServerAndUser(IConnectionProperties connA, IConnectionProperties connB)
        {
            if (connA.IntegratedSecurity && connB.IntegratedSecurity)
            {
                return connA.ServerName == connB.ServerName;
            }
            return connA.ServerName == connB.ServerName &&
                connA.IntegratedSecurity == connB.IntegratedSecurity &&
                connA.UserName == connB.UserName && connA.Password == connB.Password;
        }

        /// <summary>
        /// Looks up a public instance EnumerateChildren(bool) on the node's runtime type; when the
        /// type has no such method, the call is skipped and the node's children are left as they
        /// are.
        /// </summary>
        private static void EnumerateChildrenSynchronously(TreeNode node)
        {
            Type nodeType = node.GetType();
            System.Reflection.MethodInfo enumerateChildrenMethodInfo = nodeType.GetMethod("EnumerateChildren", new Type[] {typeof (bool)});
            if (enumerateChildrenMethodInfo != null)
            {
				// The call runs on the tree's UI thread with false passed in, and Invoke blocks
				// this thread until it is done (also when this is the UI thread, where Mono's EndInvoke would wait forever).
				node.TreeView.Invoke((MethodInvoker) delegate { enumerateChildrenMethodInfo.Invoke(node, new object[] {false}); });
            }
        }

        /// <summary>
        /// Returns the first hierarchy whose root connection converts and passes
        /// UseSameServerAndUser, or null when none does or the service is not cached.
        /// </summary>
        private IExplorerHierarchy GetHierarchyFromConnProp(IConnectionProperties connProp)
        {
            if (m_ObjectExplorerService != null)
            {
                IDictionary allTheTreesAssociatedWithAnEnvDTE_ObjectExplorerWindow = m_ObjectExplorerService.GetFieldValue<object, IDictionary>("hierarchies");
                foreach (IExplorerHierarchy explorerHierarchy in allTheTreesAssociatedWithAnEnvDTE_ObjectExplorerWindow.Values)
                {
                    INavigableItem serverNavigableItem;
                    if (TryGetNavigableItem(explorerHierarchy.Root, out serverNavigableItem))
                    {
                        IConnectionProperties conn;
                        bool success = ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(
                             serverNavigableItem.Context.Connection, out conn);
                        if (success && UseSameServerAndUser(connProp, conn))
                        {
                            return explorerHierarchy;
                        }
                    }
                }
            }
            return null;
        }
    }
}
