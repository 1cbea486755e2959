namespace CysaTor.Applications.Moem.UI.WindowsForms {

    partial class NodeSearchForm {

        private System.ComponentModel.IContainer components = null;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="The code in this method is designed by Visual Studio's form designer.")]
        private void InitializeComponent() {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(NodeSearchForm));
            this.nodeSearchTextBox = new global::CysaTor.WindowsForms.SearchTextBox();
            this.mainPanel = new global::System.Windows.Forms.TableLayoutPanel();
            this.optionPanel = new global::System.Windows.Forms.FlowLayoutPanel();
            this.matchCaseCheckBox = new global::System.Windows.Forms.CheckBox();
            this.labelPanel = new global::System.Windows.Forms.FlowLayoutPanel();
            this.itemCountLabel = new global::System.Windows.Forms.Label();
            this.elapsedTimeLabel = new global::System.Windows.Forms.Label();
            this.nodeListWidgetScreen = new global::CysaTor.UI.Framework.Win32.WindowsForms.WidgetScreenControl();
            this.closeButton = new global::System.Windows.Forms.Button();
            this.mainPanel.SuspendLayout();
            this.optionPanel.SuspendLayout();
            this.labelPanel.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.nodeSearchTextBox, "nodeSearchTextBox");
            this.nodeSearchTextBox.Name = "nodeSearchTextBox";
            this.nodeSearchTextBox.SearchInvoked += new global::System.EventHandler(this.nodeSearchTextBox_SearchInvoked);
            this.nodeSearchTextBox.PreviewKeyDown += new global::System.Windows.Forms.PreviewKeyDownEventHandler(this.nodeSearchTextBox_PreviewKeyDown);
            resources.ApplyResources(this.mainPanel, "mainPanel");
            this.mainPanel.Controls.Add(this.optionPanel, 0, 1);
            this.mainPanel.Controls.Add(this.labelPanel, 0, 3);
            this.mainPanel.Controls.Add(this.nodeSearchTextBox, 0, 0);
            this.mainPanel.Controls.Add(this.nodeListWidgetScreen, 0, 2);
            this.mainPanel.Controls.Add(this.closeButton, 0, 4);
            this.mainPanel.Name = "mainPanel";
            resources.ApplyResources(this.optionPanel, "optionPanel");
            this.optionPanel.Controls.Add(this.matchCaseCheckBox);
            this.optionPanel.Name = "optionPanel";
            resources.ApplyResources(this.matchCaseCheckBox, "matchCaseCheckBox");
            this.matchCaseCheckBox.Name = "matchCaseCheckBox";
            this.matchCaseCheckBox.UseVisualStyleBackColor = true;
            this.matchCaseCheckBox.CheckedChanged += new global::System.EventHandler(this.matchCaseCheckBox_CheckedChanged);
            resources.ApplyResources(this.labelPanel, "labelPanel");
            this.labelPanel.Controls.Add(this.itemCountLabel);
            this.labelPanel.Controls.Add(this.elapsedTimeLabel);
            this.labelPanel.Name = "labelPanel";
            resources.ApplyResources(this.itemCountLabel, "itemCountLabel");
            this.itemCountLabel.Name = "itemCountLabel";
            resources.ApplyResources(this.elapsedTimeLabel, "elapsedTimeLabel");
            this.elapsedTimeLabel.Name = "elapsedTimeLabel";
            resources.ApplyResources(this.nodeListWidgetScreen, "nodeListWidgetScreen");
            this.nodeListWidgetScreen.Name = "nodeListWidgetScreen";
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new global::System.EventHandler(this.closeButton_Click);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.mainPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NodeSearchForm";
            this.ShowInTaskbar = false;
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.optionPanel.ResumeLayout(false);
            this.optionPanel.PerformLayout();
            this.labelPanel.ResumeLayout(false);
            this.labelPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private global::CysaTor.WindowsForms.SearchTextBox nodeSearchTextBox;
        private global::System.Windows.Forms.TableLayoutPanel mainPanel;
        private global::System.Windows.Forms.Button closeButton;
        private global::System.Windows.Forms.FlowLayoutPanel labelPanel;
        private global::System.Windows.Forms.Label itemCountLabel;
        private global::System.Windows.Forms.Label elapsedTimeLabel;
        private global::CysaTor.UI.Framework.Win32.WindowsForms.WidgetScreenControl nodeListWidgetScreen;
        private global::System.Windows.Forms.FlowLayoutPanel optionPanel;
        private global::System.Windows.Forms.CheckBox matchCaseCheckBox;
    }
}
