using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.ObjectExplorer.NodeSelection
{
    /// <summary>
    /// Hands out Object Explorer's tree nodes as SSMS 2008 R2 and later keep them: the service's tree view (its
    /// property "Tree"), with one hierarchy per connected server in the tree's "Hierarchies".
    /// </summary>
    internal class ObjectExplorerTreeNodeProvider2008R2Plus
    {
        private readonly IObjectExplorerService m_ObjectExplorerService;

        internal ObjectExplorerTreeNodeProvider2008R2Plus(IObjectExplorerService objectExplorerService)
        {
            m_ObjectExplorerService = objectExplorerService;
        }

        /// <summary>
        /// The server nodes at the top of the tree, read each time so servers connected since are included.
        /// </summary>
        internal IEnumerable<TreeNode> ServerNodes
        {
            get
            {
                object tree = ReflectionUtils.GetPropertyValue<object, object>(m_ObjectExplorerService, "Tree");
                var hierarchies = ReflectionUtils.GetPropertyValue<object, IDictionary>(tree, "Hierarchies");
                return hierarchies.Values.Cast<IExplorerHierarchy>().Select(h => (TreeNode)h.Root).ToList();
            }
        }

        /// <summary>
        /// The nodes below a node, read first where the tree has not read them yet.
        /// </summary>
        internal IEnumerable<TreeNode> Children(TreeNode node)
        {
            node.EnumerateChildrenSynchronously();
            return node.Nodes.Cast<TreeNode>().ToList();
        }
    }
}
