using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.ObjectExplorer.NodeSelection
{
    /// <summary>
    /// What Object Explorer's tree nodes hold beyond a WinForms tree node: their navigable item, and the reading
    /// of the nodes below them.
    /// </summary>
    internal static class TreeNodeExtensions
    {
        /// <summary>
        /// Only the explorer's hierarchy nodes hold a navigable item (in their field "containedItem"); any other
        /// tree node, such as a placeholder, yields false and a null item.
        /// </summary>
        internal static bool TryGetNavigableItem(this TreeNode treeNode, out INavigableItem navigableItem)
        {
            if (treeNode.GetType().FullName == "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.ExplorerHierarchyNode")
            {
                navigableItem = ReflectionUtils.GetFieldValue<TreeNode, INavigableItem>(treeNode, "containedItem");
                return true;
            }
            navigableItem = null;
            return false;
        }

        /// <summary>
        /// Reads the nodes below the node now, through its EnumerateChildren(false); a node without that method is
        /// left as it is.
        /// </summary>
        internal static void EnumerateChildrenSynchronously(this TreeNode node)
        {
            MethodInfo enumerateChildren = node.GetType().GetMethod("EnumerateChildren", new Type[] { typeof(bool) });
            if (enumerateChildren != null)
            {
                enumerateChildren.Invoke(node, new object[] { false });
            }
        }
    }
}
