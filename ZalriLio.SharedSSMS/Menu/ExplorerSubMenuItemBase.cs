/*
 * Groups child items under one entry, which applies when at least one child does.
 * GetApplicableChildren returns the applicable children in their original order.
 */
using ZalriLio.SharedSSMS.ObjectExplorer;
using System;

namespace ZalriLio.SharedSSMS.Menu
{
	public abstract class ExplorerSubMenuItemBase : ExplorerMenuItemBase
	{
		private readonly ExplorerMenuItemBase[] m_Children;

		protected ExplorerSubMenuItemBase(params ExplorerMenuItemBase[] children)
		{
			// The array is stored as given; with no arguments it is empty, so AppliesTo returns
			// false.
			m_Children = children;
		}

		public override bool AppliesTo(IObjectExplorerNode oeNode)
		{
			foreach (ExplorerMenuItemBase child in m_Children)
			{
				if (child.AppliesTo(oeNode))
				{
					return true;
				}
			}

			return false;
		}

		public ExplorerMenuItemBase[] GetApplicableChildren(IObjectExplorerNode oeNode)
		{
			return Array.FindAll(m_Children,
			                     delegate(ExplorerMenuItemBase menuItem) { return menuItem.AppliesTo(oeNode); });
		}
	}
}
