using System.ComponentModel;
using System.Windows.Forms;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
    partial class TextForm
    {
        private IContainer components = null;
        private FlowLayoutPanel titlePanel;
        private Label textLabel;
        private System.Windows.Forms.TextBox textBox;
        private FlowLayoutPanel buttonPanel;
        private Button acceptButton;
        private Button cancelButton;
        private FlowLayoutPanel bottomPanel;

        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(TextForm));
            this.titlePanel = new FlowLayoutPanel();
            this.textLabel = new Label();
            this.textBox = new System.Windows.Forms.TextBox();
            this.buttonPanel = new FlowLayoutPanel();
            this.acceptButton = new Button();
            this.cancelButton = new Button();
            this.bottomPanel = new FlowLayoutPanel();
            this.titlePanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
            componentResourceManager.ApplyResources(this.titlePanel, "titlePanel");
            this.titlePanel.Controls.Add(this.textLabel);
            this.titlePanel.Controls.Add(this.textBox);
            this.titlePanel.Name = "titlePanel";
            componentResourceManager.ApplyResources(this.textLabel, "textLabel");
            this.textLabel.Name = "textLabel";
            componentResourceManager.ApplyResources(this.textBox, "textBox");
            this.textBox.Name = "textBox";
            componentResourceManager.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.Controls.Add(this.acceptButton);
            this.buttonPanel.Controls.Add(this.cancelButton);
            this.buttonPanel.Name = "buttonPanel";
            componentResourceManager.ApplyResources(this.acceptButton, "acceptButton");
            this.acceptButton.DialogResult = DialogResult.OK;
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.UseVisualStyleBackColor = true;
            this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
            componentResourceManager.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            componentResourceManager.ApplyResources(this.bottomPanel, "bottomPanel");
            this.bottomPanel.Controls.Add(this.buttonPanel);
            this.bottomPanel.Name = "bottomPanel";
            this.AcceptButton = this.acceptButton;
            componentResourceManager.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.titlePanel);
            this.Controls.Add(this.bottomPanel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TextForm";
            this.ShowInTaskbar = false;
            this.titlePanel.ResumeLayout(false);
            this.titlePanel.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            this.bottomPanel.ResumeLayout(false);
            this.bottomPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
