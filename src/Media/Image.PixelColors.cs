using System;

namespace CysaTor.Media {
	public interface IRgba32Color {
		Byte R { get; set; }
		Byte G { get; set; }
		Byte B { get; set; }
		Byte A { get; set; }

		Byte[] GetComponents();

		void CopyTo(Byte[] data, Int32 index, ByteOrder order);

		void CopyRgbaTo(Byte[] data, Int32 index);

		void WriteTo(System.Text.StringBuilder output);
	}

	/// <summary>
	/// Packs a color as an ARGB32 value, alpha in the highest byte.
	/// </summary>
	public struct Argb32Color {
		public static Int32 MakeArgb(Byte a, Byte r, Byte g, Byte b) {
			return (a << 24) | (r << 16) | (g << 8) | (b << 0);
		}

		public static Byte GetArgbA(Int32 argb) { return (Byte)(argb >> 24); }
		public static Byte GetArgbR(Int32 argb) { return (Byte)(argb >> 16); }
		public static Byte GetArgbG(Int32 argb) { return (Byte)(argb >> 8); }
		public static Byte GetArgbB(Int32 argb) { return (Byte)(argb >> 0); }
	}

	/// <summary>
	/// Named colors with the values of the System.Drawing colors of the same names.
	/// </summary>
	public static class Rgba32Colors {
		public static Rgba32Color Beige { get { return Rgba32Color.FromRgb(245, 245, 220); } }
		public static Rgba32Color Black { get { return Rgba32Color.FromRgb(0, 0, 0); } }
		public static Rgba32Color CornflowerBlue { get { return Rgba32Color.FromRgb(100, 149, 237); } }
		public static Rgba32Color Goldenrod { get { return Rgba32Color.FromRgb(218, 165, 32); } }
		public static Rgba32Color Gray { get { return Rgba32Color.FromRgb(128, 128, 128); } }
		public static Rgba32Color LightSteelBlue { get { return Rgba32Color.FromRgb(176, 196, 222); } }
		public static Rgba32Color LimeGreen { get { return Rgba32Color.FromRgb(50, 205, 50); } }
		public static Rgba32Color Orange { get { return Rgba32Color.FromRgb(255, 165, 0); } }
		public static Rgba32Color Red { get { return Rgba32Color.FromRgb(255, 0, 0); } }
		/// <summary>White with zero alpha, as System.Drawing.Color.Transparent.</summary>
		public static Rgba32Color Transparent { get { return Rgba32Color.FromRgba(255, 255, 255, 0); } }
		public static Rgba32Color White { get { return Rgba32Color.FromRgb(255, 255, 255); } }
	}
}
