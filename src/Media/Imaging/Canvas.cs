/*
 * Draws into a 32-bit-per-pixel raster image through raw pointers: it clears the image, draws
 * solid or dotted lines, outlines and fills rectangles, copies scaled images from 32-bit or 8-bit
 * palette sources, and draws text through a renderer that can be swapped out. Each drawing call
 * follows the same path. It recomputes the clip from the output size and
 * OutputState.ClippingBounds, intersects the target area with it, and captures the pixel buffer.
 * It then writes through per-channel byte pointers chosen by the pixel format and releases the
 * buffer in a finally block. Colours come from SourceState and pass through OutputState's colour
 * matrix and blend settings. Changing events on both state objects feed a stack of mementos, so
 * nested SaveState and RestoreState pairs undo state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.Media.Imaging.Text;

namespace CysaTor.Media.Imaging
{
	public class Canvas
	{
		#region Constructors

		public Canvas()
		{
			
			// The plotter is shared by every primitive and decides pixel by pixel whether to
			// write. Each drawing path calls SetupPattern before filling, so the pattern left by
			// one call does not carry into the next.
			this.plotter = new Plotter();
			this.stencilBuffer = new byte[0];

			// The handlers are attached to these exact instances, and the private setters keep
			// them from being replaced. Each Changing event fires before the new value lands, so a
			// handler can still read the old value and record it in the top memento.
			this.OutputState = new CanvasOutputState();
			this.OutputState.ClippingBoundsChanging += OutputState_ClippingBoundsChanging;
			this.OutputState.ColorTransformChanging += OutputState_ColorTransformChanging;
			this.OutputState.Blend.ModeChanging += OutputState_Blend_ModeChanging;
			this.OutputState.Blend.QualityChanging += OutputState_Blend_QualityChanging;
			this.OutputState.LineStyleChanging += OutputState_LineStyleChanging;

			this.SourceState = new CanvasSourceState();
			this.SourceState.ColorChanging += SourceState_ColorChanging;
			this.SourceState.Indexed.ColorsChanging += SourceState_Indexed_ColorsChanging;
			this.SourceState.Indexed.ColorIndexChanging += SourceState_Indexed_ColorIndexChanging;
			this.SourceState.Indexed.BackgroundColorIndexChanging += SourceState_Indexed_BackgroundColorIndexChanging;
			this.SourceState.Indexed.TransparentBackgroundChanging += SourceState_Indexed_TransparentBackgroundChanging;
			this.SourceState.AlphasChanging += SourceState_AlphasChanging;

		}

		#endregion

		#region Properties

		/// <summary>
		/// Builds a new matrix on each get, so callers may modify the result freely. Each source
		/// channel feeds all three output channels with the same weight, so R, G and B come out
		/// equal. For example, pure red (r = 1.0) gives 0.298912 in every channel before the byte
		/// conversion. M44 passes alpha through unchanged.
		/// </summary>
		public static Matrix5F Grayscaling
		{
			get
			{
				Matrix5F retr = new Matrix5F();
				retr.M11 = 0.298912f;
				retr.M12 = 0.298912f;
				retr.M13 = 0.298912f;
				retr.M21 = 0.586611f;
				retr.M22 = 0.586611f;
				retr.M23 = 0.586611f;
				retr.M31 = 0.114478f;
				retr.M32 = 0.114478f;
				retr.M33 = 0.114478f;
				retr.M44 = 1f;
				retr.M55 = 1;
				return retr;
			}
		}

		/// <summary>
		/// Gets the size of the current target image.
		/// </summary>
		public Vector2I Size
		{
			get
			{
				if(this.Output != null)
					return this.Output.Size;
				else
					return Vector2I.Zero;
			}
		}

		public IRasterImage Output
		{
			get;
			set;
		}

		public CanvasOutputState OutputState
		{
			get;
			private set;
		}

		public CanvasSourceState SourceState
		{
			get;
			private set;
		}

		public ITextRenderer TextRenderer
		{
			get;
			set;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Fills the whole image with SourceState.Color exactly as stored. Clipping bounds, the
		/// colour transform and blending are all ignored. It requires a positive size and a 32-bit
		/// format; otherwise it does nothing.
		/// </summary>
		public unsafe void Clear()
		{
			if(this.Output == null)
				return;

			Vector2I outputSize = this.Output.Size;
			if(outputSize.X <= 0 || outputSize.Y <= 0)
				return;

			PixelFormat outputPixelFormat = this.Output.PixelFormat;
			if(PixelFormatHelper.GetBitsPerPixel(outputPixelFormat) != 32)
				return;

			// From here on, every exit path, including the early return on a zero pointer, goes
			// through the finally block, so the captured buffer is always released.
			IntPtr outputImageData = this.Output.CaptureImageData();
			try
			{
				if(outputImageData == IntPtr.Zero)
					return;

				FillCore(
					(byte*)outputImageData.ToPointer(),//outputPixels 
					this.Output.Stride,//outputStride
					outputSize.X,//outputSizeX
					outputSize.Y,//outputSizeY
					outputPixelFormat,//outputPixelFormat
					this.SourceState.Color);//sourceColor
			}
			finally
			{
				this.Output.ReleaseImageData(outputImageData);
			}
		}


		/// <summary>
		/// The line runs from location for length pixels to the right. It is clipped first, and
		/// nothing is captured when no part of it is visible.
		/// </summary>
		public unsafe void DrawHLine(Vector2I location, int length)
		{
			if(this.Output == null)
				return;

			this.UpdateClippedCanvasBounds();
			if(this.clippedCanvasBounds.IsEmpty)
				return;

			Rectangle2I drawnBounds = new Rectangle2I(location, length, 1);
			drawnBounds.IntersectRef(ref this.clippedCanvasBounds);
			if(drawnBounds.IsEmpty)
				return;

			PixelFormat outputPixelFormat = this.Output.PixelFormat;
			if(PixelFormatHelper.GetBitsPerPixel(outputPixelFormat) != 32)
				return;

			IntPtr outputImageData = this.Output.CaptureImageData();
			try
			{
				if(outputImageData == IntPtr.Zero)
					return;

				int outputStride = this.Output.Stride;
				// Moves to the first visible pixel: 4 bytes per pixel across, and a whole stride
				// per row down.
				int indexAdjusted = (drawnBounds.X1*4) + (drawnBounds.Y1*outputStride);
				byte* outputPixelsAdjusted = (byte*)outputImageData.ToPointer() + indexAdjusted;
				
				// Passes both the requested start and the clipped start so the dotted pattern
				// stays in phase with the unclipped line. For example, a line starting at x = -3
				// that is clipped to x = 0 advances the plotter three steps before drawing.
				this.DrawHLineCore(
					outputPixelsAdjusted,//outputPixels 
					outputStride,//outputStride 
					outputPixelFormat,//outputPixelFormat 
					location.X,//locationX
					drawnBounds.X1,//clippedLocationX 
					drawnBounds.SizeX);//length
			}
			finally
			{
				this.Output.ReleaseImageData(outputImageData);
			}
		}

		/// <summary>
		/// The vertical counterpart of DrawHLine. The pattern phase follows Y instead of X.
		/// </summary>
		public unsafe void DrawVLine(Vector2I location, int length)
		{
			if(this.Output == null)
				return;

			this.UpdateClippedCanvasBounds();
			if(this.clippedCanvasBounds.IsEmpty)
				return;

			Rectangle2I drawnBounds = new Rectangle2I(location, 1, length);
			drawnBounds.IntersectRef(ref this.clippedCanvasBounds);
			if(drawnBounds.IsEmpty)
				return;

			PixelFormat outputPixelFormat = this.Output.PixelFormat;
			if(PixelFormatHelper.GetBitsPerPixel(outputPixelFormat) != 32)
				return;

			IntPtr outputImageData = this.Output.CaptureImageData();
			try
			{
				if(outputImageData == IntPtr.Zero)
					return;

				int outputStride = this.Output.Stride;
				int indexAdjusted = (drawnBounds.X1*4) + (drawnBounds.Y1*outputStride);
				byte* outputPixelsAdjusted = (byte*)outputImageData.ToPointer() + indexAdjusted;
				
				this.DrawVLineCore(
					outputPixelsAdjusted,//outputPixels 
					outputStride,//outputStride 
					outputPixelFormat,//outputPixelFormat 
					location.Y,//locationY
					drawnBounds.Y1,//clippedLocationY
					drawnBounds.SizeY);//length
			}
			finally
			{
				this.Output.ReleaseImageData(outputImageData);
			}
		}

		/// <summary>
		/// Outlines the rectangle with the source colour. Only edges that lie on the rectangle's
		/// own border inside the clip are drawn, so a clipped side does not produce a false edge
		/// along the clip boundary.
		/// </summary>
		public unsafe void DrawRectangle(Rectangle2I bounds)
		{
			if(this.Output == null)
				return;

			this.UpdateClippedCanvasBounds();//in case clippingBounds has been changed
			if(this.clippedCanvasBounds.IsEmpty)
				return;

			Rectangle2I drawnBounds = bounds;
			drawnBounds.IntersectRef(ref this.clippedCanvasBounds);
			if(drawnBounds.IsEmpty)
				return;

			PixelFormat outputPixelFormat = this.Output.PixelFormat;
			if(PixelFormatHelper.GetBitsPerPixel(outputPixelFormat) != 32)
				return;

			IntPtr outputImageData = this.Output.CaptureImageData();
			try
			{
				if(outputImageData == IntPtr.Zero)
					return;

				// X2 and Y2 are exclusive, because the right and bottom edges are drawn at X2-1
				// and Y2-1.
				bool leftVisible = drawnBounds.X1 == bounds.X1;
				bool rightVisible = drawnBounds.X2 == bounds.X2 && drawnBounds.X2 != drawnBounds.X1;
				bool topVisible = drawnBounds.Y1 == bounds.Y1;
				bool bottomVisible = drawnBounds.Y2 == bounds.Y2 && drawnBounds.Y2 != drawnBounds.Y1;
				// The vertical edges skip the rows already covered by the top and bottom lines, so
				// corner pixels are not blended twice. For example, for bounds (0,0)-(10,5) with
				// nothing clipped, the top row is y = 0, the bottom row is y = 4, and the sides
				// cover y = 1..3 with innerHeight = 5 - 2 = 3.
				int innerTop = drawnBounds.Y1 + (topVisible ? 1 : 0);
				int innerHeight = drawnBounds.SizeY - ((topVisible ? 1 : 0) + (bottomVisible ? 1 : 0));
				int outputStride = this.Output.Stride;

				// Each edge restarts the line pattern in DrawHLineCore or DrawVLineCore. The
				// horizontal edges are anchored at bounds.X1, and the vertical edges continue from
				// bounds.Y1 to innerTop.
				if(topVisible)
				{
					int indexAdjustedTop = (drawnBounds.X1*4) + (drawnBounds.Y1*outputStride);
					byte* outputPixelsAdjustedTop = (byte*)outputImageData.ToPointer() + indexAdjustedTop;
					this.DrawHLineCore(
						outputPixelsAdjustedTop,//outputPixels 
						outputStride,//outputStride 
						outputPixelFormat,//outputPixelFormat 
						bounds.X1,//locationX
						drawnBounds.X1,//clippedLocationX 
						drawnBounds.SizeX);//length
				}

				if(leftVisible)
				{
					int indexAdjustedLeft = (drawnBounds.X1*4) + (innerTop*outputStride);
					byte* outputPixelsAdjustedLeft = (byte*)outputImageData.ToPointer() + indexAdjustedLeft;
					this.DrawVLineCore(
						outputPixelsAdjustedLeft,//outputPixels 
						outputStride,//outputStride 
						outputPixelFormat,//outputPixelFormat 
						bounds.Y1,//locationY 
						innerTop,//clippedLocationY
						innerHeight);//length
				}

				if(bottomVisible)
				{
					int indexAdjustedBottom = (drawnBounds.X1*4) + ((drawnBounds.Y2-1)*outputStride);
					byte* outputPixelsAdjustedBottom = (byte*)outputImageData.ToPointer() + indexAdjustedBottom;
					this.DrawHLineCore(
						outputPixelsAdjustedBottom,//outputPixels 
						outputStride,//outputStride 
						outputPixelFormat,//outputPixelFormat 
						bounds.X1,//locationX 
						drawnBounds.X1,//clippedLocationX
						drawnBounds.SizeX);//length
				}

				if(rightVisible)
				{
					int indexAdjustedRight = ((drawnBounds.X2-1)*4) + (innerTop*outputStride);
					byte* outputPixelsAdjustedRight = (byte*)outputImageData.ToPointer() + indexAdjustedRight;
					this.DrawVLineCore(
						outputPixelsAdjustedRight,//outputPixels 
						outputStride,//outputStride 
						outputPixelFormat,//outputPixelFormat 
						bounds.Y1,//locationY 
						innerTop,//clippedLocationY
						innerHeight);//length
				}
				
			}
			finally
			{
				this.Output.ReleaseImageData(outputImageData);
			}
		}

		/// <summary>
		/// Fills the clipped rectangle using the colour transform and blend settings, unlike Clear,
		/// which writes the raw colour over the whole image.
		/// </summary>
		public unsafe void FillRectangle(Rectangle2I bounds)
		{
			if(this.Output == null)
				return;

			this.UpdateClippedCanvasBounds();
			if(this.clippedCanvasBounds.IsEmpty)
				return;

			Rectangle2I drawnBounds = bounds;
			drawnBounds.IntersectRef(ref this.clippedCanvasBounds);
			if(drawnBounds.IsEmpty)
				return;

			PixelFormat outputPixelFormat = this.Output.PixelFormat;
			if(PixelFormatHelper.GetBitsPerPixel(outputPixelFormat) != 32)
				return;

			IntPtr outputImageData = this.Output.CaptureImageData();
			try
			{
				if(outputImageData == IntPtr.Zero)
					return;

				int outputStride = this.Output.Stride;
				int indexAdjusted = (drawnBounds.X1*4) + (drawnBounds.Y1*outputStride);
				byte* outputPixelsAdjusted = (byte*)outputImageData.ToPointer() + indexAdjusted;
				int outputSizeX = drawnBounds.SizeX;
				int outputSizeY = drawnBounds.SizeY;
				// Clears any dotted pattern left behind by a line call before filling.
				this.plotter.SetupPattern(null);

				this.FillRectangleCore(
					outputPixelsAdjusted,//outputPixels 
					outputStride,//outputStride 
					outputPixelFormat,//outputPixelFormat
					outputSizeX, 
					outputSizeY);
			}
			finally
			{
				this.Output.ReleaseImageData(outputImageData);
			}
		}

		public void DrawImage(Vector2I location, IRasterImage source, Rectangle2I sourceBounds)
		{
			this.DrawImage(location, source, sourceBounds, 1);
		}

		/// <summary>
		/// Copies sourceBounds from source to location, enlarging each source pixel to a
		/// scaling-by-scaling block. Invalid arguments throw; every other unusable case returns
		/// silently.
		/// </summary>
		public unsafe void DrawImage(Vector2I location, IRasterImage source, Rectangle2I sourceBounds, int scaling)
		{
			if(source == null)
				throw new ArgumentNullException("source");

			if(scaling <= 0)
				throw new ArgumentOutOfRangeException("scaling");
			
			if(this.Output == null)
				return;

			this.UpdateClippedCanvasBounds();
			if(this.clippedCanvasBounds.IsEmpty)
				return;

			PixelFormat outputPixelFormat = this.Output.PixelFormat;
			if(PixelFormatHelper.GetBitsPerPixel(this.Output.PixelFormat) != 32)
				return;

			PixelFormat sourcePixelFormat = source.PixelFormat;
			int sourcePixelBits = PixelFormatHelper.GetBitsPerPixel(sourcePixelFormat);
			if(sourcePixelBits != 32 && sourcePixelBits != 8)
				return;

			Rgba32Color[] sourceIndexedColors = this.SourceState.Indexed.Colors;
			// Indexed sources need a palette of at least 256 entries, because a source byte
			// indexes it directly. Anything shorter would let a byte value read past the array.
			if(sourcePixelBits == 8
			&& (sourceIndexedColors == null || sourceIndexedColors.Length <= byte.MaxValue))
				return;

			byte sourceBackgroundIndex = this.SourceState.Indexed.BackgroundColorIndex;
			bool sourceTransparentBackground = this.SourceState.Indexed.TransparentBackground;

			// The requested source area is first trimmed to the real source image. The destination
			// size is then based on the trimmed size.
			Vector2I sourceSize = source.Size;
			Rectangle2I actualSourceBounds = new Rectangle2I(sourceSize);
			sourceBounds.IntersectRef(ref actualSourceBounds);
			if(sourceBounds.IsEmpty)
				return;

			// The destination rectangle is the trimmed source size times scaling, and it is then
			// clipped to the canvas.
			Rectangle2I actualImageBounds = new Rectangle2I(location, sourceBounds.Size*scaling);
			Rectangle2I drawnBounds = actualImageBounds;
			drawnBounds.IntersectRef(ref this.clippedCanvasBounds);
			if(drawnBounds.IsEmpty)
				return;

			// imageOffset is how far the clip cuts into the scaled image. Dividing it by scaling
			// gives the whole source pixels to skip, and the remainder is how far into the first
			// block drawing starts. For example, with scaling 3 and a left cut of 7 output pixels,
			// 2 source pixels are skipped and the pattern offset is 1. That leaves 2 more output
			// columns for the first visible source pixel.
			Vector2I imageOffset = drawnBounds.Location - actualImageBounds.Location;
			Vector2I sourceOffset = imageOffset/scaling;
			Vector2I sourceSkip = sourceBounds.Location + sourceOffset;
			Vector2I patternOffset = imageOffset - (sourceOffset*scaling);

			IntPtr outputImageData = this.Output.CaptureImageData();
			IntPtr sourceImageData = source.CaptureImageData();
			try
			{
				if(outputImageData == IntPtr.Zero
				|| sourceImageData == IntPtr.Zero)
					return;

				int outputStride = this.Output.Stride;
				int sourceStride = source.Stride;

				int indexAdjustedLocation = (drawnBounds.X1*4) + (drawnBounds.Y1*outputStride);
				// sourcePixelBits/8 is either 4 or 1, so this addresses both 32-bit and 8-bit
				// palette sources.
				int indexAdjustedSourceSkip = (sourceSkip.X*(sourcePixelBits/8)) + (sourceSkip.Y*sourceStride);
				
				int outputSizeX = drawnBounds.SizeX;
				int outputSizeY = drawnBounds.SizeY;
				
				int patternX = patternOffset.X;
				int patternY = patternOffset.Y;
				int patternSkipX = patternX;
				int patternSkipY = patternY;
				
				byte sourceAlpha = 0;
				byte sourceRed = 0;
				byte sourceGreen = 0;
				byte sourceBlue = 0;
				
				double blendFactor = 0;
				
				//These are properties, so we store them in locals for performance.
				Matrix5F colorTransform = this.OutputState.ColorTransform;
				bool transformColor = !colorTransform.IsIdentity;
				BlendQuality blendQuality = this.OutputState.Blend.Quality;

				// patternCurrent is the index of the source pixel within the current source row,
				// counted from sourceSkip. Setting patternPrevious to -1 forces the first pixel of
				// each row to be decoded.
				int patternCurrent = 0;
				int patternPrevious = -1;

				byte* outputPixelsLocationAdjusted = (byte*)outputImageData.ToPointer() + indexAdjustedLocation;
				byte* sourcePixelsSkip = (byte*)sourceImageData.ToPointer() + indexAdjustedSourceSkip;
				byte* outputR;
				byte* outputG;
				byte* outputB;
				byte* outputA;
				GetPixels(outputPixelsLocationAdjusted, 
					outputPixelFormat, 
					out outputR, 
					out outputG, 
					out outputB,
					out outputA);
				byte* sourceR;
				byte* sourceG;
				byte* sourceB;
				byte* sourceA;
				GetPixels(sourcePixelsSkip,
					sourcePixelFormat,
					out sourceR,
					out sourceG,
					out sourceB,
					out sourceA);

				// All pointers advance row by row. The source row pointers advance only once every
				// scaling output rows, while the output pointers advance on every row.
				for(int scanY = 0; scanY < outputSizeY; scanY++)
				{
					for(int scanX = 0; scanX < outputSizeX; scanX++)
					{
						// A source pixel is decoded, transformed and turned into a blend factor
						// only when the output moves onto a new source pixel. At scaling 4, that
						// means once per four output pixels in a row.
						if(patternCurrent != patternPrevious)
						{
							// For palette sources, all four pointers point to the same index byte.
							// The pixel counts as fully transparent only when transparency is
							// enabled and the index equals the background index. Any other index
							// is opaque.
							if(sourcePixelFormat == PixelFormat.Indexed)
								sourceAlpha = (sourceTransparentBackground && sourceA[patternCurrent] == sourceBackgroundIndex) ? (byte)0 : (byte)255;
							else
								sourceAlpha = *(byte*)(((int*)sourceA)+patternCurrent);

							// A pixel with zero alpha is skipped before the colour transform runs.
							// An alpha term in the matrix therefore cannot make it visible.
							if(sourceAlpha != 0)
							{
								//We'll ignore the source alpha value here and use the indexed background
								//alpha, so to be clear that's what we are doing...
								if(sourcePixelFormat == PixelFormat.Indexed)
								{
									Rgba32Color c = sourceIndexedColors[(int)sourceA[patternCurrent]];
									sourceRed = c.R;
									sourceGreen = c.G;
									sourceBlue = c.B;
								}
								else
								{
									sourceRed = *(byte*)(((int*)sourceR)+patternCurrent);
									sourceGreen = *(byte*)(((int*)sourceG)+patternCurrent);
									sourceBlue = *(byte*)(((int*)sourceB)+patternCurrent);
								}
							}

							// If the transform drives alpha to 0, the pixel is skipped below, even
							// though its colours were computed.
							if(sourceAlpha != 0
							&& transformColor)
								TransformColor(ref sourceRed, ref sourceGreen, ref sourceBlue, ref sourceAlpha, ref colorTransform);

							if(sourceAlpha != 0)
								blendFactor = sourceAlpha/255.0;

							patternPrevious = patternCurrent;
						}

						if(sourceAlpha != 0)
						{
							// Fully opaque pixels are copied directly, and the alpha byte is set
							// to 255. Partly transparent pixels are blended into the existing
							// colour and leave the alpha byte as it was. OutputState.Blend.Mode is
							// not consulted on this path.
							if(sourceAlpha == byte.MaxValue)
							{
								*(byte*)(((int*)outputR)+scanX) = sourceRed;
								*(byte*)(((int*)outputG)+scanX) = sourceGreen;
								*(byte*)(((int*)outputB)+scanX) = sourceBlue;
								*(sbyte*)(((int*)outputA)+scanX) = unchecked((sbyte)byte.MaxValue);
							}
							else
							{
								// Normal quality blends using a factor in 0..1. FastLow passes the
								// raw alpha byte to RgbaHelper.FastBlend.
								switch(blendQuality)
								{
									case BlendQuality.Normal:
										*(byte*)(((int*)outputR)+scanX) = RgbaHelper.Blend(*(byte*)(((int*)outputR)+scanX), sourceRed, blendFactor);
										*(byte*)(((int*)outputG)+scanX) = RgbaHelper.Blend(*(byte*)(((int*)outputG)+scanX), sourceGreen, blendFactor);
										*(byte*)(((int*)outputB)+scanX) = RgbaHelper.Blend(*(byte*)(((int*)outputB)+scanX), sourceBlue, blendFactor);
										break;
									case BlendQuality.FastLow:
										*(byte*)(((int*)outputR)+scanX) = RgbaHelper.FastBlend(*(byte*)(((int*)outputR)+scanX), sourceRed, sourceAlpha);
										*(byte*)(((int*)outputG)+scanX) = RgbaHelper.FastBlend(*(byte*)(((int*)outputG)+scanX), sourceGreen, sourceAlpha);
										*(byte*)(((int*)outputB)+scanX) = RgbaHelper.FastBlend(*(byte*)(((int*)outputB)+scanX), sourceBlue, sourceAlpha);
										break;
								}
							}
						}
						// The source pixel advances only after scaling output columns.
						// patternSkipX starts at the horizontal pattern offset, so the first block
						// can be narrower when the image is clipped on the left.
						patternSkipX++;
						if(patternSkipX >= scaling)
						{
							patternCurrent++;
							patternSkipX = 0;
						}
					}
					
					// At the start of each row, decoding begins again at the first visible source
					// pixel, and the horizontal phase goes back to the clipped offset.
					patternCurrent = 0;
					patternPrevious = -1;

					patternSkipX = patternX;
					patternSkipY++;

					// Vertical counterpart of the column stepping: the source rows move down once
					// per scaling output rows, starting partway through a block when the image is
					// clipped at the top.
					if(patternSkipY >= scaling)
					{
						sourceR += sourceStride;
						sourceG += sourceStride;
						sourceB += sourceStride;
						sourceA += sourceStride;
						patternSkipY = 0;
					}

					outputR += outputStride;
					outputG += outputStride;
					outputB += outputStride;
					outputA += outputStride;
				}
			}
			finally
			{
				// Both buffers are released even when a pointer was zero and drawing was skipped.
				source.ReleaseImageData(sourceImageData);
				this.Output.ReleaseImageData(outputImageData);
			}
		}

		/// <summary>
		/// Drawing is handed to TextRenderer, which must be set; otherwise nothing is drawn. Only
		/// the output, the clip and the source colour are passed on. The colour transform and blend
		/// settings play no part here.
		/// </summary>
		public void DrawText(Vector2I location, string text)
		{
			if(this.Output == null)
				return;

			this.UpdateClippedCanvasBounds();
			if(this.clippedCanvasBounds.IsEmpty)
				return;

			PixelFormat outputPixelFormat = this.Output.PixelFormat;
			if(PixelFormatHelper.GetBitsPerPixel(this.Output.PixelFormat) != 32)
				return;

			if(this.TextRenderer == null)
				return;

			// These are reassigned on every call, because the output, clip or colour may have
			// changed since the last call.
			this.TextRenderer.Output = this.Output;
			this.TextRenderer.ClippingBounds = this.clippedCanvasBounds;
			this.TextRenderer.ForegroundColor = this.SourceState.Color;
			this.TextRenderer.RenderText(location, text);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Treats the colour as a row vector (r, g, b, a, 1) scaled to 0..1 and multiplies it by
		/// the matrix. Row 5 adds constant offsets. Each result is converted back to a byte with
		/// RgbaHelper.MakeComponent.
		/// </summary>
		private static void TransformColor(ref byte r, ref byte g, ref byte b, ref byte a, ref Matrix5F matrix)
		{
			float sourceR = r/255f;
			float sourceG = g/255f;
			float sourceB = b/255f;
			float sourceA = a/255f;
			
			float finalR = (sourceR*matrix.M11) + (sourceG*matrix.M21) + (sourceB*matrix.M31) + (sourceA*matrix.M41) + matrix.M51;
			float finalG = (sourceR*matrix.M12) + (sourceG*matrix.M22) + (sourceB*matrix.M32) + (sourceA*matrix.M42) + matrix.M52;
			float finalB = (sourceR*matrix.M13) + (sourceG*matrix.M23) + (sourceB*matrix.M33) + (sourceA*matrix.M43) + matrix.M53;
			float finalA = (sourceR*matrix.M14) + (sourceG*matrix.M24) + (sourceB*matrix.M34) + (sourceA*matrix.M44) + matrix.M54;

			r = RgbaHelper.MakeComponent(finalR);
			g = RgbaHelper.MakeComponent(finalG);
			b = RgbaHelper.MakeComponent(finalB);
			a = RgbaHelper.MakeComponent(finalA);
		}

		/// <summary>
		/// Returns pointers to each channel's byte within the first pixel. Callers reach pixel n by
		/// casting to int* and adding n, which steps 4 bytes per pixel but keeps the channel's byte
		/// offset.
		/// </summary>
		private static unsafe void GetPixels(byte* source, PixelFormat format, out byte* r, out byte* g, out byte* b, out byte* a)
		{
			switch(format)
			{
				case PixelFormat.Rgba:
					r = (byte*)source;
					g = (byte*)(source+1);
					b = (byte*)(source+2);
					a = (byte*)(source+3);
					break;
				case PixelFormat.RgbaReversed:
					r = (byte*)(source+3);
					g = (byte*)(source+2);
					b = (byte*)(source+1);
					a = (byte*)source;
					break;
				case PixelFormat.Argb:
					a = (byte*)source;
					r = (byte*)(source+1);
					g = (byte*)(source+2);
					b = (byte*)(source+3);
					break;
				case PixelFormat.ArgbReversed:
					a = (byte*)(source+3);
					r = (byte*)(source+2);
					g = (byte*)(source+1);
					b = (byte*)source;
					break;
				// Formats not listed, including 8-bit palette images, get all four pointers on the
				// same byte, so reading any channel yields the single byte of the pixel.
				default:
					r = (byte*)source;
					g = (byte*)source;
					b = (byte*)source;
					a = (byte*)source;
					break;	
			}
		}

		/// <summary>
		/// Writes one colour to every pixel of an area sizeX by sizeY, without blending or
		/// transforming it.
		/// </summary>
		private static unsafe void FillCore(
			byte* outputPixels, 
			int outputStride, 
			int outputSizeX, 
			int outputSizeY, 
			PixelFormat outputPixelFormat, 
			Rgba32Color sourceColor)
		{
			byte r = 0;
			byte g = 0;
			byte b = 0;
			byte a = 0;

			// Here r, g, b and a are the bytes for memory positions 0 to 3, not colour channels.
			// Each case reorders the colour to match the layout used by GetPixels. Any other
			// format writes zeros.
			switch(outputPixelFormat)
			{
				case PixelFormat.Rgba:
					r = sourceColor.R;
					g = sourceColor.G;
					b = sourceColor.B;
					a = sourceColor.A;
					break;
				case PixelFormat.RgbaReversed:
					r = sourceColor.A;
					g = sourceColor.B;
					b = sourceColor.G;
					a = sourceColor.R;
					break;
				case PixelFormat.Argb:
					r = sourceColor.A;
					g = sourceColor.R;
					b = sourceColor.G;
					a = sourceColor.B;
					break;
				case PixelFormat.ArgbReversed:
					r = sourceColor.B;
					g = sourceColor.G;
					b = sourceColor.R;
					a = sourceColor.A;
					break;
			}

			for(int y = 0; y < outputSizeY; y++)
			{
				for(int x = 0; x < outputSizeX; x++)
				{
					outputPixels[x*4] = r;
					outputPixels[x*4 + 1] = g;
					outputPixels[x*4 + 2] = b;
					outputPixels[x*4 + 3] = a;
				}
				outputPixels += outputStride;
			}
		}

		/// <summary>
		/// Recomputed at the start of every drawing call, because the output or the clipping bounds
		/// may have changed since the last call. The result is always within the output, and it is
		/// empty when there is no output.
		/// </summary>
		private void UpdateClippedCanvasBounds()
		{
			this.clippedCanvasBounds = new Rectangle2I(this.Size);
			if(this.clippedCanvasBounds.IsEmpty)
			{
				return; //bail now, because the Size is empty...
							//Note that if this is the case, the following
							//intersection would be unnecessary since nothing
							//would be shown anyway!
			}

			Rectangle2I clip = this.OutputState.ClippingBounds;
			if(clip.IsEmpty)
				return;//zero clipping rectangle means no clipping...

			//Otherwise, we must account for our clipping rectangle...
			this.clippedCanvasBounds.IntersectRef(ref clip);
		}

		/// <summary>
		/// Draws a one-pixel-high run through FillRectangleCore. The Dotted style alternates on and
		/// off pixels, and any other style clears the pattern.
		/// </summary>
		private unsafe void DrawHLineCore(
				byte* outputPixels,
				int outputStride,
				PixelFormat outputPixelFormat,
				int locationX,
				int clippedLocationX,
				int length)
		{
			this.plotter.SetupPattern((this.OutputState.LineStyle == LineStyle.Dotted) ? new BitArray(new bool[]{true,false}) : null);
			// Advances the pattern once for each pixel cut off on the left, so the visible part
			// keeps the phase it would have had if drawn from locationX.
			for(int x = locationX; x < clippedLocationX; x++)
				this.plotter.MoveNext();
			this.FillRectangleCore(outputPixels, outputStride, outputPixelFormat, length, 1);
		}

		/// <summary>
		/// Same as DrawHLineCore but for a one-pixel-wide column, with the phase kept along Y.
		/// </summary>
		private unsafe void DrawVLineCore(
				byte* outputPixels,
				int outputStride,
				PixelFormat outputPixelFormat,
				int locationY,
				int clippedLocationY,
				int length)
		{
			this.plotter.SetupPattern((this.OutputState.LineStyle == LineStyle.Dotted) ? new BitArray(new bool[]{true,false}) : null);
			for(int y = locationY; y < clippedLocationY; y++)
				this.plotter.MoveNext();
			this.FillRectangleCore(outputPixels, outputStride, outputPixelFormat, 1, length);
		}

		/// <summary>
		/// Shared by fills and lines. It transforms the source colour once, then writes each pixel
		/// the plotter allows, either copying the colour or blending it into the existing colour.
		/// </summary>
		private unsafe void FillRectangleCore(
				byte* outputPixels,
				int outputStride,
				PixelFormat outputPixelFormat,
				int outputSizeX,
				int outputSizeY)
		{
			byte* outputR;
			byte* outputG;
			byte* outputB;
			byte* outputA;
			GetPixels(outputPixels, 
				outputPixelFormat, 
				out outputR, 
				out outputG, 
				out outputB,
				out outputA);

			Rgba32Color c = this.SourceState.Color;
			byte sourceRed = c.R;
			byte sourceGreen = c.G;
			byte sourceBlue = c.B;
			byte sourceAlpha = c.A;

			Matrix5F colorTransform = this.OutputState.ColorTransform;
			TransformColor(ref sourceRed, ref sourceGreen, ref sourceBlue, ref sourceAlpha, ref colorTransform);

			double blendFactor = sourceAlpha/255.0;
			
			BlendMode blendMode = this.OutputState.Blend.Mode;
			// Copy mode writes the colour without blending, even when the colour is partly
			// transparent.
			bool fullyOpaque = sourceAlpha == 255 || blendMode == BlendMode.Copy;

			BlendQuality blendQuality = this.OutputState.Blend.Quality;
			byte r = 0;
			byte g = 0;
			byte b = 0;
			// The alpha byte written is 255 for any non-zero source alpha and 0 otherwise; it is
			// never a blended value.
			byte a = (sourceAlpha == 0) ? (byte)0 : (byte)255;

			for(int y = 0; y < outputSizeY; y++)
			{
				for(int x = 0; x < outputSizeX; x++)
				{
					// MoveNext is called once per pixel in row order. The number of calls is what
					// keeps a dotted pattern in step, including the calls made ahead of time in
					// the line helpers.
					if(this.plotter.MoveNext())
					{
						if(fullyOpaque)
						{
							r = sourceRed;
							g = sourceGreen;
							b = sourceBlue;
						}
						else
						{
							switch(blendQuality)
							{
								case BlendQuality.Normal:
									r = RgbaHelper.Blend(*(byte*)(((int*)outputR)+x), sourceRed, blendFactor);
									g = RgbaHelper.Blend(*(byte*)(((int*)outputG)+x), sourceGreen, blendFactor);
									b = RgbaHelper.Blend(*(byte*)(((int*)outputB)+x), sourceBlue, blendFactor);
									break;
								case BlendQuality.FastLow:
									r = RgbaHelper.FastBlend(*(byte*)(((int*)outputR)+x), sourceRed, sourceAlpha);
									g = RgbaHelper.FastBlend(*(byte*)(((int*)outputG)+x), sourceGreen, sourceAlpha);
									b = RgbaHelper.FastBlend(*(byte*)(((int*)outputB)+x), sourceBlue, sourceAlpha);
									break;
							}
						}

						*(byte*)(((int*)outputR)+x) = r;
						*(byte*)(((int*)outputG)+x) = g;
						*(byte*)(((int*)outputB)+x) = b;
						*(byte*)(((int*)outputA)+x) = a;
					}
				}

				outputR += outputStride;
				outputG += outputStride;
				outputB += outputStride;
				outputA += outputStride;
			}
		}

		#endregion

		#region States

		/// <summary>
		/// One member for each state property that SaveState and RestoreState can track. It is used
		/// as the key within a memento.
		/// </summary>
		private enum StateField
		{
			OutputClippingBounds,
			OutputColorTransform,
			OutputBlendMode,
			OutputBlendQuality,
			OutputLineStyle,
			
			SourceColor,
			SourceIndexedColors,
			SourceIndexedColorIndex,
			SourceIndexedBackgroundColorIndex,
			SourceIndexedTransparentBackground,
			SourceAlphas
		}

		/// <summary>
		/// A singly linked node holding one saved value, boxed as object, together with the key
		/// that tells Restore how to cast it.
		/// </summary>
		private sealed class StateFieldNode : UnaryNodeBase<StateFieldNode>
		{
			public StateField Key
			{
				get;
				set;
			}

			public object Value
			{
				get;
				set;
			}

			protected override StateFieldNode This
			{
				get { return this; }
			}
		}

		/// <summary>
		/// Records the values a canvas had when SaveState was called. A value is added only when
		/// its property first changes afterwards, so an unchanged property is never written back.
		/// </summary>
		private sealed class StateMemento
		{
			private StateFieldNode fields;

			/// <summary>
			/// Only the first value for each key is kept, because that is the value from before any
			/// change made after SaveState. New entries are inserted right after the head node.
			/// </summary>
			public void SaveField(StateField key, object value)
			{
				if(this.fields == null)
				{
					this.fields = new StateFieldNode(){Key = key, Value = value};
				}
				else
				{
					//Look for a memento for this object already...
					StateFieldNode exists = this.fields.Find(
						delegate(StateFieldNode item)
						{
							return item.Key == key;
						});
					if(exists == null)
					{
						//None exist, add one...
						StateFieldNode newMemento = new StateFieldNode()
							{
								Next = this.fields.Next,
								Key = key,
								Value = value
							};
						this.fields.Next = newMemento;
					}
					//Otherwise, since we have already saved the original value,
					//we don't need to save anything.  We want to restore to the
					//first instance we knew about only.
				}
			}

			/// <summary>
			/// Writes back every recorded value through the public state properties. Those writes
			/// raise Changing events again, which is why RestoreState locks recording first.
			/// </summary>
			public void Restore(Canvas canvas)
			{
				if(canvas == null)
					throw new ArgumentNullException("canvas");

				if(this.fields == null)
					return;

				foreach(StateFieldNode stateField in this.fields.Nodes)
				{
					switch(stateField.Key)
					{
						case StateField.OutputClippingBounds:
							canvas.OutputState.ClippingBounds = (Rectangle2I)stateField.Value;
							break;
						case StateField.OutputColorTransform:
							canvas.OutputState.ColorTransform = (Matrix5F)stateField.Value;
							break;
						case StateField.OutputBlendMode:
							canvas.OutputState.Blend.Mode = (BlendMode)stateField.Value;
							break;
						case StateField.OutputBlendQuality:
							canvas.OutputState.Blend.Quality = (BlendQuality)stateField.Value;
							break;
						case StateField.OutputLineStyle:
							canvas.OutputState.LineStyle = (LineStyle)stateField.Value;
							break;
						case StateField.SourceColor:
							canvas.SourceState.Color = (Rgba32Color)stateField.Value;
							break;
						case StateField.SourceIndexedColors:
							canvas.SourceState.Indexed.Colors = (Rgba32Color[])stateField.Value;
							break;
						case StateField.SourceIndexedColorIndex:
							canvas.SourceState.Indexed.ColorIndex = (byte)stateField.Value;
							break;
						case StateField.SourceIndexedBackgroundColorIndex:
							canvas.SourceState.Indexed.BackgroundColorIndex = (byte)stateField.Value;
							break;
						case StateField.SourceIndexedTransparentBackground:
							canvas.SourceState.Indexed.TransparentBackground = (bool)stateField.Value;
							break;
						case StateField.SourceAlphas:
							canvas.SourceState.Alphas = (byte[])stateField.Value;
							break;
					}
				}
			}
		}
		
		/// <summary>
		/// Each handler runs before its property changes and passes the current, still-old value to
		/// the top memento.
		/// </summary>
		private void OutputState_ClippingBoundsChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.OutputClippingBounds, this.OutputState.ClippingBounds);
		}

		private void OutputState_ColorTransformChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.OutputColorTransform, this.OutputState.ColorTransform);
		}

		private void OutputState_Blend_ModeChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.OutputBlendMode, this.OutputState.Blend.Mode);
		}

		private void OutputState_Blend_QualityChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.OutputBlendQuality, this.OutputState.Blend.Quality);
		}

		private void OutputState_LineStyleChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.OutputLineStyle, this.OutputState.LineStyle);
		}

		private void SourceState_ColorChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.SourceColor, this.SourceState.Color);
		}

		private void SourceState_Indexed_ColorsChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.SourceIndexedColors, this.SourceState.Indexed.Colors);
		}

		private void SourceState_Indexed_ColorIndexChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.SourceIndexedColorIndex, this.SourceState.Indexed.ColorIndex);
		}

		private void SourceState_Indexed_BackgroundColorIndexChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.SourceIndexedBackgroundColorIndex, this.SourceState.Indexed.BackgroundColorIndex);
		}

		private void SourceState_Indexed_TransparentBackgroundChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.SourceIndexedTransparentBackground, this.SourceState.Indexed.TransparentBackground);
		}

		private void SourceState_AlphasChanging(object sender, EventArgs e)
		{
			this.SaveState(StateField.SourceAlphas, this.SourceState.Alphas);
		}

		/// <summary>
		/// Pushes an empty memento. For example, after SaveState(), setting Color to red and then
		/// blue, a later RestoreState() brings back the colour from before red.
		/// </summary>
		public void SaveState()
		{
			if(this.stateStack == null)
				this.stateStack = new Stack<StateMemento>();
			this.stateStack.Push(new StateMemento());
		}

		/// <summary>
		/// Pops the most recent memento and applies it. This does nothing when SaveState has not
		/// been called.
		/// </summary>
		public void RestoreState()
		{
			if(this.stateStack == null
			|| this.stateStack.Count == 0)
				return;

			StateMemento memento = this.stateStack.Pop();
			if(memento != null)
			{
				// Recording is locked while restoring so the restore's own property changes are
				// not saved into the outer memento. Otherwise that memento could record a value
				// from inside the inner save and restore the wrong one later.
				if(this.stateStackLockCounter == null)
					this.stateStackLockCounter = new LockCounter();
				this.stateStackLockCounter.Lock();
				try
				{
					memento.Restore(this);
				}
				finally
				{
					this.stateStackLockCounter.Unlock();
				}
			}
		}

		/// <summary>
		/// Records a value only when at least one SaveState is pending and no restore is in
		/// progress. Changes made outside any SaveState are not tracked.
		/// </summary>
		private void SaveState(StateField key, object value)
		{
			if(this.stateStackLockCounter != null
			&& this.stateStackLockCounter.IsLocked)
				return; //State is currently locked - we don't want to save during a restore event...

			if(this.stateStack != null
			&& this.stateStack.Count > 0)
			{
				StateMemento current = this.stateStack.Peek();
				if(current != null)
				{
					current.SaveField(key, value);
				}
			}
		}

		#endregion

		#region Fields

		private byte[] stencilBuffer;
		private Plotter plotter;
		/// <summary>
		/// Cache of the drawable area, written by UpdateClippedCanvasBounds. It is passed by ref to
		/// IntersectRef but is only read there.
		/// </summary>
		private Rectangle2I clippedCanvasBounds;
		/// <summary>
		/// Created the first time SaveState is called. Each entry matches one SaveState call that
		/// has not yet been restored.
		/// </summary>
		private Stack<StateMemento> stateStack;
		/// <summary>
		/// Created the first time a memento is restored, and held only while Restore runs.
		/// </summary>
		private LockCounter stateStackLockCounter;

		#endregion
	}
}
