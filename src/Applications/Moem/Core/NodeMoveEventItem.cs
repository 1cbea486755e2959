/*
 * Records one node together with its old and new locations for move notifications; all three
 * values are fixed at construction.
 */
using CysaTor.Geometry;

namespace CysaTor.Applications.Moem.Core
{
	public class NodeMoveEventItem
	{
		public NodeMoveEventItem(INode node, Vector2I oldLocation, Vector2I newLocation)
		{
			this.Node = node;
			this.OldLocation = oldLocation;
			this.NewLocation = newLocation;
		}

		public INode Node { get; private set; }
		public Vector2I OldLocation { get; private set; }
		public Vector2I NewLocation { get; private set; }
	} // NodeMoveEventItem
} // CysaTor.Applications.Moem.Core
