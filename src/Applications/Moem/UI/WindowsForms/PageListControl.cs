/*
 * Shows the current document's filtered page list in a widget list view hosted in widgetScreen,
 * and offers a context menu of page commands. Rows are filled on demand: the list view only gets
 * an item count, and UpdatePageListViewItem looks up each row's page through the document's
 * FilteredPageIdList when the view asks for it. Selection flows both ways: UpdatePageList moves
 * the list's current item to the repository view's current page, and a user-driven index change
 * writes the chosen page back to the repository view. Sorting lives in pageListViewSorter and
 * reaches the PageListContext as a comparison, and its PageListChanged event triggers each
 * refresh.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CysaTor.Applications.Moem.Core;
using CysaTor.Applications.Moem.UI.Widgets;
using CysaTor.Collections;
using CysaTor.UI;
using CysaTor.UI.Framework;
using CysaTor.UI.Framework.Widgets;
using CysaTor.UI.Framework.Win32.WindowsForms;
using CysaTor.Win32.Gdi;
using ListView = CysaTor.UI.Framework.Widgets.ListView;
using ListViewItem = CysaTor.UI.Framework.Widgets.ListViewItem;
using HorizontalAlignment = CysaTor.UI.Framework.HorizontalAlignment;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
    internal partial class PageListControl : UserControl
    {
        /// <summary>
        /// Counts nested SuspendRepositoryViewUpdate calls; ResumeRepositoryViewUpdate refreshes
        /// only when Unlock reports true.
        /// </summary>
        private LockCounter repositoryViewUpdateLockCounter = new LockCounter();
        private Font uiFont;
        private StackPanel uiMainPanel;
        private ListView uiPageListView;
        /// <summary>
        /// Starts on column 2 (modification time) in descending order, which is the comparison
        /// handed to each newly attached document.
        /// </summary>
        private ListViewSorter pageListViewSorter = new ListViewSorter()
        {
            ColumnIndex = 2,
            Sorting = ListViewSortOrder.Descending
        };
        /// <summary>
        /// Held while UpdatePageList rewrites the list, so uiPageListView_CurrentItemIndexChanged
        /// ignores the index changes this causes instead of writing them back to the repository
        /// view.
        /// </summary>
        private LockCounter pageListViewLockCounter = new LockCounter();
        private NotebookTheme theme;
        private Document document;

        public PageListControl()
        {
            // InitializeComponent must run first because it creates widgetScreen, which
            // InitializeWidgets fills, and the list view must exist before the two updates touch
            // it. With no document yet the list is emptied and every menu item ends up disabled.
            this.InitializeComponent();
            this.InitializeWidgets();
            this.UpdatePageList();
            this.UpdatePageContextMenu();
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public NotebookTheme Theme
        {
            get
            {
                return this.theme;
            }
            set
            {
                // Compared by reference; a different theme triggers a refresh so the rows take
                // their icons from it.
                if (!object.ReferenceEquals(value, this.theme))
                {
                    this.theme = value;
                    this.UpdatePageList();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public Document Document
        {
            get
            {
                return this.document;
            }
            set
            {
                if (!object.ReferenceEquals(value, this.document))
                {
                    // The PageListChanged subscription moves from the old document to the new one,
                    // so only the displayed document drives refreshes; the new document then gets
                    // this control's current sort comparison before list and menu are rebuilt.
                    if (this.document != null)
                        this.document.PageListContext.PageListChanged -= this.PageListContext_PageListChanged;
                    this.document = value;
                    if (this.document != null)
                        this.document.PageListContext.PageListChanged += this.PageListContext_PageListChanged;
                    if (this.document != null)
                        this.document.PageListContext.PageComparison = this.PageComparison;
                    this.UpdatePageList();
                    this.UpdatePageContextMenu();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public Page CurrentPage
        {
            get
            {
                if (this.document != null)
                {
                    // The list index maps to a page id through FilteredPageIdList; no document, a
                    // negative index, an index past the end of the list, or a null result from
                    // FindEntity all give null.
                    int currentItemIndex = this.uiPageListView.CurrentItemIndex;
                    if (0 <= currentItemIndex && currentItemIndex < this.document.PageListContext.FilteredPageIdList.Count)
                        return this.document.Repository.FindEntity<Page>(this.document.PageListContext.FilteredPageIdList[currentItemIndex]);
                }
                return null;
            }
        }

        private Comparison<Page> PageComparison
        {
            get
            {
                // Column 0 compares titles, 1 creation times and 2 modification times, matching
                // the header order set in InitializeWidgets; Descending wraps the comparison in a
                // reversal. CompareByPinned is given to Combine first, ahead of the column
                // comparison. Example: a click on the creation header sets index 1, so
                // CompareByCreationTime is used with whatever Sorting is already set.
                Comparison<Page> comparison = (Comparison<Page>)null;
                switch (this.pageListViewSorter.ColumnIndex)
                {
                    case 0:
                        comparison = new Comparison<Page>(Page.CompareByTitle);
                        break;
                    case 1:
                        comparison = new Comparison<Page>(Page.CompareByCreationTime);
                        break;
                    case 2:
                        comparison = new Comparison<Page>(Page.CompareByModificationTime);
                        break;
                }
                if (this.pageListViewSorter.Sorting == ListViewSortOrder.Descending)
                    comparison = ComparisonHelper.Reverse<Page>(comparison);
                return ComparisonHelper.Combine<Page>(new Comparison<Page>(Page.CompareByPinned), comparison);
            }
        }

        public void SuspendRepositoryViewUpdate()
        {
            this.repositoryViewUpdateLockCounter.Lock();
        }

        public void ResumeRepositoryViewUpdate()
        {
            // Refreshes list and menu only when Unlock returns true; a false result leaves the
            // display as it is.
            if (!this.repositoryViewUpdateLockCounter.Unlock())
                return;
            this.UpdatePageList();
            this.UpdatePageContextMenu();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The copied font and the designer components are owned here; base.Dispose sits in
                // finally so the base cleanup runs even if one of these throws.
                if (disposing)
                {
                    DisposableHelper.Dispose(this.uiFont);
                    DisposableHelper.Dispose(this.components);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void InitializeWidgets()
        {
            // A private copy of the system menu font, owned and disposed by this control.
            this.uiFont = new Font(SystemFonts.Instance.MenuFont);
            this.uiMainPanel = new StackPanel();
            // ItemSelector is how the list view fills a row: it calls UpdatePageListViewItem for
            // the item, so row icons and texts are never stored in this control.
            this.uiPageListView = new ListView()
            {
                Font = this.uiFont,
                ItemSelector = item => this.UpdatePageListViewItem(item)
            };
            // Header order fixes the indexes PageComparison switches on and the order in which
            // UpdatePageListViewItem appends texts: 0 title, 1 creation time, 2 modification time.
            this.uiPageListView.ColumnHeaders.Add(new ListViewColumnHeader()
            {
                Text = UIText.PageTitle
            });
            this.uiPageListView.ColumnHeaders.Add(new ListViewColumnHeader()
            {
                Text = UIText.CreationTime,
                TextAlignment = HorizontalAlignment.Right
            });
            this.uiPageListView.ColumnHeaders.Add(new ListViewColumnHeader()
            {
                Text = UIText.ModificationTime,
                TextAlignment = HorizontalAlignment.Right
            });
            // Focus changes decide whether the context menu is attached; index changes and
            // activation link the list to the repository view and the main form.
            this.uiPageListView.GotFocus += new EventHandler(this.uiPageListView_GotFocus);
            this.uiPageListView.LostFocus += new EventHandler(this.uiPageListView_LostFocus);
            this.uiPageListView.ColumnHeaderClick += new EventHandler<ListViewColumnHeaderEventArgs>(this.uiPageListView_ColumnHeaderClick);
            this.uiPageListView.CurrentItemIndexChanged += new EventHandler(this.uiPageListView_CurrentItemIndexChanged);
            this.uiPageListView.CurrentItemActivate += new EventHandler(this.uiPageListView_CurrentItemActivate);
            // Flexible lets the list view take the panel's free space; layout stays suspended
            // until the panel is fully set up.
            this.uiMainPanel.SuspendLayout();
            try
            {
                this.uiMainPanel.Orientation = StackOrientation.Vertical;
                this.uiMainPanel.Children.Add(this.uiPageListView);
                this.uiMainPanel.SetStackStyle(this.uiPageListView, StackStyle.Flexible);
            }
            finally
            {
                this.uiMainPanel.ResumeLayout();
            }
            this.widgetScreen.Screen.RootWidget = this.uiMainPanel;
            this.widgetScreen.Screen.FocusedWidget = this.uiPageListView;
        }

        private void UpdatePageList()
        {
            // Without a document the list is just emptied; no current item needs restoring, so the
            // lock is skipped.
            if (this.document == null)
            {
                this.uiPageListView.ItemCount = 0;
                return;
            }
            // The item count comes from the filtered list, RefreshItems makes the view ask
            // ItemSelector for row contents again, and the current item is set to the position of
            // the repository view's current page id in that list. The lock keeps that last
            // assignment from echoing back into the repository view.
            this.pageListViewLockCounter.Lock(() =>
            {
                this.uiPageListView.ItemCount = this.document.PageListContext.FilteredPageIdList.Count;
                this.uiPageListView.RefreshItems();
                this.uiPageListView.CurrentItemIndex = ListHelper.FindIndex<long>(this.document.PageListContext.FilteredPageIdList, pageId => pageId == this.document.Repository.View.CurrentPageId);
            });
        }

        private void UpdatePageListViewItem(ListViewItem item)
        {
            // Rows outside the filtered list, or whose page the repository cannot find, are left
            // without icon or texts.
            if (item.Index < 0 || this.document.PageListContext.FilteredPageIdList.Count <= item.Index)
                return;
            Page entity = this.document.Repository.FindEntity<Page>(this.document.PageListContext.FilteredPageIdList[item.Index]);
            if (entity == null)
                return;
            // Icon precedence: the current page wins over pinned, and pinned over plain; with no
            // theme no icon is set.
            if (this.theme != null)
            {
                if (entity.Id == this.document.Repository.View.CurrentPageId)
                    item.Icon = this.theme.PageCurrentIcon;
                else if (entity.Pinned)
                    item.Icon = this.theme.PagePinnedIcon;
                else
                    item.Icon = this.theme.PageIcon;
            }
            // Texts are appended in column order, and an empty or null title shows the Untitled
            // text.
            string pageTitle = RepositoryUI.GetPageTitle(entity);
            item.Texts.Add(!string.IsNullOrEmpty(pageTitle) ? pageTitle : UIText.Untitled);
            item.Texts.Add(this.document.Repository.UI.GetText(entity.CreationTime));
            item.Texts.Add(this.document.Repository.UI.GetText(entity.ModificationTime));
        }

        private void UpdatePageContextMenu()
        {
            // The menu is attached only while the list view has focus, so right-clicking the
            // control at other times shows no menu.
            this.ContextMenuStrip = this.uiPageListView.Focused ? this.pageContextMenuStrip : (ContextMenuStrip)null;
            Page currentPage = this.CurrentPage;
            this.pageNewMenuItem.Enabled = this.document != null;
            // Rename needs a writable page; the read-only and pinned toggles, duplicate and delete
            // need only a current page, and the two check marks mirror that page's flags.
            this.pageRenameMenuItem.Enabled = currentPage != null && !currentPage.ReadOnly;
            this.pageReadOnlyMenuItem.Enabled = currentPage != null;
            this.pageReadOnlyMenuItem.Checked = currentPage != null && currentPage.ReadOnly;
            this.pagePinnedMenuItem.Enabled = currentPage != null;
            this.pagePinnedMenuItem.Checked = currentPage != null && currentPage.Pinned;
            this.pageDuplicateMenuItem.Enabled = currentPage != null;
            this.pageDeleteMenuItem.Enabled = currentPage != null;
        }

        /// <summary>
        /// Rebuilds rows and menu state from the context's filtered list whenever it reports a
        /// change.
        /// </summary>
        private void PageListContext_PageListChanged(object sender, EventArgs e)
        {
            this.UpdatePageList();
            this.UpdatePageContextMenu();
        }

        private void uiPageListView_GotFocus(object sender, EventArgs e)
        {
            this.UpdatePageContextMenu();
        }

        private void uiPageListView_LostFocus(object sender, EventArgs e)
        {
            this.UpdatePageContextMenu();
        }

        private void uiPageListView_ColumnHeaderClick(object sender, ListViewColumnHeaderEventArgs e)
        {
            if (this.document == null)
                return;
            // Only the column changes and Sorting keeps its value. The view is not refreshed here;
            // giving the new comparison to the context is what reorders the list.
            this.pageListViewSorter.ColumnIndex = e.ColumnIndex;
            this.document.PageListContext.PageComparison = this.PageComparison;
        }

        private void uiPageListView_CurrentItemIndexChanged(object sender, EventArgs e)
        {
            // Ignores index changes made by UpdatePageList under the lock, so only the user's own
            // navigation sets the repository view's current page.
            if (this.document == null || this.pageListViewLockCounter.IsLocked)
                return;
            this.document.Repository.View.CurrentPage = this.CurrentPage;
        }

        private void uiPageListView_CurrentItemActivate(object sender, EventArgs e)
        {
            // Acts only when hosted in a MainForm, moving focus to its notebook; otherwise
            // activation does nothing.
            MainForm mainForm = this.FindForm() as MainForm;
            if (mainForm == null)
                return;
            mainForm.FocusToNotebook();
        }

        private void pageNewMenuItem_Click(object sender, EventArgs e)
        {
            // Each command returns without a document; the others pass CurrentPage, which is null
            // when nothing is selected, a case in which UpdatePageContextMenu has already disabled
            // them.
            if (this.document == null)
                return;
            this.document.NewPage();
        }

        private void pageRenameMenuItem_Click(object sender, EventArgs e)
        {
            if (this.document == null)
                return;
            this.document.RenamePage(this.CurrentPage);
        }

        private void pageReadOnlyMenuItem_Click(object sender, EventArgs e)
        {
            if (this.document == null)
                return;
            this.document.TogglePageReadOnly(this.CurrentPage);
        }

        private void pagePinnedMenuItem_Click(object sender, EventArgs e)
        {
            if (this.document == null)
                return;
            this.document.TogglePagePinned(this.CurrentPage);
        }

        private void pageDuplicateMenuItem_Click(object sender, EventArgs e)
        {
            if (this.document == null)
                return;
            this.document.DuplicatePage(this.CurrentPage);
        }

        private void pageDeleteMenuItem_Click(object sender, EventArgs e)
        {
            if (this.document == null)
                return;
            this.document.DeletePage(this.CurrentPage);
        }
    }
}
