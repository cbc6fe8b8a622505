// Stand-in for the host's commands and menus (EnvDTE Commands, Command; EnvDTE80 Commands2;
// Microsoft.VisualStudio.CommandBars CommandBars, CommandBar, CommandBarControls, CommandBarControl,
// CommandBarPopup, CommandBarButton): an add-in's command is named "<add-in ProgID>.<name>" and runs
// through the add-in's IDTCommandTarget; a control placed on a bar runs its command when chosen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace HostStandIn
{
    /// <summary>The host's named commands (DTE.Commands).</summary>
    internal sealed partial class CommandsObject : ComObject
    {
        private readonly Host host;

        internal readonly List<CommandObject> List = new List<CommandObject>();

        internal CommandsObject(Host host)
            : base(typeof(Commands2), typeof(Commands))
        {
            this.host = host;
        }

        internal CommandObject Find(string name)
        {
            return List.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A command by name, by Guid and ID, or by 1-based position.</summary>
        public CommandObject Item(object index, int id)
        {
            CommandObject command = index is string ? Find((string)index) ?? Find((string)index, id) : List.ElementAtOrDefault(Convert.ToInt32(index) - 1);
            if (command == null)
            {
                throw new ArgumentException(string.Format("There is no command {0}.", index));
            }
            return command;
        }

        public IEnumerator GetEnumerator()
        {
            return List.Select(c => c.Proxy).ToList().GetEnumerator();
        }

        /// <summary>Adds an add-in's command, named after the add-in's ProgID; the name must be new.</summary>
        public CommandObject AddNamedCommand2(AddInObject addIn, string name, string buttonText, string tooltip, bool msoButton, object bitmap, ref object[] contextUIGUIDs, int vsCommandStatusValue, int commandStyleFlags, vsCommandControlType controlType)
        {
            string fullName = addIn.ProgID + "." + name;
            if (Find(fullName) != null)
            {
                throw new ArgumentException(string.Format("A command named {0} already exists.", fullName));
            }
            CommandObject command = new CommandObject(host, fullName, buttonText, addIn, (vsCommandStatus)vsCommandStatusValue);
            List.Add(command);
            return command;
        }
    }

    /// <summary>One command: an add-in's, or one of the host's own (Run set).</summary>
    internal sealed partial class CommandObject : ComObject
    {
        private readonly Host host;

        internal CommandObject(Host host, string name, string buttonText, AddInObject addIn, vsCommandStatus status)
            : base(typeof(Command))
        {
            this.host = host;
            Name = name;
            ButtonText = buttonText;
            AddIn = addIn;
            Status = status;
        }

        internal readonly string ButtonText;

        internal readonly AddInObject AddIn;

        /// <summary>The status the command was added with; the add-in's QueryStatus starts from it.</summary>
        internal readonly vsCommandStatus Status;

        /// <summary>What one of the host's own commands does.</summary>
        internal Action Run;

        public string Name { get; private set; }

        /// <summary>Places a button for this command on a bar at a 1-based position.</summary>
        public CommandBarControlObject AddControl(object owner, int position)
        {
            CommandBarObject bar = (CommandBarObject)owner;
            CommandBarControlObject control = new CommandBarControlObject(host, ButtonText, this, null);
            bar.Controls.Insert(control, position);
            return control;
        }

        /// <summary>Removes the command and its buttons.</summary>
        public void Delete()
        {
            host.CommandList.List.Remove(this);
            foreach (CommandBarObject bar in host.Bars.All)
            {
                bar.Controls.List.RemoveAll(c => c.Command == this);
            }
            host.MenuChanged();
        }
    }

    /// <summary>The host's named bars (DTE.CommandBars): "MenuBar" and the bars of its menus.</summary>
    internal sealed partial class CommandBarsObject : ComObject
    {
        internal readonly List<CommandBarObject> All = new List<CommandBarObject>();

        internal CommandBarsObject()
            : base(typeof(CommandBars))
        {
        }

        public CommandBarObject get_Item(object index)
        {
            CommandBarObject bar = All.FirstOrDefault(b => b.Name == (string)index);
            if (bar == null)
            {
                throw new ArgumentException(string.Format("There is no command bar {0}.", index));
            }
            return bar;
        }
    }

    /// <summary>A bar: the menu bar, or the items of one menu.</summary>
    internal sealed partial class CommandBarObject : ComObject
    {
        internal CommandBarObject(Host host, string name)
            : base(typeof(CommandBar))
        {
            Name = name;
            Controls = new CommandBarControlsObject(host);
            host.Bars.All.Add(this);
        }

        public string Name { get; set; }

        public CommandBarControlsObject Controls { get; private set; }
    }

    /// <summary>The controls of a bar, in order.</summary>
    internal sealed partial class CommandBarControlsObject : ComObject
    {
        private readonly Host host;

        internal readonly List<CommandBarControlObject> List = new List<CommandBarControlObject>();

        internal CommandBarControlsObject(Host host)
            : base(typeof(CommandBarControls))
        {
            this.host = host;
        }

        internal void Insert(CommandBarControlObject control, int position)
        {
            List.Insert(Math.Max(0, Math.Min(position - 1, List.Count)), control);
            host.MenuChanged();
        }

        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>A control by caption (ignoring the access key's ampersand) or by 1-based position.</summary>
        public CommandBarControlObject get_Item(object index)
        {
            CommandBarControlObject control = index is string
                ? List.FirstOrDefault(c => c.Caption.Replace("&", string.Empty) == ((string)index).Replace("&", string.Empty))
                : List.ElementAtOrDefault(Convert.ToInt32(index) - 1);
            if (control == null)
            {
                throw new ArgumentException(string.Format("There is no control {0}.", index));
            }
            return control;
        }

        public IEnumerator GetEnumerator()
        {
            return List.Select(c => c.Proxy).ToList().GetEnumerator();
        }
    }

    /// <summary>A button that runs a command, or a popup that opens a bar.</summary>
    internal sealed partial class CommandBarControlObject : ComObject
    {
        private readonly Host host;

        internal CommandBarControlObject(Host host, string caption, CommandObject command, CommandBarObject popupBar)
            : base(popupBar != null ? typeof(CommandBarPopup) : typeof(CommandBarButton), typeof(CommandBarControl))
        {
            this.host = host;
            Caption = caption;
            Command = command;
            CommandBar = popupBar;
        }

        internal readonly CommandObject Command;

        public string Caption { get; set; }

        /// <summary>The bar a popup opens.</summary>
        public CommandBarObject CommandBar { get; private set; }

        public void Execute()
        {
            if (Command != null)
            {
                host.Route(Command.Name, string.Empty);
            }
        }
    }
}
