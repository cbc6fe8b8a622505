/*
 * Attaches Windows Forms tree nodes to database objects and chooses image indexes for them.
 * CreateTreeviewNodes stores a WinformsDatabaseObjectInfo in the object's Tag. SetImageIndexes and
 * Node later read that Tag back, so CreateTreeviewNodes must run for an object first. The image
 * index depends on the object's Type string and on whether the object has unparsed code.
 */
namespace SqlCodeGuard.Addin
{
    using System.Windows.Forms;
    using SqlCodeGuard.Core;
    using SqlCodeGuard.Core.Database;
    
    public class WinformsDatabaseObjectHelper
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public WinformsDatabaseObjectHelper()
        {
        }
        
        public static void CreateTreeviewNodes(DatabaseObject md)
        {
            md.Tag = new WinformsDatabaseObjectInfo(md, GetImageIndex(md));
        }

        /// <summary>
        /// Objects with unparsed code get their type's _UNPARSED index; parsed objects, and types
        /// with no unparsed index, use the normal switch, where any unlisted type gets 4. For
        /// example, a parsed "View" gets VIEW_IMAGE_INDEX and an unparsed one gets VIEW_UNPARSED.
        /// </summary>
        public static int GetImageIndex(DatabaseObject md)
        {

            if (md.HaveUnparsed)
            {
                switch (md.Type)
                {
                    case "StoredProcedure":
                        return Constants.PROC_UNPARSED;
                    case "Trigger":
                        return Constants.TRIGGER_UNPARSED;
                    case "CheckConstraint":
                    case "DefaultConstraint":
                        return Constants.CONSTRAINT_UNPARSED;
                    case "ForeignKey":
                        return Constants.FOREIGNKEY_UNPARSED;
                    case "UserDefinedFunction":
                        return Constants.FUNCTION_UNPARSED;
                    case "View":
                        return Constants.VIEW_UNPARSED;
                    case "Table":
                        return Constants.TABLE_UNPARSED;
                }
            }
            switch (md.Type)
            {
                case "StoredProcedure":
                    return Constants.PROCEDURE_IMAGE_INDEX;
                case "Table":
                    return Constants.TABLE_IMAGE_INDEX;
                case "CheckConstraint":
                case "DefaultConstraint":
                    return Constants.CONSTRAINT_IMAGE_INDEX;
                case "ForeignKey":
                    return Constants.FK_IMAGE_INDEX;
                case "Trigger":
                    return Constants.TRIGGER_IMAGE_INDEX;
                case "View":
                    return Constants.VIEW_IMAGE_INDEX;
                case "UserDefinedFunction":
                    return Constants.FUNCTION_IMAGE_INDEX;
                default:
                    return 4;
            }



        }

        public static void SetImageIndexes(DatabaseObject md)
        {
            // Tag must hold a WinformsDatabaseObjectInfo, or this cast throws.
            TreeNode node = ((WinformsDatabaseObjectInfo)md.Tag).Node;

            // if you not create control on main thread, need create additional method for this block
            if (node != null && node.TreeView != null && node.TreeView.InvokeRequired)
            {
                // Re-enters this same method on the tree view's thread through Invoke and returns,
                // so the update below runs only on that thread; a node not yet in a tree view is
                // updated directly.
                node.TreeView.Invoke(new SetImageIndexesDelegate(SetImageIndexes), md);
                return;
            }

            if (node != null)
            {
                node.ImageIndex = GetImageIndex(md);
                // The selected image is kept the same as the normal image.
                node.SelectedImageIndex = node.ImageIndex;
            }
        }

        public static TreeNode Node(DatabaseObject md)
        {
            // Returns the node that CreateTreeviewNodes stored for the object.
            return (md.Tag as WinformsDatabaseObjectInfo).Node;
        }

        private delegate void SetImageIndexesDelegate(DatabaseObject md);
    }

}
