/*
 * Sends one fluent chain of menu-building calls to every editor context menu that
 * CommandBarProvider finds. The constructor asks the provider for those menus once and wraps each
 * in a VSMenuBuilderBase placed into that menu. Each later call loops over that fixed list,
 * forwards its arguments unchanged and returns this, so a chain stays on this composite instead of
 * on a single inner builder. A menu that appears after construction is not picked up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EnvDTE80;
using ZalriLio.Shared.Utils.Logging;

namespace ZalriLio.SharedSSMS.QueryWindowContextMenu
{
    /// <summary>
    /// Applies every builder call to each editor context menu found, keeping all of them in step.
    /// With none found, every call does nothing.
    /// </summary>
    public class ContextMenuBuilder : IMenuBuilder
    {
        /// <summary>
        /// getLog is handed to every inner builder. dte.Commands is cast to Commands2 once per menu
        /// found, so a host whose Commands is not Commands2 throws here.
        /// </summary>
        public ContextMenuBuilder(DTE2 dte, IVSCommandSource commandSource, Func<Type, ILog> getLog)
        {
            m_Dte = dte;

            // One base builder per menu found, each positioned in its own menu, so each call below
            // runs once against every menu.
            m_EditorContextMenus =
                new CommandBarProvider(m_Dte).EditorContextMenus.Select(menu => new VSMenuBuilderBase((Commands2) dte.Commands, commandSource, getLog).Into(menu)).ToList();
        }

        public IMenuBuilder AddCommand(string commandName)
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.AddCommand(commandName);
            }
            // Returning this, and not an inner builder's result, lets the next chained call reach
            // every menu again.
            return this;
        }

        /// <summary>
        /// The image is ignored, so context menu entries carry no icon.
        /// </summary>
        public IMenuBuilder AddCommand(string commandName, Image image)
        {
            return AddCommand(commandName);
        }

        /// <summary>
        /// Nothing here checks that each BeginSubmenu has a matching EndSubmenu. That pairing is
        /// left to the caller and is forwarded to every menu alike.
        /// </summary>
        public IMenuBuilder BeginSubmenu(string caption, string name)
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.BeginSubmenu(caption, name);
            }
            return this;
        }

        public IMenuBuilder EndSubmenu()
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.EndSubmenu();
            }
            return this;
        }

        public IMenuBuilder AddSeparator()
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.AddSeparator();
            }
            return this;
        }

        public IMenuBuilder WithSeparatorBefore()
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.WithSeparatorBefore();
            }
            return this;
        }

        /// <summary>
        /// The same number goes to every menu's builder. Where the menus differ in content, it
        /// refers to whatever each menu holds at that position.
        /// </summary>
        public IMenuBuilder Before(int position)
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.Before(position);
            }
            return this;
        }

        public IMenuBuilder After(int position)
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.After(position);
            }
            return this;
        }

        /// <summary>
        /// Each inner builder looks up the named command in its own menu, not in a shared list.
        /// </summary>
        public IMenuBuilder Before(string commandName)
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.Before(commandName);
            }
            return this;
        }

        public IMenuBuilder After(string commandName)
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.After(commandName);
            }
            return this;
        }

        public IMenuBuilder AtStart()
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.AtStart();
            }
            return this;
        }

        public IMenuBuilder AtEnd()
        {
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.AtEnd();
            }
            return this;
        }

        /// <summary>
        /// The director runs once per menu found, so its side effects repeat.
        /// </summary>
        public IMenuBuilder BuildUsing(MenuBuildDirector director)
        {
            // The loop runs over the builders and hands the same director to each one. The
            // director is therefore applied once per menu.
            foreach (var commandBuilder in m_EditorContextMenus)
            {
                commandBuilder.BuildUsing(director);
            }
            return this;
        }

        private readonly DTE2 m_Dte;
        /// <summary>
        /// Filled eagerly by ToList, so the provider lookup and builder creation happen only once,
        /// in the constructor.
        /// </summary>
        private readonly IList<IMenuBuilder> m_EditorContextMenus;
    }
}
