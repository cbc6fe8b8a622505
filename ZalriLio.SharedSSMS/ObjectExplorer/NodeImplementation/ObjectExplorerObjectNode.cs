/*
 * Represents an Object Explorer node for a single database object, which it stores alongside the
 * connection, parent folder type and system flag given to the base node. The short constructor
 * delegates with FolderType.Unknown and false.
 */
using JetBrains.Annotations;
using ZalriLio.SharedSSMS.Interface;
using SmartAssembly.Attributes;
using System;

namespace ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation
{
	[DoNotObfuscateType]
	class ObjectExplorerObjectNode : ObjectExplorerNode, IObjectExplorerObjectNode
	{
		private readonly IDatabaseObject m_DatabaseObject;

		internal ObjectExplorerObjectNode(IConnectionProperties connectionProperties, [NotNull] IDatabaseObject databaseObject)
			: this(connectionProperties, FolderType.Unknown, false, databaseObject)
		{
		}

		internal ObjectExplorerObjectNode(IConnectionProperties connectionProperties, FolderType parentFolderType, bool isSystemNode,
			[NotNull] IDatabaseObject databaseObject)
			: base(connectionProperties, parentFolderType, isSystemNode)
		{
			// A null object throws ArgumentNullException, so DatabaseObject never returns null.
			if (databaseObject == null)
			{
				throw new ArgumentNullException("databaseObject");
			}

			m_DatabaseObject = databaseObject;
		}

		public IDatabaseObject DatabaseObject
		{
			get
			{
				return m_DatabaseObject;
			}
		}
	}
}
