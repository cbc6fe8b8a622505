/*
 * Event data carrying the connections Object Explorer reports after they change; the sequence
 * reference is stored exactly as passed.
 */
using System;
using System.Collections.Generic;
using ZalriLio.SharedSSMS.Interface;

namespace ZalriLio.SharedSSMS.ObjectExplorer
{
	public class ObjectExplorerConnectionsChangedEvent : EventArgs
	{
		public IEnumerable<IConnectionProperties> Connections { get; private set; }

		public ObjectExplorerConnectionsChangedEvent(IEnumerable<IConnectionProperties> connections)
		{
			Connections = connections;
		}
	}
}
