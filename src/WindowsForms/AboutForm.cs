using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// Shows the title, version, copyright and description of an application.
	/// </summary>
	public class AboutForm : Form
	{
		private FlowLayoutPanel mainPanel;
		private Label titleLabel;
		private Label versionLabel;
		private Label copyrightLabel;
		private Label descriptionLabel;
		private Button closeButton;

		public AboutForm(AppInfo app)
		{
			if (app == null)
			{
				throw new ArgumentNullException("app");
			}

			// Must come first, because the labels assigned below are created here.
			InitializeComponent();

			// The description is read from the entry assembly, like the rest of AppInfo.
			Assembly assembly = Assembly.GetEntryAssembly();
			AssemblyDescriptionAttribute description = (assembly != null)
				? (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute))
				: null;
			titleLabel.Text = app.Title;
			versionLabel.Text = app.Version.ToString();
			copyrightLabel.Text = app.Copyright;
			// With no entry assembly or no description attribute, the label is left empty instead
			// of failing.
			descriptionLabel.Text = (description != null) ? description.Description : String.Empty;
		}

		public string CloseButtonText
		{
			set { closeButton.Text = value; }
		}

		private void InitializeComponent()
		{
			mainPanel = new FlowLayoutPanel();
			titleLabel = new Label();
			versionLabel = new Label();
			copyrightLabel = new Label();
			descriptionLabel = new Label();
			closeButton = new Button();
			mainPanel.SuspendLayout();
			SuspendLayout();
			// 
			// mainPanel
			// 
			mainPanel.AutoSize = true;
			mainPanel.FlowDirection = FlowDirection.TopDown;
			mainPanel.Location = new Point(12, 12);
			mainPanel.Controls.AddRange(new Control[] { titleLabel, versionLabel, copyrightLabel, descriptionLabel, closeButton });
			titleLabel.AutoSize = true;
			versionLabel.AutoSize = true;
			copyrightLabel.AutoSize = true;
			descriptionLabel.AutoSize = true;
			descriptionLabel.MaximumSize = new Size(360, 0);
			descriptionLabel.Margin = new Padding(3, 9, 3, 9);
			closeButton.AutoSize = true;
			closeButton.DialogResult = DialogResult.Cancel;
			// 
			// AboutForm
			// 
			AcceptButton = closeButton;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			CancelButton = closeButton;
			Controls.Add(mainPanel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Padding = new Padding(12);
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			mainPanel.ResumeLayout(false);
			mainPanel.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
