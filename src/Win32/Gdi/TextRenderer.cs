using System;
using System.Drawing;
using CysaTor.Geometry;
using CysaTor.Geometry.WindowsForms;
using CysaTor.Media;
using CysaTor.Media.Imaging;
using CysaTor.Media.Imaging.Text;

namespace CysaTor.Win32.Gdi
{
	/// <summary>
	/// Draws text with a Font of this namespace into a 32-bit B, G, R, A output, through a
	/// System.Drawing bitmap laid over the output's memory.
	/// </summary>
	public class TextRenderer : ITextRenderer
	{
		private IRasterImage output;
		private IntPtr outputData;
		private System.Drawing.Bitmap outputBitmap;
		private Graphics outputGraphics;
		
		public IRasterImage Output
		{
			get { return this.output; }
			set
			{
				if (value != this.output)
				{
					this.ReleaseOutput();
					this.output = value;
				}
			}
		}
		
		public Rectangle2I ClippingBounds { get; set; }
		
		public Rgba32Color ForegroundColor { get; set; }
		
		public IFont Font { get; set; }
		
		/// <summary>
		/// location is the top-left of the text cell. Nothing is drawn without an output in
		/// PixelFormat.ArgbReversed or without a Font of this namespace.
		/// </summary>
		public void RenderText (Vector2I location, string text)
		{
			Font font = this.Font as Font;
			if (this.output == null || font == null || string.IsNullOrEmpty(text))
				return;
			
			if (this.outputGraphics == null)
			{
				if (this.output.PixelFormat != PixelFormat.ArgbReversed)
					return;
				
				Vector2I size = this.output.Size;
				this.outputData = this.output.CaptureImageData();
				this.outputBitmap = new System.Drawing.Bitmap(size.X, size.Y, this.output.Stride, System.Drawing.Imaging.PixelFormat.Format32bppRgb, this.outputData);
				this.outputGraphics = Graphics.FromImage(this.outputBitmap);
				this.outputGraphics.TextRenderingHint = Gdi.Font.TextHint;
			}
			
			this.outputGraphics.SetClip(this.ClippingBounds.Convert());
			Rgba32Color color = this.ForegroundColor;
			using (SolidBrush brush = new SolidBrush(Color.FromArgb(color.A, color.R, color.G, color.B)))
			{
				this.outputGraphics.DrawString(text, (System.Drawing.Font)font.NativeObject, brush, location.X, location.Y, Gdi.Font.TextFormat);
			}
		}
		
		public void Dispose ()
		{
			this.ReleaseOutput();
		}
		
		private void ReleaseOutput ()
		{
			if (this.outputGraphics != null)
			{
				this.outputGraphics.Dispose();
				this.outputGraphics = null;
				this.outputBitmap.Dispose();
				this.outputBitmap = null;
				this.output.ReleaseImageData(this.outputData);
				this.outputData = IntPtr.Zero;
			}
		}
	}
}
