/*
 * Connects to the SQL Server Management Studio Object Explorer through the DTE, tracks which node
 * is selected, and lists server and database nodes. HookUpEvents gets the Object Explorer and
 * context services by COM QueryService, then subscribes to context changes and to the tree's
 * selection event. Both handlers lead to SetSelectedNode, which stores the node, raises a
 * selection-changed event and passes the node's menu handler on. Database listing walks the tree's
 * hierarchies by reflection to find the one whose root connection matches a given server node.
 * HookUpEvents must run first, because unhooking, selection and enumeration all read the fields it
 * sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE80;
using Microsoft.SqlServer.Management;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.SharedSSMS.ObjectExplorer;
using IConnectionProperties = ZalriLio.SharedSSMS.Interface.IConnectionProperties;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using ZalriLio.SharedSSMS.ObjectExplorer.Names;
using ZalriLio.SharedSSMS.ObjectExplorer.NodeSelection;
using ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation;
using ZalriLio.Shared.Utils.Collections;
using ZalriLio.Shared.Utils;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    public abstract class ObjectExplorer2011Plus : ObjectExplorerShared, IObjectExplorer
    {
        // See this link for IID explanation:
        // http://stackoverflow.com/a/60201/49241
        static readonly Guid IID_IUnknown           = new Guid("{00000000-0000-0000-C000-000000000046}");

        /// <summary>
        /// Matched against the runtime full type name of a context object in GetNodeContext, since
        /// the contexts are told apart by string rather than by a compile-time type.
        /// </summary>
        private const string c_NavigationContextType = "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.NavigationContext";
        private const string c_SearchContextType = "Microsoft.SqlServer.Management.SqlStudio.Explorer.SearchContext";

        /// <summary>
        /// The last node reported by either event handler; null means nothing is selected.
        /// </summary>
        private INodeInformation m_SelectedNode;
        /// <summary>
        /// Set in HookUpEvents; UnHookEvents dereferences it, so unhooking before hooking throws
        /// NullReferenceException.
        /// </summary>
        private IContextService m_ContextService;
        /// <summary>
        /// Created on first use by GetSelectionManager and reused after that.
        /// </summary>
        private ObjectExplorerNodeSelector m_NodeSelector;

        protected override Type UrnType
        {
            get
            {
                // Resolved by assembly and type name through ReflectionUtils on every read, not
                // referenced at compile time.
                return ReflectionUtils.GetType("Microsoft.SqlServer.Management.Sdk.Sfc", "Microsoft.SqlServer.Management.Sdk.Sfc.Urn");
            }
        }
        public void RefreshDatabasesOnlyIn2008R2()
        {
        }

        /// <summary>
        /// Queries the DTE, used as an OLE IServiceProvider, for the service and interface
        /// identified by the two types' GUIDs. The QueryService result code is not checked; only a
        /// zero pointer leads to null, as does a DTE that is not a provider.
        /// </summary>
        object GetService( DTE2 application, Type serviceType, Type interfaceType )
        {
            IntPtr val;
            var guidService = serviceType.GUID;
            var riid = interfaceType.GUID;

            var provider = application as IServiceProvider;
            if (provider == null)
                return null;
            provider.QueryService( ref guidService, ref riid, out val );
            if (val == IntPtr.Zero) return null;

            // GetObjectForIUnknown gives a wrapper that keeps its own reference, so the finally
            // block releases the reference QueryService returned, even if wrapping throws.
            try
            {
                return Marshal.GetObjectForIUnknown(val);
            }
            finally
            {
                Marshal.Release(val);
            }
        }

        /// <summary>
        /// SSMS 2011's services come through its DTE, which ServiceCache holds.
        /// </summary>
        public override void HookUpEvents()
        {
            HookUpEvents(Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ExtensibilityModel);
        }

        public override void HookUpEvents( DTE2 application )
        {
            // If a service is not found, the cast of null leaves the field null, and the
            // subscription below then throws.
            m_ObjectExplorerService = (IObjectExplorerService)
                GetService(application, typeof(IObjectExplorerService), typeof(IObjectExplorerService));
            m_ContextService = (IContextService)
                GetService(application, typeof(IContextService), typeof(IContextService));

            m_ContextService.ObjectExplorerContext.CurrentContextChanged += OnObjectExplorerContextChanged;

            // The tree is read through its "Tree" property by reflection, and AfterSelect is
            // attached by the event name "onAfterSelect" through ReflectionUtils.
            TreeView tree = ReflectionUtils.GetPropertyValue<IObjectExplorerService,TreeView>(m_ObjectExplorerService, "Tree");
            ReflectionUtils.ListenFirstForEvent(tree, "onAfterSelect", new TreeViewEventHandler(AfterSelect));
        }

        public override void UnHookEvents()
        {
            m_ContextService.ObjectExplorerContext.CurrentContextChanged -= OnObjectExplorerContextChanged;

            TreeView tree = ReflectionUtils.GetPropertyValue<IObjectExplorerService, TreeView>(m_ObjectExplorerService, "Tree");
            // Removed through the public AfterSelect event rather than through the reflective call
            // that added it.
            tree.AfterSelect -= AfterSelect;
        }

        /// <summary>
        /// Hands the name and connection to the shared selector, which looks up the matching node
        /// in the tree.
        /// </summary>
        public void Select(IName name, IConnectionProperties connProp)
        {
            ObjectExplorerNodeSelector selectionManager = GetSelectionManager();
            selectionManager.Select(name, connProp);
        }

        /// <summary>
        /// Unwraps search contexts until a navigation context appears, then converts that to a node
        /// context. For example, search → search → navigation returns on the third pass. The set
        /// records every context seen; if a conversion returns one already seen, AddIfNotExists
        /// returns false and the Aver check fails instead of looping forever. Any other context
        /// type throws ArgumentOutOfRangeException.
        /// </summary>
        protected override INodeInformation GetNodeContext(INodeInformation someContext)
        {
            if (someContext == null)
            {
                throw new ArgumentNullException("someContext");
            }
            Set<INodeInformation> alreadyConsideredContexts = new Set<INodeInformation>();
            while (true)
            {
                Aver.False(!alreadyConsideredContexts.AddIfNotExists(someContext), "A cycle was detected whilst getting the node context");
                switch (someContext.GetType().FullName)
                {
                    case c_NavigationContextType:
                        return ConvertNavigationContextToNodeContext(someContext);
                    case c_SearchContextType:
                        someContext = ConvertSearchContextToNavigationOrSearchContext(someContext);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("someContext", someContext, string.Format("Unexpected context type: {0}", someContext.GetType().FullName));
                }
            }
        }

        /// <summary>
        /// The result may be a navigation context or another search context; GetNodeContext loops
        /// again to handle either one.
        /// </summary>
        private INodeInformation ConvertSearchContextToNavigationOrSearchContext(INodeInformation searchContext)
        {
            return ConvertContextAToContextB(searchContext, c_SearchContextType, c_NavigationContextType, c_SearchContextType);
        }

        private INodeInformation ConvertNavigationContextToNodeContext(INodeInformation navigationContext)
        {
            return ConvertContextAToContextB(navigationContext, c_NavigationContextType, c_NodeContextType);
        }

        /// <summary>
        /// Returns an empty ObjectExplorerNode instead of null when nothing is selected, and parses
        /// the stored node again on every read.
        /// </summary>
        public override IObjectExplorerNode ObjectExplorerSelection
        {
            get
            {
                if (m_SelectedNode == null)
                    return new ObjectExplorerNode();
                return ParseNodeInformation(m_SelectedNode);
            }
        }
        /// <summary>
        /// A null node clears the selection without raising an event. A non-null node raises the
        /// event on every call, even if it is the same node as before, and only then is its menu
        /// handler looked up.
        /// </summary>
        private void SetSelectedNode(INodeInformation node)
        {
            m_SelectedNode = node;
            if (node != null)
            {
                InvokeOnSelectionChanged(new ObjectExplorerSelectionChangedEvent(ParseNodeInformation(node)));

                IMenuHandler handler = (IMenuHandler)node.GetService(typeof(IMenuHandler));
                ObjectExplorerMenuManager.AddToMenuIfNeeded(handler);
            }
        }

        /// <summary>
        /// Tree nodes with no navigable item leave the selection unchanged. The item's context is
        /// stored as it is, without the conversion through GetNodeContext.
        /// </summary>
        void AfterSelect(object sender, TreeViewEventArgs e)
        {
            INavigableItem ni;
            if (e.Node.TryGetNavigableItem(out ni))
            {
                SetSelectedNode(ni.Context);
            }
        }

        /// <summary>
        /// A null list clears the selection. A single changed entry that is null or whose
        /// ViewIdentity is "Server" triggers a connection check, and the connections event fires
        /// only when HaveServerConnectionsChanged reports a change. The selection is updated after
        /// that check. When several nodes change, only the first one is used.
        /// </summary>
        void OnObjectExplorerContextChanged(object sender, NodesChangedEventArgs args)
        {
            if (args.ChangedNodes == null)
            {
                SetSelectedNode(null);
                return;
            }
            
            if (args.ChangedNodes.Count == 1)
            {
                // A null sole entry is treated as a newly added server.
                bool isNewServer = args.ChangedNodes[0] == null;
                bool isServerRegNode = !isNewServer && args.ChangedNodes[0].ViewIdentity == "Server";
                if(isNewServer || isServerRegNode)
                {
                    if (HaveServerConnectionsChanged())
                    {
                        InvokeOnConnectionsChanged(
                            new ObjectExplorerConnectionsChangedEvent(CurrentConnections));
                    }
                }
            }

            // An empty list or a null first entry clears the selection before GetNodeContext,
            // which throws on null.
            if (args.ChangedNodes.Count == 0 || args.ChangedNodes[0] == null)
            {
                SetSelectedNode(null);
                return;
            }

            INodeInformation contextInfo = GetNodeContext(args.ChangedNodes[0]);

            SetSelectedNode(contextInfo);
        }

        /// <summary>
        /// Reads Tree.Hierarchies.Values by reflection and keeps the roots whose text contains "SQL
        /// Server" but not "SQL Server Compact". A "SQL Server Compact" root is therefore skipped
        /// even though it also contains "SQL Server". Work happens lazily as the caller enumerates.
        /// </summary>
        public override IEnumerable<IObjectExplorerNodeWithAssociatedConnection> ServerNodes
        {
            get
            {
                var tree = ReflectionUtils.GetPropertyValue<object, object>(m_ObjectExplorerService, "Tree");
                var hierarchies = ReflectionUtils.GetPropertyValue<object, object> (tree, "Hierarchies");
                var values = ReflectionUtils.GetPropertyValue<object, Dictionary<string, IExplorerHierarchy>.ValueCollection>(hierarchies, "Values");

                foreach (var t in values)
                {
                    INavigableItem ni;
                    if (t.Root.TryGetNavigableItem(out ni) && t.Root.Text.Contains("SQL Server") &&
                        !t.Root.Text.Contains("SQL Server Compact"))
                    {
                        yield return ConvertServerNode(ni.Context);
                    }
                }
            }
        }

        /// <summary>
        /// The synchronous expansion loads the root's children so that GetChildren returns them.
        /// The path is server → the "Databases" item → the "SystemDatabases" StaticNavigableItem
        /// folder → the items whose runtime type name is DatabaseNavigableItem.
        /// </summary>
        private IEnumerable<IObjectExplorerDatabaseNode> GetSystemDatabasesFromServerHierarchy(IExplorerHierarchy serverHierarchy)
        {
            serverHierarchy.Root.EnumerateChildrenSynchronously();
            HierarchyTreeNode serverFolder = serverHierarchy.Root;
            INavigableItem mssqlServerNode;
            if (serverFolder.TryGetNavigableItem(out mssqlServerNode))
            {
                IList<INavigableItem> serverChildren = mssqlServerNode.GetChildren(ItemScope.Immediates);
                foreach (INavigableItem serverItem in
                    serverChildren.Where(i => i.Context.InvariantName == "Databases"))
                {
                    IList<INavigableItem> children = serverItem.GetChildren(ItemScope.Immediates);
                    foreach (INavigableItem systemDatabasesFolder in children.Where(i => i.GetType().Name == "StaticNavigableItem"
                        && i.Context.InvariantName == "SystemDatabases"))
                    {
                        IList<INavigableItem> dbChildren = systemDatabasesFolder.GetChildren(ItemScope.Immediates);

                        foreach (INavigableItem dbInfo in
                            dbChildren.Where(i => i.GetType().Name == "DatabaseNavigableItem"))
                        {
                            yield return ConvertDBNode(dbInfo.Context);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// User databases are the direct DatabaseNavigableItem children of "Databases". The system
        /// folder is left out because its type name is StaticNavigableItem.
        /// </summary>
        private IEnumerable<IObjectExplorerDatabaseNode> GetUserDatabasesFromServerHierarchy(IExplorerHierarchy serverHierarchy)
        {
            serverHierarchy.Root.EnumerateChildrenSynchronously();
            HierarchyTreeNode serverFolder = serverHierarchy.Root;
            INavigableItem mssqlServerNode;
            if (serverFolder.TryGetNavigableItem(out mssqlServerNode))
            {
                IList<INavigableItem> children = mssqlServerNode.GetChildren(ItemScope.Immediates);
                foreach (INavigableItem serverItem in
                    children.Where(i => i.Context.InvariantName == "Databases"))
                {
                    IList<INavigableItem> userDbNodes = serverItem.GetChildren(ItemScope.Immediates);

                    foreach (var dbInfo in userDbNodes.Where(i => i.GetType().Name == "DatabaseNavigableItem"))
                    {
                        yield return ConvertDBNode(dbInfo.Context);
                    }
                }
            }
        }

        /// <summary>
        /// Yields system and then user databases from the first hierarchy whose root connection
        /// matches, then stops. With no match, nothing is yielded. Hierarchies is read here as a
        /// non-generic IDictionary.
        /// </summary>
        public IEnumerable<IObjectExplorerDatabaseNode> GetDatabasesFromServerNode(
            IObjectExplorerNodeWithAssociatedConnection serverNode)
        {
            object tree = ReflectionUtils.GetPropertyValue<object, object>(m_ObjectExplorerService, "Tree");
            var hierarchies = ReflectionUtils.GetPropertyValue<object, IDictionary> (tree, "Hierarchies");
            foreach (IExplorerHierarchy serverHierarchy in hierarchies.Values)
            {
                if (UsesSameServerConnection(serverNode, serverHierarchy))
                {
                    foreach (var dbNode in GetSystemDatabasesFromServerHierarchy(serverHierarchy))
                    {
                        yield return dbNode;
                    }

                    foreach (var dbNode in GetUserDatabasesFromServerHierarchy(serverHierarchy))
                    {
                        yield return dbNode;
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Returns false when the root has no navigable item or its connection cannot be converted.
        /// The cast to INodeContext throws if the root context is not one. A match relies on
        /// ConnectionProperties.Equals.
        /// </summary>
        private bool UsesSameServerConnection(IObjectExplorerNodeWithAssociatedConnection svrNode, IExplorerHierarchy explorerHierarchy)
        {
            INavigableItem ni;
            if (explorerHierarchy.Root.TryGetNavigableItem(out ni))
            {
                IConnectionProperties srcSvrProp;
                var connectionSuccess = ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(((INodeContext)ni.Context).Connection, out srcSvrProp);
                if (connectionSuccess && svrNode.ConnectionProperties.Equals(srcSvrProp))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the converted connection properties and sets DatabaseName to the node's name. It
        /// returns null when conversion fails, so the database enumerations can yield null entries.
        /// </summary>
        private IObjectExplorerDatabaseNode ConvertDBNode(INodeInformation dbNode)
        {
            object srcConObj = ReflectionUtils.GetPropertyValue<object, object>(dbNode, "Connection");
            IConnectionProperties tgtDbProp;
            var connectionSuccess = ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(srcConObj, out tgtDbProp);
            if (connectionSuccess)
            {
                tgtDbProp = new ConnectionProperties(tgtDbProp) { DatabaseName = dbNode.Name };
                return new ObjectExplorerDatabaseNode(tgtDbProp);
            }
            return null;
        }

        /// <summary>
        /// Builds the selector once over the 2008R2Plus tree provider for the same Object Explorer
        /// service.
        /// </summary>
        private ObjectExplorerNodeSelector GetSelectionManager()
        {
            if (m_NodeSelector == null)
            {
                m_NodeSelector = new ObjectExplorerNodeSelector(new ObjectExplorerTreeNodeProvider2008R2Plus(m_ObjectExplorerService));
            }
            return m_NodeSelector;
        }
    }
}
