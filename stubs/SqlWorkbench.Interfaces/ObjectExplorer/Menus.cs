// Stand-in for SSMS's own assembly SqlWorkbench.Interfaces: the context menu of an Object Explorer node. A
// node's menu handler is its HierarchyObject, which lists the handlers that fill the menu in order (the
// default handler first); a WinForms menu handler adds its items where it stands in that list (SSMS 2005: the
// handlers added as its children follow the default one, with WinForms MenuItems).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    /// <summary>A handler of a node's context menu.</summary>
    public interface IMenuHandler
    {
        event EventHandler OnRefresh;

        void FillMenuCommands(IMenuCommandService menuCommands);

        void UpdateMenuCommandsStatus(MenuCommand menuCommand);

        void DoDefaultAction();

        void InvokeProperties();

        /// <summary>The node whose menu is shown.</summary>
        INodeInformation Parent { get; set; }

        /// <summary>The menu the handler stands for; null for a handler that adds WinForms items.</summary>
        CommandID ContextMenuID { get; }
    }

    /// <summary>A menu handler that adds WinForms menu items.</summary>
    public interface IWinformsMenuHandler
    {
#if SSMS2008R2 || SSMS2011
        /// <summary>The items to add for the selected node.</summary>
        ToolStripItem[] GetMenuItems();
#elif SSMS2005
        /// <summary>The items to add for the selected node.</summary>
        MenuItem[] GetMenuItems();
#endif
    }

    /// <summary>The menu handler of a node: the handlers of its context menu in order.</summary>
    public class HierarchyObject : IMenuHandler
    {
        private readonly ArrayList subMenus = new ArrayList();
        private readonly ArrayList menuItemsInOrder = new ArrayList();

        internal HierarchyObject(INodeInformation node)
        {
            Parent = node;
            menuItemsInOrder.Add(new DefaultMenuHandler { Parent = node });
        }

        public event EventHandler OnRefresh;

        public INodeInformation Parent { get; set; }

        public CommandID ContextMenuID
        {
            get { return null; }
        }

        public void FillMenuCommands(IMenuCommandService menuCommands)
        {
        }

        public void UpdateMenuCommandsStatus(MenuCommand menuCommand)
        {
        }

        public void DoDefaultAction()
        {
        }

        public void InvokeProperties()
        {
        }

#if SSMS2005
        private readonly List<IMenuHandler> children = new List<IMenuHandler>();

        /// <summary>Adds a handler whose items follow SSMS's own in the menu.</summary>
        public void AddChild(string name, IMenuHandler child)
        {
            children.Add(child);
        }

        /// <summary>The menu's items: SSMS's own, then each child handler's, after telling them the node.</summary>
        internal MenuItem[] MenuItems()
        {
            List<MenuItem> items = new List<MenuItem>();
            foreach (DefaultMenuHandler standard in menuItemsInOrder)
            {
                items.AddRange(standard.MenuItems(this));
            }
            foreach (IMenuHandler child in children)
            {
                child.Parent = Parent;
                IWinformsMenuHandler winforms = child as IWinformsMenuHandler;
                if (winforms != null)
                {
                    items.AddRange(winforms.GetMenuItems());
                }
            }
            return items.ToArray();
        }
#else
        /// <summary>The menu's items: each handler's in order, after telling the sub-menu handlers the node.</summary>
        internal ToolStripItem[] MenuItems()
        {
            foreach (IMenuHandler handler in subMenus)
            {
                handler.Parent = Parent;
            }
            List<ToolStripItem> items = new List<ToolStripItem>();
            foreach (object handler in menuItemsInOrder)
            {
                DefaultMenuHandler standard = handler as DefaultMenuHandler;
                IWinformsMenuHandler winforms = handler as IWinformsMenuHandler;
                if (standard != null)
                {
                    items.AddRange(standard.MenuItems(this));
                }
                else if (winforms != null)
                {
                    items.AddRange(winforms.GetMenuItems());
                }
            }
            return items.ToArray();
        }
#endif

        internal void Refreshed()
        {
            if (OnRefresh != null)
            {
                OnRefresh(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>SSMS's own items of a node's menu: Refresh.</summary>
    public class DefaultMenuHandler : IMenuHandler
    {
        private static readonly CommandID s_Menu = new CommandID(new Guid("b574f3b6-89b8-4b45-9255-e393c072441b"), 4);

        public event EventHandler OnRefresh;

        public INodeInformation Parent { get; set; }

        public CommandID ContextMenuID
        {
            get { return s_Menu; }
        }

        public void FillMenuCommands(IMenuCommandService menuCommands)
        {
        }

        public void UpdateMenuCommandsStatus(MenuCommand menuCommand)
        {
        }

        public void DoDefaultAction()
        {
        }

        public void InvokeProperties()
        {
        }

#if SSMS2005
        internal IEnumerable<MenuItem> MenuItems(HierarchyObject owner)
        {
            yield return new MenuItem("Refresh", delegate { Refresh(owner); });
        }
#else
        internal IEnumerable<ToolStripItem> MenuItems(HierarchyObject owner)
        {
            yield return new ToolStripMenuItem("Refresh", null, delegate { Refresh(owner); });
        }
#endif

        private void Refresh(HierarchyObject owner)
        {
            NodeContext node = Parent as NodeContext;
            node.Navigable.Refresh();
            owner.Refreshed();
            if (OnRefresh != null)
            {
                OnRefresh(this, EventArgs.Empty);
            }
        }
    }
}
