/*
 * Checks a Canvas that draws into a 20 by 10 DIBitmap by reading pixels back from the bitmap's
 * memory. The tests cover clipping of fills, dotted lines and text, blending of half-transparent
 * colors, drawing a converted System.Drawing bitmap, and undoing a color transform with
 * RestoreState. xUnit builds a new instance for each test, so every test starts on its own bitmap
 * cleared to white, and Dispose frees that bitmap afterwards.
 */
using System;
using System.Runtime.InteropServices;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.Media.Imaging;
using CysaTor.Media.Imaging.WindowsForms;
using CysaTor.Win32.Gdi;
using Xunit;

namespace CysaTor.Tests {
	public class CanvasTests : IDisposable {
		private readonly DIBitmap bitmap = new DIBitmap(new Vector2I(20, 10));
		private readonly Canvas canvas = new Canvas();

		/// <summary>
		/// The output is set before Clear, with white as the source color, so every pixel a test
		/// does not paint reads back as white.
		/// </summary>
		public CanvasTests() {
			this.canvas.Output = this.bitmap;
			this.canvas.SourceState.Color = Rgba32Colors.White;
			this.canvas.Clear();
		}

		public void Dispose() {
			this.bitmap.Dispose();
		}

		/// <summary>
		/// Reads the pixel back from the bitmap's B, G, R, A bytes.
		/// </summary>
		private Rgba32Color Pixel(int x, int y) {
			var bytes = new byte[4];
			// The byte offset is the row start, y times Stride, plus four bytes per pixel: pixel
			// (14, 6) starts at 6 * Stride + 56.
			Marshal.Copy(this.bitmap.CaptureImageData() + (y * this.bitmap.Stride) + (x * 4), bytes, 0, 4);
			return Rgba32Color.FromRgba(bytes[2], bytes[1], bytes[0], bytes[3]);
		}

		[Fact]
		public void FillStaysInsideTheClippingBounds() {
			// The asserts below show the rectangle as x, y, width and height: only columns 5 to 14
			// of rows 2 to 6 turn red, and each of the three white checks sits one pixel outside
			// that area.
			this.canvas.OutputState.ClippingBounds = new Rectangle2I(5, 2, 10, 5);
			this.canvas.SourceState.Color = Rgba32Colors.Red;
			this.canvas.FillRectangle(new Rectangle2I(0, 0, 20, 10));

			Assert.Equal(Rgba32Colors.Red, this.Pixel(5, 2));
			Assert.Equal(Rgba32Colors.Red, this.Pixel(14, 6));
			Assert.Equal(Rgba32Colors.White, this.Pixel(4, 2));
			Assert.Equal(Rgba32Colors.White, this.Pixel(15, 6));
			Assert.Equal(Rgba32Colors.White, this.Pixel(5, 7));
		}

		[Fact]
		public void DottedLineKeepsItsPhaseWhenClipped() {
			this.canvas.OutputState.LineStyle = LineStyle.Dotted;
			this.canvas.OutputState.ClippingBounds = new Rectangle2I(3, 0, 17, 10);
			this.canvas.SourceState.Color = Rgba32Colors.Black;
			this.canvas.DrawHLine(new Vector2I(0, 4), 10);

			// Dots fall on the even columns counted from the line's start at 0, not from the clip.
			Assert.Equal(Rgba32Colors.White, this.Pixel(2, 4));
			// Column 3 is the first inside the clip but is odd from the line's start, so it stays
			// white.
			Assert.Equal(Rgba32Colors.White, this.Pixel(3, 4));
			Assert.Equal(Rgba32Colors.Black, this.Pixel(4, 4));
			Assert.Equal(Rgba32Colors.White, this.Pixel(5, 4));
			Assert.Equal(Rgba32Colors.Black, this.Pixel(8, 4));
			// The line is ten pixels long from column 0, so it ends at column 9.
			Assert.Equal(Rgba32Colors.White, this.Pixel(10, 4));
		}

		[Fact]
		public void HalfTransparentFillBlendsWithTheOutput() {
			this.canvas.SourceState.Color = Rgba32Color.FromRgba(0, 0, 0, 128);
			this.canvas.FillRectangle(new Rectangle2I(0, 0, 1, 1));
			this.canvas.OutputState.Blend.Mode = BlendMode.Copy;
			this.canvas.FillRectangle(new Rectangle2I(1, 0, 1, 1));

			// Black at alpha 128 over white leaves 255 * 127 / 255 = 127 in each channel.
			Assert.Equal(Rgba32Color.FromRgb(127, 127, 127), this.Pixel(0, 0));
			// With BlendMode.Copy the second fill is not mixed with the white below, so the pixel
			// reads black instead of the grey of the first fill.
			Assert.Equal(Rgba32Colors.Black, this.Pixel(1, 0));
		}

		[Fact]
		public void ConvertedBitmapIsDrawnByItsStraightAlpha() {
			using (var source = new System.Drawing.Bitmap(2, 1)) {
				source.SetPixel(0, 0, System.Drawing.Color.FromArgb(128, 0, 0, 0));
				source.SetPixel(1, 0, System.Drawing.Color.FromArgb(0, 255, 0, 0));
				using (var image = RasterImageHelper.Convert(source)) {
					this.canvas.DrawImage(new Vector2I(3, 3), image, new Rectangle2I(0, 0, 2, 1));
				}
			}

			// The first source pixel, black at alpha 128 without premultiplication, blends to the
			// same grey as the half-transparent fill, and the fully transparent red pixel beside
			// it leaves white.
			Assert.Equal(Rgba32Color.FromRgb(127, 127, 127), this.Pixel(3, 3));
			Assert.Equal(Rgba32Colors.White, this.Pixel(4, 3));
		}

		[Fact]
		public void ColorTransformAppliesAndRestoreStateUndoesIt() {
			this.canvas.SaveState();
			this.canvas.OutputState.ColorTransform = Matrix5F.CreateTranslation(0.2f, 0f, 0f, 0f);
			this.canvas.SourceState.Color = Rgba32Colors.Black;
			this.canvas.FillRectangle(new Rectangle2I(0, 0, 1, 1));
			this.canvas.RestoreState();
			this.canvas.FillRectangle(new Rectangle2I(1, 0, 1, 1));

			// The translation adds 0.2 to the red channel, so black comes out with red 0.2 * 255 =
			// 51.
			Assert.Equal(Rgba32Color.FromRgb(51, 0, 0), this.Pixel(0, 0));
			// RestoreState also brings back the white source color set before SaveState, so the
			// second fill paints white.
			Assert.Equal(Rgba32Colors.White, this.Pixel(1, 0));
			Assert.True(this.canvas.OutputState.ColorTransform.IsIdentity);
		}

		[Fact]
		public void TextIsDrawnInTheColorAndClippedByTheCanvas() {
			using (var renderer = new TextRenderer())
			using (var font = new Font("DejaVu Sans", 12f)) {
				this.canvas.TextRenderer = renderer;
				renderer.Font = font;
				this.canvas.OutputState.ClippingBounds = new Rectangle2I(0, 0, 10, 10);
				this.canvas.SourceState.Color = Rgba32Colors.Red;
				this.canvas.DrawText(new Vector2I(0, -2), "WWW");

				var redInside = 0;
				var changedOutside = 0;
				for (var y = 0; y < 10; y++) {
					for (var x = 0; x < 20; x++) {
						var pixel = this.Pixel(x, y);
						// Only strongly red pixels are counted inside the clip, since glyph edges
						// can be blended with the white; outside it any change at all counts.
						if (x < 10 && pixel.R == 255 && pixel.G < 64) {
							redInside++;
						} else if (x >= 10 && pixel != Rgba32Colors.White) {
							changedOutside++;
						}
					}
				}
				Assert.True(redInside > 5, "red pixels: " + redInside);
				Assert.Equal(0, changedOutside);
			}
		}
	}
}
