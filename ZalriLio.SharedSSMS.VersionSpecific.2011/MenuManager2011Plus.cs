using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.SharedSSMS.Menu;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    /// <summary>
    /// Menu manager for SSMS 2011 and later: the explorer menu items as WinForms tool strip items, put on a
    /// node's menu right after SSMS's default menu handler.
    /// </summary>
    public abstract class MenuManager2011Plus : MenuManagerShared<ToolStripItem>, IWinformsMenuHandler
    {
        protected override ToolStripItem CreateSeparator()
        {
            return new ToolStripSeparator();
        }

        protected override ToolStripItem CreateSubMenuItem(ExplorerSubMenuItemBase item, List<ToolStripItem> childItems)
        {
            return new ToolStripMenuItem(item.ItemText, item.ToolStripImage, childItems.ToArray())
                       {
                           ImageScaling = ToolStripItemImageScaling.SizeToFit,
                           ImageAlign = ContentAlignment.MiddleCenter
                       };
        }

        protected override ToolStripItem CreateActionItem(ActionExplorerMenuItemBase item)
        {
            return new ToolStripMenuItem(item.ItemText, item.ToolStripImage, item.OnAction)
                       {
                           ImageScaling = ToolStripItemImageScaling.SizeToFit,
                           ImageAlign = ContentAlignment.MiddleCenter
                       };
        }

        /// <summary>
        /// Registers this manager in the hierarchy's private lists "subMenus" and "menuItemsInOrder", after
        /// the default menu handler, or at the end when that handler is not there.
        /// </summary>
        protected override void AddToMenu(HierarchyObject menuHierarchy)
        {
            var subMenus = menuHierarchy.GetFieldValue<HierarchyObject, ArrayList>("subMenus");
            var menuItemsInOrder = menuHierarchy.GetFieldValue<HierarchyObject, ArrayList>("menuItemsInOrder");
            subMenus.Add(this);

            for (var i = 0; i < menuItemsInOrder.Count; ++i)
            {
                var handler = menuItemsInOrder[i] as IMenuHandler;
                if (handler != null && handler.ContextMenuID != null
                    && handler.ContextMenuID.Guid.ToString() == "b574f3b6-89b8-4b45-9255-e393c072441b" && handler.ContextMenuID.ID == 4
                    && handler.GetType().FullName == "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.DefaultMenuHandler")
                {
                    menuItemsInOrder.Insert(i + 1, this);
                    return;
                }
            }
            menuItemsInOrder.Add(this);
        }
    }
}
