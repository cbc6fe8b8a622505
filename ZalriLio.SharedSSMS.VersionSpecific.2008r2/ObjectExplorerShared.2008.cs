/*
 * Turns Object Explorer selections and server nodes, read through reflection on the management
 * studio's node objects, into the add-in's own node and connection objects, and raises selection
 * and connection-change events. A selected node is fetched from the explorer service, converted
 * from its notification context to the node context held in a private "source" field, then walked
 * up through its parents to collect the database, column, parameter, database object, nearest
 * folder type and a system-folder flag. URN strings are parsed by building an instance of the
 * subclass-supplied UrnType and reading its Type property and GetAttribute method. Subclasses
 * supply the server node list, the current selection and event hookup.
 * HaveServerConnectionsChanged keeps the last-seen connection list between calls so it can report
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EnvDTE80;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.Shared.Utils;
using ZalriLio.Shared.Utils.SmartAssembly;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.ObjectExplorer;
using ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation;
using ZalriLio.SharedSSMS.Util;
using System.Windows.Forms;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    public abstract class ObjectExplorerShared
    {
        /// <summary>
        /// Last connection list seen by HaveServerConnectionsChanged. It starts empty, so the first
        /// check with any server nodes reports a change.
        /// </summary>
        private List<IConnectionProperties> m_CurrentConnections = new List<IConnectionProperties>();
        /// <summary>
        /// Full type name a converted context must have when GetNodeContext uses the default
        /// conversion.
        /// </summary>
        protected const string c_NodeContextType = "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.NodeContext";
        /// <summary>
        /// Full type name a selected node's context must have before it is converted to a node
        /// context.
        /// </summary>
        private const string c_NotificationContextType = "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.NotificationContext";
        /// <summary>
        /// Maps a folder node's UniqueName to a FolderType, looked up through GetFolderType. Both
        /// "StorageNew" and "Storage10" map to Storage. "SystemDatabases8090" is also the marker
        /// that IsSystemFolder treats as a system database folder.
        /// </summary>
        private static readonly Dictionary<string, FolderType> s_FolderTypes = new Dictionary<string, FolderType>
                                                                  {
                                                                      { "UserTables", FolderType.Tables },
                                                                      { "SystemTables", FolderType.SystemTables },
                                                                      { "Views", FolderType.Views },
                                                                      { "SystemViews", FolderType.SystemViews },
                                                                      { "Synonyms", FolderType.Synonyms },
                                                                      { "UserProgrammability", FolderType.Programmability },
                                                                      { "ServiceBroker", FolderType.ServiceBroker },
                                                                      { "StorageNew", FolderType.Storage },
                                                                      { "Storage10", FolderType.Storage },
                                                                      { "DatabaseSecurity", FolderType.Security },
                                                                      { "StoredProcedures", FolderType.StoredProcedures },
                                                                      { "SystemStoredProcedures", FolderType.SystemStoredProcedures },
                                                                      { "UsrDbFunctions", FolderType.Functions },
                                                                      { "DatabaseTriggers", FolderType.DatabaseTriggers },
                                                                      { "Assemblies", FolderType.Assemblies },
                                                                      { "Types", FolderType.Types },
                                                                      { "Rules", FolderType.Rules },
                                                                      { "Defaults", FolderType.Defaults },
                                                                      { "Roles", FolderType.Roles },
                                                                      { "Users", FolderType.Users },
                                                                      { "Schemas", FolderType.Schemas },
                                                                      { "MessageTypes", FolderType.MessageTypes },
                                                                      { "Contracts", FolderType.Contracts },
                                                                      { "Queues", FolderType.Queues },
                                                                      { "Services", FolderType.Services },
                                                                      { "Routes", FolderType.Routes },
                                                                      { "SystemDatabases8090", FolderType.SystemDatabases },
                                                                      { "ApplicationRoles", FolderType.ApplicationRoles },
                                                                      { "DatabaseRoles", FolderType.DatabaseRoles },
                                                                      { "Triggers", FolderType.Triggers },
                                                                      { "Databases", FolderType.Databases },
                                                                      { "Constraints", FolderType.Constraints },
                                                                      { "DatabaseDiagrams", FolderType.DatabaseDiagrams },
                                                                      { "Columns", FolderType.Columns },
                                                                      { "Keys", FolderType.Keys },
                                                                      { "Indexes", FolderType.Indexes },
                                                                      { "Statistics", FolderType.Statistics }
                                                                  };
        /// <summary>
        /// Maps URN Type strings to ObjectType. UserDefinedFunction is deliberately absent: its
        /// ObjectType depends on the node's FunctionType, so TryGetObjectTypeForUrnType and
        /// UrnTypeIsDatabaseObject handle it separately. The keys here also decide which URN types
        /// count as database objects.
        /// </summary>
        private static readonly Dictionary<string, ObjectType> s_DatabaseObjectUrnTypes = new Dictionary<string, ObjectType>
                                                                                {
                                                            {"SqlAssembly", ObjectType.Assembly},
                                                            {"AsymmetricKey", ObjectType.AsymmetricKey},
                                                            {"Certificate", ObjectType.Certificate},
                                                            {"ServiceContract", ObjectType.Contract},
                                                            {"DdlTrigger", ObjectType.DdlTrigger},
                                                            {"Default", ObjectType.Default},
                                                            {"FullTextCatalog", ObjectType.FullTextCatalog},
                                                            {"FullTextStopList", ObjectType.FullTextStoplist},
                                                            {"UserDefinedAggregate", ObjectType.Function_Aggregate},
                                                            {"MessageType", ObjectType.MessageType},
                                                            {"PartitionFunction", ObjectType.PartitionFunction},
                                                            {"PartitionScheme", ObjectType.PartitionScheme},
                                                            {"ServiceQueue", ObjectType.Queue},
                                                            {"ApplicationRole", ObjectType.Role_ApplicationRole},
                                                            {"Role", ObjectType.Role_Role},
                                                            {"ServiceRoute", ObjectType.Route},
                                                            {"Rule", ObjectType.Rule},
                                                            {"Schema", ObjectType.Schema},
                                                            {"BrokerService", ObjectType.Service},
                                                            {"RemoteServiceBinding", ObjectType.ServiceBinding},
                                                            {"StoredProcedure", ObjectType.StoredProcedure},
                                                            {"SymmetricKey", ObjectType.SymmetricKey},
                                                            {"Synonym", ObjectType.Synonym},
                                                            {"Table", ObjectType.Table},
                                                            {"User", ObjectType.User},
                                                            {"UserDefinedDataType", ObjectType.UserDefinedType_UserDefinedDataType},
                                                            {"UserDefinedTableType", ObjectType.UserDefinedType_UserDefinedTableType},
                                                            {"UserDefinedType", ObjectType.UserDefinedType_UserDefinedType},
                                                            {"View", ObjectType.View},
                                                            {"XmlSchemaCollection", ObjectType.XmlSchemaCollection}
                                                                                };
        /// <summary>
        /// Read by HaveServerConnectionsChanged, which compares these nodes' connections with the
        /// stored list.
        /// </summary>
        public abstract IEnumerable<IObjectExplorerNodeWithAssociatedConnection> ServerNodes { get; }
        public abstract IObjectExplorerNode ObjectExplorerSelection { get; }
        /// <summary>
        /// Type that ParseUrn builds from a single string argument. It must expose a string Type
        /// property and a GetAttribute(string) method, because GetUrnType, GetDatabaseObject and
        /// GetName read both by reflection.
        /// </summary>
        protected abstract Type UrnType { get; }
        /// <summary>
        /// While this is null, TryGetSelectedNode reports no selection instead of calling the
        /// service.
        /// </summary>
        protected IObjectExplorerService m_ObjectExplorerService;
        protected ConstructorInfo m_SqlConnectionInfoConstructor;
        protected Assembly m_ConnectionInfo;
        public event EventHandler<ObjectExplorerSelectionChangedEvent> OnSelectionChanged;
        public event EventHandler<ObjectExplorerConnectionsChangedEvent> OnConnectionsChanged;
        /// <summary>
        /// Only HaveServerConnectionsChanged replaces this list, through the private setter.
        /// </summary>
        protected List<IConnectionProperties> CurrentConnections
        {
            get { return m_CurrentConnections; }
            private set { m_CurrentConnections = value; }
        }

        /// <summary>
        /// The DTE2 argument is ignored here and the call goes to the parameterless overload.
        /// Overrides can use the application object instead.
        /// </summary>
        public virtual void HookUpEvents(DTE2 application)
        {
            HookUpEvents();
        }

        public abstract void HookUpEvents();
        public abstract void UnHookEvents();

        /// <summary>
        /// The null check means raising the event with no subscribers does nothing.
        /// </summary>
        protected void InvokeOnConnectionsChanged(ObjectExplorerConnectionsChangedEvent e)
        {
            if (OnConnectionsChanged != null)
                OnConnectionsChanged(this, e);
        }

        protected void InvokeOnSelectionChanged(ObjectExplorerSelectionChangedEvent e)
        {
            if (OnSelectionChanged != null)
                OnSelectionChanged(this, e);
        }

        /// <summary>
        /// The default expects a notification context and unwraps it to the node context.
        /// Subclasses can override this when their selection already yields a different context
        /// type.
        /// </summary>
        protected virtual INodeInformation GetNodeContext(INodeInformation notificationContext)
        {
            return ConvertNotificationContextToNodeContext(notificationContext);
        }

        private INodeInformation ConvertNotificationContextToNodeContext(INodeInformation notificationContext)
        {
            return ConvertContextAToContextB(notificationContext, c_NotificationContextType, c_NodeContextType);
        }

        /// <summary>
        /// Reads the private "source" field of contextA by reflection and returns it as the new
        /// context. Aver checks that contextA's full type name equals startingContext, that the
        /// field value is not null, and that its full type name is one of finishingContexts. Null
        /// arguments throw ArgumentNullException before any reflection is attempted.
        /// </summary>
        protected INodeInformation ConvertContextAToContextB(INodeInformation contextA, string startingContext,
            params string[] finishingContexts)
        {
            if (contextA == null) throw new ArgumentNullException("contextA");
            if (startingContext == null) throw new ArgumentNullException("startingContext");
            if (finishingContexts == null) throw new ArgumentNullException("finishingContexts");

            Aver.Equals(startingContext, contextA.GetType().FullName, "Unexpected starting context type");
            var contextB = ReflectionUtils.GetFieldValue<INodeInformation, INodeInformation>(contextA, "source");
            Aver.NotNull(contextB, "Null ending context");
            Aver.Contains(finishingContexts, contextB.GetType().FullName, "Unexpected finishing context type");
            return contextB;
        }

        /// <summary>
        /// Gives the node context of the single selected node. It returns false when the service is
        /// not set or nothing is selected, and throws InvalidStateException for a multiple
        /// selection or a negative count.
        /// </summary>
        protected bool TryGetSelectedNode(out INodeInformation nodeInfo)
        {
            if (m_ObjectExplorerService == null)
            {
                nodeInfo = null;
                return false;
            }

            int count;
            INodeInformation[] nodes;
            m_ObjectExplorerService.GetSelectedNodes(out count, out nodes);
            Aver.NotNull(nodes, "ObjectExplorer gave me a null selection list!");
            // After this check, count and the array length agree, so each branch below can index
            // nodes or join them safely.
            Aver.Equals(nodes.Length, count, "ObjectExplorer lied to me about the number of selected nodes");

            if (count == 0)
            {
                nodeInfo = null;
                return false;
            }
            if (count == 1)
            {
                // The raw selected entry is a notification context, so it goes through
                // GetNodeContext before callers see it.
                nodeInfo = GetNodeContext(nodes[0]);
                return true;
            }
            if (count < 0)
            {
                throw new InvalidStateException("ObjectExplorer selected a negative number of nodes");
            }
            if (count > 1)
            {
                // The message lists every selected node's ToString, separated by commas, to show
                // what was selected.
                var nodesAsText = string.Join(",", Array.ConvertAll(nodes, x => x.ToString()));
                throw new InvalidStateException("Multiple node selection detected where not expected {0}", nodesAsText);
            }

            throw new InvalidStateException("ObjectExplorer confused me with its selection");
        }

        /// <summary>
        /// Builds the typed node from the parent chain, then fills the common fields. Name is
        /// overwritten only when a readable NodeName property exists; otherwise it keeps whatever
        /// ParseNodeInformationInner set. Path and Type come from the folder-or-URN type of each
        /// node.
        /// </summary>
        internal IObjectExplorerNode ParseNodeInformation(INodeInformation node)
        {
            IObjectExplorerNode result = ParseNodeInformationInner(node);

            string name;
            if (ReflectionUtils.TryGetPropertyValue<INodeInformation, string>(node, "NodeName", out name))
                result.Name = name;

            result.Path = ParseNodePath(node);
            result.Type = GetNodeType(node);
            return result;
        }

        /// <summary>
        /// Collects the type of each node from the given node up to the root, skips a type equal to
        /// the one just added, then reverses and joins with "/". For a chain whose types from the
        /// node upward are A, A, B, C the result is "C/B/A". Seeding the list with the node's own
        /// type makes the first loop pass always a duplicate.
        /// </summary>
        private string ParseNodePath(INodeInformation node)
        {
            var types = new List<string>();
            types.Add(GetNodeType(node));

            for (; node != null; node = node.Parent)
            {
                string type = GetNodeType(node);
                if (type != types.Last())
                    types.Add(type);
            }

            types.Reverse();
            return String.Join("/", types.ToArray());
        }

        /// <summary>
        /// A folder is named by its UniqueName, which is "" when absent. Any other node is named by
        /// the Type of its parsed URN.
        /// </summary>
        private string GetNodeType(INodeInformation node)
        {
            if (NodeIsFolder(node))
                return GetUniqueNameForNode(node);

            return GetUrnType(node.Context);
        }

        /// <summary>
        /// Walks from the node to the root, recording what each ancestor contributes, then picks
        /// the node class from the node's own URN type. Because the walk goes upward and each match
        /// overwrites the last, dbobj ends as the outermost database object on the chain. For
        /// example, a column under a table yields that table with the column's name.
        /// </summary>
        internal IObjectExplorerNode ParseNodeInformationInner(INodeInformation node)
        {
            INodeInformation databaseNode = null;
            IDatabaseObject dbobj = null;

            string columnName = null;
            string parameterName = null;

            FolderType folderType = default(FolderType);
            bool isPartOfSystemDatabase = false;
            INodeInformation context;

            for (context = node; context != null; context = context.Parent)
            {
                // Folders share their parent's URN, so they carry no object information and only
                // feed the folder type and system flag.
                if (NodeIsFolder(context))
                {
                    FolderType ft = GetFolderType(GetUniqueNameForNode(context));

                    // Only the nearest folder whose type is not the default sets folderType.
                    // Farther folders are ignored once it is set.
                    if (folderType == default(FolderType))
                        folderType = ft;

                    // Once any ancestor folder is a system folder, the flag stays true for the
                    // rest of the walk.
                    if (!isPartOfSystemDatabase)
                        isPartOfSystemDatabase = IsSystemFolder(ft);

                    continue;
                }

                string contextType = GetUrnType(context.Context);
                if (contextType == "Database")
                {
                    databaseNode = context;
                }
                else if (contextType == "Column")
                {
                    columnName = GetName(context);
                }
                else if (contextType == "Param")
                {
                    parameterName = GetName(context);
                }
                else if (UrnTypeIsDatabaseObject(contextType))
                {
                    dbobj = GetDatabaseObject(context);
                }
            }

            // Without a connection that ConnectionManager can convert, an empty ObjectExplorerNode
            // is returned and the walk results are discarded.
            object sqlConnInfo = ReflectionUtils.GetPropertyValue<object, object>(node, "Connection");

            IConnectionProperties conn;
            bool success = ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(sqlConnInfo, out conn);

            if (!success)
                return new ObjectExplorerNode();

            // Nodes outside any database, such as server-level nodes, get a plain node carrying
            // only the connection and folder information.
            if (databaseNode == null)
            {
                return new ObjectExplorerNode(conn, folderType, isPartOfSystemDatabase);
            }

            // Copies the connection with DatabaseName set from the database ancestor, so later
            // queries run against that database.
            conn = new ConnectionProperties(conn) { DatabaseName = databaseNode.Name };

            string type = GetUrnType(node.Context);

            // Checked before the switch because a folder's URN is its parent's. Without this, a
            // folder inside a table would be typed as that table.
            if (NodeIsFolder(node))
                return new ObjectExplorerFolderNode(conn, folderType, isPartOfSystemDatabase, GetFolderType(GetUniqueNameForNode(node)));

            switch (type)
            {
                case "Database":
                    return new ObjectExplorerDatabaseNode(conn, folderType, isPartOfSystemDatabase);

                case "Column":
                    return new ObjectExplorerColumnNode(conn, folderType, isPartOfSystemDatabase, dbobj, columnName);

                case "Param":
                    return new ObjectExplorerParameterNode(conn, folderType, isPartOfSystemDatabase, dbobj, parameterName);

                // URN types that are not known database objects fall back to a plain node with the
                // database connection.
                default:
                    if (!UrnTypeIsDatabaseObject(type))
                        return new ObjectExplorerNode(conn, folderType, isPartOfSystemDatabase);

                    return new ObjectExplorerObjectNode(conn, folderType, isPartOfSystemDatabase, dbobj);
            }
        }

        /// <summary>
        /// A node counts as a folder when it has a parent whose Context string equals its own. The
        /// root therefore never counts as one.
        /// </summary>
        private static bool NodeIsFolder(INodeInformation node)
        {
            return node.Parent != null && node.Context == node.Parent.Context;
        }

        /// <summary>
        /// Walks upward until a UniqueName of "SystemDatabases8090" or "Databases" is found. The
        /// nearest one decides the result, and it throws InvalidStateException when neither appears
        /// on the chain.
        /// </summary>
        private static bool IsPartOfSystemDatabase(INodeInformation node)
        {
            INodeInformation context = node;
            while (context != null)
            {
                object uniqueName = context["UniqueName"];
                switch ((string) uniqueName)
                {
                    case "SystemDatabases8090":
                        return true;
                    case "Databases":
                        return false;
                }
                context = context.Parent;
            }
            throw new InvalidStateException("Expected to find one of the database folders.");
        }

        /// <summary>
        /// Only nodes whose runtime type has exactly this full name are recognised. Any other tree
        /// node yields false and a null item.
        /// </summary>
        protected static bool TryGetNavigableItem(TreeNode treeNode, out INavigableItem navigableItem)
        {
            string treeNodeTypeName = treeNode.GetType().FullName;

            if (treeNodeTypeName == "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.ExplorerHierarchyNode")
            {
                // The containedItem field holds the navigable item for the selected node.
                navigableItem = ReflectionUtils.GetFieldValue<TreeNode, INavigableItem>(treeNode, "containedItem");                
                return true;
            }

            navigableItem = null;
            return false;
        }

        /// <summary>
        /// Null, empty or unknown unique names all map to FolderType.Unknown, so callers never see a
        /// missing key.
        /// </summary>
        protected virtual FolderType GetFolderType(string folderUniqueName)
        {
            if (string.IsNullOrEmpty(folderUniqueName))
                return FolderType.Unknown;

            if (s_FolderTypes.ContainsKey(folderUniqueName))
                return s_FolderTypes[folderUniqueName];

            return FolderType.Unknown;
        }

        /// <summary>
        /// These four folder types are the ones that mark a node as part of a system database in
        /// ParseNodeInformationInner.
        /// </summary>
        private bool IsSystemFolder(FolderType folderType)
        {
            return folderType == FolderType.SystemDatabases ||
                   folderType == FolderType.SystemTables ||
                   folderType == FolderType.SystemViews ||
                   folderType == FolderType.SystemStoredProcedures;
        }

        /// <summary>
        /// A missing UniqueName becomes "", which GetFolderType maps to Unknown. A non-string value
        /// makes the cast throw InvalidCastException.
        /// </summary>
        private string GetUniqueNameForNode(INodeInformation node)
        {
            object uniqueNameCandidate = node["UniqueName"];
            return (string)uniqueNameCandidate ?? "";
        }

        /// <summary>
        /// Each call builds a new URN object from the string; nothing is cached between calls.
        /// </summary>
        private string GetUrnType(string urn)
        {
            object ssmsUrn = ParseUrn(urn);
            return ReflectionUtils.GetPropertyValue<object, string>(ssmsUrn, "Type");
        }

        /// <summary>
        /// The result of the type lookup is ignored. An unmatched URN type, or a system function,
        /// leaves Type at the default ObjectType while Name and Schema are still read from the URN.
        /// </summary>
        private IDatabaseObject GetDatabaseObject(INodeInformation node)
        {
            object ssmsUrn = ParseUrn(node.Context);
            string urnType = ReflectionUtils.GetPropertyValue<object, string>(ssmsUrn, "Type");

            ObjectType ot;
            TryGetObjectTypeForUrnType(node, urnType, out ot);

            string name = ReflectionUtils.CallMethod<object, string, string>(ssmsUrn, "GetAttribute", "Name");
            string schema = ReflectionUtils.CallMethod<object, string, string>(ssmsUrn, "GetAttribute", "Schema");

            return new DatabaseObject
            {
                Name = name,
                Schema = schema,
                Type = ot
            };
        }

        /// <summary>
        /// Returns the URN's Name attribute, which is how column and parameter names are taken.
        /// </summary>
        protected string GetName(INodeInformation node)
        {
            object urn = ParseUrn(node.Context);
            return ReflectionUtils.CallMethod<object, string, string>(urn, "GetAttribute", "Name");
        }

        private object ParseUrn(string urn)
        {
            return ReflectionUtils.Create<string, object>(UrnType, urn);
        }

        /// <summary>
        /// User-defined functions are typed from the node's own properties, while every other URN
        /// type uses the dictionary. FunctionType 1 maps to a table function and 2 or 3 to a scalar
        /// function. Any other value throws ArgumentOutOfRangeException. System functions return
        /// false with the default ObjectType.
        /// </summary>
        protected virtual bool TryGetObjectTypeForUrnType(INodeInformation info, string urnType, out ObjectType objectType)
        {
            if (urnType == "UserDefinedFunction")
            {
                ReflectionUtils.CallMethod<INodeInformation, Type>(info, "GetService", typeof(Type));

                // The object could be in one of the system function folders, in which case we won't be able to match it
                // anyway, so just skip it.
                if (Equals(info["IsSystemObject"], true)) {
                    objectType = default(ObjectType);
                    return false;
                }

                // This is an unboxing cast, so a missing or non-int FunctionType throws here.
                int functionType = (int)info["FunctionType"];

                switch (functionType)
                {
                    case 1:
                        objectType = ObjectType.Function_UserDefinedFunction_Table;
                        return true;
                    case 2:
                    case 3:
                        objectType = ObjectType.Function_UserDefinedFunction_Scalar;
                        return true;
                    default:
                        throw new ArgumentOutOfRangeException("info", functionType, "Didn't understand function type");
                }
            }

            // TryGetValue sets objectType to the default and returns false for unknown URN types.
            return s_DatabaseObjectUrnTypes.TryGetValue(urnType, out objectType);
        }

        /// <summary>
        /// Must agree with TryGetObjectTypeForUrnType: UserDefinedFunction plus every dictionary
        /// key.
        /// </summary>
        private static bool UrnTypeIsDatabaseObject(string urnType)
        {
            return urnType == "UserDefinedFunction" || s_DatabaseObjectUrnTypes.ContainsKey(urnType);
        }

        [DoNotCaptureVariables]
        protected IObjectExplorerNodeWithAssociatedConnection ConvertServerNode(INodeInformation svrNode)
        {
            object sqlConnInfo = ReflectionUtils.GetPropertyValue<object, object>(svrNode, "Connection");
            IConnectionProperties conn;
            bool success = ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(sqlConnInfo, out conn);
            if (success)
                return new ObjectExplorerNode(conn);

            return null;
        }

        /// <summary>
        /// Compares the current server connections with the stored list, and stores the new list
        /// only when they differ. SequenceEqual uses each element's Equals and is order-sensitive.
        /// For example, stored [A, B] against new [B, A] counts as changed. A repeat call with no
        /// change returns false.
        /// </summary>
        protected bool HaveServerConnectionsChanged()
        {
            List<IConnectionProperties> newConnections = ServerNodes.Select(x => x.ConnectionProperties).ToList();
            bool changed = newConnections.Count != CurrentConnections.Count || !newConnections.SequenceEqual(CurrentConnections);
            if (changed)
            {
                CurrentConnections = newConnections;
                return true;
            }
            return false;
        }
    }
}
