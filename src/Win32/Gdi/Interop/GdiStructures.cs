/*
 * Plain structs that mirror the Win32 BITMAP, BITMAPINFO, BITMAPINFOHEADER and RGBQUAD records for
 * GDI calls. C# structs default to sequential layout, so the field order must not change.
 */
using System;

namespace CysaTor.Win32.Gdi.Interop
{
	public struct Bitmap
	{
		public int BitmapType;
		public int Width;
		public int Height;
		public int Stride;
		public short PlaneCount;
		public short BitsPerPixel;
		public IntPtr Bits;
	}
	
	public struct BitmapInfo
	{
		public BitmapInfoHeader Header;
		public RgbQuad Colors;
	}
	
	public struct BitmapInfoHeader
	{
		public int StructureSize;
		public int Width;
		public int Height;
		public short PlaneCount;
		public short BitsPerPixel;
		public int Compression;
		public int ImageSize;
		public int PixelsPerMeterX;
		public int PixelsPerMeterY;
		public int UsedColorCount;
		public int ImportantColorCount;
	}
	
	public struct RgbQuad
	{
		/// <summary>
		/// Blue comes first, matching the byte order of a GDI colour table entry.
		/// </summary>
		public byte Blue;
		public byte Green;
		public byte Red;
		public byte ReservedZero;
	}
}
