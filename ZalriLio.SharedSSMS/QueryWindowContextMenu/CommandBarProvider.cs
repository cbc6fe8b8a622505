/*
 * Looks up command bars by name in the host application's CommandBars collection: editor context
 * menus, the main menu bar, the tab context menu, the Tools submenu and a toolbar that is created
 * if missing. Every property reads the collection afresh each time it is accessed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace ZalriLio.SharedSSMS.QueryWindowContextMenu
{
    public class CommandBarProvider
    {
        public CommandBarProvider(DTE2 application)
        {
            m_Application = application;
        }

        private CommandBars CommandBars
        {
            get { return (CommandBars) m_Application.CommandBars; }
        }

        public IEnumerable<CommandBar> EditorContextMenus
        {
            get
            {
                // Names are tried in this order, and the first name that matches anything decides
                // the result.
                string[] editorMenus = new[]
                                           {
                                               "SQL Files Editor Context", // SQL Server 2012 
                                               "Sql Editor Context Menu", // SQL Server 2008 
                                               "Code Window", // Visual Studio 2012
                                           };
                // Each name maps to a lazy, case-insensitive filter over all bars, so nothing is
                // enumerated until the next step asks for it.
                IEnumerable<IEnumerable<CommandBar>> foundLists =
                    editorMenus
                        .Select(menuName => CommandBars.Cast<CommandBar>().Where(bar => bar.Name.Equals(menuName, StringComparison.OrdinalIgnoreCase)));

                // Only the bars for the first name with a match are returned; if both "Sql Editor
                // Context Menu" and "Code Window" exist, only the former's bars come back. If no
                // name matches, the result is empty.
                IEnumerable<CommandBar> foundMenus = foundLists.FirstOrDefault(commandsBars => commandsBars.Any()) ??
                                  Enumerable.Empty<CommandBar>();

                // Materialised so callers enumerating more than once do not query the COM
                // collection again.
                return foundMenus.ToList();
            }
        }

        public CommandBar MainMenu
        {
            get { return CommandBars["MenuBar"]; }
        }

        public CommandBar TabContextMenu
        {
            get { return CommandBars["Easy MDI Document Window"]; }
        }

        public CommandBar ZalriLioToolbar
        {
            get { return GetOrCreateToolBar("ZalriLio"); }
        }

        public CommandBar ToolsMenu
        {
            get
            {
                // Assumes the "Tools" control is a popup; the cast below throws if it is not.
                CommandBarControl toolsMenu = MainMenu.Controls["Tools"];
                return ((CommandBarPopup) toolsMenu).CommandBar;
            }
        }

        private CommandBar GetOrCreateToolBar(string menuName)
        {
            // Name comparison here is ordinal and case-sensitive, unlike the editor menu lookup,
            // and SingleOrDefault throws if two bars share the name.
            var result = CommandBars.Cast<CommandBar>().SingleOrDefault(commandBar => commandBar.Name == menuName);

            if (result == null)
            {
                // Create the toolbar
                result = CommandBars.Add(menuName, MsoBarPosition.msoBarTop, null, false);
                // A newly added toolbar is made visible and placed on the second row; an existing
                // one is returned untouched.
                result.Visible = true;
                result.RowIndex = 2;
            }
            return result;
        }

        private readonly DTE2 m_Application;
    }
}
