using System;

namespace CysaTor.Win32.Gdi
{
	/// <summary>
	/// A drawing object of this namespace, built on a System.Drawing object (there is no gdi32
	/// everywhere the program runs).
	/// </summary>
	public interface IGdiItem : IDisposable
	{
		/// <summary>
		/// The System.Drawing object; it stays owned by this item.
		/// </summary>
		object NativeObject { get; }
	}
}
