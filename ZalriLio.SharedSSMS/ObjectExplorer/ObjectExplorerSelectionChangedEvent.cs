/*
 * Event data carrying the Object Explorer node that became selected, stored as passed.
 */
using System;

namespace ZalriLio.SharedSSMS.ObjectExplorer
{
	public class ObjectExplorerSelectionChangedEvent : EventArgs
	{
		public IObjectExplorerNode Node { get; private set; }

		public ObjectExplorerSelectionChangedEvent(IObjectExplorerNode node)
		{
			Node = node;
		}
	}
}
