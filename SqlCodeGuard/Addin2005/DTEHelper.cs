/*
 * Gives the add-in its editor and connection helper for the SSMS host. It reads connection details
 * from the Object Explorer node that Extension last stored through OnNodeChanged. Only the
 * connection lookup does real work: opening a database object or a new script window always throws
 * NotSupportedException, and the tab size is a fixed value.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;

using SqlCodeGuard.Ecosystem;
using Microsoft.VisualStudio;
using SqlCodeGuard.Addin;
using EnvDTE80;
using EnvDTE;

namespace SqlCodeGuard.Addin2005
{
    public class DTEHelper : SqlCodeGuard.Addin.IDTEHelper
    {
        /// <summary>
        /// Shared with Extension, whose selectedNode is read on each call, so the result follows
        /// the most recent node change.
        /// </summary>
        private Extension _extension;

        public DTEHelper(Extension extension)
        {
            _extension = extension;

        }

        public SqlCodeGuard.Addin.ConnectionInfo GetActiveWindowConnection()
        {
            ConnectionInfo info = null;
            try
            {

                if (_extension != null)
                {

                    // The node is tested against two descriptor types separately. A node with a
                    // connection supplies the server and credentials, and only a database node
                    // also supplies DatabaseName; any other node leaves DatabaseName null.
                    var asWithConnection = _extension.selectedNode as ZalriLio.SIPFrameworkShared.ObjectExplorerNodeDescriptorWithConnection;
                    var asDatabase = _extension.selectedNode as ZalriLio.SIPFrameworkShared.ObjectExplorerDatabaseNodeDescriptor;
                    // When no node has been selected yet, or the node has no connection, info
                    // stays null and null is returned.
                    if (asWithConnection != null)
                    {
                        info = new ConnectionInfo();
                        info.ServerName = asWithConnection.Connection.ServerName;
                        info.UserName = asWithConnection.Connection.UserName;
                        info.UserPassword = asWithConnection.Connection.Password;
                        info.DatabaseName = asDatabase != null ? asDatabase.DatabaseName : null;
                        info.UseTrusted = asWithConnection.Connection.IntegratedSecurity;
                    }
                }
                return info;
            }
            catch (Exception)
            {

                // Any failure while reading the node is reported as null, the same result as
                // having no connection.
                return null;
            }
        }

        public EnvDTE.Window OpenDatabaseObject(string databasename, string objectname, string definition)
        {
            throw new NotSupportedException();
        }

        public TextDocument OpenNewScriptWindow(string text)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ignores dte and always returns 4.
        /// </summary>
        public int GetTabSize(EnvDTE.DTE dte)
        {
            return 4;
        }
        private string GetDatabaseNameFromConnectionString(string connstring)
        {
            return string.Empty;
        }

        /// <summary>
        /// Asks the Object Explorer service from the shared service cache for the current
        /// selection, drops the returned count and returns the array as it comes.
        /// </summary>
        private INodeInformation[] GetSelectedObjectExplorerNodes()
        {
            IObjectExplorerService OEService = (IObjectExplorerService)ServiceCache.ServiceProvider.GetService(typeof(IObjectExplorerService));
            int nodecount;
            INodeInformation[] nodes;
            OEService.GetSelectedNodes(out nodecount, out nodes);
            return nodes;
        }
    }
}
