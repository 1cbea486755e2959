using System.ComponentModel;
using System.Windows.Forms;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
    partial class PageListControl
    {
        private IContainer components = (IContainer)null;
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
            this.widgetScreen.AccessibleDescription = (string)null;
            this.widgetScreen.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.widgetScreen, "widgetScreen");
            this.widgetScreen.BackgroundImage = (System.Drawing.Image)null;
            this.widgetScreen.Font = (System.Drawing.Font)null;
            this.widgetScreen.Name = "widgetScreen";
            this.pageContextMenuStrip.AccessibleDescription = (string)null;
            this.pageContextMenuStrip.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.pageContextMenuStrip, "pageContextMenuStrip");
            this.pageContextMenuStrip.BackgroundImage = (System.Drawing.Image)null;
            this.pageContextMenuStrip.Font = (System.Drawing.Font)null;
            this.pageContextMenuStrip.Items.AddRange(new ToolStripItem[8]
            {
                (ToolStripItem) this.pageNewMenuItem,
                (ToolStripItem) this.pageMenuSeparator1,
                (ToolStripItem) this.pageRenameMenuItem,
                (ToolStripItem) this.pageReadOnlyMenuItem,
                (ToolStripItem) this.pagePinnedMenuItem,
                (ToolStripItem) this.pageMenuSeparator2,
                (ToolStripItem) this.pageDuplicateMenuItem,
                (ToolStripItem) this.pageDeleteMenuItem
            });
            this.pageContextMenuStrip.Name = "pageContextMenuStrip";
            this.pageNewMenuItem.AccessibleDescription = (string)null;
            this.pageNewMenuItem.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.pageNewMenuItem, "pageNewMenuItem");
            this.pageNewMenuItem.BackgroundImage = (System.Drawing.Image)null;
            this.pageNewMenuItem.Name = "pageNewMenuItem";
            this.pageNewMenuItem.ShortcutKeyDisplayString = (string)null;
            this.pageNewMenuItem.Click += new System.EventHandler(this.pageNewMenuItem_Click);
            this.pageMenuSeparator1.AccessibleDescription = (string)null;
            this.pageMenuSeparator1.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.pageMenuSeparator1, "pageMenuSeparator1");
            this.pageMenuSeparator1.Name = "pageMenuSeparator1";
            this.pageRenameMenuItem.AccessibleDescription = (string)null;
            this.pageRenameMenuItem.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.pageRenameMenuItem, "pageRenameMenuItem");
            this.pageRenameMenuItem.BackgroundImage = (System.Drawing.Image)null;
            this.pageRenameMenuItem.Name = "pageRenameMenuItem";
            this.pageRenameMenuItem.ShortcutKeyDisplayString = (string)null;
            this.pageRenameMenuItem.Click += new System.EventHandler(this.pageRenameMenuItem_Click);
            this.pageReadOnlyMenuItem.AccessibleDescription = (string)null;
            this.pageReadOnlyMenuItem.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.pageReadOnlyMenuItem, "pageReadOnlyMenuItem");
            this.pageReadOnlyMenuItem.BackgroundImage = (System.Drawing.Image)null;
            this.pageReadOnlyMenuItem.Name = "pageReadOnlyMenuItem";
            this.pageReadOnlyMenuItem.ShortcutKeyDisplayString = (string)null;
            this.pageReadOnlyMenuItem.Click += new System.EventHandler(this.pageReadOnlyMenuItem_Click);
            this.pagePinnedMenuItem.AccessibleDescription = (string)null;
            this.pagePinnedMenuItem.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.pagePinnedMenuItem, "pagePinnedMenuItem");
            this.pagePinnedMenuItem.BackgroundImage = (System.Drawing.Image)null;
            this.pagePinnedMenuItem.Name = "pagePinnedMenuItem";
            this.pagePinnedMenuItem.ShortcutKeyDisplayString = (string)null;
            this.pagePinnedMenuItem.Click += new System.EventHandler(this.pagePinnedMenuItem_Click);
            this.pageMenuSeparator2.AccessibleDescription = (string)null;
            this.pageMenuSeparator2.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.pageMenuSeparator2, "pageMenuSeparator2");
            this.pageMenuSeparator2.Name = "pageMenuSeparator2";
            this.pageDuplicateMenuItem.AccessibleDescription = (string)null;
            this.pageDuplicateMenuItem.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.pageDuplicateMenuItem, "pageDuplicateMenuItem");
            this.pageDuplicateMenuItem.BackgroundImage = (System.Drawing.Image)null;
            this.pageDuplicateMenuItem.Name = "pageDuplicateMenuItem";
            this.pageDuplicateMenuItem.ShortcutKeyDisplayString = (string)null;
            this.pageDuplicateMenuItem.Click += new System.EventHandler(this.pageDuplicateMenuItem_Click);
            this.pageDeleteMenuItem.AccessibleDescription = (string)null;
            this.pageDeleteMenuItem.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this.pageDeleteMenuItem, "pageDeleteMenuItem");
            this.pageDeleteMenuItem.BackgroundImage = (System.Drawing.Image)null;
            this.pageDeleteMenuItem.Name = "pageDeleteMenuItem";
            this.pageDeleteMenuItem.ShortcutKeyDisplayString = (string)null;
            this.pageDeleteMenuItem.Click += new System.EventHandler(this.pageDeleteMenuItem_Click);
            this.AccessibleDescription = (string)null;
            this.AccessibleName = (string)null;
            componentResourceManager.ApplyResources((object)this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = (System.Drawing.Image)null;
            this.Controls.Add((Control)this.widgetScreen);
            this.Font = (System.Drawing.Font)null;
            this.Name = "PageListControl";
            this.pageContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
