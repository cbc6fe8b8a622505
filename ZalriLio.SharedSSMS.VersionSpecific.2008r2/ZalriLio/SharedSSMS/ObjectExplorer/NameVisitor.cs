/*
 * Sends a name to one of two abstract handlers based on its runtime type, passing the connection
 * and hierarchy along unchanged, so each subclass returns a string for each kind of name.
 */
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System;
using ZalriLio.SharedSSMS.Interface;

namespace ZalriLio.SharedSSMS.ObjectExplorer {
	internal abstract class NameVisitor {
		protected abstract string VisitDatabaseName(DatabaseName databaseName, IConnectionProperties connProp, IExplorerHierarchy hierarchy);
		protected abstract string VisitObjectName(ObjectName objectName, IConnectionProperties connProp, IExplorerHierarchy hierarchy);

		/// <summary>
		/// ObjectName is checked first. Any IName that is neither ObjectName nor DatabaseName
		/// throws NotSupportedException.
		/// </summary>
		internal string Visit(IName name, IConnectionProperties connProp, IExplorerHierarchy hierarchy) {
			if (name is ObjectName) {
				return VisitObjectName((ObjectName)name, connProp, hierarchy);
			}
			if (name is DatabaseName) {
				return VisitDatabaseName((DatabaseName)name, connProp, hierarchy);
			}
			throw new NotSupportedException();
		}
	}
}
