using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.SharedSSMS.Menu;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    /// <summary>
    /// Menu manager for this version of SSMS. Builds the context menus containing Action groups
    /// and maps Action Items to menu clicks.
    /// </summary>
    public sealed class MenuManager : MenuManagerShared<MenuItem>, IWinformsMenuHandler
    {
        /// <summary>
        /// Creates a separator in a menu.
        /// </summary>
        /// <returns>Separator menu item.</returns>
        protected override MenuItem CreateSeparator()
        {
            // In WinForms a caption of "-" is drawn as a separator line.
            return new MenuItem("-");
        }

        /// <summary>
        /// Creates a submenu item.
        /// This is used for menus with several sub-menu items
        /// </summary>
        /// <param name="item">The base item from which to create the menu item.</param>
        /// <param name="childItems">Any child items.</param>
        /// <returns>Menu item created from the base class.</returns>
        protected override MenuItem CreateSubMenuItem(ExplorerSubMenuItemBase item, List<MenuItem> childItems)
        {
            // The menu items are owner-drawn, so the base item's measure and draw handlers must
            // both be attached. Without them the item has no size or appearance.
            var subMenuItem = new MenuItem(item.ItemText, childItems.ToArray()) { OwnerDraw = true };
            subMenuItem.MeasureItem += item.OnMeasure;
            subMenuItem.DrawItem += item.OnDraw;
            return subMenuItem;
        }

        /// <summary>
        /// Creates a menu item representing an action.
        /// </summary>
        /// <param name="item">The base item from which to create the menu item.</param>
        /// <returns>Menu item created from the base class.</returns>
        protected override MenuItem CreateActionItem(ActionExplorerMenuItemBase item)
        {
            var menuItem = new MenuItem(item.ItemText) { OwnerDraw = true };
            // Clicks are sent to the base item's action. Only action items get a Click handler,
            // and submenus only open their children.
            menuItem.Click += item.OnAction;
            menuItem.MeasureItem += item.OnMeasure;
            menuItem.DrawItem += item.OnDraw;
            return menuItem;
        }

        protected override void AddToMenu(HierarchyObject menuHierarchy)
        {
            // Registers this manager under the object explorer node with an empty child name, so
            // that its menu shows up in that node's context menu.
            menuHierarchy.AddChild("", this);
        }
    }
}
