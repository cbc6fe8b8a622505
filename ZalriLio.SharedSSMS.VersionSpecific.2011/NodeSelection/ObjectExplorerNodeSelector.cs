using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.SharedSSMS.Interface;
using ZalriLio.SharedSSMS.ObjectExplorer.Names;

namespace ZalriLio.SharedSSMS.ObjectExplorer.NodeSelection
{
    /// <summary>
    /// Selects the Object Explorer node of a name: it finds the server's node, walks down by the invariant names
    /// of the name's path, opening each node on the way, and selects the node at the end.
    /// </summary>
    internal class ObjectExplorerNodeSelector
    {
        private readonly ObjectExplorerTreeNodeProvider2008R2Plus m_TreeNodeProvider;

        internal ObjectExplorerNodeSelector(ObjectExplorerTreeNodeProvider2008R2Plus treeNodeProvider)
        {
            m_TreeNodeProvider = treeNodeProvider;
        }

        /// <summary>
        /// Selects the name's node under the first server connected with the same server and login; nothing is
        /// selected when no such server is connected or its tree does not hold the name.
        /// </summary>
        internal void Select(IName name, IConnectionProperties connProp)
        {
            TreeNode serverNode = m_TreeNodeProvider.ServerNodes.FirstOrDefault(n => IsServerOf(n, connProp));
            if (serverNode == null)
                return;

            // The first of the name's possible places that the tree holds wins.
            TreeNode node = InvariantNamePaths.Of(name).Select(path => Find(serverNode, path, 0)).FirstOrDefault(n => n != null);
            if (node == null)
                return;

            node.EnsureVisible();
            node.TreeView.SelectedNode = node;
            node.TreeView.Select();
        }

        /// <summary>
        /// The node at the end of the path below node, from the path's step on. A step names a child by its
        /// invariant name (null: any child); a step that no child has is looked for inside the child folders,
        /// such as System Databases or System Tables.
        /// </summary>
        private TreeNode Find(TreeNode node, IList<string> path, int step)
        {
            if (step == path.Count)
                return node;

            var children = new List<KeyValuePair<TreeNode, INavigableItem>>();
            foreach (TreeNode child in m_TreeNodeProvider.Children(node))
            {
                INavigableItem item;
                if (child.TryGetNavigableItem(out item))
                    children.Add(new KeyValuePair<TreeNode, INavigableItem>(child, item));
            }

            var named = children.Where(c => path[step] == null || c.Value.Context.InvariantName == path[step]).ToList();
            if (named.Count > 0)
                return named.Select(c => Find(c.Key, path, step + 1)).FirstOrDefault(n => n != null);

            return children.Where(c => c.Value.GetType().Name == "StaticNavigableItem")
                .Select(c => Find(c.Key, path, step)).FirstOrDefault(n => n != null);
        }

        /// <summary>
        /// Whether the server node is connected with the connection's server and login: with integrated security
        /// on both sides the server name alone decides, otherwise server, security mode, user and password.
        /// </summary>
        private static bool IsServerOf(TreeNode serverNode, IConnectionProperties connProp)
        {
            INavigableItem item;
            IConnectionProperties serverProp;
            if (!serverNode.TryGetNavigableItem(out item)
                || !VersionSpecific.ConnectionManager.TryConvertConnectionPropertiesFromSqlConnectionInfoWithConnection(((INodeContext)item.Context).Connection, out serverProp))
                return false;

            if (connProp.IntegratedSecurity && serverProp.IntegratedSecurity)
                return connProp.ServerName == serverProp.ServerName;
            return connProp.ServerName == serverProp.ServerName && connProp.IntegratedSecurity == serverProp.IntegratedSecurity
                && connProp.UserName == serverProp.UserName && connProp.Password == serverProp.Password;
        }
    }
}
