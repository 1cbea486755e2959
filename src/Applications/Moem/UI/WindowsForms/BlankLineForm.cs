/*
 * A dialog that asks for a minimum and a maximum blank-line count through two numeric up-down
 * controls and keeps the pair consistent. Raising the minimum above the maximum pulls the maximum
 * up to match, and lowering the maximum below the minimum pulls the minimum down. OK is enabled
 * only while the minimum does not exceed the maximum. Layout, text and limits come from the form's
 * resources, and the caller reads the result through the two properties.
 */
using System;
using System.Windows.Forms;

namespace CysaTor.Applications.Moem.UI.WindowsForms {

internal class BlankLineForm : Form {

public BlankLineForm(App app) {
	if (app == null) {
		throw new ArgumentNullException("app");
	}
	this.App = app;
	this.InitializeComponent();
	// Layout is suspended while the font and icon are applied, then resumed in finally even if one
	// of them throws.
	this.SuspendLayout();
	try {
		this.Font = System.Drawing.SystemFonts.MenuFont;
		this.App.InstallWindowIcon(this);
		this.UpdateAcceptButtonEnabled();
	} finally {
		this.ResumeLayout(false);
	}
} // ctor

[System.ComponentModel.Browsable(false)]
public App App {
	get;
	private set;
} // App

[System.ComponentModel.Browsable(false)]
public Int32 MinBlankLineCount {
	get {
		// The control's decimal value is truncated to Int32 on read.
		return (Int32)this.minBlankLineCountUpDown.Value;
	}
	set {
		// NumericUpDown throws ArgumentOutOfRangeException for a value outside its Minimum and
		// Maximum.
		this.minBlankLineCountUpDown.Value = (Decimal)value;
	}
}

[System.ComponentModel.Browsable(false)]
public Int32 MaxBlankLineCount {
	get {
		return (Int32)this.maxBlankLineCountUpDown.Value;
	}
	set {
		this.maxBlankLineCountUpDown.Value = (Decimal)value;
	}
}

protected override void Dispose(Boolean disposing) {
	try {
		if (disposing) {
			DisposableHelper.Dispose(this.components);
		}
	} finally {
		base.Dispose(disposing);
	}
} // Dispose

private void UpdateAcceptButtonEnabled() {
	this.acceptButton.Enabled = this.MinBlankLineCount <= this.MaxBlankLineCount;
}

private void minBlankLineCountUpDown_ValueChanged(object sender, EventArgs e) {
	if (this.MaxBlankLineCount < this.MinBlankLineCount) {
		// This assignment raises the other control's ValueChanged. That handler finds the pair
		// already in order and only refreshes the button.
		this.MaxBlankLineCount = this.MinBlankLineCount;
	}
	this.UpdateAcceptButtonEnabled();
}

private void maxBlankLineCountUpDown_ValueChanged(object sender, EventArgs e) {
	if (this.MinBlankLineCount > this.MaxBlankLineCount) {
		this.MinBlankLineCount = this.MaxBlankLineCount;
	}
	this.UpdateAcceptButtonEnabled();
}

private void InitializeComponent() {
	System.ComponentModel.ComponentResourceManager resources =
		new System.ComponentModel.ComponentResourceManager(typeof(BlankLineForm));
	this.blankLineCountPanel = new System.Windows.Forms.FlowLayoutPanel();
	this.minBlankLineCountLabel = new System.Windows.Forms.Label();
	this.minBlankLineCountUpDown = new System.Windows.Forms.NumericUpDown();
	this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
	this.acceptButton = new System.Windows.Forms.Button();
	this.cancelButton = new System.Windows.Forms.Button();
	this.mainPanel = new System.Windows.Forms.TableLayoutPanel();
	this.maxBlankLineCountLabel = new System.Windows.Forms.Label();
	this.maxBlankLineCountUpDown = new System.Windows.Forms.NumericUpDown();
	this.blankLineCountPanel.SuspendLayout();
	((System.ComponentModel.ISupportInitialize)(this.minBlankLineCountUpDown)).BeginInit();
	this.buttonPanel.SuspendLayout();
	this.mainPanel.SuspendLayout();
	((System.ComponentModel.ISupportInitialize)(this.maxBlankLineCountUpDown)).BeginInit();
	this.SuspendLayout();
	// 
	// blankLineCountPanel
	// 
	resources.ApplyResources(this.blankLineCountPanel, "blankLineCountPanel");
	this.blankLineCountPanel.Controls.Add(this.minBlankLineCountLabel);
	this.blankLineCountPanel.Controls.Add(this.minBlankLineCountUpDown);
	this.blankLineCountPanel.Controls.Add(this.maxBlankLineCountLabel);
	this.blankLineCountPanel.Controls.Add(this.maxBlankLineCountUpDown);
	this.blankLineCountPanel.Name = "blankLineCountPanel";
	// 
	// minBlankLineCountLabel
	// 
	resources.ApplyResources(this.minBlankLineCountLabel, "minBlankLineCountLabel");
	this.minBlankLineCountLabel.Name = "minBlankLineCountLabel";
	// 
	// minBlankLineCountUpDown
	// 
	resources.ApplyResources(this.minBlankLineCountUpDown, "minBlankLineCountUpDown");
	this.minBlankLineCountUpDown.Name = "minBlankLineCountUpDown";
	this.minBlankLineCountUpDown.ValueChanged += new System.EventHandler(this.minBlankLineCountUpDown_ValueChanged);
	// 
	// buttonPanel
	// 
	resources.ApplyResources(this.buttonPanel, "buttonPanel");
	this.buttonPanel.Controls.Add(this.acceptButton);
	this.buttonPanel.Controls.Add(this.cancelButton);
	this.buttonPanel.Name = "buttonPanel";
	// 
	// acceptButton
	// 
	this.acceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;
	resources.ApplyResources(this.acceptButton, "acceptButton");
	this.acceptButton.Name = "acceptButton";
	this.acceptButton.UseVisualStyleBackColor = true;
	// 
	// cancelButton
	// 
	this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	resources.ApplyResources(this.cancelButton, "cancelButton");
	this.cancelButton.Name = "cancelButton";
	this.cancelButton.UseVisualStyleBackColor = true;
	// 
	// mainPanel
	// 
	resources.ApplyResources(this.mainPanel, "mainPanel");
	this.mainPanel.Controls.Add(this.buttonPanel, 0, 1);
	this.mainPanel.Controls.Add(this.blankLineCountPanel, 0, 0);
	this.mainPanel.Name = "mainPanel";
	// 
	// maxBlankLineCountLabel
	// 
	resources.ApplyResources(this.maxBlankLineCountLabel, "maxBlankLineCountLabel");
	this.maxBlankLineCountLabel.Name = "maxBlankLineCountLabel";
	// 
	// maxBlankLineCountUpDown
	// 
	resources.ApplyResources(this.maxBlankLineCountUpDown, "maxBlankLineCountUpDown");
	this.maxBlankLineCountUpDown.Name = "maxBlankLineCountUpDown";
	this.maxBlankLineCountUpDown.ValueChanged += new System.EventHandler(this.maxBlankLineCountUpDown_ValueChanged);
	// 
	// BlankLineForm
	// 
	this.AcceptButton = this.acceptButton;
	resources.ApplyResources(this, "$this");
	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	this.CancelButton = this.cancelButton;
	this.Controls.Add(this.mainPanel);
	this.MaximizeBox = false;
	this.MinimizeBox = false;
	this.Name = "BlankLineForm";
	this.ShowInTaskbar = false;
	this.blankLineCountPanel.ResumeLayout(false);
	this.blankLineCountPanel.PerformLayout();
	((System.ComponentModel.ISupportInitialize)(this.minBlankLineCountUpDown)).EndInit();
	this.buttonPanel.ResumeLayout(false);
	this.mainPanel.ResumeLayout(false);
	this.mainPanel.PerformLayout();
	((System.ComponentModel.ISupportInitialize)(this.maxBlankLineCountUpDown)).EndInit();
	this.ResumeLayout(false);
	this.PerformLayout();
}

private System.ComponentModel.IContainer components;
private FlowLayoutPanel blankLineCountPanel;
private Label minBlankLineCountLabel;
private NumericUpDown minBlankLineCountUpDown;
private FlowLayoutPanel buttonPanel;
private Button acceptButton;
private Button cancelButton;
private TableLayoutPanel mainPanel;
private Label maxBlankLineCountLabel;
private NumericUpDown maxBlankLineCountUpDown;

} // class BlankLineForm

} // namespace CysaTor.Applications.Moem.UI.WindowsForms
