/*
 * Represents one key-binding scope by its English name and an optional localised name. It also
 * supplies static helpers that split and rebuild qualified binding strings of the form
 * scope::keys. A caller sets LocalisationStrategy, and Localise then runs it at most once and
 * stores the result. Afterwards QualifyBinding prefers the localised name and otherwise uses the
 * English one. LocaliseFromKnownCommands builds a strategy that guesses a scope name from the
 * bindings already present on a given set of commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EnvDTE;
using JetBrains.Annotations;
using ZalriLio.Shared.Utils.Logging;

namespace ZalriLio.SharedSSMS.Commands
{
    public class BindingScope
    {
        // Same comparer used by EnvDTE commands, so let's have that for consistency.
        public static readonly IEqualityComparer<string> ScopeComparer = StringComparer.OrdinalIgnoreCase;

        // separator between the scope and the key binding
        private const string ScopeSeparator = "::";

        private readonly string m_EnglishScopeName;
        private readonly ILog m_Log;

        /// <summary>
        /// Backing field for LocalisationStrategy; written only through that setter, so
        /// ShouldAttemptToLocalise stays in step with it.
        /// </summary>
        private Func<string, string> m_Localiser;

        public string EnglishScopeName
        {
            get { return m_EnglishScopeName; }
        }

        /// <summary>
        /// Cleared by the first Localise call, so the strategy runs at most once per instance
        /// unless a non-null LocalisationStrategy is assigned again, which sets it back to true.
        /// </summary>
        public bool ShouldAttemptToLocalise { get; private set; }

        /// <summary>
        /// Null until Localise runs and the strategy returns a non-null name; a null result leaves
        /// QualifyBinding using EnglishScopeName.
        /// </summary>
        public string LocalisedScopeName { get; private set; }

        // localisation strategy function. If not set, ShouldAttemptToLocalise will be false.
        //   transform( OriginalScope:string = EnglishScopeName ):string = this.LocalisedScopeName
        public Func<string, string> LocalisationStrategy
        {
            get { return m_Localiser; }
            set
            {
                m_Localiser = value;
                ShouldAttemptToLocalise = (value != null);
            }
        }

        // fallback to global scope if scope error.
        public bool ShouldFallbackToGlobal { get; set; }

        public BindingScope([NotNull] string englishScopeName, Func<Type, ILog> getLog)
        {
            if (englishScopeName == null)
                throw new ArgumentNullException("englishScopeName");

            m_EnglishScopeName = englishScopeName;
            // getLog is invoked here, so a null delegate fails at construction rather than at the
            // first log call.
            m_Log = getLog(GetType());
        }

        public string QualifyBinding(string binding)
        {
            // Example: with LocalisedScopeName null and EnglishScopeName "Global", "Ctrl+K"
            // becomes "Global::Ctrl+K"; with an empty English name the bare "Ctrl+K" is returned.
            var newScope = this.LocalisedScopeName ?? this.EnglishScopeName;
            return SetScopeQualifier(binding, newScope);
        }

        public bool Localise()
        {
            if (this.ShouldAttemptToLocalise && this.LocalisationStrategy != null)
            {
                this.LocalisedScopeName = this.LocalisationStrategy(this.EnglishScopeName);
                m_Log.DebugFormat("Localised scope '{0}' => '{1}'", this.EnglishScopeName, this.LocalisedScopeName);
                // only attempt once.
                this.ShouldAttemptToLocalise = false;
            }
            // True when a localised name exists from this or an earlier call; a strategy that
            // returned null keeps this false for good, because it is not run again.
            return this.LocalisedScopeName != null;
        }

        [NotNull]
        public static string GetBindingWithoutScope([NotNull] string qualifiedBinding)
        {
            // The first "::" decides the split, so "A::B::Ctrl+K" yields "B::Ctrl+K".
            var scopeIndex = qualifiedBinding.IndexOf(ScopeSeparator);
            if (scopeIndex >= 0)
            {
                // if there is a scope separator, remove scope from binding
                return qualifiedBinding.Substring(scopeIndex + ScopeSeparator.Length);
            }
            
            // no scope... fallback to the original string
            return qualifiedBinding;
        }

        [CanBeNull]
        public static string GetScopeQualifier([CanBeNull] string qualifiedBinding)
        {
            // pass through nulls
            if (qualifiedBinding == null)
                return null;

            // Example: "Global::Ctrl+K" gives "Global", while "Ctrl+K" gives the empty string,
            // which Bindings uses as its own scope alias.
            var separatorIndex = qualifiedBinding.IndexOf(ScopeSeparator);

            // no separator: the scope is string.Empty
            if (separatorIndex < 0)
                return string.Empty;

            // get scope up to the separator, excluding the separator
            return qualifiedBinding.Substring(0, separatorIndex);
        }

        [NotNull]
        public static string SetScopeQualifier([NotNull] string binding, [CanBeNull] string newScope)
        {
            if (binding == null)
                throw new ArgumentNullException("binding");

            // The existing qualifier is dropped first, so rescoping replaces it rather than
            // nesting: "Text Editor::Ctrl+K" with "Global" becomes "Global::Ctrl+K".
            var trimmed = GetBindingWithoutScope(binding);
            if (string.IsNullOrEmpty(newScope)) // global scope? then remove existing scope qualifier.
                return trimmed;

            var sb = new StringBuilder(newScope);
            sb.Append(ScopeSeparator);
            sb.Append(trimmed);
            return sb.ToString();
        }

        public static Func<string, string> LocaliseFromKnownCommands(EnvDTE.Commands commands,
                                                                     IEnumerable<string> commandsInScope)
        {
            // The lambda ignores its argument; the guess depends only on the bindings the listed
            // commands hold when the strategy runs, not when it is built.
            return binding =>
                       {
                           var knownCommandNames = new HashSet<string>(commandsInScope,
                                                                       StringComparer.OrdinalIgnoreCase);
                           // Gathers the non-empty scope of every binding on each listed command
                           // and picks the scope that occurs most often, ignoring case;
                           // OrderByDescending is stable, so a tie goes to the scope met first,
                           // and no scoped bindings at all gives null.
                           var bestGuess = commands.Cast<Command>()
                                                   .Where(command => knownCommandNames.Contains(command.Name))
                                                   .SelectMany(command => Bindings.GetBindingStrings(command))
                                                   .Select(GetScopeQualifier)
                                                   .Where(scope => !string.IsNullOrEmpty(scope))
                                                   .GroupBy(scope => scope, ScopeComparer)
                                                   .OrderByDescending(scopeGroup => scopeGroup.Count())
                                                   .Select(scopeGroup => scopeGroup.Key)
                                                   .FirstOrDefault();
                           return bestGuess;
                       };
        }
    }
}
