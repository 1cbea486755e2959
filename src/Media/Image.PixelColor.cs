using System;
using System.Drawing;

namespace CysaTor.Media {
	/// <summary>
	/// Represents a color in a 32-bit RGBA32 format.
	/// </summary>
	public struct Rgba32Color : IEquatable<Rgba32Color>, IRgba32Color, IEquatable<IRgba32Color> {
		#region Fields
		private Int32 rgba;
		#endregion
		#region Constructors
		public Rgba32Color(Int32 rgba) {
			this.rgba = rgba;
		}
		#endregion
		#region Properties
		/// <summary>Gets the size of an RGBA32 color in bytes.</summary>
		public static Int32 Size { get { return 4; } }

		public Byte R {
			get { return Rgba32Color.GetRgbaR(this.rgba); }
			set { Rgba32Color.SetRgbaR(ref this.rgba, value); }
		}

		public Byte G {
			get { return Rgba32Color.GetRgbaG(this.rgba); }
			set { Rgba32Color.SetRgbaG(ref this.rgba, value); }
		}

		public Byte B {
			get { return Rgba32Color.GetRgbaB(this.rgba); }
			set { Rgba32Color.SetRgbaB(ref this.rgba, value); }
		}

		public Byte A {
			get { return Rgba32Color.GetRgbaA(this.rgba); }
			set { Rgba32Color.SetRgbaA(ref this.rgba, value); }
		}

		public Double ValueR {
			get { return this.R / 255D; }
			set { this.R = RgbaHelper.MakeComponent(value); }
		}

		public Double ValueG {
			get { return this.G / 255D; }
			set { this.G = RgbaHelper.MakeComponent(value); }
		}

		public Double ValueB {
			get { return this.B / 255D; }
			set { this.B = RgbaHelper.MakeComponent(value); }
		}

		public Double ValueA {
			get { return this.A / 255D; }
			set { this.A = RgbaHelper.MakeComponent(value); }
		}

		public Int32 Rgba {
			get { return this.rgba; }
			set { this.rgba = value; }
		}

		public Int32 Argb {
			get { return Argb32Color.MakeArgb(this.A, this.R, this.G, this.B); }
			// The incoming value is read with ARGB accessors and repacked in RGBA order, so the
			// stored layout never changes.
			set { this.rgba = Rgba32Color.MakeRgba(Argb32Color.GetArgbR(value), Argb32Color.GetArgbG(value), Argb32Color.GetArgbB(value), Argb32Color.GetArgbA(value)); }
		}
		#endregion
		#region Operators
		/// <summary>
		/// A null interface operand is never equal, and the channels are compared through the
		/// interface rather than by packed value.
		/// </summary>
		public static Boolean operator ==(IRgba32Color lhs, Rgba32Color rhs) {
			if (object.ReferenceEquals(lhs, null)) {
				return false;
			}

			return lhs.R == rhs.R && lhs.G == rhs.G && lhs.B == rhs.B && lhs.A == rhs.A;
		}

		public static Boolean operator !=(IRgba32Color lhs, Rgba32Color rhs) {
			return !(lhs == rhs);
		}

		public static Boolean operator ==(Rgba32Color lhs, IRgba32Color rhs) {
			if (object.ReferenceEquals(rhs, null)) {
				return false;
			}

			return lhs.R == rhs.R && lhs.G == rhs.G && lhs.B == rhs.B && lhs.A == rhs.A;
		}

		public static Boolean operator !=(Rgba32Color lhs, IRgba32Color rhs) {
			return !(lhs == rhs);
		}

		/// <summary>
		/// Compares the packed value directly, which matches comparing all four channels one by
		/// one.
		/// </summary>
		public static Boolean operator ==(Rgba32Color lhs, Rgba32Color rhs) {
			return lhs.rgba == rhs.rgba;
		}

		public static Boolean operator !=(Rgba32Color lhs, Rgba32Color rhs) {
			return !(lhs == rhs);
		}

		public static explicit operator Rgba32Color(Int32 rgba) { return new Rgba32Color(rgba); }
		public static explicit operator Int32(Rgba32Color value) { return value.rgba; }
		#endregion
		#region Methods
		#region For System.Int32
		public static Int32 MakeRgba(Byte r, Byte g, Byte b, Byte a) {
			return (r << 24) | (g << 16) | (b << 8) | (a << 0);
		}

		public static Int32 MakeRgba(Byte[] rgba, Int32 index) {
			if (rgba == null)
				throw new ArgumentNullException("rgba");

			if (rgba.Length < Rgba32Color.Size)
				throw new ArgumentException("Invalid data length.", "rgba");

			// The bounds test runs after the length test, so an array shorter than four bytes
			// reports the length error rather than an index error.
			if (index < 0 || index + Rgba32Color.Size > rgba.Length)
				throw new ArgumentOutOfRangeException("index");

			return Rgba32Color.MakeRgba(rgba[index], rgba[index + 1], rgba[index + 2], rgba[index + 3]);
		}

		public static Byte GetRgbaR(Int32 rgba) { return (Byte)(rgba >> 24); }
		public static Byte GetRgbaG(Int32 rgba) { return (Byte)(rgba >> 16); }
		public static Byte GetRgbaB(Int32 rgba) { return (Byte)(rgba >> 8); }
		public static Byte GetRgbaA(Int32 rgba) { return (Byte)(rgba >> 0); }

		/// <summary>
		/// Each setter clears only its own byte and ORs in the new one, leaving the other three
		/// channels intact.
		/// </summary>
		public static void SetRgbaR(ref Int32 rgba, Byte value) { rgba = (rgba & ~((Int32)0xFFu << 24)) | ((Int32)value << 24); }
		public static void SetRgbaG(ref Int32 rgba, Byte value) { rgba = (rgba & ~((Int32)0xFFu << 16)) | ((Int32)value << 16); }
		public static void SetRgbaB(ref Int32 rgba, Byte value) { rgba = (rgba & ~((Int32)0xFFu << 8)) | ((Int32)value << 8); }
		public static void SetRgbaA(ref Int32 rgba, Byte value) { rgba = (rgba & ~((Int32)0xFFu << 0)) | ((Int32)value << 0); }
		#endregion
		#region For Rgba32Color
		/// <summary>Creates a new RGBA32 from the given red, green, blue, and alpha components.</summary>
		/// <param name="r">The red component.</param>
		/// <param name="g">The green component.</param>
		/// <param name="b">The blue component.</param>
		/// <param name="a">The alpha component.</param>
		/// <returns>A new RGBA32 color made of the given components.</returns>
		public static Rgba32Color FromRgba(Byte r, Byte g, Byte b, Byte a) {
			return new Rgba32Color(Rgba32Color.MakeRgba(r, g, b, a));
		}

		/// <summary>Creates a new RGBA32 from the given red, green, blue, and alpha components.</summary>
		/// <param name="r">The red component, between 0.0 and 1.0.</param>
		/// <param name="g">The green component, between 0.0 and 1.0.</param>
		/// <param name="b">The blue component, between 0.0 and 1.0.</param>
		/// <param name="a">The alpha component, between 0.0 and 1.0.</param>
		/// <returns>A new RGBA32 color made of the given components.</returns>
		public static Rgba32Color FromRgba(Double r, Double g, Double b, Double a) {
			return new Rgba32Color(Rgba32Color.MakeRgba(RgbaHelper.MakeComponent(r), RgbaHelper.MakeComponent(g), RgbaHelper.MakeComponent(b), RgbaHelper.MakeComponent(a)));
		}

		/// <summary>Creates a new RGBA32 from four bytes of an array.</summary>
		/// <param name="rgba">The array holding the red, green, blue, and alpha components.</param>
		/// <param name="index">The position of the red component in the array.</param>
		/// <returns>A new RGBA32 color made of the given components.</returns>
		public static Rgba32Color FromRgba(Byte[] rgba, Int32 index) {
			return new Rgba32Color(Rgba32Color.MakeRgba(rgba, index));
		}

		/// <summary>Creates a new RGBA32 from a source color with a changed alpha value.</summary>
		/// <param name="baseColor">An RGBA32 to use as source.</param>
		/// <param name="a">The new value to be used for the alpha value of the RGBA32 color.</param>
		/// <returns>A new RGBA32 color with the alpha components changed.</returns>
		public static Rgba32Color FromRgba(Rgba32Color baseColor, Byte a) {
			return new Rgba32Color(Rgba32Color.MakeRgba(baseColor.R, baseColor.G, baseColor.B, a));
		}

		/// <summary>Creates a new RGBA32 from a source color with a changed alpha value.</summary>
		/// <param name="baseColor">An RGBA32 to use as source.</param>
		/// <param name="a">The new value to be used for the alpha value of the RGBA32 color, between 0.0 and 1.0.</param>
		/// <returns>A new RGBA32 color with the alpha components changed.</returns>
		public static Rgba32Color FromRgba(Rgba32Color baseColor, Double a) {
			return new Rgba32Color(Rgba32Color.MakeRgba(baseColor.R, baseColor.G, baseColor.B, RgbaHelper.MakeComponent(a)));
		}
		/// <summary>Creates a new RGBA32 from a packed RGBA32 value with the alpha set to 255.</summary>
		/// <param name="rgba">An RGBA32 to use as source.</param>
		/// <returns>A new RGBA32 color with the alpha value set to 255.</returns>
		public static Rgba32Color FromRgb(Int32 rgba) {
			return new Rgba32Color(Rgba32Color.MakeRgba(Rgba32Color.GetRgbaR(rgba), Rgba32Color.GetRgbaG(rgba), Rgba32Color.GetRgbaB(rgba), 255));
		}
		/// <summary>Creates a new RGBA32 from the given red, green, and blue components.</summary>
		/// <param name="r">The red component.</param>
		/// <param name="g">The green component.</param>
		/// <param name="b">The blue component.</param>
		/// <returns>A new RGBA32 color with the red, greed, and blue components changed, and the alpha value set to 255.</returns>
		public static Rgba32Color FromRgb(Byte r, Byte g, Byte b) {
			return new Rgba32Color(Rgba32Color.MakeRgba(r, g, b, 255));
		}

		/// <summary>Creates a new RGBA32 from the given red, green, and blue components.</summary>
		/// <param name="r">The red component, between 0.0 and 1.0.</param>
		/// <param name="g">The green component, between 0.0 and 1.0.</param>
		/// <param name="b">The blue component, between 0.0 and 1.0.</param>
		/// <returns>A new RGBA32 color with the red, greed, and blue components changed, and the alpha value set to 255.</returns>
		public static Rgba32Color FromRgb(Double r, Double g, Double b) {
			return new Rgba32Color(Rgba32Color.MakeRgba(RgbaHelper.MakeComponent(r), RgbaHelper.MakeComponent(g), RgbaHelper.MakeComponent(b), 255));
		}

		/// <summary>Creates a new RGBA32 from a source color with the alpha set to 255.</summary>
		/// <param name="baseColor">An RGBA32 to use as source.</param>
		/// <returns>A new RGBA32 color with the alpha value set to 255.</returns>
		public static Rgba32Color FromRgb(Rgba32Color baseColor) {
			return new Rgba32Color(Rgba32Color.MakeRgba(baseColor.R, baseColor.G, baseColor.B, 255));
		}
		#endregion
		#endregion
		#region IEquatable Members
		/// <summary>
		/// Only a boxed Rgba32Color matches; another type that implements IRgba32Color is not equal
		/// here even with the same channels.
		/// </summary>
		public override bool Equals(Object obj) {
			return obj is Rgba32Color && (Rgba32Color)obj == this;
		}

		/// <summary>
		/// Equal colors always share the same packed value, so the raw value serves as a hash
		/// consistent with equality.
		/// </summary>
		public override Int32 GetHashCode() {
			return this.rgba;
		}

		public override String ToString() {
			var sb = new System.Text.StringBuilder(8);
			this.WriteTo(sb);

			return sb.ToString();
		}
		#endregion
		#region IEquatable<IRgba32Color> Members

		/// <summary>Compares this instance to a specified RGBA32 and indicates whether they are the same.</summary>
		/// <param name="other">An RGBA32 color to compare to this instance.</param>
		/// <returns><b>true</b> if the value of <i>other</i> is the same as this instance; otherwise, <b>false</b>.</returns>
		public Boolean Equals(IRgba32Color other) {
			return other == this;
		}

		/// <summary>Compares this instance to a specified RGBA32 color and indicates
		/// whether they are the same.</summary>
		/// <param name="other">An RGBA32 color to compare to this instance.</param>
		/// <returns><b>true</b> if the value of <i>other</i> is the same as this instance; otherwise, <b>false</b>.</returns>
		public Boolean Equals(Rgba32Color other) {
			return other == this;
		}
		#endregion
		#region IRgba32Color Members

		public Byte[] GetComponents() {
			return new Byte[] { this.R, this.G, this.B, this.A };
		}

		public void CopyTo(Byte[] data, Int32 index, ByteOrder order) {
			if (data == null)
				throw new ArgumentNullException("data");

			if (data.Length < 4)
				throw new ArgumentException("Invalid data length.", "data");

			if (index < 0 || index + 4 > data.Length)
				throw new ArgumentOutOfRangeException("index");

			// Big-endian writes R,G,B,A; little-endian writes the reverse, A,B,G,R. Any other
			// order value leaves the array untouched.
			switch (order) {
				case ByteOrder.BigEndian:
					data[index + 0] = this.R;
					data[index + 1] = this.G;
					data[index + 2] = this.B;
					data[index + 3] = this.A;
					break;
				case ByteOrder.LittleEndian:
					data[index + 0] = this.A;
					data[index + 1] = this.B;
					data[index + 2] = this.G;
					data[index + 3] = this.R;
					break;
			}
		}

		public void CopyRgbaTo(Byte[] data, Int32 index) {
			this.CopyTo(data, index, ByteOrder.BigEndian);
		}

		public void WriteTo(System.Text.StringBuilder output) {
			if (output == null)
				throw new ArgumentNullException("output");

			// Invariant hex with two digits per channel gives exactly eight characters, which is
			// why ToString sizes its builder to 8.
			output.Append(this.R.ToString("X2", System.Globalization.NumberFormatInfo.InvariantInfo));
			output.Append(this.G.ToString("X2", System.Globalization.NumberFormatInfo.InvariantInfo));
			output.Append(this.B.ToString("X2", System.Globalization.NumberFormatInfo.InvariantInfo));
			output.Append(this.A.ToString("X2", System.Globalization.NumberFormatInfo.InvariantInfo));
		}
		#endregion
	}

	public static class RgbaHelper {
		public const Double GrayscaleR = 0.298912;
		public const Double GrayscaleG = 0.586611;
		public const Double GrayscaleB = 0.114478;

		public static Byte MakeComponent(Double value) {
			// Out-of-range input is clamped first, so -0.5 gives 0 and 2.0 gives 255; 0.5 rounds
			// 127.5 to 128 under the default banker's rounding.
			return (Byte)((Int32)Math.Round(MathHelper.Clamp(value, 0D, 1D) * 255D) & 0xFF);
		}

		public static Boolean IsWhite(Byte r, Byte g, Byte b) {
			return RgbaHelper.IsWhite(r, g, b, 105);
		}

		public static Boolean IsWhite(Byte r, Byte g, Byte b, Byte threshold) {
			var gray = RgbaHelper.Grayscale(r, g, b);

			// With the default threshold of 105, any color whose grayscale is 150 or more counts
			// as white.
			return (255 - gray) <= threshold;
		}

		public static Boolean IsWhite<TRgba>(TRgba value) where TRgba : struct, IRgba32Color {
			return RgbaHelper.IsWhite(value.R, value.G, value.B);
		}

		public static Boolean IsWhite<TRgba>(TRgba value, Byte threshold) where TRgba : struct, IRgba32Color {
			return RgbaHelper.IsWhite(value.R, value.G, value.B, threshold);
		}

		public static Byte Grayscale(Byte r, Byte g, Byte b) {
			// The three weights sum to about 1.0, so white 255,255,255 maps to 254 after
			// truncation rather than 255.
			return (Byte)(r * RgbaHelper.GrayscaleR + g * RgbaHelper.GrayscaleG + b * RgbaHelper.GrayscaleB);
		}

		/// <summary>
		/// TRgba is a struct passed by value, so the caller's variable is unchanged and the altered
		/// copy is returned; alpha is kept.
		/// </summary>
		public static TRgba Grayscale<TRgba>(TRgba value) where TRgba : struct, IRgba32Color {
			var scaled = RgbaHelper.Grayscale(value.R, value.G, value.B);
			value.R = scaled;
			value.G = scaled;
			value.B = scaled;

			return value;
		}

		public static Byte Invert(Byte value) {
			return (Byte)(255 - value);
		}

		/// <summary>
		/// Alpha is left as it was; only the three color channels flip.
		/// </summary>
		public static TRgba Invert<TRgba>(TRgba value) where TRgba : struct, IRgba32Color {
			value.R = RgbaHelper.Invert(value.R);
			value.G = RgbaHelper.Invert(value.G);
			value.B = RgbaHelper.Invert(value.B);

			return value;
		}

		public static Byte Offset(Byte value, Int32 delta) {
			// Adding in Int32 before clamping lets a negative or overflowing result land at 0 or
			// 255 instead of wrapping.
			Int32 offset = value + delta;

			if (offset < 0) {
				offset = 0;
			} else if (offset > 255) {
				offset = 255;
			}

			return (Byte)offset;
		}

		/// <summary>
		/// The same delta goes to each color channel, each clamped on its own, and alpha is
		/// untouched.
		/// </summary>
		public static TRgba Offset<TRgba>(TRgba value, Int32 delta) where TRgba : struct, IRgba32Color {
			value.R = RgbaHelper.Offset(value.R, delta);
			value.G = RgbaHelper.Offset(value.G, delta);
			value.B = RgbaHelper.Offset(value.B, delta);

			return value;
		}

		public static Byte Blend(Byte background, Byte foreground, Byte alpha) {
			// The double cast keeps a negative difference signed, and the result truncates toward
			// zero; background 0, foreground 255, alpha 128 gives 128.
			return (Byte)((((Double)foreground - background) * alpha / 255.0) + background);
		}

		public static Byte Blend(Byte background, Byte foreground, Double alphaValue) {
			// Unlike the byte overload, alphaValue is not clamped, so it must already lie in 0.0
			// to 1.0 for the result to stay within a byte.
			return (Byte)((((Double)foreground - background) * alphaValue) + background);
		}

		public static Byte FastBlend(Byte background, Byte foreground, Byte alpha) {
			// Shifting by 8 divides by 256 instead of 255, so a full alpha of 255 falls short by
			// one step: background 0, foreground 255 gives 254.
			return (Byte)((((((Int32)foreground - background) * alpha) >> 8) + background));
		}

		/// <summary>
		/// Alpha is blended like the color channels, using the same weight.
		/// </summary>
		public static TRgba Blend<TRgba>(TRgba background, TRgba foreground, Byte alpha) where TRgba : struct, IRgba32Color {
			return new TRgba {
				R = RgbaHelper.Blend(background.R, foreground.R, alpha),
				G = RgbaHelper.Blend(background.G, foreground.G, alpha),
				B = RgbaHelper.Blend(background.B, foreground.B, alpha),
				A = RgbaHelper.Blend(background.A, foreground.A, alpha),
			};
		}
	}
}
