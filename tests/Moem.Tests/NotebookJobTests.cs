/*
 * Drives the notebook the way a user would and then checks node locations, the selection, the
 * editor, scrolling and the undo history. Each test builds a Session. The Session opens an
 * AppSession, finds the notebook control and its widget screen by private field name, focuses the
 * screen and pumps messages. Its helpers send keys, clicks, drags and menu handlers, and pump
 * after each one so the UI settles before the asserts run. Cells become screen points through the
 * notebook's line height, its background box and its top visible line. Many tests end by undoing
 * and redoing through the main form's handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CysaTor.Applications.Moem.Core;
using CysaTor.Applications.Moem.UI.Widgets;
using CysaTor.Applications.Moem.UI.WindowsForms;
using CysaTor.Geometry;
using CysaTor.UI.Framework;
using CysaTor.UI.Framework.Win32.WindowsForms;
using CysaTor.UI.Windows;
using Xunit;
using MouseButtons = System.Windows.Forms.MouseButtons;

namespace CysaTor.Tests {
	/// <summary>
	/// The notebook's jobs as a user does them: keys and mouse through the WidgetScreen's Perform
	/// calls, menu items through the NotebookControl and MainForm handlers, the editor's keys through
	/// its ProcessCmdKey. Shift and Ctrl are held in mono's own key state, which Control.ModifierKeys
	/// reads.
	/// </summary>
	public class NotebookJobTests {
		/// <summary>
		/// Owns one AppSession, and Dispose disposes it. Controls and caches are fetched by private
		/// field name through AppSession.Get, so renaming those fields breaks the lookups.
		/// </summary>
		private sealed class Session : IDisposable {
			public readonly AppSession App = new AppSession();
			public readonly NotebookControl Control;
			public readonly WidgetScreenControl ScreenControl;
			public readonly Notebook Notebook;

			public Session() {
				Control = AppSession.Get<NotebookControl>(App.MainForm, "mainNotebookControl");
				ScreenControl = AppSession.Get<WidgetScreenControl>(Control, "widgetScreen");
				Notebook = Control.Notebook;
				// The screen control takes focus and the queue is pumped before any key is sent,
				// so key handling starts from the notebook. One test checks that focus is still
				// there afterwards.
				ScreenControl.Focus();
				AppSession.Pump();
			}

			public WidgetScreen Screen { get { return ScreenControl.Screen; } }
			public Document Document { get { return App.Document; } }
			public Repository Repository { get { return App.Document.Repository; } }
			/// <summary>
			/// Read through the repository view on every access, so after a page switch it returns
			/// the new current page.
			/// </summary>
			public Page Page { get { return Repository.View.CurrentPage; } }
			public Control TextBox { get { return AppSession.Get<Control>(Control, "textBox"); } }
			/// <summary>
			/// The pop-up editor counts as open while its outer panel is visible.
			/// </summary>
			public bool Editing { get { return AppSession.Get<Control>(Control, "outerPanel").Visible; } }

			public EntryNode[] Nodes {
				// Only entry nodes of the current page are kept, sorted by LineIndex. That order
				// lets tests compare line sequences and treat Last() as the lowest node.
				get { return Repository.FindEntities<INode>(Page.NodeIds).OfType<EntryNode>().OrderBy(node => node.LineIndex).ToArray(); }
			}

			public EntryNode Node(string body) {
				// Single throws when no node or more than one node has the body, so tests keep
				// bodies unique and use Where when they mean to find copies.
				return Nodes.Single(node => Body(node) == body);
			}

			public string Body(EntryNode node) {
				return Repository.FindSourceContent(node).Body;
			}

			public void Undo() {
				AppSession.Click(App.MainForm, "undoMenuItem_Click");
			}

			public void Redo() {
				AppSession.Click(App.MainForm, "redoMenuItem_Click");
			}

			/// <summary>The screen point over the cell (column, line), where no node wraps.</summary>
			public Vector2I Cell(int column, int line) {
				// Cells are squares whose side is the line height. One cell's width is left free
				// before column 0, and the point lands at the cell's centre.
				int height = Notebook.TextLineSettings.LineHeight;
				var area = AppSession.Get<Box>(Notebook, "backgroundBox").ScreenBounds;
				// The top visible physical line is subtracted so the point follows scrolling.
				// Example: height 20, box at (0,0), cell (1,3), no scroll gives (0+2*20+10,
				// 0+3*20+10) = (50,70).
				return new Vector2I(area.X1 + (column + 1) * height + height / 2, area.Y1 + (line - AppSession.Get<int>(Notebook, "topVisiblePhysicalLineIndex")) * height + height / 2);
			}

			public Vector2I At(Box box) {
				var bounds = box.ScreenBounds;
				return new Vector2I(bounds.X1 + bounds.SizeX / 2, bounds.Y1 + bounds.SizeY / 2);
			}

			public Vector2I At(EntryNode node) {
				// The node must have a laid-out box in nodeBoxCache, keyed by node id; otherwise
				// the cast yields null and At fails.
				return At(AppSession.Get<System.Collections.IDictionary>(Notebook, "nodeBoxCache")[node.Id] as Box);
			}

			public void Key(KeyCode key, Keys modifiers = Keys.None) {
				// Modifiers are held only while PerformKeyDown runs, and no key-up is sent.
				Hold(modifiers, () => Screen.PerformKeyDown(key));
				AppSession.Pump();
			}

			public void Click(Vector2I point, Keys modifiers = Keys.None, int count = 1, MouseButton button = MouseButton.Primary) {
				if (count > 1) {
					// A click of an earlier double-click would count with these.
					System.Threading.Thread.Sleep(Screen.DoubleClickMilliseconds + 1);
				}
				Hold(modifiers, () => {
					// count down/up pairs at one point come well inside the double-click interval,
					// so count 2 reads as a double-click.
					for (int i = 0; i < count; i++) {
						Screen.PerformMouseDown(point, button);
						Screen.PerformMouseUp(point, button);
					}
				});
				AppSession.Pump();
			}

			public void Drag(Vector2I from, Vector2I to, Action beforeRelease = null) {
				Screen.PerformMouseDown(from, MouseButton.Primary);
				// The pointer passes through the midpoint, so the screen sees a real move before
				// it reaches the target.
				Screen.PerformMouseMove(from + (to - from) / 2);
				Screen.PerformMouseMove(to);
				// beforeRelease runs while the primary button is still down, which lets a caller
				// inject input mid-drag.
				if (beforeRelease != null) {
					beforeRelease();
				}
				Screen.PerformMouseUp(to, MouseButton.Primary);
				AppSession.Pump();
			}

			/// <summary>A key in the pop-up editor; false when no binding of the editor took it.</summary>
			public bool EditorKey(Keys keys) {
				// ProcessCmdKey is protected, so it is called by reflection on the text box's
				// first child with an empty Message. Its bool result is what EditorKey returns.
				var box = TextBox.Controls[0];
				var process = box.GetType().GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic);
				bool handled = (bool) process.Invoke(box, new object[] { new Message(), keys });
				AppSession.Pump();
				return handled;
			}

			/// <summary>Types a body into the open editor and ends it with Return.</summary>
			public void Type(string body) {
				Assert.True(Editing);
				TextBox.Text = body;
				// Return must be handled by the editor's binding. With "Enter to new line" checked
				// it is not, and Type fails.
				Assert.True(EditorKey(Keys.Return));
			}

			/// <summary>A new node at (column, line) by a double-click on the empty cell left of it.</summary>
			public EntryNode Add(int column, int line, string body) {
				// The double-click goes to the cell left of the target, because the new node lands
				// one column right of the clicked cell: Add(3,2) yields (3,2).
				Click(Cell(column - 1, line), count: 2);
				Type(body);
				// Body lookup means each added body must be unique on the page.
				return Node(body);
			}

			public void Menu(string handler) {
				AppSession.Click(Control, handler);
			}

			public void Dispose() {
				App.Dispose();
			}

			private static void Hold(Keys modifiers, Action act) {
				var keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11")
					.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				// 0x80 is the high "key down" bit of a Win32-style key state byte. Only Shift and
				// Control are written, so other modifier bits in the argument are ignored.
				var state = (byte[]) keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
				state[(int) Keys.ShiftKey] = (byte) ((modifiers & Keys.Shift) != 0 ? 0x80 : 0);
				state[(int) Keys.ControlKey] = (byte) ((modifiers & Keys.Control) != 0 ? 0x80 : 0);
				try {
					act();
				}
				finally {
					// Cleared in finally so a failing action never leaves a modifier held for
					// later steps.
					state[(int) Keys.ShiftKey] = state[(int) Keys.ControlKey] = 0;
				}
			}
		}

		/// <summary>
		/// Before the key, a is at (1,0) and its child b at (2,1). Enter and Ctrl+J add (1,2) after
		/// both. Shift+Enter and Ctrl+K take (1,0) and push a and b down one line. Insert, Ctrl+L
		/// and Ctrl+Right put the new node at (2,1) and push b down. Shift+Insert, Ctrl+H and
		/// Ctrl+Left take (1,0) and move a and b one column right and one line down.
		/// </summary>
		public static IEnumerable<object[]> InsertKeys() {
			// Key, modifiers, the new node's (column, line), then where "a" and its child "b" are.
			yield return new object[] { KeyCode.Enter, Keys.None, 1, 2, 1, 0, 2, 1 };
			yield return new object[] { KeyCode.J, Keys.Control, 1, 2, 1, 0, 2, 1 };
			yield return new object[] { KeyCode.Enter, Keys.Shift, 1, 0, 1, 1, 2, 2 };
			yield return new object[] { KeyCode.K, Keys.Control, 1, 0, 1, 1, 2, 2 };
			yield return new object[] { KeyCode.Insert, Keys.None, 2, 1, 1, 0, 2, 2 };
			yield return new object[] { KeyCode.L, Keys.Control, 2, 1, 1, 0, 2, 2 };
			yield return new object[] { KeyCode.ArrowRight, Keys.Control, 2, 1, 1, 0, 2, 2 };
			yield return new object[] { KeyCode.Insert, Keys.Shift, 1, 0, 2, 1, 3, 2 };
			yield return new object[] { KeyCode.H, Keys.Control, 1, 0, 2, 1, 3, 2 };
			yield return new object[] { KeyCode.ArrowLeft, Keys.Control, 1, 0, 2, 1, 3, 2 };
		}

		[Theory]
		[MemberData(nameof(InsertKeys))]
		public void KeysInsertANodeBesideTheCurrentOne(KeyCode key, Keys modifiers, int x, int y, int ax, int ay, int bx, int by) {
			using (var session = new Session()) {
				var a = session.Add(1, 0, "a");
				// Insert on a opens the editor for b, which lands at (2,1).
				session.Key(KeyCode.Insert);
				session.Type("b");
				// The current node is set straight back to a, so each row's key acts relative to
				// a.
				session.Notebook.CurrentNodeId = a.Id;

				session.Key(key, modifiers);
				session.Type("new");

				Assert.Equal(new Vector2I(x, y), session.Node("new").Location);
				Assert.Equal(new Vector2I(ax, ay), session.Node("a").Location);
				Assert.Equal(new Vector2I(bx, by), session.Node("b").Location);
				// The new node is current, and keys go on reaching the notebook.
				Assert.Equal(session.Node("new").Id, session.Notebook.CurrentNodeId);
				Assert.True(session.ScreenControl.Focused);
			}
		}

		[Fact]
		public void MenuClickAndDropsCreateNodesOnEmptyLines() {
			using (var session = new Session()) {
				var a = session.Add(3, 2, "a");
				Assert.Equal(new Vector2I(3, 2), a.Location);
				// A double-click on a node edits it rather than adding one.
				session.Click(session.At(a), count: 2);
				Assert.Equal("a", session.TextBox.Text);
				session.Menu("cancelButton_Click");

				// Edit > New entry node: the line after the last, right of the page title's node.
				AppSession.Click(session.App.MainForm, "newEntryNodeMenuItem_Click");
				session.Type("menu");
				Assert.Equal(new Vector2I(4, 3), session.Node("menu").Location);

				// A drop opens the editor on the cell under the pointer, with the text or the paths.
				session.Screen.PerformMouseMove(session.Cell(1, 6));
				Drop(session, new DataObject(DataFormats.UnicodeText, "dropped"));
				Assert.Equal("dropped", session.TextBox.Text);
				session.Menu("acceptButton_Click");
				Assert.Equal(new Vector2I(2, 6), session.Node("dropped").Location);

				session.Screen.PerformMouseMove(session.Cell(1, 8));
				Drop(session, new DataObject(DataFormats.FileDrop, new[] { "/tmp/one.txt", "/tmp/two.txt" }));
				// A file drop lists one path per line, and the split accepts either line ending.
				Assert.Equal(new[] { "/tmp/one.txt", "/tmp/two.txt" }, session.TextBox.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
				session.Menu("acceptButton_Click");
				Assert.Equal(new Vector2I(2, 8), session.Nodes.Last().Location);

				session.Undo();
				// One Undo takes back only the last drop: four nodes become three.
				Assert.Equal(3, session.Nodes.Length);
				session.Redo();
				Assert.Equal(4, session.Nodes.Length);
			}
		}

		private static void Drop(Session session, DataObject data) {
			var point = session.ScreenControl.PointToScreen(System.Drawing.Point.Empty);
			// The private widgetScreen_DragDrop handler is called directly with a Copy effect, at
			// the screen control's origin.
			var e = new DragEventArgs(data, 0, point.X, point.Y, DragDropEffects.Copy, DragDropEffects.Copy);
			session.Control.GetType().GetMethod("widgetScreen_DragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(session.Control, new object[] { session.ScreenControl, e });
			AppSession.Pump();
		}

		[Fact]
		public void TheEditorSavesOnReturnEscapeAndOkButNotOnCancel() {
			using (var session = new Session()) {
				var a = session.Add(1, 0, "one");
				// The OK button follows the text: disabled while it is empty, enabled again once
				// it has content.
				var accept = AppSession.Get<Button>(session.Control, "acceptButton");

				session.Key(KeyCode.E);
				Assert.Equal("one", session.TextBox.Text);
				// The caret waits after the text, so typing adds to it.
				int begin, end;
				((Sgry.Azuki.IUserInterface) session.TextBox).GetSelection(out begin, out end);
				Assert.Equal(new[] { 3, 3 }, new[] { begin, end });
				session.TextBox.Text = "";
				Assert.False(accept.Enabled);
				session.TextBox.Text = "one";
				Assert.True(accept.Enabled);
				// Ctrl+Return breaks the line, Escape ends the edit and saves.
				Assert.True(session.EditorKey(Keys.Return | Keys.Control));
				// Ctrl+Return adds a line break, so "one" becomes two lines and Escape then saves
				// both.
				Assert.Equal(2, session.TextBox.Text.Split('\n').Length);
				Assert.True(session.EditorKey(Keys.Escape));
				Assert.False(session.Editing);
				Assert.Equal(2, session.Body(a).Split('\n').Length);

				// Multi-line text starts with "Enter to new line": Return is the editor's own.
				session.Menu("nodeEditBodyMenuItem_Click");
				Assert.True(AppSession.Get<CheckBox>(session.Control, "enterToNewLineCheckBox").Checked);
				// false means no editor binding took Return, so it falls to the text box as a line
				// break.
				Assert.False(session.EditorKey(Keys.Return));
				session.TextBox.Text = "changed";
				session.Menu("cancelButton_Click");
				// Cancel drops "changed", and the body keeps the two lines saved by Escape.
				Assert.Equal(2, session.Body(a).Split('\n').Length);

				// The editor's own undo, redo and clipboard menu.
				session.Key(KeyCode.E);
				session.TextBox.Text = "two";
				session.Menu("textUndoMenuItem_Click");
				// The editor's undo goes back to the text it opened with, the two-line body; its
				// redo brings back "two".
				Assert.Equal(2, session.TextBox.Text.Split('\n').Length);
				session.Menu("textRedoMenuItem_Click");
				Assert.Equal("two", session.TextBox.Text);
				((TextBox) session.TextBox.Controls[0]).SelectAll();
				session.Menu("textCutMenuItem_Click");
				Assert.Equal("", session.TextBox.Text);
				session.Menu("textPasteMenuItem_Click");
				// Cut put "two" on the clipboard, so two pastes give "twotwo".
				session.Menu("textPasteMenuItem_Click");
				Assert.Equal("twotwo", session.TextBox.Text);
				session.Menu("acceptButton_Click");
				Assert.Equal("twotwo", session.Body(a));

				session.Undo();
				// The repository's undo reverts the accepted edit, separately from the editor's
				// own history.
				Assert.Equal(2, session.Body(a).Split('\n').Length);
				session.Redo();
				Assert.Equal("twotwo", session.Body(a));
			}
		}

		[Fact]
		public void KeysAndWheelMoveThroughTheOutlineAndScroll() {
			using (var session = new Session()) {
				var a = session.Add(1, 0, "a");
				session.Key(KeyCode.Insert);
				session.Type("b");
				session.Key(KeyCode.Enter);
				session.Type("c");
				// Setting CurrentNodeId directly makes the next Enter add d after a rather than
				// after c.
				session.Notebook.CurrentNodeId = a.Id;
				session.Key(KeyCode.Enter);
				session.Type("d");
				session.Notebook.CurrentNodeId = a.Id;
				var ids = "abcd".Select(body => session.Node(body.ToString()).Id).ToArray();
				// a, with the children b and c; then d, a sibling of a.
				var steps = new[] {
					Tuple.Create(KeyCode.N, 1), Tuple.Create(KeyCode.ArrowDown, 2), Tuple.Create(KeyCode.B, 1),
					Tuple.Create(KeyCode.J, 2), Tuple.Create(KeyCode.K, 1), Tuple.Create(KeyCode.H, 0),
					Tuple.Create(KeyCode.J, 3), Tuple.Create(KeyCode.ArrowUp, 2), Tuple.Create(KeyCode.ArrowLeft, 0),
					Tuple.Create(KeyCode.ArrowRight, 1), Tuple.Create(KeyCode.ArrowDown, 2), Tuple.Create(KeyCode.N, 3),
				};
				foreach (var step in steps) {
					session.Key(step.Item1);
					// The failure message lists every node's body and location, to show where the
					// walk went.
					Assert.True(ids[step.Item2] == session.Notebook.CurrentNodeId, "step " + step.Item1 + " " + step.Item2 + " ids " + string.Join(",", ids) + " cur " + session.Notebook.CurrentNodeId + " " + string.Join(";", session.Nodes.Select(n => session.Body(n) + n.Location)));
				}

				session.Document.NewEntryNode(session.Page, new Vector2I(1, 200), "far");
				AppSession.Pump();
				var scroll = session.Notebook.VScrollBar;
				session.Key(KeyCode.End);
				Assert.True(scroll.ScrollPosition > 0);
				session.Key(KeyCode.Home);
				Assert.Equal(0, scroll.ScrollPosition);
				session.Key(KeyCode.PageDown);
				Assert.True(scroll.ScrollPosition > 0);
				session.Key(KeyCode.PageUp);
				Assert.Equal(0, scroll.ScrollPosition);
				session.Screen.PerformMouseWheel(session.Cell(5, 5), -3);
				// A wheel delta of -3 scrolls three lines down. With a line height of 20 the
				// position becomes 60; +3 returns it to 0.
				Assert.Equal(3 * session.Notebook.TextLineSettings.LineHeight, scroll.ScrollPosition);
				session.Screen.PerformMouseWheel(session.Cell(5, 5), 3);
				Assert.Equal(0, scroll.ScrollPosition);
			}
		}

		[Fact]
		public void SpaceCtrlClickRubberBandAndTheMenuSelect() {
			using (var session = new Session()) {
				var a = session.Add(1, 0, "a");
				session.Key(KeyCode.Insert);
				session.Type("b");
				var c = session.Add(1, 3, "c");
				var b = session.Node("b");
				// Ids are sorted so comparisons do not depend on selection order.
				var selected = new Func<long[]>(() => session.Notebook.SelectedNodeIds.OrderBy(id => id).ToArray());

				session.Menu("nodeClearSelectionMenuItem_Click");
				// c, the last node added, is current, so Space selects it and a second Space
				// deselects it.
				session.Key(KeyCode.Space);
				Assert.Equal(new[] { c.Id }, selected());
				session.Key(KeyCode.Space);
				Assert.Empty(selected());

				session.Click(session.At(b), Keys.Control);
				Assert.Equal(new[] { b.Id }, selected());
				// Ctrl+click toggles: a second Ctrl+click on b empties the selection.
				session.Click(session.At(b), Keys.Control);
				Assert.Empty(selected());
				// Ctrl+click on a bullet takes the node with its descendants.
				var bullet = AppSession.Get<System.Collections.IDictionary>(session.Notebook, "nodeBulletBoxCache")[a.Id] as Box;
				session.Click(session.At(bullet), Keys.Control);
				Assert.Equal(new[] { a.Id, b.Id }, selected());

				// The rubber band from an empty cell selects the nodes it touches.
				session.Menu("nodeClearSelectionMenuItem_Click");
				session.Drag(session.Cell(8, 1), session.Cell(1, 4));
				Assert.Equal(new[] { b.Id, c.Id }, selected());

				session.Menu("nodeInvertSelectionMenuItem_Click");
				// Inverting the selection of b and c leaves only a.
				Assert.Equal(new[] { a.Id }, selected());
				session.Menu("nodeSelectAllMenuItem_Click");
				Assert.Equal(new[] { a.Id, b.Id, c.Id }, selected());
				session.Menu("nodeClearSelectionMenuItem_Click");
				Assert.Empty(selected());
			}
		}

		[Fact]
		public void DragsMoveNodesAndLinesAndTheRightButtonCancels() {
			using (var session = new Session()) {
				var a = session.Add(1, 0, "a");
				var b = session.Add(1, 2, "b");

				// A node goes to another line and column, its indent.
				session.Drag(session.At(b), session.At(b) + (session.Cell(3, 5) - session.Cell(1, 2)));
				Assert.Equal(new Vector2I(3, 5), session.Node("b").Location);
				session.Undo();
				Assert.Equal(new Vector2I(1, 2), session.Node("b").Location);

				// A line number takes its line and all below.
				var line = AppSession.Get<System.Collections.IDictionary>(session.Notebook, "lineNumberItemBoxCache")[0] as Box;
				session.Drag(session.At(line), session.At(line) + (session.Cell(0, 3) - session.Cell(0, 0)));
				Assert.Equal(new[] { 3, 5 }, session.Nodes.Select(node => node.LineIndex));

				// The right button cancels; mono reports it with the left button still held.
				session.Screen.PerformMouseDown(session.At(session.Node("a")), MouseButton.Primary);
				session.Screen.PerformMouseMove(session.Cell(4, 8));
				// These protected WinForms handlers are called directly with both buttons in the
				// state, then left alone, as mono reports them.
				Mouse(session, "OnMouseDown", MouseButtons.Left | MouseButtons.Right, session.Cell(4, 8));
				Mouse(session, "OnMouseUp", MouseButtons.Left | MouseButtons.Right, session.Cell(4, 8));
				Mouse(session, "OnMouseUp", MouseButtons.Left, session.Cell(4, 8));
				// After the cancel, a stays where the line drag left it, at (1,3), instead of
				// moving to cell (4,8).
				Assert.Equal(new Vector2I(1, 3), session.Node("a").Location);
			}
		}

		private static void Mouse(Session session, string method, MouseButtons buttons, Vector2I point) {
			// Builds a WinForms event for one click with no wheel delta at the given point, and
			// calls the named protected handler on the screen control.
			var e = new System.Windows.Forms.MouseEventArgs(buttons, 1, point.X, point.Y, 0);
			typeof(WidgetScreenControl).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(session.ScreenControl, new object[] { e });
			AppSession.Pump();
		}

		[Fact]
		public void BlankLinesDialogSetsEveryGap() {
			using (var session = new Session()) {
				session.Add(1, 1, "a");
				session.Add(1, 2, "b");
				session.Add(1, 9, "c");
				// The handler is registered before the menu opens the modal dialog. It sets at
				// least 1 and at most 3 blank lines and accepts.
				AppSession.WhenShown<BlankLineForm>(form => {
					AppSession.Get<NumericUpDown>(form, "minBlankLineCountUpDown").Value = 1;
					AppSession.Get<NumericUpDown>(form, "maxBlankLineCountUpDown").Value = 3;
					form.AcceptButton.PerformClick();
				});
				session.Menu("nodeEditBlankLinesMenuItem_Click");
				Assert.Equal(new[] { 1, 3, 7 }, session.Nodes.Select(node => node.LineIndex));
				session.Undo();
				Assert.Equal(new[] { 1, 2, 9 }, session.Nodes.Select(node => node.LineIndex));
			}
		}

		[Fact]
		public void TitleStyleNamesThePage() {
			using (var session = new Session()) {
				var a = session.Add(1, 0, "Plans");
				session.Add(1, 1, "detail");
				var title = AppSession.Get<CysaTor.UI.Framework.Widgets.Label>(session.Control, "uiPageTitleLabel");
				// The menu follows a node clicked after empty space, before the main form hears of it.
				session.Click(session.Cell(6, 6));
				session.Click(session.At(a));
				Assert.True(AppSession.Get<ToolStripMenuItem>(session.Control, "nodeTitleMenuItem").Enabled);
				session.Menu("nodeTitleMenuItem_Click");
				// The title style also renames the page, and the label shows the node's body.
				Assert.True(session.Node("Plans").IsTitle);
				Assert.Equal("Plans", title.Text);
				session.Undo();
				Assert.False(session.Node("Plans").IsTitle);
				session.Redo();
				Assert.True(session.Node("Plans").IsTitle);
			}
		}

		[Fact]
		public void ReadOnlyEntriesRefuseTheEditor() {
			using (var session = new Session()) {
				session.Add(1, 0, "fixed");
				// The menu acts on the current node, the one just added.
				session.Menu("nodeReadOnlyMenuItem_Click");
				session.Key(KeyCode.E);
				Assert.False(session.Editing);
				session.Undo();
				// Undoing the read-only flag lets E open the editor again.
				session.Key(KeyCode.E);
				Assert.True(session.Editing);
			}
		}

		[Fact]
		public void DeleteAndDuplicateInThePageAndInANewPage() {
			using (var session = new Session()) {
				session.Add(1, 0, "a");
				var b = session.Add(2, 1, "b");
				session.Menu("nodeDuplicateMenuItem_Click");
				var copies = session.Nodes.Where(node => session.Body(node) == "b").ToArray();
				// The copy goes on the next line and shares the original's EntryId, so both show
				// one entry.
				Assert.Equal(new[] { 1, 2 }, copies.Select(node => node.LineIndex));
				Assert.Equal(copies[0].EntryId, copies[1].EntryId);
				session.Undo();
				Assert.Equal(2, session.Nodes.Length);

				var page = session.Page;
				session.Notebook.CurrentNodeId = b.Id;
				session.Menu("nodeDuplicateInNewPageMenuItem_Click");
				// Duplicating into a new page switches the current page to that page, which holds
				// only the copy.
				Assert.NotEqual(page.Id, session.Page.Id);
				Assert.Equal(new[] { "b" }, session.Nodes.Select(session.Body));
				session.Undo();
				// After Undo only one Page remains in the repository cache.
				Assert.Single(session.Repository.CacheAll<Page>());

				session.Notebook.CurrentNodeId = b.Id;
				session.Menu("nodeDeleteMenuItem_Click");
				Assert.Equal(new[] { "a" }, session.Nodes.Select(session.Body));
				session.Undo();
				Assert.Equal(new[] { "a", "b" }, session.Nodes.Select(session.Body));
			}
		}

		[Fact]
		public void CutCopyPasteAndCopyAsText() {
			using (var session = new Session()) {
				var a = session.Add(1, 0, "a");
				session.Add(2, 3, "b");
				var menu = AppSession.Get<ContextMenuStrip>(session.Control, "nodeContextMenuStrip");
				var paste = AppSession.Get<ToolStripMenuItem>(session.Control, "nodePasteMenuItem");
				// Opens the node menu over cell (3,6), reads whether Paste is enabled, and closes
				// the menu again.
				Func<bool> pasteEnabled = () => {
					session.Screen.PerformMouseMove(session.Cell(3, 6));
					menu.Show(session.ScreenControl, System.Drawing.Point.Empty);
					// Mono tells the control the pointer left it, as the menu opens over it.
					typeof(WidgetScreenControl).GetMethod("OnMouseLeave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(session.ScreenControl, new object[] { EventArgs.Empty });
					AppSession.Pump();
					bool enabled = paste.Enabled;
					menu.Close();
					return enabled;
				};

				Clipboard.SetText("plain text");
				// Plain text on the clipboard does not enable node paste.
				Assert.False(pasteEnabled());

				session.Menu("nodeSelectAllMenuItem_Click");
				session.Menu("nodeCopyAsTextMenuItem_Click");
				Assert.Equal("a\n\n\n\tb", Clipboard.GetText().Replace("\r\n", "\n"));

				session.Menu("nodeCopyMenuItem_Click");
				Assert.True(pasteEnabled());
				session.Menu("nodeClearSelectionMenuItem_Click");
				// With no current node and no selection, paste goes to the pointer cell.
				session.Notebook.CurrentNodeId = 0;
				session.Screen.PerformMouseMove(session.Cell(3, 6));
				session.Menu("nodePasteMenuItem_Click");
				Assert.Equal(new[] { new Vector2I(4, 6), new Vector2I(5, 9) }, session.Nodes.Skip(2).Select(node => node.Location));
				session.Undo();
				Assert.Equal(2, session.Nodes.Length);

				session.Notebook.CurrentNodeId = a.Id;
				session.Menu("nodeCutMenuItem_Click");
				Assert.Equal(new[] { "b" }, session.Nodes.Select(session.Body));
				session.Notebook.CurrentNodeId = session.Node("b").Id;
				session.Menu("nodePasteMenuItem_Click");
				Assert.Equal(new Vector2I(2, 3), session.Node("a").Location);
				session.Undo();
				// Two undos take back the paste and then the cut.
				session.Undo();
				Assert.Equal(new[] { "a", "b" }, session.Nodes.Select(session.Body));
			}
		}

		[Fact]
		public void NodeInformationFollowsTheCurrentNode() {
			using (var session = new Session()) {
				var a = session.Add(1, 0, "a");
				var b = session.Add(1, 2, "b");
				var info = AppSession.Get<NodeInfoView>(session.Notebook, "nodeInfoView");
				// The info view follows the current node; after the two Adds it shows b.
				Assert.Equal(b.Id, info.CurrentNodeId);
				session.Key(KeyCode.K);
				Assert.Equal(a.Id, info.CurrentNodeId);
				var shown = info.Size;
				session.Click(session.Cell(10, 10));
				Assert.Equal(0, info.CurrentNodeId);
				// A click on an empty cell clears the current node to 0, and the view's size
				// changes with it.
				Assert.NotEqual(shown, info.Size);
			}
		}
	}
}
