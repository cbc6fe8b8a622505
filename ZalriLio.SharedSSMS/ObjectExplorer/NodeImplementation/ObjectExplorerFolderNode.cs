/*
 * Represents an Object Explorer folder node, keeping its own FolderType apart from the parent
 * folder type passed to the base node; its single constructor requires every value from the
 * caller.
 */
using JetBrains.Annotations;
using ZalriLio.SharedSSMS.Interface;
using SmartAssembly.Attributes;

namespace ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation
{
	[DoNotObfuscate]
	class ObjectExplorerFolderNode : ObjectExplorerNode, IObjectExplorerFolderNode
	{
		private readonly FolderType m_FolderType;

		internal ObjectExplorerFolderNode([NotNull] IConnectionProperties connectionProperties, FolderType parentFolderType, bool isSystemNode,
			FolderType folderType)
			: base(connectionProperties, parentFolderType, isSystemNode)
		{
			m_FolderType = folderType;
		}

		public FolderType FolderType
		{
			get
			{
				return m_FolderType;
			}
		}
	}
}
