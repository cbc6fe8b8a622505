/*
 * Represents an Object Explorer node for one column of a database object, holding that object and
 * the column name alongside the connection, parent folder type and system flag passed to the base
 * node. The short constructor delegates to the full one with FolderType.Unknown and a non-system
 * flag.
 */
using System;
using JetBrains.Annotations;
using ZalriLio.SharedSSMS.Interface;
using SmartAssembly.Attributes;

namespace ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation
{
	[DoNotObfuscateType]
	class ObjectExplorerColumnNode : ObjectExplorerNode, IObjectExplorerColumnNode
	{
		private readonly IDatabaseObject m_DatabaseObject;
		private readonly string m_Column;

		internal ObjectExplorerColumnNode(IConnectionProperties connectionProperties, [NotNull] IDatabaseObject databaseObject, [NotNull] string column)
			: this(connectionProperties, FolderType.Unknown, false, databaseObject, column)
		{
		}

		internal ObjectExplorerColumnNode(IConnectionProperties connectionProperties, FolderType parentFolderType, bool isSystemNode,
			[NotNull] IDatabaseObject databaseObject, [NotNull] string column)
			: base(connectionProperties, parentFolderType, isSystemNode)
		{
			// Both the object and the column name are required; a null for either throws before
			// any field is set, so neither property returns null.
			if (databaseObject == null)
			{
				throw new ArgumentNullException("databaseObject");
			}

			if (column == null)
			{
				throw new ArgumentNullException("column");
			}

			m_DatabaseObject = databaseObject;
			m_Column = column;
		}

		public IDatabaseObject DatabaseObject
		{
			get
			{
				return m_DatabaseObject;
			}
		}

		public string Column
		{
			get
			{
				return m_Column;
			}
		}
	}
}
