/*
 * Defines imaging enums and a raster image contract. A raster image reports its pixel size, pixel
 * format and stride. It exposes its pixel data through an IntPtr from CaptureImageData, which is
 * later passed to ReleaseImageData. Each enum keeps Unknown at zero.
 */
using System;

namespace CysaTor.Media.Imaging
{
	public enum BlendMode
	{
		Unknown = 0,
		Normal = 1,
		Copy = 2,
	}
	
	public enum BlendQuality
	{
		Unknown = 0,
		Normal = 1,
		FastLow = 2,
	}
	
	public interface IRasterImage : IDisposable
	{
		CysaTor.Geometry.Vector2I Size { get; }
		
		PixelFormat PixelFormat { get; }
		
		int Stride { get; }
		
		IntPtr CaptureImageData ();
		
		void ReleaseImageData (IntPtr pointer);
	}
	
	public enum LineStyle
	{
		Unknown = 0,
		Solid = 1,
		Dotted = 2,
	}
	
	public enum PixelFormat
	{
		Unknown = 0,
		Indexed = 1,
		Rgba = 2,
		RgbaReversed = 3,
		Argb = 4,
		ArgbReversed = 5,
	}
}
