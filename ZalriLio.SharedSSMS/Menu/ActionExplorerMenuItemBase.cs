/*
 * Menu item whose event handler passes the current Object Explorer selection to the subclass's
 * OnAction(node).
 */
using System;
using ZalriLio.SharedSSMS.ObjectExplorer;

namespace ZalriLio.SharedSSMS.Menu
{
	public abstract class ActionExplorerMenuItemBase : ExplorerMenuItemBase
	{
		protected abstract void OnAction(IObjectExplorerNode node);

		public virtual void OnAction(object sender, EventArgs e)
		{
			OnAction(ObjectExplorer.ObjectExplorer.ObjectExplorerSelection);
		}
	}
}
