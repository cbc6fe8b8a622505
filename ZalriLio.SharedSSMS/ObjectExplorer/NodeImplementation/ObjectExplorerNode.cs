/*
 * Carries a fixed connection, parent folder type and system flag for one Object Explorer node,
 * with settable name, path and type strings. Every constructor chains to the three-argument one. A
 * node built with no arguments therefore gets the shared InvalidConnection, FolderType.Unknown and
 * false for the system flag.
 */
using JetBrains.Annotations;
using ZalriLio.SharedSSMS.Interface;
using SmartAssembly.Attributes;
using System;

namespace ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation
{
	[DoNotObfuscateType]
	class ObjectExplorerNode : IObjectExplorerNodeWithAssociatedConnection
	{
		private readonly IConnectionProperties m_ConnectionProperties;
		private readonly FolderType m_ParentFolderType;
		private readonly bool m_IsSystemNode;

		public IConnectionProperties ConnectionProperties
		{
			get { return m_ConnectionProperties; }
		}

		public FolderType ParentFolderType
		{
			get { return m_ParentFolderType; }
		}

		public bool IsSystemNode
		{
			get { return m_IsSystemNode; }
		}

		internal ObjectExplorerNode()
			: this(ZalriLio.SharedSSMS.ConnectionProperties.InvalidConnection)
		{
		}

		internal ObjectExplorerNode([NotNull] IConnectionProperties connectionProperties)
			: this(connectionProperties, FolderType.Unknown, false)
		{
		}

		internal ObjectExplorerNode([NotNull] IConnectionProperties connectionProperties, FolderType parentFolderType, bool isSystemNode)
		{
			// Because every constructor ends here, no node can have a null ConnectionProperties.
			if (connectionProperties == null)
			{
				throw new ArgumentNullException("connectionProperties");
			}

			m_ConnectionProperties = connectionProperties;
			m_ParentFolderType = parentFolderType;
			m_IsSystemNode = isSystemNode;

		}

		public string Name { get; set; }
		public string Path { get; set; }
		public string Type { get; set;}
	}
}
