using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CysaTor.UI.Windows.Win32
{
	/// <summary>
	/// Reads the modifier keys through Windows Forms, so it works wherever Windows Forms runs.
	/// Any other key reads as not pressed.
	/// </summary>
	public class Keyboard : IKeyboard
	{
		private static readonly Keyboard instance = new Keyboard();
		
		private Keyboard ()
		{
		}
		
		public static Keyboard Instance
		{
			get { return instance; }
		}
		
		public bool IsKeyPressed (int keyCode)
		{
			return this.IsKeyPressed((KeyCode)keyCode);
		}
		
		public bool IsKeyPressed (KeyCode keyCode)
		{
			Keys modifierKeys = Control.ModifierKeys;
			switch (keyCode)
			{
				case KeyCode.Shift:
					return (modifierKeys & Keys.Shift) == Keys.Shift;
				case KeyCode.Control:
					return (modifierKeys & Keys.Control) == Keys.Control;
				case KeyCode.Alt:
					return (modifierKeys & Keys.Alt) == Keys.Alt;
				default:
					return false;
			}
		}
		
		public bool IsKeyPressedAny (IEnumerable<KeyCode> keyCodes)
		{
			if (keyCodes == null)
				throw new ArgumentNullException("keyCodes");
			
			foreach (KeyCode keyCode in keyCodes)
			{
				if (this.IsKeyPressed(keyCode))
					return true;
			}
			return false;
		}
	}
}
