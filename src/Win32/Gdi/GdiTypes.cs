/*
 * Defines GDI font enums and contracts for handle-owning resources. Each resource exposes a native
 * Handle and is disposable. A device context reports colour depth and DPI, holds a font and a
 * bitmap, and copies a region from another context.
 */
using System;

namespace CysaTor.Win32.Gdi
{
	/// <summary>
	/// This enum is not marked Flags. Mask = 15 spans the low four bits, and each member above it
	/// is a single higher bit.
	/// </summary>
	public enum FontClippingPrecision : byte
	{
		Default = 0,
		Character = 1,
		Stroke = 2,
		Mask = 15,
		LeftHandedAngles = 16,
		TrueTypeAlways = 32,
		DfaDisable = 64,
		Embedded = 128,
	}
	
	/// <summary>
	/// Families use only the upper four bits and pitches only the low two, so a family and a pitch
	/// can be ORed into one byte. Families are not single bits: Modern 48 equals Roman 16 | Swiss
	/// 32.
	/// </summary>
	[Flags]
	public enum FontFamilies : byte
	{
		None = 0,
		Roman = 16,
		Swiss = 32,
		Modern = 48,
		Script = 64,
		Decorative = 80,
	}
	
	[Flags]
	public enum FontPitches : byte
	{
		None = 0,
		Fixed = 1,
		Variable = 2,
	}
	
	public interface IBitmap : IGdiResource, IDisposable
	{
		IDeviceContext DeviceContext { get; set; }
		
		CysaTor.Geometry.Vector2I Size { get; }
	}
	
	public interface IDeviceContext : IGdiResource, IDisposable
	{
		int BitsPerPixel { get; }
		
		CysaTor.Geometry.Vector2I DotsPerInch { get; }
		
		IntPtr DefaultFontHandle { get; }
		
		IntPtr DefaultBitmapHandle { get; }
		
		Font Font { get; set; }
		
		IBitmap Bitmap { get; set; }
		
		void Draw (CysaTor.Geometry.Vector2I location, IDeviceContext source, CysaTor.Geometry.Rectangle2I sourceBounds);
	}
	
	public interface IGdiResource : IDisposable
	{
		IntPtr Handle { get; }
	}
}
