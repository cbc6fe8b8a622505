/*
 * Supplies the WinForms ToolStrip items that the shared menu builder asks for, and registers this
 * manager inside an Object Explorer HierarchyObject. Registration reads two ArrayList fields of
 * the hierarchy by name and adds this instance to both. In the ordered list, it places itself
 * immediately after one specific default menu handler when that handler is present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.Shared.Utils;
using ZalriLio.SharedSSMS.Menu;
using ToolStripItem=System.Windows.Forms.ToolStripItem;
using ZalriLio.SharedSSMS.Util;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using ToolStripSeparator=System.Windows.Forms.ToolStripSeparator;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    /// <summary>
    /// Provides unified access to the object explorer and query window context menu/toolbars.
    /// </summary>
    public sealed class MenuManager : MenuManagerShared<ToolStripItem>, IWinformsMenuHandler
    {
        protected override ToolStripItem CreateSeparator()
        {
            return new ToolStripSeparator();
        }

        /// <summary>
        /// Children are passed as an array so they appear as the submenu's drop-down entries;
        /// images are scaled to fit the item and centred.
        /// </summary>
        protected override ToolStripItem CreateSubMenuItem(ExplorerSubMenuItemBase item, List<ToolStripItem> childItems)
        {
            var button = new ToolStripMenuItem(item.ItemText, item.ToolStripImage, childItems.ToArray())
                             {
                                 ImageScaling = ToolStripItemImageScaling.SizeToFit,
                                 ImageAlign = ContentAlignment.MiddleCenter
                             };
            return button;
        }

        /// <summary>
        /// The item's OnAction is passed as the ToolStripMenuItem click handler, so clicking runs
        /// the action directly.
        /// </summary>
        protected override ToolStripItem CreateActionItem(ActionExplorerMenuItemBase item)
        {
            var button = new ToolStripMenuItem(item.ItemText, item.ToolStripImage, item.OnAction)
                             {
                                 ImageScaling = ToolStripItemImageScaling.SizeToFit,
                                 ImageAlign = ContentAlignment.MiddleCenter
                             };
            return button;
        }

        protected override void AddToMenu(HierarchyObject menuHierarchy)
        {
            AddChild(menuHierarchy);
        }
 
        /// <summary>
        /// Adds this manager to subMenus unconditionally. In menuItemsInOrder, it looks for the
        /// first entry that is an IMenuHandler with a context menu whose command GUID and ID 4
        /// match and whose runtime type is DefaultMenuHandler.
        /// </summary>
        private void AddChild(HierarchyObject hierarchy)
        {
            var subMenus = hierarchy.GetFieldValue<HierarchyObject, ArrayList>("subMenus");
            var menuItemsInOrder = hierarchy.GetFieldValue<HierarchyObject, ArrayList>("menuItemsInOrder");

            subMenus.Add(this);

            var ourIndex = -1;
            for (var i = 0; i < menuItemsInOrder.Count; ++i)
            {
                var item = menuItemsInOrder[i];
                var handler = item as IMenuHandler;
                if (handler != null && handler.ContextMenuID != null)
                {
                    var commandID = handler.ContextMenuID;
                    if (commandID.Guid.ToString() == "b574f3b6-89b8-4b45-9255-e393c072441b" && commandID.ID == 4
                        && handler.GetType().FullName == "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.DefaultMenuHandler")
                    {
                        ourIndex = i;
                        break;
                    }
                }
            }

            // With no matching handler, the manager goes to the end of the list; with a match at
            // index 2, it is inserted at index 3, directly after that handler.
            if (ourIndex == -1)
            {
                menuItemsInOrder.Add(this);
                return;
            }

            menuItemsInOrder.Insert(ourIndex + 1, this);
        }
    }
}
