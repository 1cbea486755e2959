using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// Shows a hotkey such as "Ctrl+Alt+F12" and takes the next key pressed with its modifiers as
	/// the new value. Modifier keys pressed alone change nothing.
	/// </summary>
	public class HotkeyBox : TextBox
	{
		private Keys modifierKeys;
		private Keys key;

		public HotkeyBox()
		{
			ReadOnly = true;
			ShortcutsEnabled = false;
			BackColor = SystemColors.Window;
		}

		public event EventHandler HotkeyValueChanged;

		[Browsable(false)]
		public Keys HotkeyModifierKeys
		{
			get { return modifierKeys; }
		}

		[Browsable(false)]
		public Keys Key
		{
			get { return key; }
		}

		public void SetHotkeyValue(Keys modifierKeys, Keys key)
		{
			this.modifierKeys = modifierKeys;
			this.key = key;
			Text = (modifierKeys | key) != Keys.None
				? TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(modifierKeys | key)
				: String.Empty;
			OnHotkeyValueChanged(EventArgs.Empty);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			e.Handled = true;
			e.SuppressKeyPress = true;
			if (!Hotkey.IsModifierKey(e.KeyCode))
			{
				SetHotkeyValue(e.Modifiers, e.KeyCode);
			}
			base.OnKeyDown(e);
		}

		protected virtual void OnHotkeyValueChanged(EventArgs e)
		{
			EventHandler handler = HotkeyValueChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
