/*
 * Draws a selection rectangle in three layers. The outer outline uses the theme's selector colour
 * at alpha 128, a white outline sits one pixel inside it, and a fill of the same half-transparent
 * selector colour is inset by two pixels. Drawing is skipped when the context, canvas, Notebook
 * owner or theme is missing.
 */
using System;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.UI.Framework;
using CysaTor.Media.Imaging;

namespace CysaTor.Applications.Moem.UI.Widgets {

internal class NotebookSelectionRectangleBox : Box {

/// <summary>
/// Unlike the other notebook boxes, it does not set ClickableField.
/// </summary>
public NotebookSelectionRectangleBox(Widget owner) : base(owner) {}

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
	Rgba32Color borderOuter =
		Rgba32Color.FromRgba(theme.SelectorColor, (Byte)128);
	Rgba32Color borderInner = Rgba32Colors.White;
	canvas.SourceState.Color = borderOuter;
	canvas.DrawRectangle(bounds);
	canvas.SourceState.Color = borderInner;
	canvas.DrawRectangle(
		Rectangle2I.FromVertices(
			bounds.X1 + 1,
			bounds.Y1 + 1,
			bounds.X2 - 1,
			bounds.Y2 - 1));
	canvas.SourceState.Color = borderOuter;
	canvas.FillRectangle(
		Rectangle2I.FromVertices(
			bounds.X1 + 2,
			bounds.Y1 + 2,
			bounds.X2 - 2,
			bounds.Y2 - 2));
}

} // class NotebookSelectionRectangleBox

} // namespace CysaTor.Applications.Moem.UI.Widgets
