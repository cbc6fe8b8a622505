/*
 * Drives the command controller and menu builders through a Host that connects a test add-in, and
 * checks command execution, key bindings, menu placement and the removal of stale commands. Each
 * test gets a fresh Host and connects a TestAddIn, whose OnConnection builds and initialises a
 * VsCommandController. The constructor then registers three TestCommand objects, one of them
 * visible but not enabled. Tests build menus or bindings through the controller and read the
 * results back through the DTE object model. Dispose tears the Host down after every test, because
 * xUnit creates the class anew for each fact.
 */
using System;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using HostStandIn;
using Microsoft.VisualStudio.CommandBars;
using Xunit;
using ZalriLio.Shared.Utils.Logging;
using ZalriLio.SharedSSMS.Commands;
using ZalriLio.SharedSSMS.QueryWindowContextMenu;

namespace ZalriLio.SharedSSMS.Tests
{
    /// <summary>
    /// Add-in that the Host connects; it passes QueryStatus and Exec calls on to the controller, so
    /// host-side invocations reach the registered ICommand objects.
    /// </summary>
    public class TestAddIn : IDTExtensibility2, IDTCommandTarget
    {
        public VsCommandController Controller;
        public DTE2 Dte;

        public void OnConnection(object application, ext_ConnectMode connectMode, object addIn, ref Array custom)
        {
            Dte = (DTE2)application;
            // The dispatcher lambda invokes each action inline, and the logger factory returns a
            // NullLogger for every type.
            Controller = new VsCommandController(((AddIn)addIn).ProgID, action => action(), type => new NullLogger());
            // Initialize is given the command collection of the Dte assigned just above, so Dte
            // must be set before this call.
            Controller.Initialize((Commands2)Dte.Commands, (AddIn)addIn);
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom) { }
        public void OnAddInsUpdate(ref Array custom) { }
        public void OnStartupComplete(ref Array custom) { }
        public void OnBeginShutdown(ref Array custom) { }

        /// <summary>
        /// Status and text are passed by reference, so the controller's answer flows back to the
        /// host.
        /// </summary>
        public void QueryStatus(string name, vsCommandStatusTextWanted wanted, ref vsCommandStatus status, ref object text)
        {
            ((IDTCommandTarget)Controller).QueryStatus(name, wanted, ref status, ref text);
        }

        public void Exec(string name, vsCommandExecOption option, ref object varIn, ref object varOut, ref bool handled)
        {
            ((IDTCommandTarget)Controller).Exec(name, option, ref varIn, ref varOut, ref handled);
        }
    }

    /// <summary>
    /// ICommand whose caption and tooltip are its name and whose status is fixed at construction;
    /// Executed counts calls, so tests can tell which commands actually ran.
    /// </summary>
    public class TestCommand : ICommand
    {
        public TestCommand(string name, string binding, CommandStatus status = CommandStatus.Enabled | CommandStatus.Visible)
        {
            Name = name;
            DefaultBindings = new[] { binding };
            Status = status;
        }

        public int Executed;
        public string Name { get; private set; }
        public string Caption { get { return Name; } }
        public string Tooltip { get { return Name; } }
        public bool HasImage { get { return false; } }
        public object Image { get { return null; } }
        public string[] DefaultBindings { get; private set; }
        public CommandStatus Status { get; private set; }
        public void Execute(object parameter) { Executed++; }
    }

    public class CommandsOnHostTests : IDisposable
    {
        private readonly Host host = new Host();
        private readonly TestAddIn addIn = new TestAddIn();
        private readonly TestCommand one = new TestCommand("One", "Text Editor::Ctrl+1");
        private readonly TestCommand two = new TestCommand("Two", "Global::Ctrl+2");
        /// <summary>
        /// Visible but not Enabled, so ExecuteCommand returns false for it and its counter stays at
        /// zero.
        /// </summary>
        private readonly TestCommand off = new TestCommand("Off", "Global::Ctrl+3", CommandStatus.Visible);

        public CommandsOnHostTests()
        {
            // Controller is only assigned in OnConnection, so the add-in must be connected before
            // commands are registered.
            host.Connect(addIn);
            addIn.Controller.RegisterCommands(new ICommand[] { one, two, off });
        }

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// Returns the captions in control order, so assertions check both content and position.
        /// </summary>
        private static string[] Captions(CommandBar bar)
        {
            return bar.Controls.Cast<CommandBarControl>().Select(c => c.Caption).ToArray();
        }

        [Fact]
        public void RegisteredCommands_RunWithTheirBindingsAndMenu()
        {
            addIn.Controller.RegisterGlobalCommands();
            // Commands are referenced by name, and the new submenu lands after the bar's existing
            // File and Tools entries.
            new MenuBuilderFactory(addIn.Dte, addIn.Controller).MainMenuBuilder()
                .BeginSubmenu("Sub", "Sub").AddCommand("One").AddCommand("Two").EndSubmenu();

            var menuBar = ((CommandBars)addIn.Dte.CommandBars)["MenuBar"];
            var submenu = ((CommandBarPopup)menuBar.Controls["Sub"]).CommandBar;
            Assert.Equal(new[] { "File", "Tools", "Sub" }, Captions(menuBar));
            Assert.Equal(new[] { "One", "Two" }, Captions(submenu));

            // One runs through its menu control, and Two and Off run by name; the counts 1, 1, 0
            // show that the menu route reaches the command and that a disabled command does not
            // execute.
            submenu.Controls["One"].Execute();
            Assert.True(addIn.Controller.ExecuteCommand("Two"));
            Assert.False(addIn.Controller.ExecuteCommand("Off"));
            Assert.Equal(new[] { 1, 1, 0 }, new[] { one.Executed, two.Executed, off.Executed });
            // One keeps its Text Editor scope and Two keeps Global, so each default binding
            // reaches the DTE command as written.
            Assert.Equal(new[] { "Text Editor::Ctrl+1" }, Bindings.GetBindingStrings(addIn.Controller.GetDteCommand("One")));
            Assert.Equal(new[] { "Global::Ctrl+2" }, Bindings.GetBindingStrings(addIn.Controller.GetDteCommand("Two")));
        }

        [Fact]
        public void BeforeAndAfter_FindCommandsByName_AndFallBackToStartAndEnd()
        {
            var tools = CommandBarBuilder.ToolsMenuBuilder(addIn.Dte, addIn.Controller, type => new NullLogger());

            // Trace: Two gives [Two]; One before Two gives [One, Two]; Off after One gives [One,
            // Off, Two]; After a missing name appends, giving [One, Off, Two, One]; Before a
            // missing name prepends, giving the asserted five.
            tools.AddCommand("Two").Before("Two").AddCommand("One").After("One").AddCommand("Off")
                .After("Missing").AddCommand("One").Before("Missing").AddCommand("Two");

            var bar = new CommandBarProvider(addIn.Dte).ToolsMenu;
            Assert.Equal(new[] { "Two", "One", "Off", "Two", "One" }, Captions(bar));
        }

        [Fact]
        public void EachEditorContextMenu_GetsTheCommandsOnce()
        {
            ((CommandBars)addIn.Dte.CommandBars).Add("SQL Files Editor Context", MsoBarPosition.msoBarTop, null, false);

            // EditorContextMenus yields two bars here, the one added above and one already
            // present, and the builder must put One and Two on each exactly once.
            new ContextMenuBuilder(addIn.Dte, addIn.Controller, type => new NullLogger()).AddCommand("One").AddCommand("Two");

            var menus = new CommandBarProvider(addIn.Dte).EditorContextMenus.ToList();
            Assert.Equal(2, menus.Count);
            Assert.All(menus, menu => Assert.Equal(new[] { "One", "Two" }, Captions(menu)));
        }

        [Fact]
        public void UnknownScope_FallsBackToGlobal_WhenTheScopeAllows()
        {
            // Query Designer gets a scope that may fall back to Global, while SQL Designer gets no
            // entry at all.
            addIn.Controller.BindingManager.SetScopeInfo("Query Designer",
                new BindingScope("Query Designer", type => new NullLogger()) { ShouldFallbackToGlobal = true });
            addIn.Controller.RegisterCommand(new TestCommand("Designer", "Query Designer::Ctrl+4"));
            addIn.Controller.RegisterCommand(new TestCommand("Strict", "SQL Designer::Ctrl+5"));

            // Designer's binding becomes Global::Ctrl+4 because its scope allows fallback, while
            // Strict's unknown scope leaves it with no binding.
            Assert.Equal(new[] { "Global::Ctrl+4" }, Bindings.GetBindingStrings(addIn.Controller.GetDteCommand("Designer")));
            Assert.Empty(Bindings.GetBindingStrings(addIn.Controller.GetDteCommand("Strict")));
        }

        [Fact]
        public void ExistingCommand_KeepsUserBindings_UntilRecreated_AndUnusedCommandsAreDeleted()
        {
            addIn.Controller.RegisterGlobalCommands();
            // Sets a user binding on the DTE command itself, replacing the default.
            addIn.Controller.GetDteCommand("One").Bindings = new object[] { "Global::Ctrl+9" };
            // A second add-in on the same host acts as the next session and registers only One,
            // which leaves Two and Off unused.
            var restarted = new TestAddIn();
            host.Connect(restarted);
            restarted.Controller.RegisterCommand(one);

            // Registering over an existing DTE command keeps the user's Ctrl+9 rather than
            // reapplying the default.
            Assert.Equal(new[] { "Global::Ctrl+9" }, Bindings.GetBindingStrings(restarted.Controller.GetDteCommand("One")));
            // After deletion only the prefixed One remains, because the new controller never
            // registered Two or Off.
            restarted.Controller.DeleteUnusedDteCommands(restarted.Controller.Prefix);
            Assert.Equal(new[] { restarted.Controller.Prefix + "One" },
                addIn.Dte.Commands.Cast<Command>().Select(c => c.Name).Where(n => n.StartsWith(restarted.Controller.Prefix)));
            // Recreating discards the user binding and restores the default Text Editor::Ctrl+1.
            restarted.Controller.RecreateRegisteredDteCommands();
            Assert.Equal(new[] { "Text Editor::Ctrl+1" }, Bindings.GetBindingStrings(restarted.Controller.GetDteCommand("One")));
        }
    }
}
