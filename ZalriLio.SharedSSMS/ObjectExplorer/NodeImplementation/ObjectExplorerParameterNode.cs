/*
 * Represents an Object Explorer node for one parameter of a database object, holding the object
 * and the parameter name; the short constructor delegates with FolderType.Unknown and a non-system
 * flag.
 */
using System;
using JetBrains.Annotations;
using ZalriLio.SharedSSMS.Interface;
using SmartAssembly.Attributes;

namespace ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation
{
	[DoNotObfuscateType]
	class ObjectExplorerParameterNode : ObjectExplorerNode, IObjectExplorerParameterNode
	{
		private readonly IDatabaseObject m_DatabaseObject;
		private readonly string m_Parameter;

		internal ObjectExplorerParameterNode(IConnectionProperties connectionProperties, [NotNull] IDatabaseObject databaseObject, string parameter)
			: this(connectionProperties, FolderType.Unknown, false, databaseObject, parameter)
		{
		}

		internal ObjectExplorerParameterNode(IConnectionProperties connectionProperties, FolderType parentFolderType, bool isSystemNode,
			[NotNull] IDatabaseObject databaseObject, string parameter)
			: base(connectionProperties, parentFolderType, isSystemNode)
		{
			// Only the object is checked for null; the parameter name is stored as given, so
			// Parameter may return null, unlike Column on the column node.
			if (databaseObject == null)
			{
				throw new ArgumentNullException("databaseObject");
			}

			m_DatabaseObject = databaseObject;
			m_Parameter = parameter;
		}

		public IDatabaseObject DatabaseObject
		{
			get
			{
				return m_DatabaseObject;
			}
		}

		public string Parameter
		{
			get
			{
				return m_Parameter;
			}
		}
	}
}
