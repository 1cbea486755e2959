using System;

namespace CysaTor.Media.Imaging
{
	public static class PixelFormatHelper
	{
		/// <summary>
		/// Unknown has no size and gives 0.
		/// </summary>
		public static int GetBitsPerPixel(PixelFormat format)
		{
			switch(format)
			{
				case PixelFormat.Indexed:
					return 8;
				case PixelFormat.Rgba:
				case PixelFormat.RgbaReversed:
				case PixelFormat.Argb:
				case PixelFormat.ArgbReversed:
					return 32;
				default:
					return 0;
			}
		}
	}
}
