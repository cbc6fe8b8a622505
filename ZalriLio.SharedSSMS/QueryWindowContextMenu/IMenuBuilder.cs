using System;
using System.Drawing;
using ZalriLio.Shared.Utils.Logging;

namespace ZalriLio.SharedSSMS.QueryWindowContextMenu
{
    /// <summary>
    /// Adds commands, submenus and separators to a menu at a current position. Every call returns
    /// a builder, so calls chain.
    /// </summary>
    public interface IMenuBuilder
    {
        IMenuBuilder AddCommand(string commandName);
        IMenuBuilder AddCommand(string commandName, Image image);
        IMenuBuilder BeginSubmenu(string caption, string name);
        IMenuBuilder EndSubmenu();
        IMenuBuilder AddSeparator();
        IMenuBuilder WithSeparatorBefore();
        IMenuBuilder Before(int position);
        IMenuBuilder After(int position);
        IMenuBuilder Before(string commandName);
        IMenuBuilder After(string commandName);
        IMenuBuilder AtStart();
        IMenuBuilder AtEnd();
        IMenuBuilder BuildUsing(MenuBuildDirector director);
    }

    /// <summary>
    /// A reusable piece of menu building, run by IMenuBuilder.BuildUsing.
    /// </summary>
    public delegate IMenuBuilder MenuBuildDirector(IMenuBuilder builder);

    public interface IMenuBuilderFactory
    {
        IMenuBuilder MainMenuBuilder(Func<Type, ILog> getLog = null);
        IMenuBuilder ZalriLioToolbarBuilder(Func<Type, ILog> getLog = null);
        IMenuBuilder ToolsMenuBuilder(Func<Type, ILog> getLog = null);
    }
}
