// Stand-in for SSMS's context service (Microsoft.SqlServer.Management.SqlStudio.Explorer.ContextService): it
// tells Object Explorer's context changes (a server connected, the selection moved) to its listeners.
using System.Collections.Generic;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace Microsoft.SqlServer.Management.SqlStudio.Explorer
{
    /// <summary>SSMS's context service.</summary>
    public sealed class ContextService : IContextService
    {
        private readonly Context objectExplorer = new Context();

        internal ContextService()
        {
        }

        public IObjectExplorerContext ObjectExplorerContext
        {
            get { return objectExplorer; }
        }

        /// <summary>Tells the listeners that the node's context changed.</summary>
        internal void Changed(INodeInformation node)
        {
            objectExplorer.Raise(new List<INodeInformation> { node });
        }

        private sealed class Context : IObjectExplorerContext
        {
            public event NodesChangedEventHandler CurrentContextChanged;

            internal void Raise(IList<INodeInformation> nodes)
            {
                if (CurrentContextChanged != null)
                {
                    CurrentContextChanged(this, new NodesChangedEventArgs(nodes));
                }
            }
        }
    }
}
