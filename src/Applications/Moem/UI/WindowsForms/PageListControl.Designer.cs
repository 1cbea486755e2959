using System.ComponentModel;
using System.Windows.Forms;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
    partial class PageListControl
    {
        private IContainer components = null;
        private CysaTor.UI.Framework.Win32.WindowsForms.WidgetScreenControl widgetScreen;
        private System.Windows.Forms.ContextMenuStrip pageContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem pageNewMenuItem;
        private System.Windows.Forms.ToolStripSeparator pageMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem pageRenameMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pageDuplicateMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pageDeleteMenuItem;
        private System.Windows.Forms.ToolStripSeparator pageMenuSeparator2;
        private System.Windows.Forms.ToolStripMenuItem pageReadOnlyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pagePinnedMenuItem;

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(PageListControl));
            this.widgetScreen = new CysaTor.UI.Framework.Win32.WindowsForms.WidgetScreenControl();
            this.pageContextMenuStrip = new ContextMenuStrip(this.components);
            this.pageNewMenuItem = new ToolStripMenuItem();
            this.pageMenuSeparator1 = new ToolStripSeparator();
            this.pageRenameMenuItem = new ToolStripMenuItem();
            this.pageReadOnlyMenuItem = new ToolStripMenuItem();
            this.pagePinnedMenuItem = new ToolStripMenuItem();
            this.pageMenuSeparator2 = new ToolStripSeparator();
            this.pageDuplicateMenuItem = new ToolStripMenuItem();
            this.pageDeleteMenuItem = new ToolStripMenuItem();
            this.pageContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            this.widgetScreen.AccessibleDescription = null;
            this.widgetScreen.AccessibleName = null;
            componentResourceManager.ApplyResources(this.widgetScreen, "widgetScreen");
            this.widgetScreen.BackgroundImage = null;
            this.widgetScreen.Font = null;
            this.widgetScreen.Name = "widgetScreen";
            this.pageContextMenuStrip.AccessibleDescription = null;
            this.pageContextMenuStrip.AccessibleName = null;
            componentResourceManager.ApplyResources(this.pageContextMenuStrip, "pageContextMenuStrip");
            this.pageContextMenuStrip.BackgroundImage = null;
            this.pageContextMenuStrip.Font = null;
            this.pageContextMenuStrip.Items.AddRange(new ToolStripItem[8]
            {
                this.pageNewMenuItem,
                this.pageMenuSeparator1,
                this.pageRenameMenuItem,
                this.pageReadOnlyMenuItem,
                this.pagePinnedMenuItem,
                this.pageMenuSeparator2,
                this.pageDuplicateMenuItem,
                this.pageDeleteMenuItem
            });
            this.pageContextMenuStrip.Name = "pageContextMenuStrip";
            this.pageNewMenuItem.AccessibleDescription = null;
            this.pageNewMenuItem.AccessibleName = null;
            componentResourceManager.ApplyResources(this.pageNewMenuItem, "pageNewMenuItem");
            this.pageNewMenuItem.BackgroundImage = null;
            this.pageNewMenuItem.Name = "pageNewMenuItem";
            this.pageNewMenuItem.ShortcutKeyDisplayString = null;
            this.pageNewMenuItem.Click += new System.EventHandler(this.pageNewMenuItem_Click);
            this.pageMenuSeparator1.AccessibleDescription = null;
            this.pageMenuSeparator1.AccessibleName = null;
            componentResourceManager.ApplyResources(this.pageMenuSeparator1, "pageMenuSeparator1");
            this.pageMenuSeparator1.Name = "pageMenuSeparator1";
            this.pageRenameMenuItem.AccessibleDescription = null;
            this.pageRenameMenuItem.AccessibleName = null;
            componentResourceManager.ApplyResources(this.pageRenameMenuItem, "pageRenameMenuItem");
            this.pageRenameMenuItem.BackgroundImage = null;
            this.pageRenameMenuItem.Name = "pageRenameMenuItem";
            this.pageRenameMenuItem.ShortcutKeyDisplayString = null;
            this.pageRenameMenuItem.Click += new System.EventHandler(this.pageRenameMenuItem_Click);
            this.pageReadOnlyMenuItem.AccessibleDescription = null;
            this.pageReadOnlyMenuItem.AccessibleName = null;
            componentResourceManager.ApplyResources(this.pageReadOnlyMenuItem, "pageReadOnlyMenuItem");
            this.pageReadOnlyMenuItem.BackgroundImage = null;
            this.pageReadOnlyMenuItem.Name = "pageReadOnlyMenuItem";
            this.pageReadOnlyMenuItem.ShortcutKeyDisplayString = null;
            this.pageReadOnlyMenuItem.Click += new System.EventHandler(this.pageReadOnlyMenuItem_Click);
            this.pagePinnedMenuItem.AccessibleDescription = null;
            this.pagePinnedMenuItem.AccessibleName = null;
            componentResourceManager.ApplyResources(this.pagePinnedMenuItem, "pagePinnedMenuItem");
            this.pagePinnedMenuItem.BackgroundImage = null;
            this.pagePinnedMenuItem.Name = "pagePinnedMenuItem";
            this.pagePinnedMenuItem.ShortcutKeyDisplayString = null;
            this.pagePinnedMenuItem.Click += new System.EventHandler(this.pagePinnedMenuItem_Click);
            this.pageMenuSeparator2.AccessibleDescription = null;
            this.pageMenuSeparator2.AccessibleName = null;
            componentResourceManager.ApplyResources(this.pageMenuSeparator2, "pageMenuSeparator2");
            this.pageMenuSeparator2.Name = "pageMenuSeparator2";
            this.pageDuplicateMenuItem.AccessibleDescription = null;
            this.pageDuplicateMenuItem.AccessibleName = null;
            componentResourceManager.ApplyResources(this.pageDuplicateMenuItem, "pageDuplicateMenuItem");
            this.pageDuplicateMenuItem.BackgroundImage = null;
            this.pageDuplicateMenuItem.Name = "pageDuplicateMenuItem";
            this.pageDuplicateMenuItem.ShortcutKeyDisplayString = null;
            this.pageDuplicateMenuItem.Click += new System.EventHandler(this.pageDuplicateMenuItem_Click);
            this.pageDeleteMenuItem.AccessibleDescription = null;
            this.pageDeleteMenuItem.AccessibleName = null;
            componentResourceManager.ApplyResources(this.pageDeleteMenuItem, "pageDeleteMenuItem");
            this.pageDeleteMenuItem.BackgroundImage = null;
            this.pageDeleteMenuItem.Name = "pageDeleteMenuItem";
            this.pageDeleteMenuItem.ShortcutKeyDisplayString = null;
            this.pageDeleteMenuItem.Click += new System.EventHandler(this.pageDeleteMenuItem_Click);
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            componentResourceManager.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.widgetScreen);
            this.Font = null;
            this.Name = "PageListControl";
            this.pageContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
