// Stand-in for SSMS's Object Explorer service and its nodes (SqlWorkbench.Interfaces
// IObjectExplorerService, INodeInformation, INodeContext), reached through ServiceCache: the selection
// is one node under a server connection, whose parents are the nodes of the shorter URNs above it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace HostStandIn
{
    /// <summary>The host's services, as ServiceCache.ServiceProvider hands them out.</summary>
    internal sealed class ServiceProvider : IServiceProvider
    {
        internal readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        public object GetService(Type serviceType)
        {
            object service;
            Services.TryGetValue(serviceType, out service);
            return service;
        }
    }

    /// <summary>Object Explorer with its current selection.</summary>
    internal sealed class ObjectExplorerService : IObjectExplorerService
    {
        internal Node Selected;

        public void GetSelectedNodes(out int count, out INodeInformation[] nodes)
        {
            nodes = Selected == null ? new INodeInformation[0] : new INodeInformation[] { Selected };
            count = nodes.Length;
        }

        /// <summary>Selects the node of a URN, e.g. Server[@Name='x']/Database[@Name='y'], under a connection.</summary>
        internal void Select(SqlOlapConnectionInfoBase connection, string urn)
        {
            Node node = null;
            StringBuilder path = new StringBuilder();
            foreach (string step in Steps(urn))
            {
                path.Append(path.Length == 0 ? string.Empty : "/").Append(step);
                node = new Node(connection, path.ToString(), node);
            }
            Selected = node;
        }

        /// <summary>The steps of a URN: split at each slash outside quoted names ('' is a quote inside one).</summary>
        private static IEnumerable<string> Steps(string urn)
        {
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < urn.Length; i++)
            {
                if (urn[i] == '\'')
                {
                    quoted = !quoted;
                }
                else if (urn[i] == '/' && !quoted)
                {
                    yield return urn.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return urn.Substring(start);
        }

        /// <summary>One Object Explorer node.</summary>
        internal sealed class Node : INodeInformation, INodeContext
        {
            internal Node(SqlOlapConnectionInfoBase connection, string context, Node parent)
            {
                Connection = connection;
                Context = context;
                Parent = parent;
            }

            public INodeInformation Parent { get; private set; }

            public SqlOlapConnectionInfoBase Connection { get; private set; }

            public string Context { get; private set; }

            /// <summary>The name in the URN's last step (its @Name).</summary>
            public string Name
            {
                get
                {
                    string step = Steps(Context).Last();
                    int at = step.IndexOf("@Name='", StringComparison.Ordinal);
                    return at < 0 ? step : step.Substring(at + 7, step.LastIndexOf('\'') - at - 7).Replace("''", "'");
                }
            }

            public string InvariantName
            {
                get { return Name; }
            }

            /// <summary>The kind in the URN's last step (e.g. Server, Database).</summary>
            public string ViewIdentity
            {
                get { return Steps(Context).Last().Split('[')[0]; }
            }

            /// <summary>The selection's nodes carry no other properties.</summary>
            public object this[string name]
            {
                get { return null; }
            }

            public object GetService(Type serviceType)
            {
                return null;
            }
        }
    }
}
