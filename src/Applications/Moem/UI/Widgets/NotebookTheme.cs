/*
 * Collects the colours and icons the notebook widgets paint with. The constructor sets defaults
 * for most colours. The three line-number highlight colours and the four icons are not set there,
 * so they hold the default colour value and null until assigned.
 */
using CysaTor.Media;
using CysaTor.Media.Imaging;

namespace CysaTor.Applications.Moem.UI.Widgets {
internal class NotebookTheme {

public NotebookTheme() {
	this.BackgroundColor = Rgba32Colors.White;
	this.RuledLineColor = Rgba32Colors.LightSteelBlue;
	this.TextColor = Rgba32Color.FromRgb(24, 24, 24);
	this.GrayTextColor = Rgba32Colors.Gray;
	this.NodeHoveredColor = Rgba32Colors.Orange;
	this.NodeFocusedColor = Rgba32Colors.LimeGreen;
	this.NodeSelectedColor = Rgba32Colors.CornflowerBlue;
	this.NodeInfoWindowFrameColor = Rgba32Colors.Goldenrod;
	this.NodeInfoWindowColor = Rgba32Colors.Beige;
	this.SelectorColor = Rgba32Colors.CornflowerBlue;
}

public Rgba32Color BackgroundColor {
	get;
	set;
} // BackgroundColor

/// <summary>
/// Used for the background rules, the line-number separator and, at half alpha, for line-number
/// rows that hold nodes.
/// </summary>
public Rgba32Color RuledLineColor {
	get;
	set;
} // RuledLineColor

public Rgba32Color TextColor {
	get;
	set;
} // TextColor

public Rgba32Color GrayTextColor {
	get;
	set;
} // GrayTextColor

public Rgba32Color LineNumberHighlightColor {
	get;
	set;
} // LineNumberHighlightColor

public Rgba32Color LineNumberHoveredHighlightColor {
	get;
	set;
} // LineNumberHoveredHighlightColor

public Rgba32Color LineNumberFocusedHighlightColor {
	get;
	set;
} // LineNumberFocusedHighlightColor

/// <summary>
/// The node and line-number boxes pick between these colours, with focus winning over hover. The
/// node and bullet boxes gray them when the notebook lacks focus.
/// </summary>
public Rgba32Color NodeHoveredColor {
	get;
	set;
} // NodeHoveredColor

public Rgba32Color NodeFocusedColor {
	get;
	set;
} // NodeFocusedColor

public Rgba32Color NodeSelectedColor {
	get;
	set;
} // NodeSelectedColor

public Rgba32Color NodeInfoWindowFrameColor {
	get;
	set;
} // NodeInfoWindowFrameColor

public Rgba32Color NodeInfoWindowColor {
	get;
	set;
} // NodeInfoWindowColor

/// <summary>
/// The selection rectangle box draws this colour at alpha 128 for both its outer outline and its
/// fill.
/// </summary>
public Rgba32Color SelectorColor {
	get;
	set;
} // SelectorColor

public IRasterImage PageIcon {
	get;
	set;
} // PageIcon

public IRasterImage PageCurrentIcon {
	get;
	set;
} // PageCurrentIcon

public IRasterImage PagePinnedIcon {
	get;
	set;
} // PagePinnedIcon

public IRasterImage NodeBulletIcon {
	get;
	set;
} // NodeBulletIcon

} // NotebookTheme

} // namespace CysaTor.Applications.Moem.UI.Widgets
