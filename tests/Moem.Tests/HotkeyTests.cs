/*
 * Checks Hotkey.IsValidHotkey: a valid hotkey needs Ctrl or Alt among its modifiers and a key that
 * is neither None nor a modifier key such as ShiftKey.
 */
using System.Windows.Forms;
using CysaTor.WindowsForms;
using Xunit;

namespace CysaTor.Tests {
	public class HotkeyTests {
		[Theory]
		[InlineData(Keys.Control | Keys.Alt, Keys.F12, true)]
		[InlineData(Keys.Shift, Keys.F12, false)]
		[InlineData(Keys.Control, Keys.None, false)]
		[InlineData(Keys.Control, Keys.ShiftKey, false)]
		public void AHotkeyNeedsCtrlOrAltAndAKeyThatIsNoModifier(Keys modifierKeys, Keys key, bool valid) {
			Assert.Equal(valid, Hotkey.IsValidHotkey(modifierKeys, key));
		}
	}
}
