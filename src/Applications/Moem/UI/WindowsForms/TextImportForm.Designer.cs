/// <summary>
/// This file is a C# source file.
/// </summary>
namespace CysaTor.Applications.Moem.UI.WindowsForms {
	partial class TextImportForm {
		/// <summary>
		/// This field stores a reference to object that had its properties generated using the Designer view.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// This method initializes the form and containing objects.
		/// </summary>
		private void InitializeComponent () {
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof(TextImportForm));
			this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.acceptButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.mainPanel = new System.Windows.Forms.TableLayoutPanel();
			this.bodyPanel = new System.Windows.Forms.TableLayoutPanel();
			this.textBox = new Sgry.Azuki.Windows.AzukiControl();
			this.bodyLabel = new System.Windows.Forms.Label();
			this.timestampPanel = new System.Windows.Forms.TableLayoutPanel();
			this.modificationTimeLabel = new System.Windows.Forms.Label();
			this.creationTimeLabel = new System.Windows.Forms.Label();
			this.pathPanel = new System.Windows.Forms.TableLayoutPanel();
			this.pathTextBox = new System.Windows.Forms.TextBox();
			this.pathLabel = new System.Windows.Forms.Label();
			this.browseButton = new System.Windows.Forms.Button();
			this.buttonPanel.SuspendLayout();
			this.mainPanel.SuspendLayout();
			this.bodyPanel.SuspendLayout();
			this.timestampPanel.SuspendLayout();
			this.pathPanel.SuspendLayout();
			this.SuspendLayout();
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
			this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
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
			this.mainPanel.Controls.Add(this.bodyPanel, 0, 2);
			this.mainPanel.Controls.Add(this.timestampPanel, 0, 1);
			this.mainPanel.Controls.Add(this.buttonPanel, 0, 3);
			this.mainPanel.Controls.Add(this.pathPanel, 0, 0);
			this.mainPanel.Name = "mainPanel";
			// 
			// bodyPanel
			// 
			resources.ApplyResources(this.bodyPanel, "bodyPanel");
			this.bodyPanel.Controls.Add(this.textBox, 0, 1);
			this.bodyPanel.Controls.Add(this.bodyLabel, 0, 0);
			this.bodyPanel.Name = "bodyPanel";
			// 
			// textBox
			// 
			resources.ApplyResources(this.textBox, "textBox");
			this.textBox.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.textBox.DrawingOption = Sgry.Azuki.DrawingOption.DrawsFullWidthSpace | Sgry.Azuki.DrawingOption.DrawsTab | Sgry.Azuki.DrawingOption.DrawsEol | Sgry.Azuki.DrawingOption.HighlightCurrentLine | Sgry.Azuki.DrawingOption.ShowsLineNumber;
			this.textBox.FirstVisibleLine = 0;
			this.textBox.Name = "textBox";
			this.textBox.ShowsHScrollBar = false;
			this.textBox.TabWidth = 8;
			this.textBox.ViewType = Sgry.Azuki.ViewType.WrappedProportional;
			this.textBox.ViewWidth = 1053;
			// 
			// bodyLabel
			// 
			resources.ApplyResources(this.bodyLabel, "bodyLabel");
			this.bodyLabel.Name = "bodyLabel";
			// 
			// timestampPanel
			// 
			resources.ApplyResources(this.timestampPanel, "timestampPanel");
			this.timestampPanel.Controls.Add(this.modificationTimeLabel, 0, 1);
			this.timestampPanel.Controls.Add(this.creationTimeLabel, 0, 0);
			this.timestampPanel.Name = "timestampPanel";
			// 
			// modificationTimeLabel
			// 
			resources.ApplyResources(this.modificationTimeLabel, "modificationTimeLabel");
			this.modificationTimeLabel.Name = "modificationTimeLabel";
			// 
			// creationTimeLabel
			// 
			resources.ApplyResources(this.creationTimeLabel, "creationTimeLabel");
			this.creationTimeLabel.Name = "creationTimeLabel";
			// 
			// pathPanel
			// 
			resources.ApplyResources(this.pathPanel, "pathPanel");
			this.pathPanel.Controls.Add(this.pathTextBox, 0, 1);
			this.pathPanel.Controls.Add(this.pathLabel, 0, 0);
			this.pathPanel.Controls.Add(this.browseButton, 0, 2);
			this.pathPanel.Name = "pathPanel";
			// 
			// pathTextBox
			// 
			resources.ApplyResources(this.pathTextBox, "pathTextBox");
			this.pathTextBox.Name = "pathTextBox";
			this.pathTextBox.TextChanged += new System.EventHandler(this.pathTextBox_TextChanged);
			// 
			// pathLabel
			// 
			resources.ApplyResources(this.pathLabel, "pathLabel");
			this.pathLabel.Name = "pathLabel";
			// 
			// browseButton
			// 
			resources.ApplyResources(this.browseButton, "browseButton");
			this.browseButton.Name = "browseButton";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// TextImportForm
			// 
			this.AcceptButton = this.acceptButton;
			this.AllowDrop = true;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.mainPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TextImportForm";
			this.ShowInTaskbar = false;
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.TextImportForm_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.TextImportForm_DragEnter);
			this.buttonPanel.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			this.mainPanel.PerformLayout();
			this.bodyPanel.ResumeLayout(false);
			this.bodyPanel.PerformLayout();
			this.timestampPanel.ResumeLayout(false);
			this.timestampPanel.PerformLayout();
			this.pathPanel.ResumeLayout(false);
			this.pathPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		
		private System.Windows.Forms.FlowLayoutPanel buttonPanel;
		private System.Windows.Forms.Button acceptButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.TableLayoutPanel mainPanel;
		private Sgry.Azuki.Windows.AzukiControl textBox;
		private System.Windows.Forms.TableLayoutPanel pathPanel;
		private System.Windows.Forms.TextBox pathTextBox;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.Label creationTimeLabel;
		private System.Windows.Forms.Label modificationTimeLabel;
		private System.Windows.Forms.TableLayoutPanel timestampPanel;
		private System.Windows.Forms.Label pathLabel;
		private System.Windows.Forms.TableLayoutPanel bodyPanel;
		private System.Windows.Forms.Label bodyLabel;
	}
}
