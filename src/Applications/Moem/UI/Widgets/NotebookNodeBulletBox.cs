/*
 * Shows the bullet icon in front of a node. While the node is selected, a half-transparent frame
 * in the theme's selected colour is drawn behind the icon, grayed when the owning Notebook is not
 * focused. NodeId records which node the bullet stands for, though Draw does not use it.
 */
using System;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.UI.Framework;
using CysaTor.Media.Imaging;

namespace CysaTor.Applications.Moem.UI.Widgets {

internal class NotebookNodeBulletBox : Box {

public NotebookNodeBulletBox(Widget owner) : base(owner) {
	this.ClickableField = true;
}

public Int64 NodeId {
	get;
	set;
}

/// <summary>
/// Assigning the same image reference again is ignored, so no repaint is requested.
/// </summary>
public IRasterImage Icon {
	get {
		return this.icon;
	}
	set {
		if (value != this.icon) {
			this.icon = value;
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
	if (this.selected) {
		Rgba32Color nodeColor = theme.NodeSelectedColor;
		if (!owner.Focused) {
			nodeColor = RgbaHelper.Grayscale(nodeColor);
		}
		canvas.SourceState.Color = Rgba32Color.FromRgba(nodeColor, 128);
		canvas.DrawRectangle(bounds);
		canvas.FillRectangle(
			Rectangle2I.FromVertices(
				bounds.X1 + 2,
				bounds.Y1 + 2,
				bounds.X2 - 2,
				bounds.Y2 - 2));
	}
	// The icon is drawn whether or not the node is selected. Because it comes after the frame, it
	// sits on top of it.
	canvas.DrawImage(
		bounds.Location,
		this.icon,
		new Rectangle2I(bounds.Size));
}

private IRasterImage icon;
private bool selected;

} // class NotebookNodeBulletBox

} // namespace CysaTor.Applications.Moem.UI.Widgets
