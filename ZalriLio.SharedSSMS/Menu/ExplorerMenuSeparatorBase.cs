/*
 * Menu item whose text is a single hyphen; AppliesTo is still left to subclasses.
 */
using ZalriLio.SharedSSMS.ObjectExplorer;

namespace ZalriLio.SharedSSMS.Menu
{
	public abstract class ExplorerMenuSeparatorBase : ExplorerMenuItemBase
	{
		public override string ItemText
		{
			get { return "-"; }
		}
	}
}
