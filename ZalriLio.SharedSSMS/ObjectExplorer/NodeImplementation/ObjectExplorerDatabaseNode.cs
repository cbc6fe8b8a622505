/*
 * Represents an Object Explorer database node that adds no state of its own; the one-argument
 * constructor supplies FolderType.Unknown and false for the system flag, and both constructors
 * pass everything to the base node.
 */
using JetBrains.Annotations;
using ZalriLio.SharedSSMS.Interface;
using SmartAssembly.Attributes;

namespace ZalriLio.SharedSSMS.ObjectExplorer.NodeImplementation
{
	[DoNotObfuscateType]
	class ObjectExplorerDatabaseNode : ObjectExplorerNode, IObjectExplorerDatabaseNode
	{
		internal ObjectExplorerDatabaseNode([NotNull] IConnectionProperties connectionProperties)
			: this(connectionProperties, FolderType.Unknown, false)
		{
		}

		internal ObjectExplorerDatabaseNode([NotNull] IConnectionProperties connectionProperties, FolderType parentFolderType, bool isSystemNode)
			: base(connectionProperties, parentFolderType, isSystemNode)
		{
		}
	}
}
