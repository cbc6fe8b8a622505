using System;
using SqlCodeGuard.Core;

namespace SqlCodeGuard.Addin
{
    public partial class Dependencies
    {
        /// <summary>
        /// Builds the tree from a dependency analysis (called on a pool thread). Not written yet: the
        /// Dependencies window is the next piece of work.
        /// </summary>
        internal void BuildDependences(DependenciesObjectInfo dependence)
        {
            throw new NotImplementedException("Dependencies.BuildDependences");
        }
    }
}
