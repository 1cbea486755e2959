/*
 * Drives a ListView of 50 items, the root widget of a WidgetScreen that shows ten rows, with
 * simulated keys, clicks and wheel turns, and checks its current and top item indexes.
 * ItemSelector fills each item's text from its index.
 */
using System;
using CysaTor.Geometry;
using CysaTor.UI.Framework;
using CysaTor.UI.Framework.Widgets;
using CysaTor.UI.Windows;
using CysaTor.Win32.Gdi;
using Xunit;

namespace CysaTor.Tests {
	public class ListViewTests : IDisposable {
		private readonly Font font = new Font("DejaVu Sans", 10f);
		private readonly WidgetScreen screen = new WidgetScreen();
		private readonly ListView listView = new ListView();

		public ListViewTests() {
			this.listView.Font = this.font;
			this.listView.ColumnHeaderStyle = ListViewColumnHeaderStyle.None;
			this.listView.ColumnHeaders.Add(new ListViewColumnHeader() { Text = "Name" });
			this.listView.ItemSelector = item => item.Texts.Add("Item " + item.Index);
			this.listView.ItemCount = 50;
			this.screen.RootWidget = this.listView;
			// Room for ten rows and the border.
			this.screen.Size = new Vector2I(200, (this.listView.ItemHeight * 10) + 2);
			this.screen.FocusedWidget = this.listView;
		}

		public void Dispose() {
			this.font.Dispose();
		}

		private void Click(int row) {
			// The y is the one-pixel top border plus the rows above plus half a row, so the click
			// lands mid-row: with an ItemHeight of 20, row 3 gives 1 + 60 + 10 = 71.
			var point = new Vector2I(40, 1 + (row * this.listView.ItemHeight) + (this.listView.ItemHeight / 2));
			this.screen.PerformMouseMove(point);
			this.screen.PerformMouseDown(point, MouseButton.Primary);
			this.screen.PerformMouseUp(point, MouseButton.Primary);
		}

		[Fact]
		public void KeysMoveTheCurrentItemAndScrollToIt() {
			this.screen.PerformKeyDown(KeyCode.ArrowDown);
			this.screen.PerformKeyDown(KeyCode.ArrowDown);
			// Two presses are expected to reach index 1, so the first press lands on item 0.
			Assert.Equal(1, this.listView.CurrentItemIndex);

			this.screen.PerformKeyDown(KeyCode.End);
			Assert.Equal(49, this.listView.CurrentItemIndex);
			// Reaching the last item scrolls the list so that it is in view, with the top row past
			// item 30.
			Assert.True(this.listView.TopItemIndex > 30);

			this.screen.PerformKeyDown(KeyCode.Home);
			Assert.Equal(0, this.listView.TopItemIndex);
			this.screen.PerformKeyDown(KeyCode.PageDown);
			// From item 0, PageDown moves to item 9, the last of the ten visible rows.
			Assert.Equal(9, this.listView.CurrentItemIndex);
		}

		[Fact]
		public void ClickSelectsTheRowUnderThePointerAfterScrolling() {
			this.Click(3);
			Assert.Equal(3, this.listView.CurrentItemIndex);

			this.screen.PerformMouseWheel(new Vector2I(40, 20), -5);
			Assert.Equal(5, this.listView.TopItemIndex);
			this.Click(2);
			// After the wheel scrolls the top item to 5, the second visible row from the top is
			// item 5 + 2 = 7.
			Assert.Equal(7, this.listView.CurrentItemIndex);
		}
	}
}
