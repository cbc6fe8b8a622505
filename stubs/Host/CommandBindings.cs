// Stand-in for the host's command identities and key bindings (EnvDTE Command.Guid, ID, IsAvailable,
// Bindings; EnvDTE80 Commands2.Raise, CommandInfo): every command has a Guid and a numeric ID, keeps the
// key bindings set on it ("scope::keys", in a scope the host knows), and a key press runs the command
// bound to it.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EnvDTE;

namespace HostStandIn
{
    internal sealed partial class CommandsObject
    {
        /// <summary>The command with that Guid and ID, or null.</summary>
        internal CommandObject Find(string guid, int id)
        {
            return List.FirstOrDefault(c => string.Equals(c.Guid, guid, StringComparison.OrdinalIgnoreCase) && c.ID == id);
        }

        /// <summary>Runs the command with that Guid and ID as if chosen, handing it the input.</summary>
        public void Raise(string guid, int id, ref object customIn, ref object customOut)
        {
            CommandObject command = Find(guid, id);
            if (command == null)
            {
                throw new ArgumentException(string.Format("There is no command {0}:{1}.", guid, id));
            }
            host.Route(command.Name, customIn as string);
        }

        /// <summary>The Guid and ID of the command a bar control runs.</summary>
        public void CommandInfo(object commandBarControl, out string guid, out int id)
        {
            CommandObject command = ((CommandBarControlObject)commandBarControl).Command;
            if (command == null)
            {
                throw new ArgumentException("The control runs no command.");
            }
            guid = command.Guid;
            id = command.ID;
        }

        /// <summary>
        /// Runs the command bound to the keys (bound as e.g. "Ctrl+Shift+K"): in a document a "Text Editor"
        /// binding comes before a "Global" one. False when no command is bound to them.
        /// </summary>
        internal bool PressKeys(Keys keys, bool inEditor)
        {
            CommandObject command = (inEditor ? List.FirstOrDefault(c => c.IsBoundTo("Text Editor", keys)) : null)
                ?? List.FirstOrDefault(c => c.IsBoundTo("Global", keys));
            if (command == null)
            {
                return false;
            }
            host.Route(command.Name, string.Empty);
            return true;
        }
    }

    internal sealed partial class CommandObject
    {
        /// <summary>The Guid of the commands made in this host; the ID tells them apart.</summary>
        private const string CommandGuid = "{5C2D7E0A-3B1F-4E8C-9A6D-2F4B8C1E7D93}";

        /// <summary>The binding scopes the host knows.</summary>
        internal static readonly string[] Scopes = { "Global", "Text Editor" };

        private static int lastId;

        private readonly int id = Interlocked.Increment(ref lastId);

        private object[] bindings = new object[0];

        public string Guid
        {
            get { return CommandGuid; }
        }

        public int ID
        {
            get { return id; }
        }

        /// <summary>True when the command may run now: the add-in's QueryStatus says it is enabled.</summary>
        public bool IsAvailable
        {
            get
            {
                if (Run != null)
                {
                    return true;
                }
                vsCommandStatus status = Status;
                object text = null;
                ((IDTCommandTarget)AddIn.Object).QueryStatus(Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
                return (status & vsCommandStatus.vsCommandStatusEnabled) != 0;
            }
        }

        /// <summary>
        /// The key bindings, each "scope::keys" (object[] of strings); setting them replaces them all and
        /// throws ArgumentException, keeping the old ones, when one names a scope the host does not know.
        /// </summary>
        public object Bindings
        {
            get { return bindings.ToArray(); }
            set
            {
                object[] given = value as object[] ?? new[] { value };
                foreach (object binding in given)
                {
                    string text = binding as string;
                    int separator = text == null ? -1 : text.IndexOf("::", StringComparison.Ordinal);
                    if (separator < 0 || separator + 2 == text.Length
                        || !Scopes.Contains(text.Substring(0, separator), StringComparer.OrdinalIgnoreCase))
                    {
                        throw new ArgumentException(string.Format("Invalid scope or keys in the binding \"{0}\".", binding));
                    }
                }
                bindings = given.ToArray();
            }
        }

        internal bool IsBoundTo(string scope, Keys keys)
        {
            return bindings.Cast<string>().Any(b => b.StartsWith(scope + "::", StringComparison.OrdinalIgnoreCase)
                && ParseKeys(b.Substring(scope.Length + 2)) == keys);
        }

        /// <summary>"Ctrl+Shift+K" as Keys; Keys.None for what is not one key with modifiers (chords).</summary>
        private static Keys ParseKeys(string text)
        {
            Keys keys = Keys.None;
            foreach (string part in text.Split('+').Select(p => p.Trim()))
            {
                Keys key;
                if (part.Equals("Ctrl", StringComparison.OrdinalIgnoreCase))
                {
                    keys |= Keys.Control;
                }
                else if (Enum.TryParse(part.Length == 1 && char.IsDigit(part[0]) ? "D" + part : part, true, out key))
                {
                    keys |= key;
                }
                else
                {
                    return Keys.None;
                }
            }
            return keys;
        }
    }

    internal sealed partial class MainForm
    {
        /// <summary>A key press runs the command bound to it, if any.</summary>
        private void RunBoundCommand(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = host.CommandList.PressKeys(e.KeyData, documents.ContainsFocus);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }
    }
}
