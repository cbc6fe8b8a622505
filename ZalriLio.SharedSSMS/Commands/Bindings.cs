/*
 * Keeps a table of BindingScope objects keyed by scope alias and uses it to assign key bindings to
 * EnvDTE commands. Each binding is qualified by looking up the scope named before its "::"
 * separator, creating an unlocalised scope on first use, and rewriting the qualifier to that
 * scope's current name. When the DTE rejects bindings with an ArgumentException,
 * SetCommandKeyBindings retries after localising the scopes involved, then after moving bindings
 * to the Global scope, and rethrows when neither applies. UpdateBindings decides whether to keep a
 * command's existing bindings or replace them with the defaults, and for the defaults it goes
 * through that retry path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EnvDTE;
using JetBrains.Annotations;
using ZalriLio.Shared.Utils.Logging;

namespace ZalriLio.SharedSSMS.Commands
{
    public class Bindings
    {
        /// <summary>
        /// Alias and English name of the scope registered at construction, which also serves as the
        /// fallback target.
        /// </summary>
        public const string GlobalScope = "Global";

        /// <summary>
        /// Keyed case-insensitively, and an unqualified binding maps to the empty-string alias;
        /// SetScopeInfo and GetScopeInfo add entries, and nothing here removes them.
        /// </summary>
        private readonly IDictionary<string, BindingScope> m_Scopes =
            new Dictionary<string, BindingScope>(BindingScope.ScopeComparer);

        private readonly Func<Type, ILog> m_GetLog;
        private readonly ILog m_Log;

        public Bindings([NotNull] EnvDTE.Commands commands, Func<Type, ILog> getLog)
        {
            // hold onto getLog. not used for logging here, but passed into new scopes, for logging in binding-dependent code
            m_GetLog = getLog;
            m_Log = getLog(GetType());

            // CreateGlobalScope throws when commands is null, so construction fails rather than
            // leaving no Global entry.
            SetScopeInfo(GlobalScope, CreateGlobalScope(commands, getLog));
        }

        /// <summary>
        /// When true, UpdateBindings discards existing bindings unless they already equal the
        /// qualified defaults, so the defaults are applied.
        /// </summary>
        public bool UpdateShouldAlwaysReplaceExistingBindings { get; set; }

        public void SetScopeInfo([CanBeNull] string scopeAlias, [NotNull] BindingScope scope)
        {
            if (scopeAlias == null)
                scopeAlias = string.Empty;
            // Falling back from Global to Global would retry the same strings, so the flag is
            // forced off for this alias.
            if (BindingScope.ScopeComparer.Equals(scopeAlias, GlobalScope))
                scope.ShouldFallbackToGlobal = false;
            // Replaces any scope stored under an equal alias, including the Global scope built in
            // the constructor.
            m_Scopes[scopeAlias] = scope;
        }

        [NotNull]
        private BindingScope GetScopeInfo([CanBeNull] string scopeAlias)
        {
            if (scopeAlias == null)
                scopeAlias = string.Empty;
            // Unknown aliases get a scope with no localisation strategy and ShouldFallbackToGlobal
            // false, so it qualifies bindings with the alias itself and never triggers a retry.
            if (!m_Scopes.ContainsKey(scopeAlias))
                SetScopeInfo(scopeAlias, new BindingScope(scopeAlias, m_GetLog));
            return m_Scopes[scopeAlias];
        }

        public void SetCommandKeyBindings([NotNull] Command dteCommand, [NotNull] params string[] bindings)
        {
            if (dteCommand == null)
                throw new ArgumentNullException("dteCommand");
            if (bindings == null)
                throw new ArgumentNullException("bindings");

            try
            {
                // Qualification uses each scope's current name, so the retries below can change
                // the outcome only through the state they change on the scopes.
                SetBindingsFromStrings(dteCommand, bindings.Select(QualifyBinding));
                return;
            }
            catch (ArgumentException exception)
            {
                // find the scopes of the bindings
                var scopes = bindings.Select(GetScopeForBinding).Distinct().ToList();

                // attempt..
                if (scopes.Any(scope => scope.ShouldAttemptToLocalise))
                {
                    // 1. localisation
                    scopes.ForEach(scope => scope.Localise());
                    // Localise clears ShouldAttemptToLocalise on every scope involved, so this
                    // retry cannot take the localisation branch again for the same scopes; if it
                    // fails again it can still reach the fallback branch.
                    SetCommandKeyBindings(dteCommand, bindings);
                    return;
                }

                // Only bindings whose scope has ShouldFallbackToGlobal set are rewritten and the
                // rest pass unchanged; for example "Text Editor::Ctrl+K" in such a scope is
                // retried as "Global::Ctrl+K".
                if (scopes.Any(scope => scope.ShouldFallbackToGlobal))
                {
                    // 2. fallback to global
                    var globalisedBindings = bindings.Select(binding =>
                        GetScopeForBinding(binding).ShouldFallbackToGlobal
                            ? BindingScope.SetScopeQualifier(binding, GlobalScope)
                            : binding);
                    // The rewritten bindings now belong to the Global scope, whose fallback flag
                    // SetScopeInfo keeps off; the next attempt may still try that scope's own
                    // localisation once.
                    SetCommandKeyBindings(dteCommand, globalisedBindings.ToArray());
                    return;
                }

                // log, and rethrow -- finally give up
                m_Log.Error("Could not set bindings, even after attempting localisation and fallback", exception);
                // Rethrows the original ArgumentException with its stack; exceptions of other
                // types were never caught and propagate directly.
                throw;
            }
        }

        /// <summary>
        /// Returns the same command in every case, and assignment failures are logged rather than
        /// thrown. existingBindings may be null, meaning nothing to preserve, but defaultBindings
        /// is read unconditionally and must not be null.
        /// </summary>
        public Command UpdateBindings(Command command, object[] existingBindings, string[] defaultBindings,
            bool replaceEmptyBindings)
        {
            // If the existing bindings and the default bindings are the same, don't do anything.
            if (existingBindings != null && GetSortedBindings(existingBindings, true)
                .SequenceEqual(GetSortedBindings(defaultBindings.Select(QualifyBinding).Cast<object>(), true)))
            {
                // Reached when the sorted existing bindings equal the defaults after
                // QualifyBinding rewrites their scopes; this comparison keeps scope and is
                // case-sensitive, and nothing is written to the command.
                m_Log.DebugFormat("Existing bindings are equal to requested bindings ({0})",
                    string.Join("|", defaultBindings));
                return command;
            }

            // If "UpdateShouldAlwaysReplaceExistingBindings" -> replace the bindings.
            if (UpdateShouldAlwaysReplaceExistingBindings)
            {
                // Nulling the array sends control to the defaults branch; because this follows the
                // equality check, identical bindings are still left untouched.
                existingBindings = null;
            }

            // If replaceEmptyBindings and bindings array is empty, override the bindings with the defaults.
            if (replaceEmptyBindings && existingBindings != null && existingBindings.Length == 0)
            {
                m_Log.Debug("Existing bindings array is empty. Resetting bindings to defaults.");
                // Without replaceEmptyBindings an empty array is preserved and assigned back,
                // unless the defaults are empty too.
                existingBindings = null;
            }

            // If the bindings and the defaults are the same, ignoring scope, just use the defaults
            if (existingBindings != null)
            {
                // Example: existing "Text Editor::Ctrl+K" and default "Global::ctrl+k" both become
                // "ctrl+k", so the defaults, with their scope, are used instead.
                var existing = GetSortedBindings(existingBindings, false);
                var defaults = GetSortedBindings(defaultBindings, false);
                if (existing.SequenceEqual(defaults))
                {
                    m_Log.DebugFormat(
                        "Existing bindings: '{0}' are equal to default bindings '{1}' (ignoring scope). Just using defaults.",
                        string.Join("|", existingBindings.Select(b => b.ToString()).ToArray()),
                        string.Join("|", defaultBindings));
                    existingBindings = null;
                }
                else
                {
                    // Differing keys mean the existing bindings are kept verbatim, scopes
                    // included.
                    m_Log.DebugFormat("(preserving existing key bindings: {0}",
                        string.Join("|", existingBindings.Select(b => b.ToString()).ToArray()));
                }
            }

            // Try to set the bindings for this command.
            try
            {
                if (existingBindings != null)
                {
                    // Preserved bindings go straight to the DTE, without qualification and without
                    // the localisation and fallback retries.
                    command.Bindings = existingBindings;
                }
                else
                {
                    m_Log.DebugFormat("No bindings to preserve, so setting bindings to ({0})",
                        string.Join("|", defaultBindings));
                    // Uses the retry path in SetCommandKeyBindings; any exception it finally
                    // rethrows is caught below.
                    SetCommandKeyBindings(command, defaultBindings);
                }
            }
            catch (Exception e)
            {
                // Every exception is logged together with the bindings that were attempted and
                // then dropped, so the return value does not show that assignment failed.
                m_Log.Error(
                    string.Format("Could not set bindings for command '{0}' to: '{1}'", command.Name,
                        existingBindings != null
                            ? string.Join("', '", existingBindings.Select(b => b.ToString()).ToArray())
                            : string.Join("', '", defaultBindings)), e);
            }

            return command;
        }

        private static IEnumerable<string> GetSortedBindings(IEnumerable<object> qualifiedBindings,
            bool includeScope)
        {
            // Lazy sequence: with includeScope each string is kept whole, otherwise the scope is
            // removed and the rest lowercased, so the comparison ignores both scope and key-name
            // case.
            return qualifiedBindings.Select(binding =>
                includeScope ? binding.ToString() : BindingScope.GetBindingWithoutScope(binding.ToString()).ToLowerInvariant())
                .OrderBy(unscoped => unscoped);
        }

        [NotNull]
        private BindingScope GetScopeForBinding([CanBeNull] string qualifiedBinding)
        {
            // An unscoped binding gives the empty alias, and GetScopeInfo creates a scope for it
            // on first use.
            var scopeOfBinding = BindingScope.GetScopeQualifier(qualifiedBinding);
            return GetScopeInfo(scopeOfBinding);
        }

        [CanBeNull]
        private string QualifyBinding([CanBeNull] string binding)
        {
            if (binding == null)
                return null;

            // Example: with the Global scope localised to a name L, "Global::Ctrl+K" becomes
            // "L::Ctrl+K"; an unscoped binding stays unscoped because its scope's name is empty.
            return GetScopeForBinding(binding).QualifyBinding(binding);
        }

        public static IEnumerable<string> GetBindingStrings(Command dteCommand)
        {
            // Bindings is typed as object; anything other than an object array yields no strings,
            // and non-string or empty entries are skipped.
            var bindings = dteCommand.Bindings as object[];
            if (bindings == null)
                return Enumerable.Empty<string>();
            return bindings.OfType<string>().Where(str => !string.IsNullOrEmpty(str));
        }

        private void SetBindingsFromStrings(Command dteCommand, IEnumerable<string> bindings)
        {
            try
            {
                // The DTE property takes an object array, so each string is cast to object before
                // assignment.
                dteCommand.Bindings = bindings.Cast<object>().ToArray();
                m_Log.DebugFormat("Command {0} bindings successfully set to: '{1}'", dteCommand.Name,
                    string.Join("|", bindings.ToArray()));
            }
            catch (Exception)
            {
                // wasn't the right scope; probably "Invalid scope specified"
                m_Log.DebugFormat("Unable to set command {0} bindings to: '{1}'", dteCommand.Name,
                    string.Join("|", bindings.ToArray()));
                // Rethrown unchanged so SetCommandKeyBindings can select ArgumentException for its
                // retries; this method only adds the debug log.
                throw;
            }
        }

        private static BindingScope CreateGlobalScope(EnvDTE.Commands commands, Func<Type, ILog> getLog)
        {
            if (commands == null)
                throw new ArgumentNullException("commands");

            // Uses "Global" as its English name; the constructor's SetScopeInfo call then clears
            // its fallback flag.
            var b = new BindingScope(GlobalScope, getLog);

            // commands known to be bound in the "Global" scope
            var globalCommands = new[]
                                     {
                                         "View.ObjectExplorer",
                                         "View.Summary",
                                         "View.RegisteredServers",
                                         "View.TemplateExplorer",
                                         "Help.Tutorial",
                                         "File.NewQuery",
                                         "View.ByObjectType",
                                         "View.PrefixedSchema",
                                         "Query.IncludeClientStatistics",
                                         "Query.OpenServerinObjectExplorer",
                                         "Query.SpecifyValuesforTemplateParameters",
                                         "Edit.Copy",
                                         "Edit.Cut",
                                         "Edit.Delete",
                                         "Edit.Paste",
                                         "File.Print",
                                         "Edit.Redo",
                                         "Edit.SelectAll",
                                         "View.Toolbox",
                                         "Edit.Undo",
                                         "Edit.Find",
                                         "View.Refresh",
                                         "File.NewProject",
                                         "File.OpenProject",
                                         "File.OpenFile",
                                         "File.SaveAll",
                                         "Edit.Replace",
                                         "Edit.GoTo",
                                         "View.FullScreen",
                                         "View.SolutionExplorer",
                                         "View.PropertiesWindow",
                                         "View.Output",
                                         "Project.AddExistingItem",
                                         "Edit.ReplaceinFiles",
                                         "Window.NextTab",
                                         "Window.PreviousTab",
                                         "Window.CloseToolWindow",
                                         "Window.ActivateDocumentWindow",
                                         "Window.MovetoNavigationBar",
                                         "Window.NextPane",
                                         "Window.PreviousPane",
                                         "File.SaveSelectedItems",
                                         "View.EditLabel",
                                         "Edit.FindNext",
                                         "Edit.FindPrevious",
                                         "Edit.FindNextSelected",
                                         "Edit.FindPreviousSelected",
                                         "Help.F1Help",
                                         "Window.NextSplitPane",
                                         "Window.PreviousSplitPane",
                                         "Window.NextDocumentWindow",
                                         "Window.PreviousDocumentWindow",
                                         "Window.CloseDocumentWindow",
                                         "View.BookmarkWindow",
                                         "Window.NextDocumentWindowNav",
                                         "Window.PreviousDocumentWindowNav",
                                         "Edit.NextBookmark",
                                         "Edit.PreviousBookmark",
                                         "Edit.OpenFile",
                                         "Edit.EnableBookmark",
                                         "Edit.EnableAllBookmarks",
                                         "NewFolder",
                                         "Edit.NextBookmarkInFolder",
                                         "Edit.PreviousBookmarkInFolder",
                                         "Edit.ShowTileGrid",
                                         "Edit.MoveControlUpGrid",
                                         "Edit.MoveControlDownGrid",
                                         "Edit.MoveControlLeftGrid",
                                         "Edit.MoveControlRightGrid",
                                         "Edit.SizeControlRightGrid",
                                         "Edit.SizeControlUpGrid",
                                         "Edit.SizeControlLeftGrid",
                                         "Edit.SizeControlDownGrid",
                                         "Edit.SelectNextControl",
                                         "Edit.SelectPreviousControl",
                                         "Window.ShowEzMDIFileList",
                                         "Window.NextToolWindowNav",
                                         "Window.PreviousToolWindowNav",
                                         "View.WebBrowser",
                                         "Help.Contents",
                                         "Help.Index",
                                         "Help.Search",
                                         "Help.HowDoI",
                                         "Help.SearchResults"
                                     };

            // override localisation strategy for "Global" scope.
            b.LocalisationStrategy = BindingScope.LocaliseFromKnownCommands(commands, globalCommands);
            // The strategy reads the commands each time it runs, but Localise runs it at most
            // once, the first time a set of bindings involving this scope is rejected.
            return b;
        }

        /// <summary>
        /// Calls are removed at compile time unless the ReportBindings symbol is defined.
        /// </summary>
        [Conditional("ReportBindings")]
        private static void ReportAllBindings(EnvDTE.Commands commands)
        {
            string name = Path.GetFileName(commands.DTE.FileName);
            // Combines the host executable's file name and the DTE version, so reports from
            // different hosts or versions go to different files.
            string csvFile = string.Format(@"C:\bindings_{0}-{1}.csv", name, commands.DTE.Version);

            // File.Create truncates, so no tail of an older report is left.
            using (TextWriter tw = new StreamWriter(File.Create(csvFile)))
            {
                tw.WriteLine("Binding,Command Name");

                // One row per non-empty binding string per command, sorted by binding and then by
                // command name, so commands sharing a key sit next to each other.
                var bindings = from c in commands.Cast<Command>()
                               from binding in Bindings.GetBindingStrings(c)
                               orderby binding, c.Name
                               select new {Binding = binding, Command = c.Name};

                foreach (var binding in bindings)
                    tw.WriteLine(@"""{0}"",""{1}""", binding.Binding, binding.Command);
            }
        }
    }
}
