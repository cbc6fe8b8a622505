/*
 * Produces menu builders, each aimed at one command bar chosen through CommandBarProvider. Every
 * call builds a fresh provider and a fresh CommandBarBuilder, then calls Into so the builder
 * starts out appending at the end of that bar.
 */
using System;
using EnvDTE80;
using JetBrains.Annotations;
using Microsoft.VisualStudio.CommandBars;
using ZalriLio.Shared.Utils.Logging;

namespace ZalriLio.SharedSSMS.QueryWindowContextMenu
{
    public class MenuBuilderFactory : IMenuBuilderFactory
    {
        public MenuBuilderFactory(DTE2 dte2, IVSCommandSource commandSource)
        {
            m_Dte2 = dte2;
            m_CommandSource = commandSource;
        }

        public IMenuBuilder MainMenuBuilder([CanBeNull] Func<Type, ILog> getLog = null)
        {
            return BuilderIn(p => p.MainMenu, getLog);
        }

        public IMenuBuilder ZalriLioToolbarBuilder([CanBeNull] Func<Type, ILog> getLog = null)
        {
            return BuilderIn(p => p.ZalriLioToolbar, getLog);
        }

        public IMenuBuilder ToolsMenuBuilder([CanBeNull] Func<Type, ILog> getLog = null)
        {
            return BuilderIn(p => p.ToolsMenu, getLog);
        }

        private IMenuBuilder BuilderIn(Func<CommandBarProvider, CommandBar> getCommandBar, [CanBeNull] Func<Type, ILog> getLog)
        {
            // The base constructor calls getLog immediately, so a null factory is swapped for one
            // that yields a NullLogger.
            if (getLog == null)
            {
                getLog = type => new NullLogger();
            }
            var builder = new CommandBarBuilder(m_Dte2, m_CommandSource, getLog);
            // Into resets any prior position and pushes the chosen bar as the root container.
            builder.Into(getCommandBar(new CommandBarProvider(m_Dte2)));
            return builder;
        }

        private readonly DTE2 m_Dte2;
        private readonly IVSCommandSource m_CommandSource;
    }
}
