/*
 * Each test gets its own AppSession, and Dispose tears it down and deletes its data directory
 * along with any files written there. Modal dialogs are answered by handlers registered before the
 * click that opens them. AppSession.WhenShown covers the program's own forms, and the local
 * timer-based WhenShown covers forms found by type name. Private handlers and methods are reached
 * by name through AppSession.Click and Call, so the tests depend on those names. Several tests
 * close the session and open a new AppSession on the same directory to check what was written to
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CysaTor.Applications.Moem;
using CysaTor.Applications.Moem.Core;
using CysaTor.Applications.Moem.UI.WindowsForms;
using CysaTor.Geometry;
using CysaTor.UI.Framework.Widgets;
using CysaTor.UI.Windows;
using ListView = CysaTor.UI.Framework.Widgets.ListView;
using CysaTor.WindowsForms;
using Xunit;

namespace CysaTor.Tests {
	/// <summary>
	/// The repository, page, undo, find, import, export and backup jobs, from the program's start.
	/// </summary>
	public class PageJobTests : IDisposable {
		/// <summary>
		/// xUnit builds a new instance for each test, so each test has its own app and data
		/// directory.
		/// </summary>
		private readonly AppSession session = new AppSession();

		public void Dispose() {
			session.Dispose();
			// The app is disposed before its directory is deleted recursively.
			Directory.Delete(session.DataDirectory, true);
		}

		private static object Call(object target, string method, params object[] args) {
			// Only non-public instance or static methods are searched; a public method of that
			// name is not found.
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static).Invoke(target, args);
		}

		/// <summary>
		/// Acts on the next shown form whose type has the given name: the system dialogs and the
		/// message box have no public type.
		/// </summary>
		private static void WhenShown(string typeName, Action<Form> act) {
			// The timer ticks on the UI thread, so it still fires while a modal dialog runs its
			// own message loop.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (sender, e) => {
				foreach (Form form in Application.OpenForms) {
					if (form.GetType().Name == typeName && form.Visible) {
						// The timer is disposed before act runs, so act runs at most once. If no
						// matching visible form appears, the timer keeps polling.
						timer.Dispose();
						act(form);
						return;
					}
				}
			};
			timer.Start();
		}

		private string Status(string label) {
			return AppSession.Get<ToolStripStatusLabel>(session.MainForm, label).Text;
		}

		private Repository Repository {
			get { return session.Document.Repository; }
		}

		private PageListControl PageList {
			get { return AppSession.Get<PageListControl>(session.MainForm, "pageListControl"); }
		}

		private string WriteFile(string name, string text) {
			string path = Path.Combine(session.DataDirectory, name);
			// Any existing file of that name is overwritten.
			File.WriteAllText(path, text);
			return path;
		}

		private void ImportText(string text) {
			// Each call overwrites in.txt, then answers the import dialog and starts it from the
			// main menu.
			string path = WriteFile("in.txt", text);
			AppSession.WhenShown<TextImportForm>(form => { form.NewTextPath = path; form.AcceptButton.PerformClick(); });
			AppSession.Click(session.MainForm, "importTextMenuItem_Click");
		}

		[Fact]
		public void AnIniBesideTheProgramNamesTheDataDirectory() {
			using (var app = new App()) {
				// Under the test runner the entry assembly is not Moem.exe, so the name is set as
				// Moem.exe gives it.
				typeof(App).GetProperty("BaseName").DeclaringType.GetProperty("BaseName").SetValue(app, "Moem");
				typeof(App).GetProperty("WorkingDirectory").SetValue(app, session.DataDirectory);
				var program = typeof(App).Assembly.GetType("CysaTor.Applications.Moem.Program");
				Func<string> read = () => (string) program.GetMethod("ReadIniProfileDataDirectory", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { app });
				// Without an ini file the result is empty.
				Assert.Equal(string.Empty, read());
				WriteFile("Moem.ini", "[Profile]\r\nPath=/data/notes\r\n");
				Assert.Equal("/data/notes", read());
				WriteFile("Moem.ini", "[Profile]\r\n");
				// A Profile section without Path falls back to UserData under the working
				// directory.
				Assert.Equal(Path.Combine(session.DataDirectory, "UserData"), read());
			}
		}

		[Fact]
		public void ARestartKeepsTheWindowTheSplitterAndTheShownPage() {
			AppSession.Click(session.MainForm, "newPageMenuItem_Click");
			long shown = Repository.View.CurrentPageId;
			var split = AppSession.Get<SplitContainer>(session.MainForm, "splitContainer1");
			split.SplitterDistance = 300;
			session.MainForm.Bounds = new System.Drawing.Rectangle(40, 30, 900, 640);
			// Exit hides the main form; Close then ends the session so a second one can open the
			// same directory.
			AppSession.Click(session.MainForm, "exitMenuItem_Click");
			Assert.False(session.MainForm.Visible);
			session.Close();

			using (var again = new AppSession(session.DataDirectory)) {
				Assert.Equal(2, again.Document.Repository.PageCount);
				Assert.Equal(shown, again.Document.Repository.View.CurrentPageId);
				Assert.Equal(300, AppSession.Get<SplitContainer>(again.MainForm, "splitContainer1").SplitterDistance);
				// Only the size is checked after the restart, not the window's position.
				Assert.Equal(new System.Drawing.Size(900, 640), again.MainForm.Size);
			}
		}

		[Fact]
		public void TheAutosaveTimerCommitsTheChanges() {
			var timer = AppSession.Get<Timer>(session.MainForm, "saveTimer");
			// The autosave timer is idle until a change is made and stops again after its tick.
			Assert.False(timer.Enabled);
			AppSession.Click(session.MainForm, "newPageButton_Click");
			Assert.True(timer.Enabled);
			AppSession.Click(session.MainForm, "saveTimer_Tick");
			Assert.False(timer.Enabled);
			using (var connection = new SQLiteConnection("Data Source=" + session.App.DefaultDatabaseFileName)) {
				connection.Open();
				using (var command = new SQLiteCommand("SELECT COUNT(*) FROM page", connection)) {
					// The database file is read directly, and its page table has two rows: the
					// starting page and the new one.
					Assert.Equal(2L, Convert.ToInt64(command.ExecuteScalar()));
				}
			}
		}

		[Fact]
		public void AVersion1RepositoryIsBackedUpConvertedAndOpened() {
			string dataDirectory = Path.Combine(session.DataDirectory, "old");
			string contents = Path.Combine(dataDirectory, "Contents");
			Directory.CreateDirectory(contents);
			RepositoryUpdaterTests.CreateVersion1Repository(contents);
			// This builds a version 1 layout: a Contents folder with the old database and a
			// Version.txt of "1".
			File.WriteAllText(Path.Combine(contents, "Version.txt"), "1");

			// Cancel in the forced backup leaves the repository closed and unconverted.
			WhenShown("DialogForm", form => form.CancelButton.PerformClick());
			using (var cancelled = new AppSession(dataDirectory)) {
				Assert.Null(cancelled.Document);
				// Without a document, the import menu stays disabled.
				Assert.False(AppSession.Get<ToolStripMenuItem>(cancelled.MainForm, "importMenuItem").Enabled);
			}
			Assert.False(File.Exists(Path.Combine(contents, "Main.sqlite3.bak")));

			string backups = Path.Combine(session.DataDirectory, "backups");
			Directory.CreateDirectory(backups);
			Directory.CreateDirectory(Path.Combine(dataDirectory, "Settings"));
			// Main.xml points the last backup folder at backups, so the forced backup's folder
			// dialog starts there and OK takes it.
			File.WriteAllText(Path.Combine(dataDirectory, "Settings", "Main.xml"), "<profile><entry key=\"LastBackupDirectory\">" + backups + "</entry></profile>");
			WhenShown("DialogForm", form => form.AcceptButton.PerformClick());
			using (var updated = new AppSession(dataDirectory)) {
				var repository = updated.Document.Repository;
				// The converted repository keeps its name, page, node location and body, and has
				// exactly one content.
				Assert.Equal("Old", repository.Property.Name);
				var node = repository.CacheAll<EntryNode>().Single();
				Assert.Equal("Plans", repository.FindEntity<Page>(node.ContainingPageId).Name);
				Assert.Equal(new Vector2I(1, 2), node.Location);
				Assert.Equal("kept", repository.FindSourceContent(node).Body);
				Assert.Single(repository.CacheAll<Content>());
				var messages = AppSession.Get<List<MessageEntry>>(updated.MainForm, "messages");
				Assert.Equal("Repository updated.", messages.Single().Body);
				Assert.True(AppSession.Get<Form>(updated.MainForm, "messageForm").Visible);
			}
			// Conversion leaves Main.sqlite3.bak, removes Version.txt and puts one backup folder
			// under backups.
			Assert.True(File.Exists(Path.Combine(contents, "Main.sqlite3.bak")));
			Assert.False(File.Exists(Path.Combine(contents, "Version.txt")));
			Assert.True(File.Exists(Path.Combine(Directory.GetDirectories(backups).Single(), "Main.sqlite3")));
		}

		[Fact]
		public void PagesAreMadeChangedAndDeletedFromTheListAndTheToolbarAndUndone() {
			var form = session.MainForm;
			ImportText("alpha\n\tbeta\n");
			Page page = Repository.View.CurrentPage;
			// The import adds a page to the starting one.
			Assert.Equal("page count: 2", Status("pageCountLabel"));

			// A double click on the page's title bar renames it, and so does the list's menu.
			var notebook = AppSession.Get<NotebookControl>(form, "mainNotebookControl");
			AppSession.WhenShown<TextForm>(dialog => { dialog.TargetText = "Draft"; dialog.AcceptButton.PerformClick(); });
			// A click count of 2 on the title label asks for the new name.
			Call(notebook, "uiPageTitleLabel_MouseClick", notebook, new MouseClickEventArgs(Vector2I.Zero, MouseButton.Primary, 2));
			Assert.Equal("Draft", page.Name);
			AppSession.WhenShown<TextForm>(dialog => { dialog.TargetText = "Plans"; dialog.AcceptButton.PerformClick(); });
			AppSession.Click(PageList, "pageRenameMenuItem_Click");
			AppSession.Click(PageList, "pageReadOnlyMenuItem_Click");
			AppSession.Click(PageList, "pagePinnedMenuItem_Click");
			Assert.Equal("Plans", page.Name);
			Assert.True(page.ReadOnly && page.Pinned);

			AppSession.Click(PageList, "pageDuplicateMenuItem_Click");
			Assert.Equal(3, Repository.PageCount);
			// The duplicate copies the page's two nodes, so the node count reaches 4.
			Assert.Equal("node count: 4", Status("nodeCountLabel"));
			AppSession.Click(form, "deletePageButton_Click");
			AppSession.Click(form, "undoButton_Click");
			AppSession.Click(form, "duplicatePageButton_Click");
			Assert.Equal("page count: 4", Status("pageCountLabel"));
			AppSession.Click(PageList, "pageDeleteMenuItem_Click");
			// Page count trace: 3 after the duplicate, 2 after the toolbar delete, 3 after its
			// undo, 4 after the second duplicate, 3 after the list delete.
			Assert.Equal("page count: 3", Status("pageCountLabel"));

			// Seven undos, alternating menu and toolbar, bring the count back to 2 and clear both
			// flags and the name.
			foreach (string undo in new[] { "undoMenuItem_Click", "undoButton_Click", "undoMenuItem_Click", "undoButton_Click", "undoMenuItem_Click", "undoButton_Click", "undoMenuItem_Click" }) {
				AppSession.Click(form, undo);
			}
			Assert.Equal("page count: 2", Status("pageCountLabel"));
			Assert.False(page.Pinned || page.ReadOnly);
			// The name may be null after undo, so null and empty count the same.
			Assert.Equal(string.Empty, page.Name ?? string.Empty);
			AppSession.Click(form, "redoMenuItem_Click");
			AppSession.Click(form, "redoButton_Click");
			AppSession.Click(form, "redoMenuItem_Click");
			Assert.Equal("Plans", page.Name);
			Assert.True(page.ReadOnly);
			// Three redos bring back both renames and read-only, which leaves pinned as the next
			// redo.
			Assert.Equal("Redo: - Toggle Page Pinned", AppSession.Get<ToolStripMenuItem>(form, "redoMenuItem").Text);

			session.Close();
			using (var again = new AppSession(session.DataDirectory)) {
				Assert.Equal(2, again.Document.Repository.PageCount);
				// After the restart only the import's page and its two nodes remain beside the
				// starting page.
				Assert.Equal(2, again.Document.Repository.NodeCount);
			}
		}

		[Fact]
		public void PagesAreSelectedSortedAndFiltered() {
			var form = session.MainForm;
			ImportText("beta\n");
			ImportText("alpha\n");
			var view = AppSession.Get<ListView>(PageList, "uiPageListView");
			Func<string[]> titles = () => session.Document.PageListContext.FilteredPageIdList.Select(id => Repository.FindEntity<Page>(id).Title).ToArray();
			var search = AppSession.Get<SearchTextBox>(form, "pageSearchTextBox");
			search.Text = "ALP";
			AppSession.Pump();
			Assert.Equal(new[] { "alpha" }, titles());
			// The filter ignores case, so "ALP" keeps alpha only. The label shows all three pages
			// and the one that passes.
			Assert.Equal("Filtered Pages: 3/1", Status("pageCountLabel"));
			search.Text = string.Empty;
			AppSession.Pump();
			Assert.Equal("page count: 3", Status("pageCountLabel"));

			Call(PageList, "uiPageListView_ColumnHeaderClick", view, new ListViewColumnHeaderEventArgs(0));
			// The starting page has an empty title. The first header click sorts ascending and the
			// second reverses it.
			Assert.Equal(new[] { "", "alpha", "beta" }, titles());
			Call(PageList, "uiPageListView_ColumnHeaderClick", view, new ListViewColumnHeaderEventArgs(0));
			Assert.Equal(new[] { "beta", "alpha", "" }, titles());

			// A click on a row makes its page current; a pinned page sorts first.
			view.CurrentItemIndex = 1;
			Assert.Equal("alpha", Repository.View.CurrentPage.Title);
			Assert.Equal(Repository.View.CurrentPageId, AppSession.Get<NotebookControl>(form, "mainNotebookControl").Notebook.CurrentPageId);
			AppSession.Click(PageList, "pagePinnedMenuItem_Click");
			// Pinned alpha moves first, and the other pages keep the descending order.
			Assert.Equal(new[] { "alpha", "beta", "" }, titles());

			// A list left without its document shows no rows.
			PageList.Document = null;
			view.RefreshItems();
			Assert.Equal(0, view.ItemCount);
		}

		[Fact]
		public void TheRepositoryIsRenamedFromTheStatusBar() {
			AppSession.WhenShown<TextForm>(dialog => { dialog.TargetText = "Notes"; dialog.AcceptButton.PerformClick(); });
			AppSession.Click(session.MainForm, "repositoryNameLabel_Click");
			Assert.Equal("Notes", Status("repositoryNameLabel"));
			AppSession.Click(session.MainForm, "undoMenuItem_Click");
			// Undo brings back the default repository name.
			Assert.Equal("New Repository", Status("repositoryNameLabel"));
		}

		[Fact]
		public void AChosenFoundNodeIsShownOnItsPage() {
			ImportText("Report draft\nbread\n");
			long found = Repository.View.CurrentPageId;
			AppSession.Click(session.MainForm, "newPageMenuItem_Click");
			AppSession.Click(session.MainForm, "findNodeMenuItem_Click");
			var search = AppSession.Get<NodeSearchForm>(session.MainForm, "nodeSearchForm");
			var list = AppSession.Get<ListView>(search, "uiNodeListView");
			AppSession.Get<SearchTextBox>(search, "nodeSearchTextBox").Text = "Re";
			AppSession.Pump();
			// Without match case, "Re" matches both "Report draft" and "bread"; with it, only the
			// first.
			Assert.Equal(2, list.ItemCount);
			AppSession.Get<CheckBox>(search, "matchCaseCheckBox").Checked = true;
			AppSession.Pump();
			Assert.Equal(1, list.ItemCount);

			list.CurrentItemIndex = 0;
			AppSession.Pump();
			// Choosing the row switches to the page holding the node and makes that node current.
			Assert.Equal(found, Repository.View.CurrentPageId);
			Assert.Equal("Report draft", Repository.FindSourceContent(Repository.FindEntity<EntryNode>(Repository.View.CurrentNodeId)).Body);
			search.Close();
		}

		[Fact]
		public void ADroppedTextFileIsImportedAsAPage() {
			string path = WriteFile("dropped.txt", "one\n\ttwo\n");
			var data = new DataObject(DataFormats.FileDrop, new[] { path });
			AppSession.WhenShown<TextImportForm>(form => {
				// The import form receives the dropped file's text before it is accepted.
				Assert.Equal("one\n\ttwo\n", form.NewText.Replace("\r\n", "\n"));
				form.AcceptButton.PerformClick();
			});
			Call(session.MainForm, "MainForm_DragDrop", session.MainForm, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
			AppSession.Pump();
			Assert.Equal("node count: 2", Status("nodeCountLabel"));
			Assert.Equal("entry count: 2", Status("entryCountLabel"));
			// The drop records one "Import Text" operation, and one undo removes its page.
			Assert.Equal("Import Text", Repository.OperationHistory.NextVisibleUndoOperation.Name);
			AppSession.Click(session.MainForm, "undoButton_Click");
			Assert.Equal("page count: 1", Status("pageCountLabel"));
		}

		[Fact]
		public void AnExportedDocumentImportsWithAMessageAndAnotherRootIsRefused() {
			// A character beyond the basic plane is kept.
			ImportText("alpha \U0001F600\n\n\tbeta\n");
			Repository.View.CurrentPage.Name = "Plans";
			Repository.UpdateEntity(Repository.View.CurrentPage);
			string path = Path.Combine(session.DataDirectory, "out.xml");
			// The export and the import each add one entry to the message log. Each entry's first
			// line is the job's name.
			Call(session.MainForm, "ExportDocument", path);
			Call(session.MainForm, "ImportDocument", path);
			AppSession.Pump();

			var messages = AppSession.Get<List<MessageEntry>>(session.MainForm, "messages");
			Assert.Equal(new[] { "Export Document", "Import Document" }, messages.Select(entry => entry.Body.Split('\r', '\n')[0]));
			Assert.Contains("Page: 2", messages[1].Body);
			Assert.True(AppSession.Get<Form>(session.MainForm, "messageForm").Visible);
			// Both the original and the imported page are named Plans; the imported one is the
			// last.
			var imported = Repository.CacheAll<Page>().Where(page => page.Name == "Plans").Last();
			var nodes = imported.NodeIds.Select(id => Repository.FindEntity<EntryNode>(id)).OrderBy(node => node.LineIndex).ToArray();
			Assert.Equal(new[] { "alpha \U0001F600", "beta" }, nodes.Select(node => Repository.FindSourceContent(node).Body));
			Assert.Equal(new[] { new Vector2I(0, 0), new Vector2I(1, 2) }, nodes.Select(node => node.Location));
			AppSession.Click(session.MainForm, "undoMenuItem_Click");
			Assert.Equal("page count: 2", Status("pageCountLabel"));
			AppSession.Click(session.MainForm, "redoButton_Click");
			// The exported document held two pages, the starting one and Plans, so undo gives 2
			// and redo gives 4.
			Assert.Equal("page count: 4", Status("pageCountLabel"));

			string text = null;
			WhenShown("MessageBoxForm", box => { text = AppSession.Get<string>(box, "msgbox_text"); box.AcceptButton.PerformClick(); });
			Call(session.MainForm, "ImportDocument", WriteFile("other.xml", "<profile/>"));
			// A file whose root is not recognised is refused with a message box, and nothing is
			// added to the message log.
			Assert.Equal("Unknown XML document.", text);
			Assert.Equal(2, messages.Count);
		}

		[Fact]
		public void BackupCopiesTheRepositoryIntoADatedFolder() {
			string backups = Path.Combine(session.DataDirectory, "backups");
			Directory.CreateDirectory(backups);
			// The folder dialog starts at the last backup folder; OK takes it.
			session.App.Settings.LastBackupDirectory = backups;
			for (int i = 0; i < 2; i++) {
				WhenShown("DialogForm", form => form.AcceptButton.PerformClick());
				AppSession.Click(session.MainForm, "backupMenuItem_Click");
			}
			string day = DateTime.Now.ToString("yyyyMMdd");
			// Two backups on one day go to the plain date folder and then to a folder with _2
			// appended.
			Assert.Equal(new[] { day, day + "_2" }, Directory.GetDirectories(backups).Select(Path.GetFileName).OrderBy(name => name));
			Assert.True(File.Exists(Path.Combine(backups, day, "Main.sqlite3")));
		}
	}
}
