using System;
using System.Collections.Generic;

namespace CysaTor.Media.Imaging.Text
{
	/// <summary>
	/// Remembers glyph widths by font description, so fonts made anew with the same name, size,
	/// weight and style share the widths measured once.
	/// </summary>
	public class FontGlyphSizeCache
	{
		private static readonly FontGlyphSizeCache instance = new FontGlyphSizeCache();
		
		private readonly Dictionary<Tuple<string, float, int, FontStyles, char>, float> widths = new Dictionary<Tuple<string, float, int, FontStyles, char>, float>();
		
		private FontGlyphSizeCache ()
		{
		}
		
		public static FontGlyphSizeCache Instance
		{
			get { return instance; }
		}
		
		public void Clear ()
		{
			this.widths.Clear();
		}
		
		/// <summary>
		/// In points, as IFont.MeasureWidth.
		/// </summary>
		public float MeasureWidth (IFont font, char code)
		{
			if (font == null)
				throw new ArgumentNullException("font");
			
			var key = Tuple.Create(font.Name, font.Size, font.Weight, font.Style, code);
			float width;
			if (!this.widths.TryGetValue(key, out width))
			{
				width = font.MeasureWidth(code);
				this.widths.Add(key, width);
			}
			return width;
		}
	}
}
