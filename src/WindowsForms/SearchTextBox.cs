using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// A text box with a clear button at its right. SearchInvoked is raised on every change of the
	/// text, including the one the clear button makes. Text, focus and PreviewKeyDown are those of
	/// the inner text box.
	/// </summary>
	public class SearchTextBox : UserControl
	{
		private TextBox textBox;
		private Button clearButton;

		public SearchTextBox()
		{
			textBox = new TextBox();
			clearButton = new Button();
			SuspendLayout();

			textBox.Dock = DockStyle.Fill;
			textBox.TextChanged += textBox_TextChanged;
			textBox.PreviewKeyDown += textBox_PreviewKeyDown;

			clearButton.Dock = DockStyle.Right;
			clearButton.FlatStyle = FlatStyle.Flat;
			clearButton.FlatAppearance.BorderSize = 0;
			clearButton.TabStop = false;
			clearButton.Width = textBox.PreferredHeight;
			clearButton.Click += clearButton_Click;

			Controls.Add(textBox);
			Controls.Add(clearButton);
			Size = new Size(160, textBox.PreferredHeight);
			ResumeLayout(false);
		}

		public event EventHandler SearchInvoked;

		public override string Text
		{
			get { return textBox.Text; }
			set { textBox.Text = value; }
		}

		[Browsable(false)]
		public Image ClearButtonImage
		{
			get { return clearButton.Image; }
			set { clearButton.Image = value; }
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			textBox.Focus();
		}

		protected virtual void OnSearchInvoked(EventArgs e)
		{
			EventHandler handler = SearchInvoked;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void textBox_TextChanged(object sender, EventArgs e)
		{
			OnSearchInvoked(EventArgs.Empty);
		}

		private void textBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			OnPreviewKeyDown(e);
		}

		private void clearButton_Click(object sender, EventArgs e)
		{
			textBox.Clear();
			textBox.Focus();
		}
	}
}
