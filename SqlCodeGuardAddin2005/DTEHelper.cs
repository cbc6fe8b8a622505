/*
 * Pulls connection details and editor settings out of the Object Explorer and the DTE automation
 * model for the shared add-in. GetActiveWindowConnection asks GetSelectedNodes for the current
 * Object Explorer selection, copies the first node's connection credentials into a ConnectionInfo,
 * and fills in the database through GetDatabaseName, which searches that node and its ancestors.
 * GetTabSize reads the editor tab width from DTE properties. Opening database objects or new
 * script windows is not supported by this helper.
 */
using System;
using System.Text.RegularExpressions;
using EnvDTE;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using SqlCodeGuard.Addin;

namespace SqlCodeGuard.Addin2005
{
	public class DTEHelper : IDTEHelper
	{
		private const string EditorPropertiesCategory = "EDITOR_PROPERTIES_CATEGORY";

		private const string EditorPropertiesPage = "EDITOR_PROPERTIES_PAGE";

		private const string TabSizePropertyName = "TAB_SIZE_PROPERTY";

		private const string DatabaseContextPattern = "DATABASE_CONTEXT_PATTERN";

		private const string DatabaseGroupName = "DATABASE_GROUP";

		private const int DefaultTabSize = 4;

		public DTEHelper()
		{
		}

		public SqlCodeGuard.Addin.ConnectionInfo GetActiveWindowConnection()
		{
			// Stays null when the selection is empty, so callers get null rather than a
			// half-filled ConnectionInfo.
			SqlCodeGuard.Addin.ConnectionInfo connectionInfo = null;
			try
			{
				INodeInformation[] nodes = GetSelectedNodes();
				if (nodes.Length > 0)
				{
					// Only the first selected node is used, even when several are selected.
					SqlOlapConnectionInfoBase connection = ((INodeContext)nodes[0]).Connection;
					connectionInfo = new SqlCodeGuard.Addin.ConnectionInfo();
					connectionInfo.ServerName = connection.ServerName;
					connectionInfo.UserName = connection.UserName;
					connectionInfo.UserPassword = connection.Password;
					connectionInfo.DatabaseName = GetDatabaseName(nodes[0]);
					connectionInfo.UseTrusted = connection.UseIntegratedSecurity;
				}
				return connectionInfo;
			}
			catch (NullReferenceException)
			{
				return null;
			}
		}

		public Window OpenDatabaseObject(string databasename, string objectname, string definition)
		{
			throw new NotSupportedException();
		}

		public TextDocument OpenNewScriptWindow(string text)
		{
			throw new NotSupportedException();
		}

		public int GetTabSize(DTE dte)
		{
			Properties properties = dte.get_Properties(EditorPropertiesCategory, EditorPropertiesPage);
			foreach (Property property in properties)
			{
				if (property.Name.Equals(TabSizePropertyName, StringComparison.CurrentCultureIgnoreCase))
				{
					// The value is unboxed as a short before widening to int, so a value boxed as
					// any other type would throw InvalidCastException.
					return (short)property.Value;
				}
			}
			// Used when no property on the page has that name, compared case-insensitively.
			return DefaultTabSize;
		}

		private string GetDatabaseName(INodeInformation node)
		{
			// The pattern needs a named group called DatabaseGroupName, whose capture becomes the
			// result.
			Regex regex = new Regex(DatabaseContextPattern);
			// Climbs from the node toward the root, so the nearest node whose context matches
			// wins; an empty string means none up to the root matched.
			for (; node != null; node = node.Parent)
			{
				Match match = regex.Match(((INodeContext)node).Context);
				if (match.Success)
				{
					return match.Groups[DatabaseGroupName].Value;
				}
			}
			return string.Empty;
		}

		private INodeInformation[] GetSelectedNodes()
		{
			IObjectExplorerService explorerService = (IObjectExplorerService)ServiceCache.ServiceProvider.GetService(typeof(IObjectExplorerService));
			int count;
			INodeInformation[] nodes;
			// The count is discarded; callers rely on the array's own Length.
			explorerService.GetSelectedNodes(out count, out nodes);
			return nodes;
		}
	}
}
