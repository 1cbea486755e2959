using System.Drawing;
using System.Windows.Forms;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// A modal message shown while work runs elsewhere. It has no close box: the host closes it
	/// when the work is done.
	/// </summary>
	public class ProgressForm : Form
	{
		private Label messageLabel;

		public ProgressForm()
		{
			InitializeComponent();
		}

		public string Message
		{
			set { messageLabel.Text = value; }
		}

		private void InitializeComponent()
		{
			messageLabel = new Label();
			SuspendLayout();
			// 
			// messageLabel
			// 
			messageLabel.Dock = DockStyle.Fill;
			messageLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// ProgressForm
			// 
			ClientSize = new Size(320, 90);
			ControlBox = false;
			Controls.Add(messageLabel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Padding = new Padding(12);
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ResumeLayout(false);
		}
	}
}
