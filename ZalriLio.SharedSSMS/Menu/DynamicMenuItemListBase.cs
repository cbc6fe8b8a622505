/*
 * Menu entry with no text or image of its own; subclasses return the child items that apply to a
 * given node.
 */
using System.Drawing;
using System.Windows.Forms;
using ZalriLio.SharedSSMS.ObjectExplorer;

namespace ZalriLio.SharedSSMS.Menu
{
	public abstract class DynamicMenuItemListBase : ExplorerMenuItemBase
	{
		public override Image ItemImage
		{
			get { return null; }
		}

		public override string ItemText
		{
			get { return string.Empty; }
		}

		public abstract ExplorerMenuItemBase[] GetApplicableChildren(IObjectExplorerNode oeNode);
	}
}
