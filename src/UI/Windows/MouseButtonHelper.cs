namespace CysaTor.UI.Windows
{
	/// <summary>
	/// MouseButton value n stands for the MouseButtons bit 1 &lt;&lt; (n - 1); Unknown stands for no bit.
	/// </summary>
	public static class MouseButtonHelper
	{
		public static MouseButtons AttachButton (MouseButtons buttons, MouseButton button)
		{
			return buttons | GetFlag(button);
		}
		
		public static MouseButtons DetachButton (MouseButtons buttons, MouseButton button)
		{
			return buttons & ~GetFlag(button);
		}
		
		/// <summary>
		/// Unknown is never contained.
		/// </summary>
		public static bool Contains (MouseButtons buttons, MouseButton button)
		{
			MouseButtons flag = GetFlag(button);
			return flag != MouseButtons.None && (buttons & flag) == flag;
		}
		
		private static MouseButtons GetFlag (MouseButton button)
		{
			if (button == MouseButton.Unknown)
				return MouseButtons.None;
			return (MouseButtons)(1 << ((int)button - 1));
		}
	}
}
