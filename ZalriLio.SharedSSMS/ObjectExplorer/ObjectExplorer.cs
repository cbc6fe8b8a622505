using System;
using System.Collections.Generic;
using EnvDTE80;
using ZalriLio.SharedSSMS.ObjectExplorer;
using ZalriLio.SharedSSMS.Util;
using ZalriLio.Shared.Utils.SmartAssembly;

using System.Data.SqlClient;

namespace ZalriLio.SharedSSMS.ObjectExplorer
{
    /// <summary>
    /// Static facade over the implementation chosen by VersionSpecificClass; every member forwards
    /// to that instance, so behaviour depends on which implementation it supplies.
    /// </summary>
    public class ObjectExplorer : VersionSpecificClass<IObjectExplorer>
    {
        /// <summary>
        /// Private so the type is used only through its static members.
        /// </summary>
        private ObjectExplorer()
        {
        }

        /// <summary>
        /// Subscriptions go straight onto the implementation's event, so removing a handler must go
        /// through this same facade to reach the same event.
        /// </summary>
        public static event EventHandler<ObjectExplorerSelectionChangedEvent> OnSelectionChanged
        {
            add { Implementation.OnSelectionChanged += value; }
            remove { Implementation.OnSelectionChanged -= value; }
        }

        /// <summary>
        /// Same forwarding as OnSelectionChanged, for changes to the set of open connections.
        /// </summary>
        public static event EventHandler<ObjectExplorerConnectionsChangedEvent> OnConnectionsChanged
        {
            add { Implementation.OnConnectionsChanged += value; }
            remove { Implementation.OnConnectionsChanged -= value; }
        }

        public static IObjectExplorerNode ObjectExplorerSelection
        {
            get { return Implementation.ObjectExplorerSelection; }
        }

        public static void HookUpEvents()
        {
            Implementation.HookUpEvents();
        }

        /// <summary>
        /// Overload for callers that already hold the DTE2 application object.
        /// </summary>
        public static void HookUpEvents(DTE2 application)
        {
            Implementation.HookUpEvents(application);
        }

        /// <summary>
        /// Counterpart of HookUpEvents; it forwards to the same implementation.
        /// </summary>
        public static void UnHookEvents()
        {
            Implementation.UnHookEvents();
        }

        /// <summary>
        /// Returns the nodes that represent servers. A server node is a node returned that
        /// represents the connection (or server in Object Explorer parlance) to a given
        /// SQL Server instance. The topmost level of hierarchic objects in Object Explorer.
        /// </summary>
        public static IEnumerable<IObjectExplorerNodeWithAssociatedConnection> ServerNodes
        {
            [DoNotCaptureVariables]
            get { return Implementation.ServerNodes; }
        }

        /// <summary>
        /// Refresh the database node (the folder called "Databases") that should be found immediately under any
        /// object that is returned by the ServerNodes property
        /// </summary>
        public static void RefreshDatabasesOnlyIn2008R2()
        {
            Implementation.RefreshDatabasesOnlyIn2008R2();
        }

        /// <summary>
        /// Get the set of nodes representing databases belonging to the specified server node.
        /// If a non-server node is specified, no databases will be returned.
        /// </summary>
        [DoNotCaptureVariables]
        public static IEnumerable<IObjectExplorerDatabaseNode> GetDatabasesFromServerNode(IObjectExplorerNodeWithAssociatedConnection serverNode)
        {
            return Implementation.GetDatabasesFromServerNode(serverNode);
        }

        /// <summary>
        /// Selects an object in object explorer, by navigating through the hierarchy. 
        /// Select(db) will bring up databases, select the required database whilst collapsing everything for the other databases.
        /// Select(db, tables) will bring up the tables, expanding everything to this point.
        /// Select(db, tables, tableA) will bring up Table A such that you can see the name Table A, not just an expando icon.
        /// </summary>
        [DoNotCaptureVariables]
        public static void Select(IName name, string connString)
        {
            // The connection string is parsed once here, and only the fields below are copied; any
            // other keywords in it are not passed on.
            SqlConnectionStringBuilder stringBuilder = new SqlConnectionStringBuilder(connString);
            ConnectionProperties properties = new ConnectionProperties();
            properties.ApplicationName = stringBuilder.ApplicationName;
            // InitialCatalog supplies the database name, so a string without a catalog yields the
            // builder's empty value.
            properties.DatabaseName = stringBuilder.InitialCatalog;
            properties.IntegratedSecurity = stringBuilder.IntegratedSecurity;
            properties.Password = stringBuilder.Password;
            properties.ServerName = stringBuilder.DataSource;
            properties.UserName = stringBuilder.UserID;
            // Navigation is delegated with the rebuilt properties rather than the raw string.
            Implementation.Select(name, properties);
        }

       
    }
}
