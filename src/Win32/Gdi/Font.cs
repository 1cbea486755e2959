using System;
using System.Drawing;
using System.Drawing.Text;
using CysaTor.Media.Imaging.Text;

namespace CysaTor.Win32.Gdi
{
	/// <summary>
	/// A font on System.Drawing. Sizes, metrics and widths are in points.
	/// </summary>
	public class Font : IFont, IGdiItem
	{
		/// <summary>
		/// Measuring and TextRenderer draw with the same format and hint, so measured widths
		/// match drawn text.
		/// </summary>
		internal static readonly StringFormat TextFormat = CreateTextFormat();
		
		internal const TextRenderingHint TextHint = TextRenderingHint.AntiAlias;
		
		private static Graphics measuringGraphics;
		
		private System.Drawing.Font font;
		private int weight;
		
		public Font (string name, float size)
			: this(name, size, FontWeights.Normal, FontStyles.Regular)
		{
		}
		
		/// <summary>
		/// Copies the font of source, which is left as it is.
		/// </summary>
		public Font (IGdiItem source)
			: this((System.Drawing.Font)source.NativeObject)
		{
		}
		
		internal Font (System.Drawing.Font source)
		{
			this.font = (System.Drawing.Font)source.Clone();
			this.weight = source.Bold ? FontWeights.Bold : FontWeights.Normal;
		}
		
		private Font (string name, float size, int weight, FontStyles style)
		{
			FontStyle nativeStyle = FontStyle.Regular;
			// System.Drawing knows only bold or not; semibold and heavier draw as bold.
			if (weight >= 600)
				nativeStyle |= FontStyle.Bold;
			if ((style & FontStyles.Italic) != 0)
				nativeStyle |= FontStyle.Italic;
			if ((style & FontStyles.Underline) != 0)
				nativeStyle |= FontStyle.Underline;
			if ((style & FontStyles.Strikeout) != 0)
				nativeStyle |= FontStyle.Strikeout;
			this.font = new System.Drawing.Font(name, size, nativeStyle, GraphicsUnit.Point);
			this.weight = weight;
		}
		
		public string Name
		{
			get { return this.font.Name; }
		}
		
		public float Size
		{
			get { return this.font.SizeInPoints; }
		}
		
		public int Weight
		{
			get { return this.weight; }
		}
		
		public FontStyles Style
		{
			get
			{
				FontStyles style = FontStyles.Regular;
				if (this.font.Italic)
					style |= FontStyles.Italic;
				if (this.font.Underline)
					style |= FontStyles.Underline;
				if (this.font.Strikeout)
					style |= FontStyles.Strikeout;
				return style;
			}
		}
		
		public float LineHeight
		{
			get { return this.ScaleDesignUnits(this.font.FontFamily.GetLineSpacing(this.font.Style)); }
		}
		
		public float Ascent
		{
			get { return this.ScaleDesignUnits(this.font.FontFamily.GetCellAscent(this.font.Style)); }
		}
		
		public float Descent
		{
			get { return this.ScaleDesignUnits(this.font.FontFamily.GetCellDescent(this.font.Style)); }
		}
		
		public object NativeObject
		{
			get { return this.font; }
		}
		
		public IFont NewSize (float value)
		{
			return new Font(this.Name, value, this.weight, this.Style);
		}
		
		public IFont NewWeight (int value)
		{
			return new Font(this.Name, this.Size, value, this.Style);
		}
		
		public IFont NewStyle (FontStyles value)
		{
			return new Font(this.Name, this.Size, this.weight, value);
		}
		
		/// <summary>
		/// libgdiplus measures in pixels whatever the page unit, so the width is measured at 96
		/// dpi and converted.
		/// </summary>
		public float MeasureWidth (char code)
		{
			if (measuringGraphics == null)
			{
				measuringGraphics = Graphics.FromImage(new Bitmap(1, 1));
				measuringGraphics.TextRenderingHint = TextHint;
			}
			SizeF size = measuringGraphics.MeasureString(code.ToString(), this.font, PointF.Empty, TextFormat);
			return size.Width*72f/measuringGraphics.DpiX;
		}
		
		public void Dispose ()
		{
			this.font.Dispose();
		}
		
		private float ScaleDesignUnits (int value)
		{
			return this.Size*value/this.font.FontFamily.GetEmHeight(this.font.Style);
		}
		
		/// <summary>
		/// Typographic, so no padding is added around the glyphs, and trailing spaces are measured
		/// rather than dropped.
		/// </summary>
		private static StringFormat CreateTextFormat ()
		{
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			return format;
		}
	}
	
	/// <summary>
	/// The fonts the system uses for its own interface. Each font is shared: copy it with
	/// new Font(IGdiItem) to own one.
	/// </summary>
	public class SystemFonts
	{
		private static readonly SystemFonts instance = new SystemFonts();
		
		private Font menuFont;
		
		private SystemFonts ()
		{
		}
		
		public static SystemFonts Instance
		{
			get { return instance; }
		}
		
		public Font MenuFont
		{
			get
			{
				if (this.menuFont == null)
					this.menuFont = new Font(System.Drawing.SystemFonts.MenuFont);
				return this.menuFont;
			}
		}
	}
}
