/*
 * Round-trips Settings through an XmlProfile that is written to a string and read back into a new
 * Settings. Fonts need care: each Settings object starts with its own editor font, so the tests
 * dispose the fonts they replace or create.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CysaTor.Applications.Moem;
using CysaTor.IO.Profile;
using Xunit;

namespace CysaTor.Tests {
	public class SettingsTests {
		[Fact]
		public void SettingsReadBackFromTheWrittenProfile() {
			var settings = new Settings();
			// The default font is disposed before a new one replaces it below.
			settings.EditorFont.Font.Dispose();
			settings.MainForm.Bounds = new Rectangle(10, 20, 800, 600);
			settings.MainForm.WindowState = FormWindowState.Maximized;
			settings.MainForm.SplitterDistance1 = 200;
			settings.MessageForm.Visible = true;
			settings.Dock.ActivationHotkey.Enabled = true;
			settings.Dock.ActivationHotkey.ModifierKeys = Keys.Control | Keys.Alt;
			settings.Dock.ActivationHotkey.Key = Keys.F12;
			settings.EditorFont.Font = new Font(FontFamily.GenericMonospace, 10.5f);
			var profile = new XmlProfile();
			settings.Save(profile);
			var output = new StringWriter();
			profile.Write(output);

			var read = new XmlProfile();
			read.Read(new StringReader(output.ToString()));
			var loaded = new Settings();
			// Load replaces the default font, so a reference is kept in order to dispose it
			// afterwards.
			Font loadedDefault = loaded.EditorFont.Font;
			loaded.Load(read);
			loadedDefault.Dispose();

			// The modifier flags are stored under a dotted key as the enum's text, with both flags
			// named.
			Assert.Equal("Control, Alt", read["Dock.ActivationHotkey.ModifierKeys"]);
			Assert.Equal(new Rectangle(10, 20, 800, 600), loaded.MainForm.Bounds);
			Assert.Equal(FormWindowState.Maximized, loaded.MainForm.WindowState);
			Assert.Equal(200, loaded.MainForm.SplitterDistance1);
			Assert.True(loaded.MessageForm.Visible);
			// NodeSearchForm was never set, and it reads back as not visible.
			Assert.False(loaded.NodeSearchForm.Visible);
			Assert.True(loaded.Dock.ActivationHotkey.Enabled);
			Assert.Equal(Keys.Control | Keys.Alt, loaded.Dock.ActivationHotkey.ModifierKeys);
			Assert.Equal(Keys.F12, loaded.Dock.ActivationHotkey.Key);
			Assert.Equal(settings.EditorFont.Font.Name, loaded.EditorFont.Font.Name);
			Assert.Equal(10.5f, loaded.EditorFont.Font.SizeInPoints);
			settings.EditorFont.Font.Dispose();
			loaded.EditorFont.Font.Dispose();
		}

		[Fact]
		public void AProfileWithoutAFontKeepsTheDefaultFont() {
			var settings = new Settings();
			Font font = settings.EditorFont.Font;
			settings.Load(new XmlProfile());
			// An empty profile leaves the very same Font object in place, not an equal one.
			Assert.Same(font, settings.EditorFont.Font);
			font.Dispose();
		}
	}
}
