using System.Collections.Generic;
using EnvDTE;

namespace ZalriLio.SharedSSMS.QueryWindowContextMenu
{
    /// <summary>
    /// Where menu builders get the DTE commands of registered commands from.
    /// </summary>
    public interface IVSCommandSource
    {
        /// <summary>
        /// Put in front of every command name this source owns in the DTE.
        /// </summary>
        string Prefix { get; }

        Command GetDteCommand(string commandName, CreateMode createMode);
    }

    /// <summary>
    /// What to do about a DTE command when it is asked for.
    /// </summary>
    public enum CreateMode
    {
        CreateIfNotPresent,
        AlwaysRecreate,
        DontCreateIfNotPresent
    }

    public interface ICommandRegistrar
    {
        void RegisterCommand(ICommand command);
        void RegisterCommands(IEnumerable<ICommand> commands);

        /// <summary>
        /// Returns the command removed, or null when none was registered under the name.
        /// </summary>
        ICommand UnregisterCommand(string commandName);
    }
}
