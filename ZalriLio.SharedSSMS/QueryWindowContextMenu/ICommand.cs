using System;

namespace ZalriLio.SharedSSMS.QueryWindowContextMenu
{
    /// <summary>
    /// A command of the add-in. VsCommandController makes a DTE command of it, named with its
    /// prefix plus Name, and routes the host's status queries and executions to it.
    /// </summary>
    public interface ICommand
    {
        string Name { get; }
        string Caption { get; }
        string Tooltip { get; }

        /// <summary>
        /// When true, Image is handed to the host as the command's picture.
        /// </summary>
        bool HasImage { get; }
        object Image { get; }

        /// <summary>
        /// Key bindings such as "Global::Ctrl+Shift+K"; a binding without a scope is global.
        /// </summary>
        string[] DefaultBindings { get; }

        CommandStatus Status { get; }
        void Execute(object parameter);
    }

    [Flags]
    public enum CommandStatus
    {
        None = 0,
        Enabled = 1,
        Visible = 2,
        Checked = 4
    }
}
