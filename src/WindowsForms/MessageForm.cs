/*
 * Keeps a list view of MessageEntry rows, each tagged with its entry so that Copy can write the
 * full body. AppendMessages batches rows between BeginUpdate and EndUpdate. The body column is
 * resized on every client-size change to fill the width left by the time column.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// The message log: one row per message with its time, icon and text (its lines joined). Copy
	/// puts the selected messages, or all of them when none is selected, on the clipboard in
	/// full; Clear empties the list and raises MessageCleared. The host sets the texts.
	/// </summary>
	public class MessageForm : Form
	{
		private Label messageLabel;
		private ListView messageListView;
		private ColumnHeader timeColumnHeader;
		private ColumnHeader bodyColumnHeader;
		private ImageList iconImageList;
		private FlowLayoutPanel buttonPanel;
		private Button copyButton;
		private Button clearButton;
		private Button closeButton;

		public MessageForm()
		{
			InitializeComponent();
		}

		public event EventHandler MessageCleared;

		public string MessageLabelText
		{
			set { messageLabel.Text = value; }
		}

		public string CopyButtonText
		{
			set { copyButton.Text = value; }
		}

		public string ClearButtonText
		{
			set { clearButton.Text = value; }
		}

		public string CloseButtonText
		{
			set { closeButton.Text = value; }
		}

		public void AppendMessage(MessageEntry entry)
		{
			if (entry == null)
			{
				throw new ArgumentNullException("entry");
			}

			// Splitting on CR and LF and dropping empty pieces folds a multi-line body into one
			// row, so "a\r\n\r\nb" shows as "a b".
			string body = String.Join(" ", entry.Body.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
			// ImageKey is the icon's enum name, matching the keys added to iconImageList; Tag
			// keeps the entry for copying.
			ListViewItem item = new ListViewItem(entry.CreationTime.ToString(CultureInfo.CurrentCulture))
			{
				ImageKey = entry.Icon.ToString(),
				Tag = entry
			};
			item.SubItems.Add(body);
			messageListView.Items.Add(item);
			item.EnsureVisible();
		}

		public void AppendMessages(IEnumerable<MessageEntry> entries)
		{
			if (entries == null)
			{
				throw new ArgumentNullException("entries");
			}

			messageListView.BeginUpdate();
			// EndUpdate runs even when AppendMessage throws on a null entry, so the list is not
			// left frozen; rows added before that entry stay.
			try
			{
				foreach (MessageEntry entry in entries)
				{
					AppendMessage(entry);
				}
			}
			finally
			{
				messageListView.EndUpdate();
			}
		}

		protected virtual void OnMessageCleared(EventArgs e)
		{
			EventHandler handler = MessageCleared;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The image list is released only on explicit disposal, and the base disposal
				// always follows.
				if (disposing)
				{
					DisposableHelper.Dispose(iconImageList);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private void copyButton_Click(object sender, EventArgs e)
		{
			System.Collections.IEnumerable items = (messageListView.SelectedItems.Count != 0)
				? (System.Collections.IEnumerable)messageListView.SelectedItems
				: messageListView.Items;
			StringBuilder buffer = new StringBuilder();
			foreach (ListViewItem item in items)
			{
				MessageEntry entry = (MessageEntry)item.Tag;
				// Each message writes its time line, then its body with its line breaks kept.
				buffer.AppendLine(item.Text);
				buffer.AppendLine(entry.Body);
			}
			// When there are no rows, the clipboard is left untouched.
			if (buffer.Length != 0)
			{
				ClipboardHelper.SetText(buffer.ToString());
			}
		}

		private void clearButton_Click(object sender, EventArgs e)
		{
			messageListView.Items.Clear();
			OnMessageCleared(EventArgs.Empty);
		}

		private void closeButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void messageListView_ClientSizeChanged(object sender, EventArgs e)
		{
			// A client width of 480 gives 480 - 140 = 340; any width below 240 gives 100, the
			// floor.
			bodyColumnHeader.Width = Math.Max(messageListView.ClientSize.Width - timeColumnHeader.Width, 100);
		}

		private void InitializeComponent()
		{
			messageLabel = new Label();
			messageListView = new ListView();
			timeColumnHeader = new ColumnHeader();
			bodyColumnHeader = new ColumnHeader();
			iconImageList = new ImageList();
			buttonPanel = new FlowLayoutPanel();
			copyButton = new Button();
			clearButton = new Button();
			closeButton = new Button();
			buttonPanel.SuspendLayout();
			SuspendLayout();
			// 
			// messageLabel
			// 
			messageLabel.AutoSize = true;
			messageLabel.Dock = DockStyle.Top;
			messageLabel.Padding = new Padding(0, 0, 0, 3);
			// 
			// iconImageList
			// 
			iconImageList.ColorDepth = ColorDepth.Depth32Bit;
			iconImageList.ImageSize = new Size(16, 16);
			iconImageList.Images.Add(MessageEntryIcon.Information.ToString(), SystemIcons.Information);
			iconImageList.Images.Add(MessageEntryIcon.Error.ToString(), SystemIcons.Error);
			// 
			// messageListView
			// 
			timeColumnHeader.Width = 140;
			messageListView.Columns.AddRange(new ColumnHeader[] { timeColumnHeader, bodyColumnHeader });
			messageListView.Dock = DockStyle.Fill;
			messageListView.FullRowSelect = true;
			messageListView.HeaderStyle = ColumnHeaderStyle.None;
			messageListView.HideSelection = false;
			messageListView.SmallImageList = iconImageList;
			messageListView.View = View.Details;
			messageListView.ClientSizeChanged += messageListView_ClientSizeChanged;
			// 
			// buttonPanel
			// 
			buttonPanel.AutoSize = true;
			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.FlowDirection = FlowDirection.RightToLeft;
			buttonPanel.Controls.Add(closeButton);
			buttonPanel.Controls.Add(clearButton);
			buttonPanel.Controls.Add(copyButton);
			copyButton.AutoSize = true;
			copyButton.Click += copyButton_Click;
			clearButton.AutoSize = true;
			clearButton.Click += clearButton_Click;
			closeButton.AutoSize = true;
			closeButton.Click += closeButton_Click;
			// 
			// MessageForm
			// 
			CancelButton = closeButton;
			ClientSize = new Size(480, 300);
			Controls.Add(messageListView);
			Controls.Add(buttonPanel);
			Controls.Add(messageLabel);
			Font = SystemFonts.MenuFont;
			MinimumSize = new Size(320, 200);
			Padding = new Padding(6);
			ShowInTaskbar = false;
			buttonPanel.ResumeLayout(false);
			buttonPanel.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
