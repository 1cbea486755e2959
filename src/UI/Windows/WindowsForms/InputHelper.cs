using System;
using System.Windows.Forms;

namespace CysaTor.UI.Windows.WindowsForms
{
	/// <summary>
	/// Conversions from the Windows Forms input values to those of CysaTor.UI.Windows.
	/// </summary>
	public static class InputHelper
	{
		/// <summary>
		/// The key code part is kept and the modifier bits are dropped; a key that KeyCode does not
		/// name becomes Unknown.
		/// </summary>
		public static KeyCode Convert (this Keys keys)
		{
			KeyCode keyCode = (KeyCode)(keys & Keys.KeyCode);
			return Enum.IsDefined(typeof(KeyCode), keyCode) ? keyCode : KeyCode.Unknown;
		}
		
		/// <summary>
		/// Only one button of a combination is converted. Mono adds the buttons still held to a
		/// button's event, and the one held is most often the primary of a drag, so it comes last.
		/// </summary>
		public static MouseButton Convert (this System.Windows.Forms.MouseButtons buttons)
		{
			if ((buttons & System.Windows.Forms.MouseButtons.Right) != 0)
				return MouseButton.Secondary;
			if ((buttons & System.Windows.Forms.MouseButtons.Middle) != 0)
				return MouseButton.Tertiary;
			if ((buttons & System.Windows.Forms.MouseButtons.XButton1) != 0)
				return MouseButton.X1;
			if ((buttons & System.Windows.Forms.MouseButtons.XButton2) != 0)
				return MouseButton.X2;
			if ((buttons & System.Windows.Forms.MouseButtons.Left) != 0)
				return MouseButton.Primary;
			return MouseButton.Unknown;
		}
	}
}
