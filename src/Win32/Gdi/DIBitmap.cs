using System;
using System.Runtime.InteropServices;
using CysaTor.Geometry;
using CysaTor.Media.Imaging;

namespace CysaTor.Win32.Gdi
{
	/// <summary>
	/// A device-independent 32-bit bitmap whose memory is shared by the Canvas and System.Drawing:
	/// bytes B, G, R, A, rows top down, 4 * width bytes a row.
	/// </summary>
	public class DIBitmap : IBitmap, IRasterImage, IGdiItem
	{
		private IntPtr bits;
		private System.Drawing.Bitmap bitmap;
		
		public DIBitmap (Vector2I size)
		{
			if (size.X <= 0 || size.Y <= 0)
				throw new ArgumentOutOfRangeException("size");
			
			this.Size = size;
			this.bits = Marshal.AllocHGlobal(this.Stride*size.Y);
			Marshal.Copy(new byte[this.Stride*size.Y], 0, this.bits, this.Stride*size.Y);
			// Format32bppArgb would make libgdiplus draw into a private copy that the Canvas never
			// sees; with Format32bppRgb it draws into these bits.
			this.bitmap = new System.Drawing.Bitmap(size.X, size.Y, this.Stride, System.Drawing.Imaging.PixelFormat.Format32bppRgb, this.bits);
		}
		
		/// <summary>
		/// A System.Drawing bitmap has no GDI handle.
		/// </summary>
		public IntPtr Handle
		{
			get { return IntPtr.Zero; }
		}
		
		public IDeviceContext DeviceContext { get; set; }
		
		public Vector2I Size { get; private set; }
		
		public PixelFormat PixelFormat
		{
			get { return PixelFormat.ArgbReversed; }
		}
		
		public int Stride
		{
			get { return this.Size.X*4; }
		}
		
		public object NativeObject
		{
			get { return this.bitmap; }
		}
		
		/// <summary>
		/// The bits stay in place for the bitmap's lifetime, so capturing only hands them out.
		/// </summary>
		public IntPtr CaptureImageData ()
		{
			return this.bits;
		}
		
		public void ReleaseImageData (IntPtr pointer)
		{
		}
		
		public void Dispose ()
		{
			if (this.bitmap != null)
			{
				this.bitmap.Dispose();
				this.bitmap = null;
				Marshal.FreeHGlobal(this.bits);
				this.bits = IntPtr.Zero;
			}
		}
	}
}
