/*
 * Static methods give callers a builder already placed in the main menu, the toolbar or the Tools
 * menu. Each delegates to a new MenuBuilderFactory and casts the result back to CommandBarBuilder.
 * The internal constructor hands the DTE's Commands collection, as Commands2, to the base builder.
 */
using System;
using EnvDTE80;
using ZalriLio.Shared.Utils.Logging;

namespace ZalriLio.SharedSSMS.QueryWindowContextMenu
{
    public class CommandBarBuilder : VSMenuBuilderBase
    {
        internal CommandBarBuilder(DTE2 dte, IVSCommandSource commandSource, Func<Type, ILog> getLog)
            : base((Commands2) dte.Commands, commandSource, getLog)
        {
        }

        public static CommandBarBuilder MainMenuBuilder(DTE2 dte, IVSCommandSource commandController,
                                                        Func<Type, ILog> getLog)
        {
            // The cast holds because MenuBuilderFactory.BuilderIn always constructs a
            // CommandBarBuilder.
            return (CommandBarBuilder) new MenuBuilderFactory(dte, commandController).MainMenuBuilder(getLog);
        }

        public static CommandBarBuilder ZalriLioToolbarBuilder(DTE2 dte, IVSCommandSource commandController,
                                                              Func<Type, ILog> getLog)
        {
            return (CommandBarBuilder) new MenuBuilderFactory(dte, commandController).ZalriLioToolbarBuilder(getLog);
        }

        public static CommandBarBuilder ToolsMenuBuilder(DTE2 dte, IVSCommandSource commandController, Func<Type, ILog> getLog)
        {
            return (CommandBarBuilder) new MenuBuilderFactory(dte, commandController).ToolsMenuBuilder(getLog);
        }
    }
}
