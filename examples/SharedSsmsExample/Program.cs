/*
 * Runs the add-in end to end inside a host. The host connects a Connect instance, which builds a
 * VsCommandController, registers two ExampleCommand objects and has several builders place them on
 * menus, a tool bar and the editor context menu. Main then runs one command by name, walks the
 * named command bars recursively to print their layout, and lists the key bindings of the commands
 * the controller registered. GetLog picks the logging for each component from a registry value,
 * and reads it again on every call.
 */
using System;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;
using ZalriLio.SharedSSMS.Commands;
using ZalriLio.SharedSSMS.QueryWindowContextMenu;
using ZalriLio.Shared.Utils.Logging;
using ZalriLio.SIPFramework.Utils;

namespace SharedSsmsExample
{
    /// <summary>
    /// An add-in built on the SSMS-integration library, run on the host stand-in: it registers two
    /// commands with key bindings, puts them in a "Shared SSMS" submenu of the main menu, the ZalriLio
    /// tool bar, the Tools menu and the editor's context menu, runs one and prints what the host holds.
    /// --show then shows the host's window until it is closed. The plug-in framework's LogLevel value
    /// (HKCU\Software\ZalriLio\SIPFramework) set to Debug prints the library's log.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The host is disposed only after the optional --show run has returned.
            using (var host = new HostStandIn.Host())
            {
                var addIn = new Connect();
                host.Connect(addIn);
                host.OpenText("SELECT name FROM sys.objects;");
                // Commands is assigned in OnConnection, so this call relies on host.Connect having
                // brought the add-in up. The status bar text printed is whatever the SayHello
                // action wrote.
                Console.WriteLine("Executed SayHello: {0}; status bar: {1}", addIn.Commands.ExecuteCommand("SayHello"), host.StatusText);

                // The bars are fetched by name from the host's collection, and each Print call
                // recurses into any popups it finds.
                var bars = (CommandBars)host.Dte.CommandBars;
                Print(bars["MenuBar"], "");
                Print(bars["ZalriLio"], "");
                Print(bars["SQL Files Editor Context"], "");
                // Only commands whose names the controller recognises are listed; every other
                // command the host holds is skipped.
                foreach (Command command in ((Commands2)host.Dte.Commands).Cast<Command>().Where(c => addIn.Commands.IsRegisteredCommand(c.Name)))
                {
                    Console.WriteLine("{0}: {1}", command.Name, string.Join(", ", Bindings.GetBindingStrings(command)));
                }
                if (args.Contains("--show"))
                {
                    host.Run();
                }
            }
            return 0;
        }

        /// <summary>
        /// Prints a bar's name, then each of its controls two spaces deeper. Popup controls recurse
        /// with the indent grown by four spaces, so nesting shows as indentation.
        /// </summary>
        private static void Print(CommandBar bar, string indent)
        {
            Console.WriteLine("{0}[{1}]", indent, bar.Name);
            foreach (CommandBarControl control in bar.Controls)
            {
                // A leading '---- ' marks a control that begins a new group.
                Console.WriteLine("{0}  {1}{2}", indent, control.BeginGroup ? "---- " : "", control.Caption);
                if (control.Type == MsoControlType.msoControlPopup)
                {
                    Print(((CommandBarPopup)control).CommandBar, indent + "    ");
                }
            }
        }

        internal static ILog GetLog(Type type)
        {
            // Registry.GetValue returns null when the key is missing, and the given default (null)
            // when the value is missing. The as cast also turns a non-string value into null.
            var level = Registry.GetValue(@"HKEY_CURRENT_USER\" + RegistryUtils.LogLevelRegistryPath, RegistryUtils.LogLevelStringName, null) as string;
            // Only the exact, case-sensitive string Debug turns on console output. Anything else,
            // including null, yields a NullLogger that discards every message.
            return level == "Debug" ? new ConsoleLog(type.Name) : (ILog)new NullLogger();
        }
    }

    /// <summary>The add-in: its commands go through a VsCommandController.</summary>
    public class Connect : IDTExtensibility2, IDTCommandTarget
    {
        /// <summary>
        /// Stays null until OnConnection runs. Both IDTCommandTarget methods forward to it.
        /// </summary>
        internal VsCommandController Commands;

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            var dte = (DTE2)application;
            var addIn = (AddIn)addInInst;
            // The second argument runs each action at once on the calling thread. GetLog is passed
            // as a factory, so each component asks for its own log by type.
            Commands = new VsCommandController(addIn.ProgID, action => action(), Program.GetLog);
            // Initialization comes before registration. The builders below refer to commands by
            // the names given to ExampleCommand, so renaming a command means renaming it in every
            // AddCommand too.
            Commands.Initialize((Commands2)dte.Commands, addIn);
            Commands.RegisterCommands(new ICommand[]
            {
                new ExampleCommand("SayHello", "Say Hello", "Global::Ctrl+Shift+H",
                    p => dte.StatusBar.Text = "Hello from ZalriLio.SharedSSMS at " + DateTime.Now.ToLongTimeString()),
                new ExampleCommand("OpenReadme", "Open README", "Text Editor::Ctrl+Shift+R",
                    p => dte.StatusBar.Text = ExternalBrowserLauncher.TryLaunch(Path.GetFullPath("README.md")) ? "README opened" : "No browser could be started")
            });
            Commands.RegisterGlobalCommands();

            // The submenu opened by BeginSubmenu takes the following AddCommand and AddSeparator
            // calls until EndSubmenu, with the separator between the two commands.
            new MenuBuilderFactory(dte, Commands).MainMenuBuilder(Program.GetLog)
                .BeginSubmenu("Shared SSMS", "SharedSsms").AddCommand("SayHello").AddSeparator().AddCommand("OpenReadme").EndSubmenu();
            CommandBarBuilder.ZalriLioToolbarBuilder(dte, Commands, Program.GetLog).AddCommand("SayHello").AddCommand("OpenReadme");
            CommandBarBuilder.ToolsMenuBuilder(dte, Commands, Program.GetLog).AtStart().AddCommand("OpenReadme");
            new ContextMenuBuilder(dte, Commands, Program.GetLog).AddCommand("SayHello").AddCommand("OpenReadme");
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>
        /// Forwards the host's status query unchanged to the controller through its
        /// IDTCommandTarget interface.
        /// </summary>
        public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText)
        {
            ((IDTCommandTarget)Commands).QueryStatus(CmdName, NeededText, ref StatusOption, ref CommandText);
        }

        /// <summary>
        /// Forwards execution unchanged to the controller through its IDTCommandTarget interface,
        /// including the Handled flag.
        /// </summary>
        public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled)
        {
            ((IDTCommandTarget)Commands).Exec(CmdName, ExecuteOption, ref VariantIn, ref VariantOut, ref Handled);
        }
    }

    /// <summary>A command without an image (the host can't take pictures under Mono), enabled and visible.</summary>
    internal class ExampleCommand : ICommand
    {
        /// <summary>
        /// The action given at construction; Execute passes its parameter straight through to it.
        /// </summary>
        private readonly Action<object> m_Execute;

        public ExampleCommand(string name, string caption, string binding, Action<object> execute)
        {
            Name = name;
            Caption = caption;
            // Each command carries exactly one default binding written as scope::keys, for example
            // 'Global::Ctrl+Shift+H'.
            DefaultBindings = new[] { binding };
            m_Execute = execute;
        }

        public string Name { get; private set; }
        public string Caption { get; private set; }
        public string Tooltip { get { return Caption; } }
        public bool HasImage { get { return false; } }
        public object Image { get { return null; } }
        public string[] DefaultBindings { get; private set; }
        /// <summary>
        /// Status is fixed, so the command always reports itself enabled and visible.
        /// </summary>
        public CommandStatus Status { get { return CommandStatus.Enabled | CommandStatus.Visible; } }

        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }

        /// <summary>
        /// Returns the command name, so printing a command shows, for example, SayHello.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Writes the library's log to the console.</summary>
    internal class ConsoleLog : ILog
    {
        private readonly string m_Name;

        public ConsoleLog(string name)
        {
            m_Name = name;
        }

        public void Debug(string message) { Console.WriteLine("{0}: {1}", m_Name, message); }
        /// <summary>
        /// Only the exception's Message is appended, so its type and stack trace are not written.
        /// </summary>
        public void Debug(string message, Exception exception) { Debug(message + ": " + exception.Message); }
        public void DebugFormat(string format, params object[] args) { Debug(string.Format(format, args)); }
        /// <summary>
        /// Warn and both Error overloads route through Debug, so every level prints in the same
        /// name-prefixed format with no level marker.
        /// </summary>
        public void Warn(string message, Exception exception) { Debug(message, exception); }
        public void Error(string message) { Debug(message); }
        public void Error(string message, Exception exception) { Debug(message, exception); }
    }
}
