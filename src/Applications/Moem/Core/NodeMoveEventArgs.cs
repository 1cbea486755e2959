/*
 * Event data for a batch of node moves. The items are copied into a private list when it is
 * constructed and exposed only through a read-only view; a null sequence throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CysaTor.Applications.Moem.Core
{
	public class NodeMoveEventArgs : EventArgs
	{
		public NodeMoveEventArgs(IEnumerable<NodeMoveEventItem> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			this.items = new List<NodeMoveEventItem>(items);
			this.Items = new ReadOnlyCollection<NodeMoveEventItem>(this.items);
		}

		List<NodeMoveEventItem> items;
		public ReadOnlyCollection<NodeMoveEventItem> Items { get; private set; }
	} // NodeMoveEventArgs
} // CysaTor.Applications.Moem.Core
