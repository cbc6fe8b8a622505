/*
 * Fluent builder that inserts commands, submenus and separators into command bars. A stack of
 * containers tracks nesting: Into pushes the root bar, BeginSubmenu pushes a new popup's bar and
 * EndSubmenu pops back to the parent. InsertAt is the 1-based slot in the current container for
 * the next control, and each added control advances it. Controls created while only the root is on
 * the stack are remembered so that DeleteTopLevelControls can remove them. A separator request is
 * held until the next control is created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using EnvDTE;
using EnvDTE80;
using JetBrains.Annotations;
using Microsoft.VisualStudio.CommandBars;
using ZalriLio.Shared.Utils.Collections;
using ZalriLio.Shared.Utils.Logging;
using ZalriLio.SharedSSMS.Commands;

namespace ZalriLio.SharedSSMS.QueryWindowContextMenu
{
    public class VSMenuBuilderBase : IMenuBuilder
    {
        public VSMenuBuilderBase(Commands2 commands, IVSCommandSource commandSource, Func<Type, ILog> getLog)
        {
            m_Commands = commands;
            m_CommandSource = commandSource;
            // GetType is the runtime type, so the log is named after the subclass.
            m_Log = getLog(GetType());
        }

        public IMenuBuilder Into([NotNull] CommandBar rootCommandBar)
        {
            if (rootCommandBar == null)
            {
                throw new ArgumentNullException("rootCommandBar");
            }

            // The fields are reset directly because the InsertAt setter reads CurrentContainer,
            // which would throw on the empty stack. Top-level controls from earlier Into calls
            // stay tracked.
            m_Ancestors.Clear();
            CurrentControl = null;
            m_InsertAt = 0;

            return PushSubmenu(rootCommandBar);
        }

        public void DeleteTopLevelControls()
        {
            try
            {
                // A control that fails to delete is logged and skipped; the finally block empties
                // the set even if enumeration itself throws.
                foreach (CommandBarControl control in m_TopLevelControls)
                {
                    try
                    {
                        control.Delete(Missing.Value);
                    }
                    catch (Exception exception)
                    {
                        m_Log.Warn("Failed to delete top-level control", exception);
                    }
                }
            }
            finally
            {
                m_TopLevelControls.Clear();
            }
        }

        public IMenuBuilder AddCommand(string commandName)
        {
            return AddCommand(commandName, null);
        }

        public IMenuBuilder AddCommand(string commandName, Image image)
        {
            // A missing command is created. If none comes back, the error is logged below and the
            // position stays unchanged.
            Command command = m_CommandSource.GetDteCommand(commandName, CreateMode.CreateIfNotPresent);

            if (command != null)
            {
                // Assigning CurrentControl records a top-level control and applies any pending
                // separator.
                CurrentControl = command.AddControl(CurrentContainer, InsertAt) as CommandBarControl;
                var button = CurrentControl as CommandBarButton;
                if (button != null && image != null)
                {
                    IconUtils.SetControlPicture(button, image);
                }

                // Moves the next insertion past the new control: a control added at slot 3 makes
                // the next one go to slot 4, clamped to Count + 1.
                return After(InsertAt);
            }

            m_Log.Error("Failed to get/create DTE command for command name " + commandName);
            return this;
        }

        public IMenuBuilder BeginSubmenu(string caption, string name)
        {
            // Unfortunately, CommandBarControls.Add() requires all its arguments (no optional params) ...
            CurrentControl = CurrentContainer.Controls.Add(MsoControlType.msoControlPopup, Missing.Value, Missing.Value, InsertAt, Missing.Value);
            // The popup's bar gets the prefixed name so that IndexOfCommand can later find it by
            // the unprefixed name.
            var submenu = ((CommandBarPopup) CurrentControl).CommandBar;
            submenu.Name = m_CommandSource.Prefix + name;
            CurrentControl.Caption = caption;

            // The pushed entry stores the popup's slot in the parent, so that EndSubmenu resumes
            // just after the popup: a popup at slot 2 leads to the next parent insertion at slot
            // 3.
            return PushSubmenu(submenu);
        }

        public IMenuBuilder EndSubmenu()
        {
            // With only the root on the stack, popping it would leave no current container.
            if (AtTopLevel)
            {
                throw new InvalidOperationException("Not within a submenu");
            }

            return PopSubmenu();
        }

        public IMenuBuilder AddSeparator()
        {
            // Deferred: it is applied to the next control that becomes current, and any later
            // change of position discards it.
            m_SeparatorBeforeNext = true;
            return this;
        }

        public IMenuBuilder WithSeparatorBefore()
        {
            // Acts on the last control added, so it needs one added since the last Into or
            // EndSubmenu, since both set CurrentControl to null.
            CurrentControl.BeginGroup = true;
            return this;
        }

        public IMenuBuilder BuildUsing([CanBeNull] MenuBuildDirector buildWith)
        {
            // A null director leaves the builder unchanged.
            return buildWith != null ? buildWith(this) : this;
        }

        public IMenuBuilder Before(int position)
        {
            InsertAt = position;
            return this;
        }

        public IMenuBuilder After(int position)
        {
            return Before(position + 1);
        }

        public IMenuBuilder Before(string commandName)
        {
            // An unknown command name falls back to inserting at the start.
            int index = IndexOfCommand(CurrentContainer.Controls, commandName);
            return index >= 0
                       ? Before(index)
                       : AtStart();
        }

        public IMenuBuilder After(string commandName)
        {
            // An unknown command name falls back to appending at the end.
            int index = IndexOfCommand(CurrentContainer.Controls, commandName);
            return index >= 0
                       ? After(index)
                       : AtEnd();
        }

        public IMenuBuilder AtStart()
        {
            return Before(1);
        }

        public IMenuBuilder AtEnd()
        {
            // After(Count) gives Count + 1, the slot just past the last control.
            return After(CurrentContainer.Controls.Count);
        }

        protected IMenuBuilder PushSubmenu(CommandBar submenu)
        {
            m_Ancestors.Push(new AncestorStackValue
                                 {
                                     Container = submenu,
                                     InsertPoint = InsertAt
                                 });
            return AtEnd();
        }

        protected IMenuBuilder PopSubmenu()
        {
            AncestorStackValue ancestor = m_Ancestors.Pop();
            CurrentControl = null;

            return After(ancestor.InsertPoint);
        }

        /// <summary>
        /// Popups are matched by their bar name and other controls by their DTE command name. The
        /// source prefix is stripped case-insensitively before a case-insensitive comparison, so
        /// with prefix P the command "PFoo" matches "Foo". Returns the first match's 1-based Index,
        /// or -1.
        /// </summary>
        public int IndexOfCommand(CommandBarControls controls, string commandName)
        {
            foreach (CommandBarControl control in controls)
            {
                string controlCommandName;
                if (control.Type == MsoControlType.msoControlPopup)
                {
                    controlCommandName = ((CommandBarPopup) control).CommandBar.Name;
                }
                else if (!TryGetControlCommandName(m_Commands, control, out controlCommandName))
                {
                    continue;
                }

                if (controlCommandName != null)
                {
                    if (controlCommandName.StartsWith(m_CommandSource.Prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        controlCommandName = controlCommandName.Substring(m_CommandSource.Prefix.Length);
                    }

                    if (StringComparer.OrdinalIgnoreCase.Equals(commandName, controlCommandName))
                    {
                        return control.Index;
                    }
                }
            }

            return -1;
        }

        public bool TryGetControlCommandName(Commands2 commands, CommandBarControl control, out string commandName)
        {
            try
            {
                string guid;
                int id;

                // Resolves the control to its command GUID and id, then to the Command. Any
                // exception is logged and reported as false.
                commands.CommandInfo(control, out guid, out id);
                Command command = commands.Item(guid, id);

                if (command != null && command.Name != null)
                {
                    commandName = command.Name;
                    return true;
                }
            }
            catch (Exception exception)
            {
                m_Log.Warn(string.Format("Exception fetching Command for {0}", control.Caption), exception);
            }

            commandName = null;
            return false;
        }

        private CommandBar CurrentContainer
        {
            // Throws on an empty stack, so every positioning call needs a prior Into.
            get { return m_Ancestors.Peek().Container; }
        }

        private CommandBarControl CurrentControl
        {
            get { return m_CurrentControl; }
            set
            {
                m_CurrentControl = value;

                // Only controls placed directly in the root container are tracked for later
                // deletion.
                if (AtTopLevel && m_CurrentControl != null)
                {
                    m_TopLevelControls.Add(m_CurrentControl);
                }

                if (m_CurrentControl != null && m_SeparatorBeforeNext)
                {
                    m_CurrentControl.BeginGroup = true;
                    m_SeparatorBeforeNext = false;
                }
            }
        }

        private bool AtTopLevel
        {
            // The root bar alone on the stack means no submenu is open.
            get { return m_Ancestors.Count == 1; }
        }

        private int InsertAt
        {
            get { return m_InsertAt; }
            set
            {
                // Clamped to the range 1 to Count + 1: with 5 controls, a value of 9 becomes 6 and
                // a value of 0 becomes 1.
                m_InsertAt = Math.Max(1, Math.Min(value, CurrentContainer.Controls.Count + 1));
                m_SeparatorBeforeNext = false;
            }
        }

        protected struct AncestorStackValue
        {
            public CommandBar Container { get; set; }
            public int InsertPoint { get; set; }
        }

        private readonly Stack<AncestorStackValue> m_Ancestors = new Stack<AncestorStackValue>();
        /// <summary>
        /// A set, so a control recorded twice is deleted only once.
        /// </summary>
        private readonly HashSet<CommandBarControl> m_TopLevelControls = new HashSet<CommandBarControl>();
        private readonly ILog m_Log;
        private readonly Commands2 m_Commands;
        private readonly IVSCommandSource m_CommandSource;
        private int m_InsertAt;
        private bool m_SeparatorBeforeNext;
        private CommandBarControl m_CurrentControl;
    }
}
