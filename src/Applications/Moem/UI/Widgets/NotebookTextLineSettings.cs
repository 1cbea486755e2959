/*
 * Turns a font and a line-height zoom into the pixel measurements the notebook boxes use for
 * spacing. Font metrics are converted from points to pixels at 96 DPI and rounded up, and fixed
 * fallbacks are returned when no font is set. Changing Font raises FontChanged, but changing
 * LineHeightZoom raises nothing.
 */
using System;
using System.Runtime.CompilerServices;
using CysaTor.Media.Imaging.Text;
using CysaTor.Geometry;

namespace CysaTor.Applications.Moem.UI.Widgets {

internal class NotebookTextLineSettings {

public event EventHandler FontChanged;

public IFont Font {
	get {
		return this.font;
	}
	set {
		if (value != this.font) {
			this.font = value;
			this.OnFontChanged(EventArgs.Empty);
		}
	}
}

public Double LineHeightZoom {
	get {
		return this.lineHeightZoom;
	}
	set {
		// A zero or negative zoom is rejected, so line heights stay positive whenever the font's
		// own line height is positive.
		if (value <= 0.0) {
			throw new ArgumentOutOfRangeException("value");
		}
		this.lineHeightZoom = value;
	}
}

/// <summary>
/// Only LineHeight applies the zoom. For example, a 12-point font line height is 16 pixels at 96
/// DPI, and a zoom of 1.5 turns that into 24.
/// </summary>
public Int32 LineHeight {
	get {
		if (this.font != null) {
			return (Int32)Math.Ceiling(
				UnitConverter.PointsToPixels(this.font.LineHeight, 96.0)
				* this.lineHeightZoom);
		}
		return 16;
	}
}

public Int32 LineBodyHeight {
	get {
		if (this.font != null) {
			return (Int32)Math.Ceiling(
				UnitConverter.PointsToPixels(
					this.font.Ascent + this.font.Descent, 96.0));
		}
		return 16;
	}
}

public Int32 BaselineOffset {
	get {
		if (this.font != null) {
			return (Int32)Math.Ceiling(
				UnitConverter.PointsToPixels(this.font.Ascent, 96.0));
		}
		return 12;
	}
}

protected virtual void OnFontChanged(EventArgs e) {
	if (this.FontChanged != null) {
		this.FontChanged(this, e);
	}
}

private IFont font;
private Double lineHeightZoom = 1.0;

} // class NotebookTextLineSettings

} // namespace CysaTor.Applications.Moem.UI.Widgets
