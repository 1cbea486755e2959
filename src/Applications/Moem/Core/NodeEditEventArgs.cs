/*
 * Event data for an edited node: its id and location, plus any node moves made along with the
 * edit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CysaTor.Geometry;

namespace CysaTor.Applications.Moem.Core
{
	public class NodeEditEventArgs : EventArgs
	{
		/// <summary>
		/// Without move items an empty array is passed, so MoveEventItems is empty rather than
		/// null.
		/// </summary>
		public NodeEditEventArgs(long nodeId, Vector2I location)
			: this(nodeId, location, new NodeMoveEventItem[0])
		{
		}

		public NodeEditEventArgs(long nodeId, Vector2I location, IEnumerable<NodeMoveEventItem> moveEventItems)
		{
			if (moveEventItems == null)
			{
				throw new ArgumentNullException("moveEventItems");
			}

			this.NodeId = nodeId;
			this.Location = location;
			// The items are first copied into a private list, so later changes to the caller's
			// sequence don't show through the read-only wrapper.
			this.moveEventItems = new List<NodeMoveEventItem>(moveEventItems);
			this.MoveEventItems = new ReadOnlyCollection<NodeMoveEventItem>(this.moveEventItems);
		}

		#region NodeEditEventArgs Members

		public long NodeId { get; private set; }
		public Vector2I Location { get; private set; }

		List<NodeMoveEventItem> moveEventItems;
		public ReadOnlyCollection<NodeMoveEventItem> MoveEventItems { get; private set; }

		#endregion
	} // NodeEditEventArgs
} // CysaTor.Applications.Moem.Core
