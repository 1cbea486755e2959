using System.ComponentModel;
using System.Windows.Forms;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
    partial class PageToolBar
    {
        private IContainer components = null;
        private CysaTor.UI.Framework.Win32.WindowsForms.WidgetScreenControl widgetScreen;

        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(PageToolBar));
            this.widgetScreen = new CysaTor.UI.Framework.Win32.WindowsForms.WidgetScreenControl();
            this.SuspendLayout();
            componentResourceManager.ApplyResources(this.widgetScreen, "widgetScreen");
            this.widgetScreen.Name = "widgetScreen";
            componentResourceManager.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.widgetScreen);
            this.Name = "PageToolBar";
            this.ResumeLayout(false);
        }
    }
}
