using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using CysaTor.Geometry;

namespace CysaTor.Win32.Gdi
{
	/// <summary>
	/// A device context on System.Drawing: each drawing opens a Graphics on the target and closes
	/// it again. Nothing is selected into a Graphics, so there are no default handles to restore.
	/// </summary>
	public abstract class DeviceContext : IDeviceContext
	{
		private IBitmap bitmap;
		
		public virtual IntPtr Handle
		{
			get { return IntPtr.Zero; }
		}
		
		/// <summary>
		/// System.Drawing draws in 32 bits a pixel on every target.
		/// </summary>
		public int BitsPerPixel
		{
			get { return 32; }
		}
		
		public virtual Vector2I DotsPerInch
		{
			get
			{
				using (Graphics graphics = this.CreateGraphics())
				{
					return new Vector2I((int)graphics.DpiX, (int)graphics.DpiY);
				}
			}
		}
		
		public IntPtr DefaultFontHandle
		{
			get { return IntPtr.Zero; }
		}
		
		public IntPtr DefaultBitmapHandle
		{
			get { return IntPtr.Zero; }
		}
		
		public Font Font { get; set; }
		
		/// <summary>
		/// The bitmap's DeviceContext follows this property.
		/// </summary>
		public IBitmap Bitmap
		{
			get { return this.bitmap; }
			set
			{
				if (this.bitmap != null)
					this.bitmap.DeviceContext = null;
				this.bitmap = value;
				if (this.bitmap != null)
					this.bitmap.DeviceContext = this;
			}
		}
		
		/// <summary>
		/// The pixels are copied as they are, alpha included; a source without a System.Drawing
		/// bitmap draws nothing.
		/// </summary>
		public void Draw (Vector2I location, IDeviceContext source, Rectangle2I sourceBounds)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			
			IGdiItem sourceBitmap = source.Bitmap as IGdiItem;
			if (sourceBitmap == null)
				return;
			
			using (Graphics graphics = this.CreateGraphics())
			{
				graphics.CompositingMode = CompositingMode.SourceCopy;
				graphics.DrawImage(
					(Image)sourceBitmap.NativeObject,
					new Rectangle(location.X, location.Y, sourceBounds.SizeX, sourceBounds.SizeY),
					sourceBounds.X1, sourceBounds.Y1, sourceBounds.SizeX, sourceBounds.SizeY,
					GraphicsUnit.Pixel);
			}
		}
		
		public virtual void Dispose ()
		{
			this.Bitmap = null;
		}
		
		protected abstract Graphics CreateGraphics ();
	}
	
	/// <summary>
	/// The whole screen.
	/// </summary>
	public class ScreenDeviceContext : DeviceContext
	{
		protected override Graphics CreateGraphics ()
		{
			return Graphics.FromHwnd(IntPtr.Zero);
		}
	}
	
	/// <summary>
	/// Draws into the bitmap set to Bitmap, which must be a System.Drawing one such as DIBitmap.
	/// </summary>
	public class MemoryDeviceContext : DeviceContext
	{
		private Vector2I dotsPerInch;
		
		/// <summary>
		/// Takes the resolution of compatibleWith.
		/// </summary>
		public MemoryDeviceContext (IDeviceContext compatibleWith)
		{
			if (compatibleWith == null)
				throw new ArgumentNullException("compatibleWith");
			
			this.dotsPerInch = compatibleWith.DotsPerInch;
		}
		
		public override Vector2I DotsPerInch
		{
			get { return this.dotsPerInch; }
		}
		
		protected override Graphics CreateGraphics ()
		{
			IGdiItem bitmap = this.Bitmap as IGdiItem;
			if (bitmap == null)
				throw new InvalidOperationException("No bitmap is selected.");
			
			return Graphics.FromImage((Image)bitmap.NativeObject);
		}
	}
	
	/// <summary>
	/// Adapts a device context that belongs to someone else, such as the HDC of a paint event;
	/// it is neither created nor released here.
	/// </summary>
	public class AdapterDeviceContext : DeviceContext
	{
		private IntPtr handle;
		
		public override IntPtr Handle
		{
			get { return this.handle; }
		}
		
		/// <summary>
		/// The handle must stay valid while this context draws on it.
		/// </summary>
		public void SelectHandle (IntPtr hdc)
		{
			this.handle = hdc;
		}
		
		protected override Graphics CreateGraphics ()
		{
			return Graphics.FromHdc(this.handle);
		}
	}
}
