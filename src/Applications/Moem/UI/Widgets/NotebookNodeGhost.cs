/*
 * Pairs a node id with its old and new location. NotebookNodeLine reads only NewLocation.Y,
 * treating it as a line index.
 */
using System;
using CysaTor.Geometry;

namespace CysaTor.Applications.Moem.UI.Widgets {

internal class NotebookNodeGhost {

public Int64 Id {
	get;
	set;
}

public Vector2I OldLocation {
	get;
	set;
}

public Vector2I NewLocation {
	get;
	set;
}

} // class NotebookNodeGhost

} // namespace CysaTor.Applications.Moem.UI.Widgets
