// Stand-in for the host's tool bars and the building of bars (Microsoft.VisualStudio.CommandBars
// CommandBars.Add and enumeration, CommandBar.Visible/RowIndex, CommandBarControls.Add of a popup,
// CommandBarControl.Type/Index/BeginGroup/Delete): a bar added to CommandBars is a tool bar, shown
// under the menu bar of the host's main window while it is visible; the editor's context menu bar is
// the documents' context menu.
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.CommandBars;

namespace HostStandIn
{
    internal sealed partial class CommandBarsObject
    {
        /// <summary>The host, reached through the menu bar (always the first bar).</summary>
        private Host Host
        {
            get { return All[0].Controls.Host; }
        }

        public IEnumerator GetEnumerator()
        {
            return All.Select(b => b.Proxy).ToList().GetEnumerator();
        }

        /// <summary>Adds a tool bar, hidden until made visible.</summary>
        public CommandBarObject Add(object name, object position, object menuBar, object temporary)
        {
            return new CommandBarObject(Host, (string)name) { IsToolBar = true };
        }
    }

    internal sealed partial class CommandBarObject
    {
        private bool visible;

        /// <summary>True for a bar added to CommandBars, shown as a tool bar.</summary>
        internal bool IsToolBar;

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                Controls.Host.MenuChanged();
            }
        }

        public int RowIndex { get; set; }
    }

    internal sealed partial class CommandBarControlsObject
    {
        internal Host Host
        {
            get { return host; }
        }

        /// <summary>Adds an empty popup at a 1-based position (at the end when none is given); only popups are made.</summary>
        public CommandBarControlObject Add(object type, object id, object parameter, object before, object temporary)
        {
            if (!(type is MsoControlType) || (MsoControlType)type != MsoControlType.msoControlPopup)
            {
                throw new NotImplementedException("The host stand-in adds popups only.");
            }
            CommandBarControlObject popup = new CommandBarControlObject(host, string.Empty, null, new CommandBarObject(host, string.Empty));
            Insert(popup, before is int ? (int)before : List.Count + 1);
            return popup;
        }
    }

    internal sealed partial class CommandBarControlObject
    {
        public MsoControlType Type
        {
            get { return CommandBar != null ? MsoControlType.msoControlPopup : MsoControlType.msoControlButton; }
        }

        /// <summary>The 1-based position on its bar.</summary>
        public int Index
        {
            get { return Owner.Controls.List.IndexOf(this) + 1; }
        }

        public bool BeginGroup { get; set; }

        /// <summary>Removes the control from its bar; a popup's bar and the bars within it go too.</summary>
        public void Delete(object temporary)
        {
            Owner.Controls.List.Remove(this);
            RemoveBars(this);
            host.MenuChanged();
        }

        private CommandBarObject Owner
        {
            get { return host.Bars.All.First(b => b.Controls.List.Contains(this)); }
        }

        private void RemoveBars(CommandBarControlObject control)
        {
            if (control.CommandBar != null)
            {
                host.Bars.All.Remove(control.CommandBar);
                control.CommandBar.Controls.List.ForEach(RemoveBars);
            }
        }
    }

    internal sealed partial class MainForm
    {
        private readonly ContextMenuStrip editorMenu = new ContextMenuStrip();
        private ToolStrip toolBars;

        /// <summary>One strip under the menu bar holding the buttons of the visible tool bars, each run's group apart.</summary>
        private void BuildToolBars()
        {
            if (toolBars == null)
            {
                toolBars = new ToolStrip();
                Controls.Add(toolBars);
                Controls.SetChildIndex(toolBars, 1);
            }
            toolBars.Items.Clear();
            foreach (CommandBarObject bar in host.Bars.All.Where(b => b.IsToolBar && b.Visible).OrderBy(b => b.RowIndex))
            {
                if (toolBars.Items.Count > 0)
                {
                    toolBars.Items.Add(new ToolStripSeparator());
                }
                foreach (CommandBarControlObject control in bar.Controls.List)
                {
                    if (control.BeginGroup && toolBars.Items.Count > 0)
                    {
                        toolBars.Items.Add(new ToolStripSeparator());
                    }
                    CommandBarControlObject chosen = control;
                    toolBars.Items.Add(control.Caption, null, delegate { Choose(chosen); });
                }
            }
            toolBars.Visible = toolBars.Items.Count > 0;
        }

        /// <summary>The documents' context menu: the items of the host's editor context menu bar, submenus included.</summary>
        private void BuildEditorMenu()
        {
            editorMenu.Items.Clear();
            editorMenu.Items.AddRange(MenuItems(host.Bars.get_Item("SQL Files Editor Context")));
        }

        /// <summary>The view shows the editor's context menu instead of the text box's own.</summary>
        private void UseEditorMenu(TextBox view)
        {
            view.ContextMenu = null;
            view.ContextMenuStrip = editorMenu;
        }

        private static ToolStripItem[] MenuItems(CommandBarObject bar)
        {
            return bar.Controls.List.Select(control =>
            {
                ToolStripMenuItem item = new ToolStripMenuItem(control.Caption);
                if (control.CommandBar != null)
                {
                    item.DropDownItems.AddRange(MenuItems(control.CommandBar));
                }
                else
                {
                    item.Click += delegate { Choose(control); };
                }
                return (ToolStripItem)item;
            }).ToArray();
        }

        private static void Choose(CommandBarControlObject control)
        {
            try
            {
                control.Execute();
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }
    }
}
