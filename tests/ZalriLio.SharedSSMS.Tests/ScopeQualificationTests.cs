/*
 * Checks how BindingScope replaces or removes the scope prefix of a binding, and how it qualifies
 * bindings with the English or the localised scope name.
 */
using Xunit;
using ZalriLio.Shared.Utils.Logging;
using ZalriLio.SharedSSMS.Commands;

namespace ZalriLio.SharedSSMS.Tests
{
    public class ScopeQualificationTests
    {
        [Theory]
        [InlineData("Text Editor::Ctrl+K", "Global", "Global::Ctrl+K")]
        [InlineData("Global::Ctrl+K", "", "Ctrl+K")]
        public void SetScopeQualifier_ReplacesOrStripsTheScope(string binding, string scope, string expected)
        {
            // An empty scope strips the prefix together with its separator, leaving the bare key.
            Assert.Equal(expected, BindingScope.SetScopeQualifier(binding, scope));
        }

        [Fact]
        public void QualifyBinding_UsesTheLocalisedScopeOnceLocalised()
        {
            // The strategy maps any English name to Globale; until Localise runs, qualification
            // still uses Global.
            var scope = new BindingScope("Global", t => new NullLogger()) { LocalisationStrategy = english => "Globale" };
            Assert.Equal("Global::Ctrl+K", scope.QualifyBinding("Ctrl+K"));

            // Once Localise returns true, an already Global-qualified binding is rewritten to
            // Globale, and no further localisation attempt is wanted.
            Assert.True(scope.Localise());

            Assert.Equal("Globale::Ctrl+K", scope.QualifyBinding("Global::Ctrl+K"));
            Assert.False(scope.ShouldAttemptToLocalise);
        }
    }
}
