using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using CysaTor.Win32;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// A system-wide hotkey registered with RegisterHotKey for a hidden window of its own, which
	/// raises HotkeyPress on WM_HOTKEY. Where the platform is not Windows, there is no such
	/// facility and the hotkey stays unregistered.
	/// </summary>
	public class Hotkey : IDisposable
	{
		private const int WM_HOTKEY = 0x0312;
		private const uint MOD_ALT = 0x0001;
		private const uint MOD_CONTROL = 0x0002;
		private const uint MOD_SHIFT = 0x0004;
		private const int HotkeyId = 1;

		private HotkeyWindow window;
		private bool registered;

		public event EventHandler HotkeyPress;

		/// <summary>
		/// A hotkey that another program holds already is left unregistered without an error.
		/// </summary>
		public void Register(Keys modifierKeys, Keys key)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return;
			}
			if (window == null)
			{
				window = new HotkeyWindow(this);
				window.CreateHandle(new CreateParams());
			}
			registered = RegisterHotKey(window.Handle, HotkeyId, GetModifiers(modifierKeys), (uint)key);
		}

		public void Unregister()
		{
			if (registered)
			{
				UnregisterHotKey(window.Handle, HotkeyId);
				registered = false;
			}
		}

		/// <summary>
		/// A hotkey needs Ctrl or Alt, so that it cannot take over plain typing, and a key that is
		/// not a modifier key itself.
		/// </summary>
		public static bool IsValidHotkey(Keys modifierKeys, Keys key)
		{
			return (modifierKeys & (Keys.Control | Keys.Alt)) != Keys.None && key != Keys.None && !IsModifierKey(key);
		}

		public void Dispose()
		{
			Unregister();
			if (window != null)
			{
				window.DestroyHandle();
				window = null;
			}
		}

		internal static bool IsModifierKey(Keys key)
		{
			switch (key)
			{
				case Keys.ShiftKey:
				case Keys.LShiftKey:
				case Keys.RShiftKey:
				case Keys.ControlKey:
				case Keys.LControlKey:
				case Keys.RControlKey:
				case Keys.Menu:
				case Keys.LMenu:
				case Keys.RMenu:
				case Keys.LWin:
				case Keys.RWin:
					return true;
				default:
					return false;
			}
		}

		protected virtual void OnHotkeyPress(EventArgs e)
		{
			EventHandler handler = HotkeyPress;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private static uint GetModifiers(Keys modifierKeys)
		{
			uint modifiers = 0;
			if ((modifierKeys & Keys.Alt) != Keys.None)
			{
				modifiers |= MOD_ALT;
			}
			if ((modifierKeys & Keys.Control) != Keys.None)
			{
				modifiers |= MOD_CONTROL;
			}
			if ((modifierKeys & Keys.Shift) != Keys.None)
			{
				modifiers |= MOD_SHIFT;
			}
			return modifiers;
		}

		[DllImport(Win32Dll.User, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

		[DllImport(Win32Dll.User, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		private sealed class HotkeyWindow : NativeWindow
		{
			private Hotkey owner;

			public HotkeyWindow(Hotkey owner)
			{
				this.owner = owner;
			}

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == WM_HOTKEY)
				{
					owner.OnHotkeyPress(EventArgs.Empty);
				}
				base.WndProc(ref m);
			}
		}
	}
}
