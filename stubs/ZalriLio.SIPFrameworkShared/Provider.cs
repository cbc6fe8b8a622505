// Stand-in for ZalriLio.SIPFrameworkShared: what the plug-in host hands to a plug-in (the functionality
// provider and its menus) and what a plug-in gives the host (ISsmsAddin and its commands).
using System.Drawing;

namespace ZalriLio.SIPFrameworkShared
{
    /// <summary>
    /// A plug-in: the host loads it, calls OnLoad once and OnNodeChanged on each Object Explorer
    /// selection.
    /// </summary>
    public interface ISsmsAddin
    {
        void OnLoad(ISsmsExtendedFunctionalityProvider provider);
        void OnNodeChanged(ObjectExplorerNodeDescriptorBase node);
        string Version { get; }
    }

    public interface ISsmsExtendedFunctionalityProvider
    {
    }

    /// <summary>
    /// What the host offers a plug-in: SSMS's DTE and add-in objects, commands, menus and the tool bar.
    /// </summary>
    public interface ISsmsFunctionalityProvider4 : ISsmsExtendedFunctionalityProvider
    {
        object SsmsDte2 { get; }
        object SsmsAddinInstance { get; }
        IMenuBar MenuBar { get; }
        void AddGlobalCommand(ISharedCommand command);
        void AddToolbarItem(ISharedCommand command);
        void AddTopLevelMenuItem(SimpleOeMenuItemBase menuItem);
    }

    public interface IMenuBar
    {
        IMenuBuilder MainMenu { get; }
    }

    /// <summary>
    /// Builds a menu from commands added with AddGlobalCommand, referred to by name.
    /// </summary>
    public interface IMenuBuilder
    {
        IMenuBuilder BeginSubmenu(string caption, string name);
        IMenuBuilder AddCommand(string commandName);
        IMenuBuilder EndSubmenu();
    }

    public interface ISharedCommand
    {
        string Name { get; }
        string Caption { get; }
        string Tooltip { get; }
        ICommandImage Icon { get; }
        string[] DefaultBindings { get; }
        bool Visible { get; }
        bool Enabled { get; }
        void Execute();
    }

    public interface ISharedCommandWithExecuteParameter : ISharedCommand
    {
        void Execute(object parameter);
    }

    public interface ICommandImage
    {
    }

    public class CommandImageBitmap : ICommandImage
    {
        public readonly Bitmap Bitmap;

        public CommandImageBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }
    }

    public class CommandImageNone : ICommandImage
    {
    }
}
