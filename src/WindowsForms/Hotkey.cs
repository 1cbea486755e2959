using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using CysaTor.Win32;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// A system-wide hotkey registered with RegisterHotKey for a hidden window of its own, which
	/// raises HotkeyPress on WM_HOTKEY. Where the platform is not Windows, the X display hands out
	/// the key instead; where there is no display, the hotkey stays unregistered.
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
		private XKeyGrab grab;

		public event EventHandler HotkeyPress;

		/// <summary>
		/// A hotkey that another program holds already is left unregistered without an error.
		/// </summary>
		public void Register(Keys modifierKeys, Keys key)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				grab = new XKeyGrab(this, GetModifiers(modifierKeys, XKeyGrab.Mod1Mask, XKeyGrab.ControlMask, XKeyGrab.ShiftMask), GetKeysym(key));
				return;
			}
			if (window == null)
			{
				window = new HotkeyWindow(this);
				window.CreateHandle(new CreateParams());
			}
			registered = RegisterHotKey(window.Handle, HotkeyId, GetModifiers(modifierKeys, MOD_ALT, MOD_CONTROL, MOD_SHIFT), (uint)key);
		}

		public void Unregister()
		{
			if (grab != null)
			{
				grab.Stop();
				grab = null;
			}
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

		private static uint GetModifiers(Keys modifierKeys, uint alt, uint control, uint shift)
		{
			uint modifiers = 0;
			if ((modifierKeys & Keys.Alt) != Keys.None)
			{
				modifiers |= alt;
			}
			if ((modifierKeys & Keys.Control) != Keys.None)
			{
				modifiers |= control;
			}
			if ((modifierKeys & Keys.Shift) != Keys.None)
			{
				modifiers |= shift;
			}
			return modifiers;
		}

		/// <summary>
		/// A letter or digit is its lower-case ASCII keysym and F1 to F24 follow 0xFFBE; any other
		/// key has no keysym here and so stays unregistered.
		/// </summary>
		private static IntPtr GetKeysym(Keys key)
		{
			if ((key >= Keys.A && key <= Keys.Z) || (key >= Keys.D0 && key <= Keys.D9))
			{
				return new IntPtr(Char.ToLowerInvariant((char)key));
			}
			if (key >= Keys.F1 && key <= Keys.F24)
			{
				return new IntPtr(0xFFBE + (key - Keys.F1));
			}
			return IntPtr.Zero;
		}

		[DllImport(Win32Dll.User, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

		[DllImport(Win32Dll.User, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		/// <summary>
		/// Grabs the key on the root window of a display connection of its own, again with Caps
		/// Lock and Num Lock, so that it works whatever their state. Xlib is not to be used from two
		/// threads at once, so one background thread owns the connection from the grab to the close
		/// and raises HotkeyPress on the thread that registered the key.
		/// </summary>
		private sealed class XKeyGrab
		{
			public const uint ShiftMask = 0x0001;
			public const uint ControlMask = 0x0004;
			public const uint Mod1Mask = 0x0008;
			private const uint LockMask = 0x0002;
			private const uint Mod2Mask = 0x0010;
			private const int KeyPress = 2;
			private const int GrabModeAsync = 1;
			private const int PollInterval = 40;
			private const string X11 = "libX11.so.6";

			private Hotkey owner;
			private SynchronizationContext context;
			private uint modifiers;
			private IntPtr keysym;
			private Thread thread;
			private volatile bool stopping;

			public XKeyGrab(Hotkey owner, uint modifiers, IntPtr keysym)
			{
				this.owner = owner;
				this.context = SynchronizationContext.Current;
				this.modifiers = modifiers;
				this.keysym = keysym;
				thread = new Thread(Run) { IsBackground = true, Name = "Hotkey" };
				thread.Start();
			}

			/// <summary>
			/// Returns once the thread has ungrabbed the key and closed its connection, so that the
			/// next grab of the same key cannot meet this one.
			/// </summary>
			public void Stop()
			{
				stopping = true;
				thread.Join();
			}

			private void Run()
			{
				IntPtr display;
				try
				{
					display = XOpenDisplay(IntPtr.Zero);
				}
				catch (DllNotFoundException)
				{
					return;
				}
				if (display == IntPtr.Zero)
				{
					return;
				}
				try
				{
					IntPtr root = XDefaultRootWindow(display);
					byte keycode = XKeysymToKeycode(display, keysym);
					if (keycode == 0)
					{
						return;
					}
					uint[] lockStates = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
					// An XEvent is 24 longs, and its type the int at the start.
					long[] xevent = new long[24];
					foreach (uint lockState in lockStates)
					{
						XGrabKey(display, keycode, modifiers | lockState, root, false, GrabModeAsync, GrabModeAsync);
					}
					while (!stopping)
					{
						while (XPending(display) > 0)
						{
							XNextEvent(display, xevent);
							if ((int)xevent[0] == KeyPress)
							{
								context.Post(state => owner.OnHotkeyPress(EventArgs.Empty), null);
							}
						}
						Thread.Sleep(PollInterval);
					}
					foreach (uint lockState in lockStates)
					{
						XUngrabKey(display, keycode, modifiers | lockState, root);
					}
				}
				finally
				{
					XCloseDisplay(display);
				}
			}

			[DllImport(X11)]
			private static extern IntPtr XOpenDisplay(IntPtr displayName);

			[DllImport(X11)]
			private static extern int XCloseDisplay(IntPtr display);

			[DllImport(X11)]
			private static extern IntPtr XDefaultRootWindow(IntPtr display);

			[DllImport(X11)]
			private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);

			[DllImport(X11)]
			private static extern int XGrabKey(IntPtr display, int keycode, uint modifiers, IntPtr grabWindow, bool ownerEvents, int pointerMode, int keyboardMode);

			[DllImport(X11)]
			private static extern int XUngrabKey(IntPtr display, int keycode, uint modifiers, IntPtr grabWindow);

			[DllImport(X11)]
			private static extern int XPending(IntPtr display);

			[DllImport(X11)]
			private static extern int XNextEvent(IntPtr display, [Out] long[] xevent);
		}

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
