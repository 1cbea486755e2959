/*
 * Maps logical notebook lines onto physical lines. Each NotebookNodeLine has a fixed Index and
 * covers PhysicalLineCount physical lines starting at PhysicalLineIndex; a new line starts at its
 * own index with a count of one. UpdateLineCount resizes a list to fit the highest NewLocation.Y
 * among the ghosts. After a line's count changes, UpdateNextPhysicalLineIndexes moves the start of
 * every later line so the ranges stay back to back.
 */
using System;
using System.Collections.Generic;
using CysaTor.Collections;
using CysaTor.Applications.Moem.Core;

namespace CysaTor.Applications.Moem.UI.Widgets {

internal class NotebookNodeLine {

public NotebookNodeLine(Int32 index) {
	if (index < 0) {
		throw new ArgumentOutOfRangeException("index");
	}
	this.Index = index;
	this.physicalLineIndex = index;
	this.physicalLineCount = 1;
}

public Int32 Index {
	get;
	private set;
} // Index

public Int32 PhysicalLineIndex {
	get {
		return this.physicalLineIndex;
	}
	set {
		if (value < 0) {
			throw new ArgumentOutOfRangeException("value");
		}
		this.physicalLineIndex = value;
	}
}

public Int32 PhysicalLineCount {
	get {
		return this.physicalLineCount;
	}
	set {
		if (value <= 0) {
			throw new ArgumentOutOfRangeException("value");
		}
		this.physicalLineCount = value;
	}
}

public static Int32 GetMaximumLineIndex(
	IEnumerable<NotebookNodeGhost> nodes
) {
	if (nodes == null) {
		throw new ArgumentNullException("nodes");
	}
	Int32 value = 0;
	foreach (NotebookNodeGhost i in nodes) {
		if (i != null) {
			value = Math.Max(i.NewLocation.Y, value);
		}
	}
	return value;
} // GetMaximumLineIndex

public static void UpdateLineCount(
	IList<NotebookNodeLine> lines,
	Repository repository,
	IEnumerable<NotebookNodeGhost> nodes
) {
	if (lines == null) {
		throw new ArgumentNullException("lines");
	}
	if (repository == null) {
		throw new ArgumentNullException("repository");
	}
	if (nodes == null) {
		throw new ArgumentNullException("nodes");
	}
	// Adding one turns the highest index into a count, except when there are no nodes. For
	// example, ghosts at Y 0 and 4 give 5 lines, and no ghosts give 0.
	Int32 lineCount = 
		NotebookNodeLine.GetMaximumLineIndex(nodes) +
		(CollectionHelper.IsNullOrEmpty(nodes) ? 0 : 1);
	// New lines get Index equal to the current list count, so each index stays equal to its
	// position, and surplus lines are removed from the end. The repository argument is only
	// checked for null.
	Int32 count = lineCount - lines.Count;
	if (count > 0) {
		for (Int32 i = 0; i < count; i++) {
			lines.Add(new NotebookNodeLine(lines.Count));
		}
	} else {
		while (count < 0) {
			lines.RemoveAt(lines.Count - 1);
			count++;
		}
	}
} // UpdateLineCount

public static Int32 GetPhysicalLineCount(
	IEnumerable<NotebookNodeLine> lines
) {
	if (lines == null) {
		throw new ArgumentNullException("lines");
	}
	Int32 value = 0;
	foreach (NotebookNodeLine i in lines) {
		if (i == null) {
			continue;
		}
		value += i.physicalLineCount;
	}
	return value;
} // GetPhysicalLineCount

public static void UpdateNextPhysicalLineIndexes(
	IList<NotebookNodeLine> lines,
	NotebookNodeLine line
) {
	if (lines == null) {
		throw new ArgumentNullException("lines");
	}
	if (line == null) {
		throw new ArgumentNullException("line");
	}
	// The line must be found at the position its Index names, which ties it to this list.
	if (lines.Count <= line.Index || lines[line.Index] != line) {
		throw new ArgumentException(
			"The collection must have the item.", "lines");
	}
	Int32 physicalLineCount = line.physicalLineCount;
	Int32 nextPhysicalLineIndex = line.physicalLineIndex;
	for (Int32 i = line.Index + 1; i < lines.Count; i++) {
		NotebookNodeLine ln = lines[i];
		if (ln == null) {
			continue;
		}
		// Each following non-null line starts right after the previous one ends, and null entries
		// are passed over without breaking the chain. For example, a line at physical 3 covering
		// 2, followed by lines covering 1 and 4, puts those at 5 and 6.
		nextPhysicalLineIndex += physicalLineCount;
		ln.physicalLineIndex = nextPhysicalLineIndex;
		physicalLineCount = ln.physicalLineCount;
	}
} // UpdateNextPhysicalLineIndexes

public Boolean ContainsPhysicalLine(Int32 index) {
	return this.physicalLineIndex <= index
		&& index < this.physicalLineIndex + this.physicalLineCount;
}

public Boolean ContainsNode(NotebookNodeGhost node) {
	if (node == null) {
		throw new ArgumentNullException("node");
	}
	// This compares against the logical Index, not the physical range.
	return node.NewLocation.Y == this.Index;
}

private Int32 physicalLineIndex;
private Int32 physicalLineCount;

} // class NotebookNodeLine

} // namespace CysaTor.Applications.Moem.UI.Widgets
