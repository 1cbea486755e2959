/*
 * Copies coordinates between System.Drawing's Point, Size and Rectangle and the library's Vector2I
 * and Rectangle2I. The Convert overloads are extension methods, while ConvertToPoint and
 * ConvertToSize, which both take a Vector2I, are ordinary static calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CysaTor.Geometry.WindowsForms {
	public static class DrawingHelper {
		// immutable type to mutable type
		public static Vector2I Convert(this System.Drawing.Point source)
		{
			return new Vector2I(source.X, source.Y);
		}
		public static Vector2I Convert(this System.Drawing.Size source)
		{
			return new Vector2I(source.Width, source.Height);
		}
		
		public static Rectangle2I Convert(this System.Drawing.Rectangle source)
		{
			return new Rectangle2I(source.X, source.Y, source.Width, source.Height);
		}
		
		// mutable type to immutable type
		public static System.Drawing.Point ConvertToPoint(Vector2I source)
		{
			return new System.Drawing.Point(source.X, source.Y);
		}
		
		public static System.Drawing.Size ConvertToSize(Vector2I source)
		{
			// X becomes Width and Y becomes Height, reversing the Convert(Size) mapping.
			return new System.Drawing.Size(source.X, source.Y);
		}

		public static System.Drawing.Rectangle Convert(this Rectangle2I source)
		{
			return new System.Drawing.Rectangle(source.X1, source.Y1, source.SizeX, source.SizeY);
		}
	}
}
