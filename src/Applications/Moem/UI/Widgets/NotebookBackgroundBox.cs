/*
 * Paints the notebook's ruled-paper background. The area is filled with the theme background
 * colour, and ruled lines one line height apart carry short tick marks. While no page is present,
 * a translucent gray wash covers everything. Draw quietly returns unless it has a
 * DefaultRenderingContext with a canvas and a Notebook owner whose Theme and TextLineSettings are
 * both set.
 */
using System;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.UI.Framework;
using CysaTor.Media.Imaging;

namespace CysaTor.Applications.Moem.UI.Widgets {

internal class NotebookBackgroundBox : Box {

public NotebookBackgroundBox(Widget owner) : base(owner) {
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

public Vector2I LocationOffset {
	get {
		return this.locationOffset;
	}
	set {
		if (value != this.locationOffset) {
			this.locationOffset = value;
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
	// LocationOffset shifts the whole grid of rules and ticks relative to the box's top-left
	// corner. The first rule sits one line height below that shifted origin.
	Vector2I br = bounds.Location + this.locationOffset;
	Int32 lineHeight = textLineSettings.LineHeight;
	Int32 x = bounds.SizeX;
	br.Y += lineHeight;
	Int32 maxX = bounds.X2;
	Int32 maxY = bounds.Y2;
	for (; br.Y <= maxY; br.Y += lineHeight) {
		canvas.DrawHLine(br, x);
		// Ticks are lineHeight + 1 apart because both the loop step and the body advance x2. With
		// lineHeight 16 and br.X 0 they fall at x = 16, 33, 50 and so on, each 3 pixels tall and
		// starting one pixel above the rule.
		for (Int32 x2 = br.X + lineHeight; x2 < maxX; x2++) {
			canvas.DrawVLine(new Vector2I(x2, br.Y - 1), 3);
			x2 += lineHeight;
		}
	}
	// The wash is painted last so it dims both the fill and the rules.
	if (!this.hasPage) {
		canvas.SourceState.Color
			= Rgba32Color.FromRgba(Rgba32Colors.Gray, (Byte)64);
		canvas.FillRectangle(bounds);
	}
}

private bool hasPage;
private Vector2I locationOffset;

} // class NotebookBackgroundBox

} // namespace CysaTor.Applications.Moem.UI.Widgets
