/*
 * Draws either a highlight frame around one node or, failing that, title underlines. Hover, focus
 * and selection each trigger Invalidate when they change, and Draw merges them into one tinted
 * frame. When none of them is set and HasTitleAttribute is true, it underlines each physical line
 * instead, so frame and underlines never appear together. Spacing comes from the owner's
 * TextLineSettings and colours from its Theme.
 */
using System;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.UI.Framework;
using CysaTor.Media.Imaging;
using CysaTor.Media.Imaging.Text;

namespace CysaTor.Applications.Moem.UI.Widgets {

internal class NotebookNodeBox : Box {

public NotebookNodeBox(Widget owner) : base(owner) {
	this.ClickableField = true;
}

public Int64 NodeId {
	get;
	set;
}

public Int32 PhysicalLineCount {
	get;
	set;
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

public bool Selected {
	get {
		return this.selected;
	}
	set {
		if (value != this.selected) {
			this.selected = value;
			this.Invalidate();
		}
	}
}

public bool HasTitleAttribute {
	get {
		return this.hasTitleAttribute;
	}
	set {
		if (value != this.hasTitleAttribute) {
			this.hasTitleAttribute = value;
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
	NotebookTextLineSettings textLineSettings = owner.TextLineSettings;
	if (textLineSettings == null) {
		return;
	}
	Rectangle2I bounds = this.ScreenBounds;
	// Later checks overwrite earlier ones, so focused beats hovered, which beats selected. When
	// the owning Notebook itself lacks focus, the chosen colour is turned gray.
	if (this.hovered || this.focused || this.selected) {
		Rgba32Color nodeColor = default(Rgba32Color);
		if (this.selected) {
			nodeColor = theme.NodeSelectedColor;
		}
		if (this.hovered) {
			nodeColor = theme.NodeHoveredColor;
		}
		if (this.focused) {
			nodeColor = theme.NodeFocusedColor;
		}
		if (!owner.Focused) {
			nodeColor = RgbaHelper.Grayscale(nodeColor);
		}
		// The half-transparent colour is used for an outline on the bounds and for an inner fill
		// inset by two pixels on every side.
		canvas.SourceState.Color = Rgba32Color.FromRgba(nodeColor, 128);
		canvas.DrawRectangle(bounds);
		canvas.FillRectangle(
			Rectangle2I.FromVertices(
				bounds.X1 + 2,
				bounds.Y1 + 2,
				bounds.X2 - 2,
				bounds.Y2 - 2));
	} else {
		// The font is only tested for null here; the measurements themselves come from
		// TextLineSettings.
		if (this.hasTitleAttribute) {
			IFont font = owner.Font;
			if (font != null) {
				Vector2I br = bounds.Location;
				Int32 lineHeight = textLineSettings.LineHeight;
				Int32 bodyHeight = textLineSettings.LineBodyHeight;
				canvas.SourceState.Color = Rgba32Colors.Orange;
				// Each physical line gets a two-pixel orange underline on rows bodyHeight - 1 and
				// bodyHeight below that line's top, and then the origin steps down one lineHeight.
				// With PhysicalLineCount 0 nothing is drawn.
				for (Int32 i = 0; i < this.PhysicalLineCount; i++) {
					canvas.DrawHLine(br + new Vector2I(0, bodyHeight - 1), bounds.SizeX);
					canvas.DrawHLine(br + new Vector2I(0, bodyHeight), bounds.SizeX);
					br += new Vector2I(0, lineHeight);
				}
			}
		}
	}
}

private bool hovered;
private bool focused;
private bool selected;
private bool hasTitleAttribute;

} // class NotebookNodeBox

} // namespace CysaTor.Applications.Moem.UI.Widgets
