using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CysaTor.Applications.Moem;
using CysaTor.Applications.Moem.UI.WindowsForms;

namespace CysaTor.Tests {
	/// <summary>
	/// The program's start and exit as Program.Run does them, on a temporary data directory; the
	/// forms need the X display of xvfb-run.
	/// </summary>
	internal sealed class AppSession : IDisposable {
		static AppSession() {
			// Visual styles and GDI text rendering, as Program.Main sets them before any form.
			typeof(App).Assembly.GetType("CysaTor.Applications.Moem.Program").GetMethod("SetupWindowsForms", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		}

		public AppSession() : this(Path.Combine(Path.GetTempPath(), "moem-" + Guid.NewGuid().ToString("N"))) {
		}

		public AppSession(string dataDirectory) {
			DataDirectory = dataDirectory;
			App = new App();
			App.Load(dataDirectory, AppDomain.CurrentDomain.BaseDirectory);
			App.Logger.New();
			MainForm = new MainForm(App);
			App.MainForm = MainForm;
			if (App.Settings.Dock.Minimized) {
				MainForm.MinimizeToTray();
			}
			else {
				MainForm.Visible = true;
			}
			Pump();
		}

		public string DataDirectory { get; private set; }

		public App App { get; private set; }

		public MainForm MainForm { get; private set; }

		public Document Document {
			get { return Get<Document>(MainForm, "currentDocument"); }
		}

		public static void Pump() {
			for (int i = 0; i < 5; i++) {
				Application.DoEvents();
			}
		}

		public static T Get<T>(object target, string name) {
			return (T) target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		/// <summary>
		/// Runs an event handler of a form or control, as a click on its item does.
		/// </summary>
		public static void Click(object target, string handler) {
			target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { target, EventArgs.Empty });
			Pump();
		}

		/// <summary>
		/// Acts on the next form of type T once it is shown, even while it runs modal; the action
		/// closes it (a click on OK or Cancel, or DialogResult set).
		/// </summary>
		public static void WhenShown<T>(Action<T> act) where T : Form {
			var timer = new Timer { Interval = 50 };
			timer.Tick += (sender, e) => {
				foreach (Form form in Application.OpenForms) {
					var found = form as T;
					if (found != null && found.Visible) {
						timer.Dispose();
						act(found);
						return;
					}
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Closes the main window and saves, as the exit path of Program.Run does.
		/// </summary>
		public void Close() {
			if (MainForm == null) {
				return;
			}
			MainForm.Close();
			Pump();
			MainForm.Save();
			App.MainForm = null;
			MainForm.Dispose();
			MainForm = null;
			App.Save();
		}

		public void Dispose() {
			Close();
			App.Dispose();
		}
	}
}
