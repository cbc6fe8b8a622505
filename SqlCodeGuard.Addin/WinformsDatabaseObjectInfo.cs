/*
 * Builds the tree node for one database object with a fixed set of children: a placeholder, then
 * Referenced-by, Insert, Update, Delete and DDL nodes, each kept in a property. The TreeNode
 * properties are excluded from XML serialization.
 */
using System.Windows.Forms;
using SqlCodeGuard.Core;
using System.Xml.Serialization;

namespace SqlCodeGuard.Addin
{
    public class WinformsDatabaseObjectInfo
    {
        [XmlIgnore]
        public TreeNode Node { get; set; }
        [XmlIgnore]
        public TreeNode ReferencedByNode { get; set; }
        [XmlIgnore]
        public TreeNode InsertNode { get; set; }
        [XmlIgnore]
        public TreeNode UpdateNode { get; set; }
        [XmlIgnore]
        public TreeNode DeleteNode { get; set; }
        [XmlIgnore]
        public TreeNode DDLNode { get; set; }

        public WinformsDatabaseObjectInfo(SqlCodeGuard.Core.Database.DatabaseObject md, int index)
        {
            Node = new TreeNode(md.Name.ToString());
            Node.ImageIndex = index;
            Node.SelectedImageIndex = Node.ImageIndex;
            // The object node gets its own info object, separate from the one its group children
            // share.
            Node.Tag = new SqlCodeGuard.Core.Database.TreeViewNodeInfo(md);
            // A placeholder child is added first, ahead of the group nodes.
            Node.Nodes.Add(Constants.EMPTY_NODE_TEXT);
            ReferencedByNode = Node.Nodes.Add(Constants.REFERENCED_BY_NODE_TEXT);
            // The group nodes get ImageIndex -1 rather than the object's index.
            ReferencedByNode.ImageIndex = -1;
            var refnodeinfo = new SqlCodeGuard.Core.Database.TreeViewNodeInfo(md);
            // The Referenced-by node and the four action nodes share this one info object, which is
            // pre-marked as filled.
            refnodeinfo.Filled = true;
            ReferencedByNode.Tag = refnodeinfo;

            InsertNode = Node.Nodes.Add(Constants.INSERT_NODE_TEXT);
            InsertNode.ImageIndex = -1;
            InsertNode.Tag = refnodeinfo;
            UpdateNode = Node.Nodes.Add(Constants.UPDATE_NODE_TEXT);
            UpdateNode.ImageIndex = -1;
            UpdateNode.Tag = refnodeinfo;
            DeleteNode = Node.Nodes.Add(Constants.DELETE_NODE_TEXT);
            DeleteNode.ImageIndex = -1;
            DeleteNode.Tag = refnodeinfo;
            DDLNode = Node.Nodes.Add(Constants.DDL_NODE_TEXT);
            DDLNode.ImageIndex = -1;
            DDLNode.Tag = refnodeinfo;
        }
    }

}
