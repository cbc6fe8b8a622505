/*
 * Covers three utilities: how VersionSpecificObjectFactory chooses an implementation, the
 * reflection accessors for private members, and Memoizer's caching. IChosen has one concrete
 * implementer, Chosen, because ChosenBase is abstract, while IAmbiguous has two, Chosen and
 * OtherAmbiguous.
 */
using System;
using System.Collections.Generic;
using Xunit;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.Tests
{
    public interface IChosen { }
    public interface IAmbiguous { }
    public abstract class ChosenBase : IChosen, IAmbiguous { }
    public class Chosen : ChosenBase { }
    public class OtherAmbiguous : IAmbiguous { }

    public class InfrastructureTests
    {
        /// <summary>
        /// Passes an empty version map, then points m_VersionSpecificAssembly at this test
        /// assembly, so Create searches the types declared here.
        /// </summary>
        private class TestAssemblyFactory : VersionSpecificObjectFactory
        {
            public TestAssemblyFactory() : base(new Dictionary<SsmsVersion, string>())
            {
                m_VersionSpecificAssembly = typeof(InfrastructureTests).Assembly;
            }
        }

        /// <summary>
        /// The field and property are private to HostBase, so reading them through a Host means
        /// searching base classes.
        /// </summary>
        private class HostBase
        {
            private readonly string hierarchies = "tree";
            private string NodeName { get { return "node"; } }
        }

        private class Host : HostBase { }

        [Fact]
        public void Factory_CreatesTheOnlyConcreteImplementation()
        {
            // IChosen resolves to Chosen, while IAmbiguous matches two concrete types and must
            // throw with a message starting Cannot choose.
            Assert.IsType<Chosen>(new TestAssemblyFactory().Create<IChosen>());
            var error = Assert.Throws<InvalidOperationException>(() => new TestAssemblyFactory().Create<IAmbiguous>());
            Assert.StartsWith("Cannot choose", error.Message);
        }

        [Fact]
        public void ReflectionUtils_ReadsPrivateMembersOfBaseClasses()
        {
            // With object as the type argument, the members can only be found by walking up from
            // the runtime type Host to HostBase.
            object host = new Host();
            Assert.Equal("tree", host.GetFieldValue<object, string>("hierarchies"));
            Assert.Equal("node", host.GetPropertyValue<object, string>("NodeName"));
            // A name declared nowhere in the hierarchy must throw MissingFieldException.
            Assert.Throws<MissingFieldException>(() => host.GetFieldValue<object, string>("subMenus"));
        }

        [Fact]
        public void Memoizer_CallsOnceForEqualArguments()
        {
            int calls = 0;
            // Counts calls: ("a",1) twice costs one call and ("a",2) costs a second, giving 2.
            var memoizer = new Memoizer<string, int, string>((s, i) => { calls++; return s + i; });

            Assert.Equal("a1", memoizer.Get("a", 1));
            Assert.Equal("a1", memoizer.Get("a", 1));
            memoizer.Get("a", 2);

            Assert.Equal(2, calls);
        }
    }
}
