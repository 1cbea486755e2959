/*
 * Defines font and text rendering contracts. A font reports its name, size, weight, style and
 * vertical metrics, measures single characters, and yields variants by size, weight or style. A
 * renderer draws strings in a font and colour into a raster image, limited to a clipping
 * rectangle.
 */
using System;

namespace CysaTor.Media.Imaging.Text
{
	/// <summary>
	/// The flag bits fit in a byte. Regular is zero, so it means that no style bit is set.
	/// </summary>
	[Flags]
	public enum FontStyles : byte
	{
		Regular = 0,
		Italic = 1,
		Underline = 2,
		Strikeout = 4,
	}
	
	public interface IFont : IDisposable
	{
		string Name { get; }
		
		float Size { get; }
		
		int Weight { get; }
		
		FontStyles Style { get; }
		
		float LineHeight { get; }
		
		float Ascent { get; }
		
		float Descent { get; }
		
		IFont NewSize (float value);
		
		IFont NewWeight (int value);
		
		IFont NewStyle (FontStyles value);
		
		float MeasureWidth (char code);
	}
	
	public interface ITextRenderer : IDisposable
	{
		IRasterImage Output { get; set; }
		
		CysaTor.Geometry.Rectangle2I ClippingBounds { get; set; }
		
		Rgba32Color ForegroundColor { get; set; }
		
		IFont Font { get; set; }
		
		void RenderText (CysaTor.Geometry.Vector2I location, string text);
	}
}
