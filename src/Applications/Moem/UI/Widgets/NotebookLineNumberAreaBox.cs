/*
 * Paints the line-number strip. It fills the strip with the theme background, draws a ruled-colour
 * separator down its right edge, and lays the same gray wash as the background box over it while
 * HasPage is false. Colours come from the owning Notebook's Theme, and drawing is skipped if any
 * prerequisite is missing.
 */
using System;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.UI.Framework;
using CysaTor.Media.Imaging;

namespace CysaTor.Applications.Moem.UI.Widgets {

internal class NotebookLineNumberAreaBox : Box {

public NotebookLineNumberAreaBox(Widget owner) : base(owner) {
	this.ClickableField = true;
}

public bool HasPage {
	get {
		return this.hasPage;
	}
	set {
		if (value != this.hasPage) {
			this.hasPage = value;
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
	canvas.SourceState.Color = theme.BackgroundColor;
	canvas.FillRectangle(bounds);
	canvas.SourceState.Color = theme.RuledLineColor;
	// The separator is drawn one pixel left of X2 and spans the box's full height.
	canvas.DrawVLine(new Vector2I(bounds.X2 - 1, bounds.Y1), bounds.SizeY);
	// Drawn after the separator, the overlay dims the separator too.
	if (!this.hasPage) {
		canvas.SourceState.Color
			= Rgba32Color.FromRgba(Rgba32Colors.Gray, (Byte)64);
		canvas.FillRectangle(bounds);
	}
}

private bool hasPage;

} // class NotebookLineNumberAreaBox

} // namespace CysaTor.Applications.Moem.UI.Widgets
