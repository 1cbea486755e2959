/*
 * Dialog that edits the editor font, the activation hotkey and the notify-icon option. The
 * constructor copies the current settings into the controls, and edits stay there and in
 * currentFont until the accept button's Click handler writes them into App.Settings. Nothing else
 * in the form writes settings. Every control change re-checks whether the accept button may be
 * enabled.
 */
using System;
using CysaTor.Applications.Moem.UI.WindowsForms.Dock;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
	internal class OptionsForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.FlowLayoutPanel buttonPanel;
		private System.Windows.Forms.Button acceptButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.GroupBox dockGroupBox;
		private CysaTor.WindowsForms.HotkeyBox hotkeyBox;
		private System.Windows.Forms.CheckBox showOnHotkeyCheckBox;
		private System.Windows.Forms.CheckBox alwaysShowNotifyIconCheckBox;
		private System.Windows.Forms.Label fontLabel;
		private System.Windows.Forms.Button changeFontButton;
		private System.Windows.Forms.FlowLayoutPanel fontPanel;
		private System.Windows.Forms.TableLayoutPanel mainPanel;
		private System.Windows.Forms.GroupBox fontGroupBox;
		private System.Windows.Forms.FlowLayoutPanel dockPanel;
		/// <summary>
		/// Font chosen in the dialog but not yet applied. It starts as the saved editor font and
		/// reaches settings only in acceptButton_Click.
		/// </summary>
		private System.Drawing.Font currentFont;

		public OptionsForm(App app)
		{
			if (app == null)
				throw new ArgumentNullException("app");

			this.App      = app;
			currentFont   = this.App.Settings.EditorFont.Font;

			InitializeComponent();

			// InitializeComponent sets Font to null, so the menu font is applied afterwards.
			// Layout is suspended so that the font and icon changes don't each trigger a layout
			// pass.
			SuspendLayout();
			try
			{
				Font = System.Drawing.SystemFonts.MenuFont;
				this.App.InstallWindowIcon(this);
			}
			finally { ResumeLayout(false); }
			MinimumSize = new System.Drawing.Size(360, 240);

			UpdateFontField(this.App.Settings.EditorFont.Font);
			UpdateDockField(this.App.Settings.Dock);
			UpdateAcceptButtonEnabled();
		}

		public App App { get; private set; }

		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
					DisposableHelper.Dispose(components);
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private void UpdateFontField(System.Drawing.Font font)
		{
			fontLabel.Font = font;
			// A font named X at 9.75 points is shown as "X - 9.75 pt". The label is also drawn in
			// that font as a preview.
			fontLabel.Text = String.Format(null, "{0} - {1} pt", font.Name, font.SizeInPoints);
		}

		private void UpdateDockField(DockSettings settings)
		{
			showOnHotkeyCheckBox.Checked = settings.ActivationHotkey.Enabled;
			// The hotkey box is editable only while the show-on-hotkey box is checked; the
			// CheckedChanged handler keeps this in step later.
			hotkeyBox.Enabled            = showOnHotkeyCheckBox.Checked;
			hotkeyBox.SetHotkeyValue(settings.ActivationHotkey.ModifierKeys, settings.ActivationHotkey.Key);
			alwaysShowNotifyIconCheckBox.Checked = settings.AlwaysShowNotifyIcon;
		}

		private void UpdateAcceptButtonEnabled()
		{
			// Accept is allowed when the hotkey is switched off, or when the typed modifier and
			// key form a valid hotkey. This stops an enabled but invalid hotkey from being saved.
			acceptButton.Enabled = !showOnHotkeyCheckBox.Checked || CysaTor.WindowsForms.Hotkey.IsValidHotkey(hotkeyBox.HotkeyModifierKeys, hotkeyBox.Key);
		}

		private void changeFontButton_Click(object sender, EventArgs e)
		{
			// A null result leaves the pending font and the label unchanged.
			System.Drawing.Font font = App.MainForm.ShowFontDialog(this, currentFont);
			if(font != null)
			{
				currentFont = font;
				UpdateFontField(font);
				UpdateAcceptButtonEnabled();
			}
		}

		private void showOnHotkeyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			hotkeyBox.Enabled = showOnHotkeyCheckBox.Checked;
			UpdateAcceptButtonEnabled();
		}

		private void hotkeyBox_HotkeyValueChanged(object sender, EventArgs e)
		{
			UpdateAcceptButtonEnabled();
		}

		private void alwaysShowNotifyIconCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			UpdateAcceptButtonEnabled();
		}

		private void acceptButton_Click(object sender, EventArgs e)
		{
			// The button's DialogResult is OK, so the form closes after these writes. The font and
			// every dock setting are copied in one go, whether or not they changed.
			App.Settings.EditorFont.Font                      = currentFont;
			App.Settings.Dock.ActivationHotkey.Enabled        = showOnHotkeyCheckBox.Checked;
			App.Settings.Dock.ActivationHotkey.ModifierKeys   = hotkeyBox.HotkeyModifierKeys;
			App.Settings.Dock.ActivationHotkey.Key            = hotkeyBox.Key;
			App.Settings.Dock.AlwaysShowNotifyIcon            = alwaysShowNotifyIconCheckBox.Checked;
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
			this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.acceptButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.dockGroupBox = new System.Windows.Forms.GroupBox();
			this.dockPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.showOnHotkeyCheckBox = new System.Windows.Forms.CheckBox();
			this.hotkeyBox = new CysaTor.WindowsForms.HotkeyBox();
			this.alwaysShowNotifyIconCheckBox = new System.Windows.Forms.CheckBox();
			this.fontLabel = new System.Windows.Forms.Label();
			this.changeFontButton = new System.Windows.Forms.Button();
			this.fontPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.mainPanel = new System.Windows.Forms.TableLayoutPanel();
			this.fontGroupBox = new System.Windows.Forms.GroupBox();
			this.buttonPanel.SuspendLayout();
			this.dockGroupBox.SuspendLayout();
			this.dockPanel.SuspendLayout();
			this.fontPanel.SuspendLayout();
			this.mainPanel.SuspendLayout();
			this.fontGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonPanel
			// 
			resources.ApplyResources(this.buttonPanel, "buttonPanel");
			this.buttonPanel.BackgroundImage = null;
			this.buttonPanel.Controls.Add(this.acceptButton);
			this.buttonPanel.Controls.Add(this.cancelButton);
			this.buttonPanel.Font = null;
			this.buttonPanel.Name = "buttonPanel";
			// 
			// acceptButton
			// 
			resources.ApplyResources(this.acceptButton, "acceptButton");
			this.acceptButton.BackgroundImage = null;
			this.acceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.acceptButton.Font = null;
			this.acceptButton.Name = "acceptButton";
			this.acceptButton.UseVisualStyleBackColor = true;
			this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.BackgroundImage = null;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Font = null;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// dockGroupBox
			// 
			resources.ApplyResources(this.dockGroupBox, "dockGroupBox");
			this.dockGroupBox.BackgroundImage = null;
			this.dockGroupBox.Controls.Add(this.dockPanel);
			this.dockGroupBox.Font = null;
			this.dockGroupBox.Name = "dockGroupBox";
			this.dockGroupBox.TabStop = false;
			// 
			// dockPanel
			// 
			resources.ApplyResources(this.dockPanel, "dockPanel");
			this.dockPanel.BackgroundImage = null;
			this.dockPanel.Controls.Add(this.showOnHotkeyCheckBox);
			this.dockPanel.Controls.Add(this.hotkeyBox);
			this.dockPanel.Controls.Add(this.alwaysShowNotifyIconCheckBox);
			this.dockPanel.Font = null;
			this.dockPanel.Name = "dockPanel";
			// 
			// showOnHotkeyCheckBox
			// 
			resources.ApplyResources(this.showOnHotkeyCheckBox, "showOnHotkeyCheckBox");
			this.showOnHotkeyCheckBox.BackgroundImage = null;
			this.showOnHotkeyCheckBox.Font = null;
			this.showOnHotkeyCheckBox.Name = "showOnHotkeyCheckBox";
			this.showOnHotkeyCheckBox.UseVisualStyleBackColor = true;
			this.showOnHotkeyCheckBox.CheckedChanged += new System.EventHandler(this.showOnHotkeyCheckBox_CheckedChanged);
			// 
			// hotkeyBox
			// 
			resources.ApplyResources(this.hotkeyBox, "hotkeyBox");
			this.hotkeyBox.BackgroundImage = null;
			this.hotkeyBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.hotkeyBox.Font = null;
			this.hotkeyBox.Name = "hotkeyBox";
			this.hotkeyBox.HotkeyValueChanged += new System.EventHandler(this.hotkeyBox_HotkeyValueChanged);
			// 
			// alwaysShowNotifyIconCheckBox
			// 
			resources.ApplyResources(this.alwaysShowNotifyIconCheckBox, "alwaysShowNotifyIconCheckBox");
			this.alwaysShowNotifyIconCheckBox.BackgroundImage = null;
			this.alwaysShowNotifyIconCheckBox.Font = null;
			this.alwaysShowNotifyIconCheckBox.Name = "alwaysShowNotifyIconCheckBox";
			this.alwaysShowNotifyIconCheckBox.UseVisualStyleBackColor = true;
			this.alwaysShowNotifyIconCheckBox.CheckedChanged += new System.EventHandler(this.alwaysShowNotifyIconCheckBox_CheckedChanged);
			// 
			// fontLabel
			// 
			resources.ApplyResources(this.fontLabel, "fontLabel");
			this.fontLabel.BackColor = System.Drawing.SystemColors.Window;
			this.fontLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.fontLabel.Font = null;
			this.fontLabel.Name = "fontLabel";
			// 
			// changeFontButton
			// 
			resources.ApplyResources(this.changeFontButton, "changeFontButton");
			this.changeFontButton.BackgroundImage = null;
			this.changeFontButton.Font = null;
			this.changeFontButton.Name = "changeFontButton";
			this.changeFontButton.UseVisualStyleBackColor = true;
			this.changeFontButton.Click += new System.EventHandler(this.changeFontButton_Click);
			// 
			// fontPanel
			// 
			resources.ApplyResources(this.fontPanel, "fontPanel");
			this.fontPanel.BackgroundImage = null;
			this.fontPanel.Controls.Add(this.fontLabel);
			this.fontPanel.Controls.Add(this.changeFontButton);
			this.fontPanel.Font = null;
			this.fontPanel.Name = "fontPanel";
			// 
			// mainPanel
			// 
			resources.ApplyResources(this.mainPanel, "mainPanel");
			this.mainPanel.BackgroundImage = null;
			this.mainPanel.Controls.Add(this.fontGroupBox, 0, 0);
			this.mainPanel.Controls.Add(this.dockGroupBox, 0, 1);
			this.mainPanel.Controls.Add(this.buttonPanel, 0, 2);
			this.mainPanel.Font = null;
			this.mainPanel.Name = "mainPanel";
			// 
			// fontGroupBox
			// 
			resources.ApplyResources(this.fontGroupBox, "fontGroupBox");
			this.fontGroupBox.BackgroundImage = null;
			this.fontGroupBox.Controls.Add(this.fontPanel);
			this.fontGroupBox.Font = null;
			this.fontGroupBox.Name = "fontGroupBox";
			this.fontGroupBox.TabStop = false;
			// 
			// OptionsForm
			// 
			this.AcceptButton = this.acceptButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.mainPanel);
			this.Font = null;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.ShowInTaskbar = false;
			this.buttonPanel.ResumeLayout(false);
			this.dockGroupBox.ResumeLayout(false);
			this.dockGroupBox.PerformLayout();
			this.dockPanel.ResumeLayout(false);
			this.dockPanel.PerformLayout();
			this.fontPanel.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			this.mainPanel.PerformLayout();
			this.fontGroupBox.ResumeLayout(false);
			this.fontGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
