/*
 * Drives the running program through AppSession and MainForm's event handlers. Each test checks
 * that a tool job's effect shows in the forms and, where settings are kept, that it survives a
 * second AppSession opened on the same data directory. Modal dialogs are handled by a callback
 * registered with WhenShown before the click that opens them. Tests that need outside programs
 * start xdotool, mono or a small xdg-open script placed first on PATH, then wait by polling. Tests
 * that open a session delete its data directory at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CysaTor.Applications.Moem;
using CysaTor.Applications.Moem.UI.WindowsForms;
using CysaTor.WindowsForms;
using Xunit;
using WidgetListView = CysaTor.UI.Framework.Widgets.ListView;

namespace CysaTor.Tests {
	/// <summary>
	/// The font, options, tray, message log, about and help jobs, through MainForm's handlers.
	/// </summary>
	public class ToolJobTests {
		[Fact]
		public void ChosenFontReachesTheNotebookAndTheImportDialogAndIsKept() {
			string name = null;
			using (var session = new AppSession()) {
				// The callback is registered first because the font dialog opens from the click
				// below. It picks the last font name, which it remembers from the form's name
				// list, and size entry 6, which the assertions expect to be 12 points.
				AppSession.WhenShown<FontForm>(form => {
					var names = AppSession.Get<WidgetListView>(form, "uiFontNameListView");
					names.CurrentItemIndex = names.ItemCount - 1;
					name = AppSession.Get<List<string>>(form, "uiFontNameList")[names.ItemCount - 1];
					AppSession.Get<WidgetListView>(form, "uiFontSizeListView").CurrentItemIndex = 6;
					form.AcceptButton.PerformClick();
				});
				AppSession.Click(session.MainForm, "viewFontMenuItem_Click");
				Assert.Equal(name, session.App.Settings.EditorFont.Font.Name);
				Assert.Equal(12f, session.App.Settings.EditorFont.Font.SizeInPoints);
				Assert.Equal(name, AppSession.Get<NotebookControl>(session.MainForm, "mainNotebookControl").Notebook.Font.Name);

				string importFont = null;
				AppSession.WhenShown<TextImportForm>(form => {
					importFont = AppSession.Get<Control>(form, "textBox").Font.Name;
					form.CancelButton.PerformClick();
				});
				// The import dialog's text box is expected to use the same chosen font. The dialog
				// is cancelled, so nothing is imported.
				AppSession.Click(session.MainForm, "importTextMenuItem_Click");
				Assert.Equal(name, importFont);
				session.Close();

				// A second session on the same data directory reads the saved font back.
				using (var again = new AppSession(session.DataDirectory)) {
					Assert.Equal(name, again.App.Settings.EditorFont.Font.Name);
					Assert.Equal(12f, again.App.Settings.EditorFont.Font.SizeInPoints);
				}
				Directory.Delete(session.DataDirectory, true);
			}
		}

		[Fact]
		public void OptionsRefuseAnInvalidHotkeyAndKeepTheirChoice() {
			using (var session = new AppSession()) {
				bool refused = false;
				int previewInk = 0;
				AppSession.WhenShown<OptionsForm>(form => {
					// The preview label is measured while the dialog is open, and a CountInk
					// result above zero means it drew text.
					previewInk = CountInk(AppSession.Get<Label>(form, "fontLabel"));
					AppSession.Get<CheckBox>(form, "showOnHotkeyCheckBox").Checked = true;
					var hotkeyBox = AppSession.Get<HotkeyBox>(form, "hotkeyBox");
					// refused is read right after Shift+A is entered. Control+Alt+M then replaces
					// that hotkey before the dialog is accepted.
					hotkeyBox.SetHotkeyValue(Keys.Shift, Keys.A);
					refused = !AppSession.Get<Button>(form, "acceptButton").Enabled;
					hotkeyBox.SetHotkeyValue(Keys.Control | Keys.Alt, Keys.M);
					AppSession.Get<CheckBox>(form, "alwaysShowNotifyIconCheckBox").Checked = true;
					form.AcceptButton.PerformClick();
				});
				AppSession.Click(session.MainForm, "toolsOptionsMenuItem_Click");
				Assert.True(previewInk > 0, "the font preview shows no text");
				Assert.True(refused);
				// Choosing to always show the tray icon makes it visible at once, while the window
				// is still shown.
				Assert.True(AppSession.Get<NotifyIcon>(session.MainForm, "mainNotifyIcon").Visible);
				session.Close();

				// The hotkey and tray choices come back in a new session, and the icon is shown
				// from the start.
				using (var again = new AppSession(session.DataDirectory)) {
					var dock = again.App.Settings.Dock;
					Assert.True(dock.ActivationHotkey.Enabled);
					Assert.Equal(Keys.Control | Keys.Alt, dock.ActivationHotkey.ModifierKeys);
					Assert.Equal(Keys.M, dock.ActivationHotkey.Key);
					Assert.True(dock.AlwaysShowNotifyIcon);
					Assert.True(AppSession.Get<NotifyIcon>(again.MainForm, "mainNotifyIcon").Visible);
				}
				Directory.Delete(session.DataDirectory, true);
			}
		}

		[Fact]
		public void TrayHidesAndRestoresAndAStartAfterAnExitFromTheTrayBeginsThere() {
			using (var session = new AppSession()) {
				var icon = AppSession.Get<NotifyIcon>(session.MainForm, "mainNotifyIcon");
				// Minimizing to the tray hides the window and shows the icon, and the show item
				// reverses both.
				AppSession.Click(session.MainForm, "minimizeToTrayButton_Click");
				Assert.False(session.MainForm.Visible);
				Assert.True(icon.Visible);
				AppSession.Click(session.MainForm, "mainNotifyIconShowMenuItem_Click");
				Assert.True(session.MainForm.Visible);
				Assert.False(icon.Visible);
				AppSession.Click(session.MainForm, "minimizeToTrayMenuItem_Click");
				AppSession.Click(session.MainForm, "mainNotifyIconExitMenuItem_Click");
				// The handler is attached after the exit from the tray, so released shows that
				// Close itself disposes the icon.
				bool released = false;
				icon.Disposed += (sender, e) => released = true;
				session.Close();
				Assert.True(released, "the tray icon is left to its finalizer");

				using (var again = new AppSession(session.DataDirectory)) {
					// A session started after an exit from the tray begins hidden, with no
					// document open. A left click on the icon, sent straight to the private
					// handler, shows the window and opens the document.
					Assert.False(again.MainForm.Visible);
					Assert.Null(again.Document);
					Call(again.MainForm, "mainNotifyIcon_MouseClick", again.MainForm, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
					Assert.True(again.MainForm.Visible);
					Assert.NotNull(again.Document);
				}
				Directory.Delete(session.DataDirectory, true);
			}
		}

		/// <summary>
		/// The keys are pressed on the X display with xdotool, which the hotkey's grab takes.
		/// </summary>
		[Fact]
		public void HotkeyPressBringsTheWindowBackFromTheTray() {
			using (var session = new AppSession()) {
				// The hotkey is set in the first session and saved by Close, so the second session
				// starts with it.
				session.App.Settings.Dock.ActivationHotkey.Enabled = true;
				session.App.Settings.Dock.ActivationHotkey.ModifierKeys = Keys.Control | Keys.Alt;
				session.App.Settings.Dock.ActivationHotkey.Key = Keys.M;
				session.Close();
				using (var again = new AppSession(session.DataDirectory)) {
					AppSession.Click(again.MainForm, "minimizeToTrayMenuItem_Click");
					Process.Start("xdotool", "key ctrl+alt+m").WaitForExit();
					// Polls up to 250 times, 20 ms apart, which is about 5 seconds, pumping
					// messages so the key press can be handled.
					for (int i = 0; i < 250 && !again.MainForm.Visible; i++) {
						Thread.Sleep(20);
						AppSession.Pump();
					}
					Assert.True(again.MainForm.Visible);
					Assert.False(again.App.Settings.Dock.Minimized);
				}
				Directory.Delete(session.DataDirectory, true);
			}
		}

		/// <summary>
		/// A second copy of the program, started while the guard of its name is held here, leaves
		/// before it opens its data directory.
		/// </summary>
		[Fact]
		public void ASecondInstanceEndsAtOnce() {
			string dataDirectory = Path.Combine(Path.GetTempPath(), "moem-" + Guid.NewGuid().ToString("N"));
			using (var first = new AppInstanceMonitor("Moem")) {
				Assert.True(first.IsFirstInstance);
				// Moem.exe is started under mono, with -profile naming a directory that does not
				// exist yet.
				using (var second = Process.Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Moem.exe") + "\" -profile \"" + dataDirectory + "\"")) {
					// Waits up to 20 seconds. A copy that is still running is killed so it does
					// not outlive the test, and the test then fails.
					bool ended = second.WaitForExit(20000);
					if (!ended) {
						second.Kill();
					}
					Assert.True(ended);
				}
			}
			// The second copy must leave without creating its data directory.
			Assert.False(Directory.Exists(dataDirectory));
		}

		[Fact]
		public void StayOnTopTogglesAndChecksItsMenuItem() {
			using (var session = new AppSession()) {
				AppSession.Click(session.MainForm, "toggleStayOnTopMenuItem_Click");
				// The View menu's opening handler runs after the toggle, and the item's check mark
				// is then expected to match TopMost.
				AppSession.Click(session.MainForm, "viewMenuItem_DropDownOpening");
				Assert.True(session.MainForm.TopMost);
				Assert.True(AppSession.Get<ToolStripMenuItem>(session.MainForm, "toggleStayOnTopMenuItem").Checked);
				session.Close();
				Directory.Delete(session.DataDirectory, true);
			}
		}

		[Fact]
		public void MessageLogShowsCopiesClearsAndKeepsItsPlace() {
			using (var session = new AppSession()) {
				// AppendMessage is private, so Call invokes it through reflection with one
				// information entry.
				Call(session.MainForm, "AppendMessage", new MessageEntry { CreationTime = DateTime.Now, Icon = MessageEntryIcon.Information, Body = "Export Document" });
				AppSession.Click(session.MainForm, "viewMessageLogMenuItem_Click");
				var form = AppSession.Get<MessageForm>(session.MainForm, "messageForm");
				Assert.True(form.Visible);
				Assert.True(AppSession.Get<ToolStripMenuItem>(session.MainForm, "viewMessageLogMenuItem").Checked);
				Assert.Single(AppSession.Get<ListView>(form, "messageListView").Items);

				AppSession.Click(form, "copyButton_Click");
				Assert.Contains("Export Document", ClipboardHelper.GetText());
				AppSession.Click(form, "clearButton_Click");
				// The clear is checked on MainForm's own messages list.
				Assert.Empty(AppSession.Get<List<MessageEntry>>(session.MainForm, "messages"));

				// The location set before closing is expected back in the next session, while the
				// messages are not kept.
				form.Location = new Point(300, 200);
				AppSession.Click(form, "closeButton_Click");
				Assert.False(AppSession.Get<ToolStripMenuItem>(session.MainForm, "viewMessageLogMenuItem").Checked);
				session.Close();

				using (var again = new AppSession(session.DataDirectory)) {
					AppSession.Click(again.MainForm, "viewMessageLogMenuItem_Click");
					var reopened = AppSession.Get<MessageForm>(again.MainForm, "messageForm");
					Assert.Equal(new Point(300, 200), reopened.Location);
					Assert.Empty(AppSession.Get<ListView>(reopened, "messageListView").Items);
				}
				Directory.Delete(session.DataDirectory, true);
			}
		}

		[Fact]
		public void AboutShowsTheProgramsTitle() {
			using (var session = new AppSession()) {
				string title = null;
				AppSession.WhenShown<AboutForm>(form => {
					title = AppSession.Get<Label>(form, "titleLabel").Text;
					form.Close();
				});
				AppSession.Click(session.MainForm, "aboutMenuItem_Click");
				Assert.Equal(session.App.Title, title);
				session.Close();
				Directory.Delete(session.DataDirectory, true);
			}
		}

		[Fact]
		public void HelpItemsAndTheDataDirectoryOpenThroughXdgOpen() {
			string bin = Path.Combine(Path.GetTempPath(), "moem-" + Guid.NewGuid().ToString("N"));
			string opened = Path.Combine(bin, "opened.txt");
			Directory.CreateDirectory(bin);
			// The script appends its first argument as a line to opened.txt. Because its directory
			// goes first on PATH, it is found before any other xdg-open.
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> \"" + opened + "\"\n");
			Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
			using (var session = new AppSession()) {
				// The test host is the entry assembly here, so the program's own address is given
				// as its assembly attribute gives it to Moem.exe.
				var uri = (ProductUriAttribute) Attribute.GetCustomAttribute(typeof(App).Assembly, typeof(ProductUriAttribute));
				typeof(AppInfo).GetProperty("ProductUri").SetValue(session.App, uri.Uri);
				string manual = Path.Combine(session.App.WorkingDirectory, "Readme_ja.html");
				try {
					// The first manual click comes before Readme_ja.html exists and is expected to
					// add no line, since only four lines are awaited below.
					AppSession.Click(session.MainForm, "showManualMenuItem_Click");
					File.WriteAllText(manual, "");
					AppSession.Click(session.MainForm, "showManualMenuItem_Click");
					AppSession.Click(session.MainForm, "showWebsiteMenuItem_Click");
					AppSession.Click(session.MainForm, "sendEmailMenuItem_Click");
					AppSession.Click(session.MainForm, "showDataDirectoryMenuItem_Click");
					// Waits up to 50 times 100 ms, about 5 seconds, for the four lines to appear.
					for (int i = 0; i < 50 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 4); i++) {
						Thread.Sleep(100);
					}
					// Each runs in its own xdg-open, so the lines come in any order.
					Assert.Equal(new[] {
						manual,
						session.App.ProductUri.AbsoluteUri,
						"mailto:webmaster@contact.example?body=" + Uri.EscapeDataString(session.App.Caption),
						session.DataDirectory
					}.OrderBy(line => line, StringComparer.Ordinal), File.ReadAllLines(opened).OrderBy(line => line, StringComparer.Ordinal));
				}
				finally {
					// PATH is restored and the manual file removed even when an assertion fails.
					Environment.SetEnvironmentVariable("PATH", path);
					File.Delete(manual);
				}
				session.Close();
				Directory.Delete(session.DataDirectory, true);
			}
			Directory.Delete(bin, true);
		}

		/// <summary>
		/// Invokes a private instance method of target by name through reflection, then pumps
		/// pending messages. A misspelt name makes GetMethod return null, and the Invoke call then
		/// throws.
		/// </summary>
		private static void Call(object target, string method, params object[] arguments) {
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
			AppSession.Pump();
		}

		/// <summary>
		/// Counts the dark pixels a control draws: text in black on its white face.
		/// </summary>
		private static int CountInk(Control control) {
			int ink = 0;
			using (var bitmap = new Bitmap(control.Width, control.Height)) {
				control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
				// A 3-pixel margin on each side is skipped, so a 100 by 20 control leaves 94 by 14
				// pixels to test. A pixel counts as ink when its brightness is below 0.3.
				for (int y = 3; y < bitmap.Height - 3; y++) {
					for (int x = 3; x < bitmap.Width - 3; x++) {
						if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f) {
							ink++;
						}
					}
				}
			}
			return ink;
		}
	}
}
