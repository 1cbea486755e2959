/*
 * Marks one row of the line-number column. Nothing is painted unless HasNodes is set; otherwise
 * the row is filled with a colour chosen from the owner's theme by hover and focus state. Line
 * ties the row to its NotebookNodeLine, but Draw never reads it. Each state setter requests a
 * repaint only when the value actually changes.
 */
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.UI.Framework;
using CysaTor.Media.Imaging;

namespace CysaTor.Applications.Moem.UI.Widgets {
internal class NotebookLineNumberItemBox : Box {

public NotebookLineNumberItemBox(Widget owner) : base(owner) {
	this.ClickableField = true;
}

public NotebookNodeLine Line {
	get;
	set;
}

public bool HasNodes {
	get {
		return this.hasNodes;
	}
	set {
		if (value != this.hasNodes) {
			this.hasNodes = value;
			this.Invalidate();
		}
	}
}

public bool Hovered {
	get {
		return this.hovered;
	}
	set {
		if (value != this.hovered) {
			this.hovered = value;
			this.Invalidate();
		}
	}
}

public bool Focused {
	get {
		return this.focused;
	}
	set {
		if (value != this.focused) {
			this.focused = value;
			this.Invalidate();
		}
	}
}

public override void Draw(RenderingContext context) {
	DefaultRenderingContext drc = context as DefaultRenderingContext;
	if (drc == null) {
		return;
	}
	Canvas canvas = drc.Canvas;
	if (canvas == null) {
		return;
	}
	Notebook owner = this.Owner as Notebook;
	if (owner == null) {
		return;
	}
	NotebookTheme theme = owner.Theme;
	if (theme == null) {
		return;
	}
	Rectangle2I bounds = this.ScreenBounds;
	// Focus is tested after hover, so a row that is both takes the focused colour. With neither,
	// the ruled-line colour is drawn at alpha 128 to stay faint. Hovered or focused colours keep
	// the theme's own alpha.
	if (this.hasNodes) {
		Rgba32Color nodeColor = theme.RuledLineColor;
		if (this.hovered) {
			nodeColor = theme.NodeHoveredColor;
		}
		if (this.focused) {
			nodeColor = theme.NodeFocusedColor;
		}
		canvas.SourceState.Color = this.hovered || this.focused ?
			nodeColor : Rgba32Color.FromRgba(nodeColor, 128);
		canvas.FillRectangle(bounds);
	}
}

private bool hasNodes;
private bool hovered;
private bool focused;

} // class NotebookLineNumberItemBox

} // namespace CysaTor.Applications.Moem.UI.Widgets
