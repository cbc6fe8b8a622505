// Stand-in for the SSMS 2012+ plug-in host's side of ZalriLio.SIPFrameworkShared: it loads a plug-in
// (ISsmsAddin) into the host, hands it the functionality provider, turns its global commands into host
// commands (run by name, from menus and key bindings), builds its main-menu submenu and its tool bar
// items, keeps its Object Explorer menu items and reports Object Explorer nodes to it.
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using ZalriLio.SIPFrameworkShared;

namespace HostStandIn
{
    public sealed class PluginHost : ISsmsFunctionalityProvider4, IMenuBar
    {
        private readonly Host host;
        private readonly ISsmsAddin plugin;
        private readonly AddInObject addIn;
        private readonly List<SimpleOeMenuItemBase> objectExplorerItems = new List<SimpleOeMenuItemBase>();
        private CommandBarObject toolBar;

        /// <summary>Loads the plug-in: its OnLoad gets this provider.</summary>
        public PluginHost(Host host, ISsmsAddin plugin)
        {
            this.host = host;
            this.plugin = plugin;
            addIn = new AddInObject((DteObject)ComObject.Unwrap(host.Dte), plugin.GetType().FullName, plugin);
            plugin.OnLoad(this);
        }

        public object SsmsDte2
        {
            get { return host.Dte; }
        }

        public object SsmsAddinInstance
        {
            get { return addIn.Proxy; }
        }

        public IMenuBar MenuBar
        {
            get { return this; }
        }

        public IMenuBuilder MainMenu
        {
            get { return new MenuBuilder(host, host.Bars.get_Item("MenuBar"), null); }
        }

        /// <summary>The node last reported to the plug-in.</summary>
        public ObjectExplorerNodeDescriptorBase SelectedNode { get; private set; }

        /// <summary>A host command of that name that runs the plug-in's command.</summary>
        public void AddGlobalCommand(ISharedCommand command)
        {
            Register(command);
        }

        /// <summary>A button on the plug-in's tool bar, shown under the menu bar.</summary>
        public void AddToolbarItem(ISharedCommand command)
        {
            if (toolBar == null)
            {
                toolBar = host.Bars.Add(plugin.GetType().Namespace, null, null, false);
                toolBar.Visible = true;
            }
            Register(command).AddControl(toolBar, toolBar.Controls.Count + 1);
        }

        public void AddTopLevelMenuItem(SimpleOeMenuItemBase menuItem)
        {
            objectExplorerItems.Add(menuItem);
        }

        /// <summary>Tells the plug-in that this Object Explorer node is now selected.</summary>
        public void ReportNode(ObjectExplorerNodeDescriptorBase node)
        {
            SelectedNode = node;
            plugin.OnNodeChanged(node);
        }

        /// <summary>The Object Explorer menu of the selected node: the items that apply, a submenu's children as "submenu/child".</summary>
        public IList<string> ObjectExplorerMenu()
        {
            var texts = new List<string>();
            foreach (SimpleOeMenuItemBase item in objectExplorerItems.Where(i => i.AppliesTo(SelectedNode)))
            {
                SubmenuSimpleOeMenuItemBase submenu = item as SubmenuSimpleOeMenuItemBase;
                if (submenu == null)
                    texts.Add(item.ItemText);
                else
                    texts.AddRange(submenu.GetApplicableChildren(SelectedNode).Select(c => item.ItemText + "/" + c.ItemText));
            }
            return texts;
        }

        /// <summary>Chooses an item of ObjectExplorerMenu() for the selected node.</summary>
        public void ChooseObjectExplorerMenuItem(string text)
        {
            foreach (SimpleOeMenuItemBase item in objectExplorerItems.Where(i => i.AppliesTo(SelectedNode)))
            {
                SubmenuSimpleOeMenuItemBase submenu = item as SubmenuSimpleOeMenuItemBase;
                IEnumerable<SimpleOeMenuItemBase> choices = submenu == null ? new[] { item } : submenu.GetApplicableChildren(SelectedNode);
                foreach (ActionSimpleOeMenuItemBase action in choices.OfType<ActionSimpleOeMenuItemBase>())
                {
                    if ((submenu == null ? string.Empty : item.ItemText + "/") + action.ItemText == text)
                    {
                        action.OnAction(SelectedNode);
                        return;
                    }
                }
            }
            throw new KeyNotFoundException(text);
        }

        private CommandObject Register(ISharedCommand command)
        {
            CommandObject hostCommand = host.CommandList.Find(command.Name);
            if (hostCommand == null)
            {
                hostCommand = new CommandObject(host, command.Name, command.Caption, null,
                    vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled);
                hostCommand.Run = command.Execute;
                host.CommandList.List.Add(hostCommand);
            }
            return hostCommand;
        }

        /// <summary>Builds a submenu of host commands on a bar.</summary>
        private sealed class MenuBuilder : IMenuBuilder
        {
            private readonly Host host;
            private readonly CommandBarObject bar;
            private readonly MenuBuilder parent;

            internal MenuBuilder(Host host, CommandBarObject bar, MenuBuilder parent)
            {
                this.host = host;
                this.bar = bar;
                this.parent = parent;
            }

            public IMenuBuilder BeginSubmenu(string caption, string name)
            {
                CommandBarObject submenu = new CommandBarObject(host, name);
                bar.Controls.Insert(new CommandBarControlObject(host, caption, null, submenu), bar.Controls.Count + 1);
                return new MenuBuilder(host, submenu, this);
            }

            public IMenuBuilder AddCommand(string commandName)
            {
                host.CommandList.Find(commandName).AddControl(bar, bar.Controls.Count + 1);
                return this;
            }

            public IMenuBuilder EndSubmenu()
            {
                return parent;
            }
        }
    }
}
