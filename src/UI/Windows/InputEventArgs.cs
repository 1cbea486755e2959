using System;
using CysaTor.Geometry;

namespace CysaTor.UI.Windows
{
	public class KeyEventArgs : EventArgs
	{
		public KeyEventArgs (KeyCode keyCode)
		{
			this.KeyCode = keyCode;
		}
		
		public KeyCode KeyCode { get; private set; }
	}
	
	public class KeyPressEventArgs : EventArgs
	{
		public KeyPressEventArgs (char keyChar)
		{
			this.KeyChar = keyChar;
		}
		
		public char KeyChar { get; private set; }
	}
	
	/// <summary>
	/// Location is in the coordinates of the receiver; Button is Unknown for a move or a wheel.
	/// </summary>
	public class MouseEventArgs : EventArgs
	{
		public MouseEventArgs (Vector2I location)
		{
			this.Location = location;
		}
		
		public MouseEventArgs (Vector2I location, MouseButton button)
		{
			this.Location = location;
			this.Button = button;
		}
		
		public MouseEventArgs (Vector2I location, int notches)
		{
			this.Location = location;
			this.Notches = notches;
		}
		
		public Vector2I Location { get; private set; }
		
		public MouseButton Button { get; private set; }
		
		public int Notches { get; private set; }
	}
	
	/// <summary>
	/// ClickCount is 1 for a single click, 2 for a double click, and so on.
	/// </summary>
	public class MouseClickEventArgs : EventArgs
	{
		public MouseClickEventArgs (Vector2I location, MouseButton button, int clickCount)
		{
			this.Location = location;
			this.Button = button;
			this.ClickCount = clickCount;
		}
		
		public Vector2I Location { get; private set; }
		
		public MouseButton Button { get; private set; }
		
		public int ClickCount { get; private set; }
	}
}
