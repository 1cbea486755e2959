/*
 * Defines keyboard and mouse query contracts and two ways to name mouse buttons.
 */
using System;
using System.Collections.Generic;

namespace CysaTor.UI.Windows
{
	public interface IKeyboard
	{
		bool IsKeyPressed (int keyCode);
		
		bool IsKeyPressed (KeyCode keyCode);
		
		bool IsKeyPressedAny (IEnumerable<KeyCode> keyCodes);
	}
	
	public interface IMouse
	{
		bool IsButtonsSwapped { get; }
		
		int WheelDelta { get; }
		
		void ShowCursor ();
		
		void HideCursor ();
	}
	
	public enum MouseButton
	{
		Unknown = 0,
		Primary = 1,
		Secondary = 2,
		Tertiary = 3,
		X1 = 4,
		X2 = 5,
	}
	
	/// <summary>
	/// Unlike MouseButton, each member here is its own bit, from 1 to 16, so several pressed
	/// buttons can combine in one value.
	/// </summary>
	[Flags]
	public enum MouseButtons
	{
		None = 0,
		Primary = 1,
		Secondary = 2,
		Tertiary = 4,
		X1 = 8,
		X2 = 16,
	}
}
