using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using ZalriLio.SharedSSMS.Menu;
using ZalriLio.SharedSSMS.ObjectExplorer;
using ZalriLio.Shared.Utils;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    /// <summary>
    /// Provides common implementation for handling menus.
    /// </summary>
    /// <typeparam name="T">Platform-specific menu item type</typeparam>
    public abstract class MenuManagerShared<T> : IObjectExplorerMenuManager, IMenuHandler where T : Component
    {
        private IList<ExplorerMenuItemBase> m_MenuItemBases;

        private readonly List<HierarchyObject> 
            m_HandledMenus        = new List<HierarchyObject>();

        /// <summary>
        /// Call any methods required to attach the menu to the specified hierarchy object
        /// </summary>
        /// <param name="menuHandler">Handler to add the menu to</param>
        protected abstract void AddToMenu(HierarchyObject menuHandler);

        /// <summary>
        /// Creates a separator item
        /// </summary>
        /// <returns>The separator menu item</returns>
        protected abstract T CreateSeparator();

        /// <summary>
        /// Creates a sub menu item corresponding to the given item containing the specified child items
        /// </summary>
        /// <param name="item">The explorer menu item to create</param>
        /// <param name="childItems">The items to sub owned by the action item</param>
        /// <returns>A platform-specific menu item</returns>
        protected abstract T CreateSubMenuItem(ExplorerSubMenuItemBase item, List<T> childItems);

        /// <summary>
        /// Creates a platform-specific action menu item
        /// </summary>
        /// <param name="item">The explorer menu item to create</param>
        /// <returns>A platform-specific menu item</returns>
        protected abstract T CreateActionItem(ActionExplorerMenuItemBase item);

        #region Implementation of IMenuHandler

        event EventHandler IMenuHandler.OnRefresh
        {
            // The add and remove accessors are empty, so handlers for OnRefresh are dropped and
            // the event is never raised.
            add { }
            remove { }
        }

        /// <summary> Adds the applicable menu commands based on the current node selection
        /// </summary>
        /// <param name="menuCommands">Menu command <see cref="IMenuCommandService"/> to be updated</param>
        public void FillMenuCommands(IMenuCommandService menuCommands)
        {
        }

        /// <summary> Updates the status for menu commands
        /// </summary>
        /// <param name="menuCommand">Menu command to be updated</param>
        public void UpdateMenuCommandsStatus(MenuCommand menuCommand)
        {
        }

        /// <summary>
        /// Invokes the default action
        /// </summary>
        public void DoDefaultAction()
        {
        }

        /// <summary>
        /// Invokes properties
        /// </summary>
        public void InvokeProperties()
        {
        }

        public INodeInformation Parent { get; set; }

        public CommandID ContextMenuID
        {
            get { return null; }
        }
#endregion

        /// <summary>
        /// Get the applicable menu items for the current selection.
        /// </summary>
        protected List<ExplorerMenuItemBase> GetApplicableMenuItems(IObjectExplorerNode oeNode)
        {
            // Firstly, build up our list of applicable menu items
            var menuItems = new List<ExplorerMenuItemBase>();
            foreach (ExplorerMenuItemBase item in ExplorerMenuItems)
            {
                if (item.AppliesTo(oeNode))
                    menuItems.Add(item);
            }
            return menuItems;
        }

        /// <summary>
        /// A list enabling submenu items and/or action menu events to be added
        /// </summary>
        public IList<ExplorerMenuItemBase> ExplorerMenuItems
        {
            // The list is created on first access, so registration can happen before any menu is
            // built. Items appear in the order they were added.
            get { return m_MenuItemBases ?? (m_MenuItemBases = new List<ExplorerMenuItemBase>());}
        }

        #region IObjectExplorerMenuManager members
        void IObjectExplorerMenuManager.AddToMenuIfNeeded(object menuHandlerObject)
        {
            var menuHandler = (HierarchyObject) menuHandlerObject;
            // Each hierarchy object is attached only once. It is attached only if some item
            // applies to the node selected at that moment, so a node first seen with no applicable
            // items may be attached on a later call.
            if (!m_HandledMenus.Contains(menuHandler) && GetMenuItems().Length > 0)
            {
                AddToMenu(menuHandler);
                m_HandledMenus.Add(menuHandler);
            }
        }

        /// <summary>
        /// Gets the applicable menu items based on the current node selection
        /// </summary>
        /// <returns>the applicable menu items</returns>
        public T[] GetMenuItems()
        {
            IObjectExplorerNode oeNode = SharedSSMS.ObjectExplorer.ObjectExplorer.ObjectExplorerSelection;
            var menuItems = GetApplicableMenuItems(oeNode);

            // An empty array, rather than a pair of separators, means AddToMenuIfNeeded skips
            // nodes that have no applicable items.
            if (menuItems.Count == 0)
                return new T[0];

            // Underneath that are all the user defined menu items.
            var list = new List<T>();
            // The separators on both sides keep the registered items apart from the menu's own
            // entries, so 3 applicable items give 5 entries.
            list.Add(CreateSeparator());
            list.AddRange(WrapMenuItems(menuItems, oeNode));
            list.Add(CreateSeparator());

            return list.ToArray();
        }
        #endregion

        private List<T> WrapMenuItems(IEnumerable<ExplorerMenuItemBase> applicableMenuItems, IObjectExplorerNode oeNode)
        {
            var list = new List<T>();

            // Add our applicable menuitems to the list of items to be added to the menu
            foreach (ExplorerMenuItemBase item in applicableMenuItems)
            {
                // The tests run in order and the first match wins, so a type deriving from more
                // than one of these bases is handled by the earliest branch.
                var actionItemBase = item as ActionExplorerMenuItemBase;
                var subMenuItemBase = item as ExplorerSubMenuItemBase;
                var separatorMenuItemBase = item as ExplorerMenuSeparatorBase;
                var dynamicMenuItemListBase = item as DynamicMenuItemListBase;

                if (actionItemBase != null)
                {
                    var newActionItem = CreateActionItem(actionItemBase);
                    list.Add(newActionItem);
                }
                else if (subMenuItemBase != null)
                {
                    // Submenus recurse with the same node, so children are filtered by their own
                    // GetApplicableChildren at every level. A submenu with no applicable children
                    // is still created, with an empty list.
                    var subMenuItems = WrapMenuItems(subMenuItemBase.GetApplicableChildren(oeNode), oeNode);
                    var newSubMenuItem = CreateSubMenuItem(subMenuItemBase, subMenuItems);
                    list.Add(newSubMenuItem);
                }
                else if (separatorMenuItemBase != null)
                {
                    var separator = CreateSeparator();
                    list.Add(separator);
                }
                else if (dynamicMenuItemListBase != null)
                {
                    // The children of a dynamic list are flattened into the current level rather
                    // than nested under a submenu.
                    var wrappedItems = WrapMenuItems(dynamicMenuItemListBase.GetApplicableChildren(oeNode), oeNode);
                    foreach (var wrappedItem in wrappedItems)
                    {
                        list.Add(wrappedItem);
                    }
                }
                else
                {
                    // An item type that matches none of the four bases stops the whole menu from
                    // being built instead of being left out quietly.
                    throw new InvalidStateException("Didn't know how to handle menu item {0}", item);
                }
            }
            return list;
        }
    }
}
