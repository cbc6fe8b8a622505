using EnvDTE;
using EnvDTE80;
using JetBrains.Annotations;
using ZalriLio.Shared.Utils;
using ZalriLio.Shared.Utils.Logging;
using ZalriLio.SharedSSMS.QueryWindowContextMenu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SmartAssembly.Attributes;

namespace ZalriLio.SharedSSMS.Commands
{
	/// <summary>
	/// A VS DTE Command Target.
	/// </summary>
	/// <remarks>
	/// This implementation of <c>IDTCommandTarget</c> manages a collection of <c>VSCommand</c>.
	/// This class is designed to be used as part of a DataTools <c>AddIn</c>.
	/// </remarks>
	/// <seealso cref="http://msdn.microsoft.com/en-us/library/EnvDTE.Commands."/>
	public class VsCommandController : IDTCommandTarget, IVSCommandSource, ICommandRegistrar
	{
		[NotNull]
		private readonly Action<Action> m_ErrorHandler;

		[NotNull]
		private readonly Func<Type, ILog> m_GetLog;

		[CanBeNull]
		private Commands2 m_DteCommands;

		[CanBeNull]
		private AddIn m_Addin;

		private readonly Dictionary<string, VSCommand> m_VsCommands = new Dictionary<string, VSCommand>();

		[NotNull]
		private readonly ILog m_Log;

		[NotNull]
		private readonly string m_Prefix;

		public VsCommandController([NotNull] string progID, [NotNull] Action<Action> errorHandler, [NotNull] Func<Type, ILog> getLog)
		{
			if (progID == null)
			{
				throw new ArgumentNullException("progID");
			}

			// Every DTE command name this controller owns is the prog ID plus a dot plus the
			// command's own name, e.g. "MyAddin.Connect." + "Format".
			m_Prefix = progID + ".";
			m_ErrorHandler = errorHandler;
			m_GetLog = getLog;
			// The logger is built in the constructor, so getLog must be non-null and able to
			// answer for this type before any command is registered.
			m_Log = getLog(GetType());
			m_Log.DebugFormat("VsCommandController managing commands with prefix {0}", Prefix);
		}

		public VsCommandController(ProgIdAttribute progId, [NotNull] Action<Action> errorHandler, [NotNull] Func<Type, ILog> getLog)
			: this(progId.Value, errorHandler, getLog)
		{
		}

		/// <summary>
		/// The prefix for managed command names
		/// </summary>
		public string Prefix
		{
			get { return m_Prefix; }
		}

		public bool IsRegisteredCommand(string commandName)
		{
			// Accepts both prefixed and unprefixed names, because the lookup strips the prefix
			// first.
			return !string.IsNullOrEmpty(commandName) && m_VsCommands.ContainsKey(ToInternalCommandName(commandName));
		}

		public void RegisterGlobalCommands()
		{
			foreach (string commandName in m_VsCommands.Keys)
			{
				// Creates or fetches the DTE command for each registered name and caches it on its
				// handler, so later lookups reuse it.
				GetDteCommand(commandName);
			}
		}

		[CanBeNull]
		public Command GetDteCommand([NotNull] string commandName, CreateMode createMode = CreateMode.CreateIfNotPresent)
		{
			var handler = GetCommandHandler(commandName);
			if (handler == null)
			{
				throw new ArgumentException(string.Format("Command name '{0}' is not a registered command", commandName), "commandName");
			}

			// With AlwaysRecreate the cached command is replaced even if one exists; otherwise the
			// DTE is only asked once per handler.
			if (createMode == CreateMode.AlwaysRecreate || handler.DteCommand == null)
			{
				handler.DteCommand = GetOrCreateDteCommand(handler.PromptCommand, createMode);
			}
			
			return handler.DteCommand;
		}

		public void RegisterCommands([NotNull] IEnumerable<ICommand> commands)
		{
			foreach (var command in commands)
			{
				RegisterCommand(command);
			}
		}

		public void RegisterCommand([NotNull] ICommand command)
		{
			// Dictionary.Add throws on a duplicate name, so each command name can be registered
			// only once. The key is the unprefixed name.
			m_VsCommands.Add(command.Name, new VSCommand(command, m_ErrorHandler));
		}

		public ICommand UnregisterCommand(string commandName)
		{
			var handler = GetCommandHandler(commandName);
			if (handler == null)
			{
				return null; // Nothing to do
			}

			// The handler is removed before the DTE command is deleted, so a failed delete still
			// leaves the command unregistered.
			m_VsCommands.Remove(ToInternalCommandName(commandName));

			// Can't just delete command bindings, because it may have had existing bindings set up by the user
			if (handler.DteCommand != null)
			{
				try
				{
					handler.DteCommand.Delete();
				}
				catch (Exception ex)
				{
					// Sometimes VS barfs when we try to delete the DTE command, but there is nothing we can do about it
					m_Log.Error(string.Format("Error occurred while deleting command {0}", commandName), ex);
				}
			}

			return handler.PromptCommand;
		}

		/// <summary>
		/// Execute the <c>Command</c> registered with this <c>VsCommandController</c>.
		/// </summary>
		/// <param name="commandName">
		/// The non-prefixed name of the <c>Command</c> to execute.
		/// </param>
		/// <returns>
		/// <c>True</c> if the command was executed, <c>false</c> otherwise.
		/// </returns>
		/// <remarks>
		/// The command to execute must be managed by this <c>CommandController</c> and be enabled and available.
		/// </remarks>
		public bool ExecuteCommand(string commandName)
		{
			// Throws ArgumentException for an unregistered name rather than returning false,
			// because GetDteCommand requires a registered command.
			var dteCommand = GetDteCommand(commandName);
			if (dteCommand == null || !dteCommand.IsAvailable)
			{
				return false;
			}

			/* IMPORTANT: This function raises the command in-place, which is a little unexpected since execution is asynchronous in the DTE.
			 * Practically, this function is intended to be called from a UI event, and therefore IDTCommandTarget will raise a new event for handling.
			 * In this way, the 'command' within the DTE is raised twice, first from this function, and second (asynchronously) through the event handling.
			 * Theoretically, therefore, single-rasing behaviour should not rely on this function raising the command.  The underlying IDTCommandTarget is
			 * intended to be the only place where command dispatching occurs.
			 * However UI components bound to the DTE _seem_ to work better when the command is raised from this function (SQLPROMPT-6668).
			 */

			object raiseCustomIn = null;
			object raiseCustomOut = null;
			// m_DteCommands is only set by Initialize, so this throws if Initialize has not been
			// called.
			m_DteCommands.Raise(dteCommand.Guid, dteCommand.ID, ref raiseCustomIn, ref raiseCustomOut);
			return true;
		}

		[CanBeNull]
		private VSCommand GetCommandHandler(string commandName)
		{
			VSCommand handler = null;
			if (!string.IsNullOrEmpty(commandName))
			{
				// Unknown, null or empty names give null instead of throwing.
				m_VsCommands.TryGetValue(ToInternalCommandName(commandName), out handler);
			}
			return handler;
		}

		/// <summary>
		/// Binding manager for the command controller.
		/// </summary>
		/// <remarks>
		/// This property is only available after <c>Initialize()</c> is called.
		/// </remarks>
		[PublicAPI]
		public Bindings BindingManager { get; private set; }

		/// <summary> Initialize the command controller with commands.</summary>
		/// <remarks>
		/// This initializes the command controller.
		/// It must be called before the commands can be executed or queried.
		/// </remarks>
		/// <param name="commands">The DTE commands collection.</param>
		/// <param name="addin">The DTE command add-in.</param>
		public void Initialize([NotNull] Commands2 commands, [NotNull] AddIn addin)
		{
			m_DteCommands = commands;
			m_Addin = addin;
			BindingManager = new Bindings(m_DteCommands, m_GetLog);
		}

		public void Clear()
		{
			BindingManager = null;
			m_Addin = null;
			m_DteCommands = null;
			m_VsCommands.Clear();
		}

		private void CheckInitialized()
		{
			if (m_DteCommands == null || m_Addin == null)
			{
				throw new InvalidStateException("VsCommandController must be initialized before using any DTE/Addin operations");
			}
		}

		private string ToInternalCommandName([NotNull] string dteCommandName)
		{
			// Only a leading prefix is stripped. The comparison is culture-sensitive and
			// case-sensitive, unlike the prefix filter in DeleteUnusedDteCommands.
			return dteCommandName.StartsWith(m_Prefix)
				       ? dteCommandName.Substring(m_Prefix.Length)
				       : dteCommandName;
		}

		private string ExternalCommandName([NotNull] ICommand forPromptCommand)
		{
			return m_Prefix + forPromptCommand.Name;
		}

		void IDTCommandTarget.QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText)
		{
			var handler = GetCommandHandler(CmdName);
			if (handler != null)
			{
				handler.QueryStatus(NeededText, ref StatusOption, ref CommandText);
			}
			else if (NeededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				// Non-handled command
				StatusOption = 0;
			}
		}

		void IDTCommandTarget.Exec(string CmdName,
			vsCommandExecOption ExecuteOption,
			ref object VariantIn,
			ref object VariantOut,
			ref bool Handled)
		{
			var handler = GetCommandHandler(CmdName);
			// Unknown commands report Handled = false so the DTE can route them elsewhere.
			Handled = handler != null && handler.Execute(ExecuteOption, VariantIn);
		}

		public void RecreateRegisteredDteCommands()
		{
			CheckInitialized();
			foreach (string commandName in m_VsCommands.Keys)
			{
				GetDteCommand(commandName, CreateMode.AlwaysRecreate);
			}
		}

		/// <summary>
		/// Deletes unused <see cref="Command" />s from this extension's collection.
		/// </summary>
		/// <remarks>
		/// This method deletes <see cref="Command" />s that are not currently registered with <see cref="VsCommandController" />.
		/// <para>
		/// This method determines whether or not a command is owned by the extension by a set of command name prefixes that are passed in.
		/// Bear in mind that the prefixes need to be unique - if you specify a prefix that is a sub-set of another
		/// (i.e. if one prefix is "SQLPrompt.Connection." and another prefix is "SQLPrompt.Connection.ZalriLio.GitSQL." then
		/// <b>all</b> commands that use "SQLPrompt.Connection.ZalriLio.GitSQL." are protected, even though they could be deleted.
		/// </para>
		/// </remarks>
		/// <param name="withPrefixes">Argument list of string prefixes. See remarks.</param>
		public void DeleteUnusedDteCommands(params string[] withPrefixes)
		{
			CheckInitialized();

			var commands = m_DteCommands.Cast<Command>()
				.Select(command => new
					                   {
						                   command,
						                   commandName = command.Name
					                   })
				.Where(b => !IsRegisteredCommand(b.commandName))
				.Where(b => withPrefixes.Any(prefix => b.commandName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
				.Select(b => b.command);

			// The query is materialized first, because deleting while the DTE collection is being
			// enumerated would change it during the walk.
			foreach (var command in commands.ToList())
			{
				try
				{
					// delete secondary not-working SQL Prompt commands
					command.Delete();
				}
				catch (Exception ex)
				{
					m_Log.Warn("Failed to delete unused command", ex);
				}
			}
		}

		/// <summary>
		/// Gets or creates the DTE command for a given Prompt command.
		/// </summary>
		/// <param name="forPromptCommand">The name of the command.</param>
		/// <param name="createMode">How the <c>DTE Command</c> should be created if it doesn't already exist.</param>
		/// <returns>The DTE command. May be null if it wasn't found and createMode was <see cref="CreateMode.DontCreateIfNotPresent"/></returns>
		private Command GetOrCreateDteCommand(ICommand forPromptCommand, CreateMode createMode)
		{
			CheckInitialized();

			Command dteCommand = null;
			object[] previousBindings = null;

			m_Log.DebugFormat("GetOrCreateDteCommand - {0} command {1}", createMode, forPromptCommand);
			try
			{
				// Item throws when the name is absent, so the catch below is the normal not-found
				// path, not an error.
				dteCommand = m_DteCommands.Item(ExternalCommandName(forPromptCommand));
				if (dteCommand != null)
				{
					switch (createMode)
					{
						case CreateMode.AlwaysRecreate:
							dteCommand.Delete();
							dteCommand = null;
							m_Log.Debug("Deleted existing command because createMode is AlwaysRecreate");
							break;
						default:
							// The existing bindings are captured here so they can be passed to
							// UpdateBindings and user key bindings are kept.
							previousBindings = dteCommand.Bindings as object[];
							m_Log.DebugFormat("DTE command already exists for {0} with bindings ({1})", forPromptCommand,
							                 previousBindings != null
															? string.Join("|", Bindings.GetBindingStrings(dteCommand).ToArray())
															: "<null>");
							break;
					}
				}
			}
			catch (Exception ex)
			{
				m_Log.Debug(string.Format("Existing DTE command not found for prompt command {0}", forPromptCommand), ex);
			}

			// With DontCreateIfNotPresent the result stays null when the DTE has no command by
			// this name.
			if (createMode != CreateMode.DontCreateIfNotPresent && dteCommand == null)
			{
				dteCommand = CreateCommand(forPromptCommand);
			}

			if (dteCommand != null)
			{
				// Bindings might have been cleared by calling Delete() earlier
				dteCommand = BindingManager.UpdateBindings(dteCommand, previousBindings, forPromptCommand.DefaultBindings, createMode == CreateMode.AlwaysRecreate);
			}
			return dteCommand;
		}

		[CanBeNull]
		private Command CreateCommand([NotNull] ICommand ourCommand)
		{
			CheckInitialized();
			Command dteCommand = null;

			m_Log.DebugFormat("Creating DTE command for prompt command {0}", ourCommand);
			string dteCommandName = ourCommand.Name;
			// The image attempt may fail; the flow then falls through to the image-less creation
			// below.
			if (ourCommand.HasImage)
			{
				try
				{
					object[] contexts = null;
					dteCommand = m_DteCommands.AddNamedCommand2(m_Addin, dteCommandName,
																ourCommand.Caption,
																ourCommand.Tooltip, false,
																ourCommand.Image, ref contexts,
																(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
																(int)vsCommandStyle.vsCommandStylePictAndText,
																vsCommandControlType.vsCommandControlTypeButton);
				}
				catch (Exception ex)
				{
					m_Log.Warn(string.Format("Unable to create command '{0}' with image '{1}'", dteCommandName, ourCommand.Image), ex);
				}
			}

			if (dteCommand == null)
			{
				try
				{
					object[] contexts = null;
					// Here the fourth argument is true, so the image is looked up as an Office
					// icon id and none is supplied. A failure here is logged and rethrown.
					dteCommand = m_DteCommands.AddNamedCommand2(m_Addin, dteCommandName, ourCommand.Caption, ourCommand.Tooltip, true, Type.Missing, ref contexts,
																(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
																(int)vsCommandStyle.vsCommandStylePictAndText,
																vsCommandControlType.vsCommandControlTypeButton);
				}
				catch (Exception ex)
				{
					m_Log.Error("Failed to create command for " + ourCommand, ex);
					throw;
				}
			}

			return dteCommand;
		}
	}
}
