/*
 * Runs a text search over the entry nodes of the current Document and lists the matches in a
 * virtual list view hosted on a WidgetScreenControl. Changing the search text, the match-case box,
 * the document, or any node or page in the repository re-runs UpdateNodeList through the
 * LockableAction. UpdateNodeList stores only node ids in nodeIdList and sets the row count. Each
 * row's texts are filled on demand by UpdateNodeListViewItem, which looks the id up again. Moving
 * the current row shows that node in the main form without activating it, and activating a row
 * shows it normally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using CysaTor.Applications.Moem.Core;
using CysaTor.Text;
using CysaTor.UI;
using CysaTor.UI.Framework;
using CysaTor.UI.Framework.Widgets;
using CysaTor.Win32.Gdi;
using ListView = CysaTor.UI.Framework.Widgets.ListView;
using ListViewItem = CysaTor.UI.Framework.Widgets.ListViewItem;
using HorizontalAlignment = CysaTor.UI.Framework.HorizontalAlignment;

namespace CysaTor.Applications.Moem.UI.WindowsForms {

    [SuppressMessage("Cysator.GlobalizationRules", "SG0010:DoNotUseRawLiterals", Justification="Not sure why it's reporting this error in the constructor")]
    internal partial class NodeSearchForm : Form {

        /// <summary>
        /// Handlers are detached from the document's repository so it stops calling into a disposed
        /// form; base.Dispose sits in finally so it still runs if detaching or disposing the fonts
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    Document doc = this.document;
                    if (doc != null) {
                        DetachEventHandlers(doc);
                    }
                    DisposableHelper.Dispose(this.uiFont);
                    DisposableHelper.Dispose(this.components);
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Stores the form's state into the app settings before closing; the base call runs even if
        /// saving throws.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            try {
                this.App.Settings.NodeSearchForm.ReadFromForm(this);
            }
            finally {
                base.OnFormClosing(e);
            }
        }

        /// <summary>
        /// The filter and updater are created before InitializeComponent because the designer code
        /// wires handlers that use them. InitializeWidgets must also precede the final Execute,
        /// since UpdateNodeList uses uiNodeListView and the labels.
        /// </summary>
        public NodeSearchForm(App app) {
            if (app == null) throw new ArgumentNullException("app");
            this.App = app;
            this.nodeListUpdater = new LockableAction(this.UpdateNodeList);
            this.nodeIdList = new List<long>();
            this.nodeFilter = new SearchTextFilter() { CaseSensitive = false };
            this.profiler = new TaskProfiler() { ApplicationTitle = this.App.Caption };
            InitializeComponent();
            InitializeWidgets();

            this.SuspendLayout();
            try {
                this.Font = System.Drawing.SystemFonts.MenuFont;
                this.nodeSearchTextBox.ClearButtonImage = this.App.SearchTextBoxClearButtonImage;
                this.App.InstallWindowIcon(this);
            }
            finally {
                this.ResumeLayout(false);
            }
            // Keeps the window from shrinking below 400 by 200 pixels.
            this.MinimumSize = new System.Drawing.Size(400, 200);

            // Saved form state is applied only when the app has settings loaded.
            if (this.App.HasSettings) {
                this.App.Settings.NodeSearchForm.WriteToForm(this);
            }

            // Runs the first search; with no document yet the list is empty and the labels show a
            // zero count.
            this.nodeListUpdater.Execute();
        }

        /// <summary>
        /// Builds the widget tree: one vertical StackPanel holding a four-column list view, which
        /// the Flexible style lets fill the panel. Rows are not filled here; the ItemSelector
        /// callback fills each row when the list view asks for it.
        /// </summary>
        private void InitializeWidgets() {
            this.uiFont = new Font(SystemFonts.Instance.MenuFont);

            this.uiMainPanel = new StackPanel() { Orientation = StackOrientation.Vertical };

            this.uiNodeListView = new ListView() {
                Font = this.uiFont,
                ColumnHeaderStyle = ListViewColumnHeaderStyle.Nonclickable,
                ItemSelector = new ListViewItemSelector(item => {
                    UpdateNodeListViewItem(item);
                })
            };
            this.uiNodeListView.ColumnHeaders.Add(new ListViewColumnHeader() {
                Text = UIText.Body
            });
            this.uiNodeListView.ColumnHeaders.Add(new ListViewColumnHeader() {
                Text = UIText.PageTitle
            });
            this.uiNodeListView.ColumnHeaders.Add(new ListViewColumnHeader() {
                Text = UIText.LineNumber,
                TextAlignment = HorizontalAlignment.Right,
            });
            this.uiNodeListView.ColumnHeaders.Add(new ListViewColumnHeader() {
                Text = UIText.IndentLevel,
                TextAlignment = HorizontalAlignment.Right,
            });
            this.uiNodeListView.ColumnHeaderClick += uiNodeListView_ColumnHeaderClick;
            this.uiNodeListView.CurrentItemIndexChanged += uiNodeListView_CurrentItemIndexChanged;
            this.uiNodeListView.CurrentItemActivate += uiNodeListView_CurrentItemActivate;

            this.uiMainPanel.Children.Add(this.uiNodeListView);
            this.uiMainPanel.SetStackStyle(this.uiNodeListView, StackStyle.Flexible);

            this.nodeListWidgetScreen.Screen.RootWidget = this.uiMainPanel;
            this.nodeListWidgetScreen.Screen.FocusedWidget = this.uiNodeListView;
        }

        /// <summary>
        /// Fills one row lazily from nodeIdList, where the row index is the list position. No
        /// document, an index out of range, or a node that no longer exists leaves the row with no
        /// texts. Otherwise four texts are added in column order: body, page title, line number,
        /// indent level.
        /// </summary>
        private void UpdateNodeListViewItem(ListViewItem item) {
            Document doc = this.document;
            if (doc == null) return;
            if (0 <= item.Index && item.Index < this.nodeIdList.Count) {
                long id = this.nodeIdList[item.Index];
                EntryNode node = doc.Repository.FindEntity<EntryNode>(id);
                if (node != null) {
                    Content content = doc.Repository.FindSourceContent(node);
                    // A node without source content shows ContentIsMissing, and an empty body
                    // shows UIText.Empty.
                    string contentBody = (content != null)
                        ? content.Body : UIText.ContentIsMissing;
                    item.Texts.Add(!string.IsNullOrEmpty(contentBody) ? contentBody : UIText.Empty);

                    Page containingPage = doc.Repository.FindEntity<Page>(node.ContainingPageId);
                    string pageTitle = RepositoryUI.GetPageTitle(containingPage);
                    item.Texts.Add(!string.IsNullOrEmpty(pageTitle) ? pageTitle : UIText.Untitled);
                    Geometry.Vector2I location = node.Location;
                    item.Texts.Add(global::CysaTor.Text.Serializer.EncodeInt32(location.Y + 1));
                    item.Texts.Add(global::CysaTor.Text.Serializer.EncodeInt32(location.X + 1));
                }
            }
        }

        /// <summary>
        /// Forwards to the LockableAction that wraps UpdateNodeList; ResumeUpdate is its
        /// counterpart.
        /// </summary>
        public void SuspendUpdate() {
            this.nodeListUpdater.Suspend();
        }

        public void ResumeUpdate() {
            this.nodeListUpdater.Resume();
        }

        /// <summary>
        /// Clears the ids and the current row first, so no row refers to a result of the previous
        /// search. The search runs only when a document is set and the filter is ready; otherwise
        /// the list stays empty.
        /// </summary>
        private void UpdateNodeList() {
            // Reset
            this.nodeIdList.Clear();
            this.uiNodeListView.CurrentItemIndex = -1;

            // Search
            this.profiler.EnterTask("Search Nodes");
            Document doc = this.document;
            if (doc != null && this.nodeFilter.IsReady) {
                // Every page is loaded into one list and handed to the search together with the
                // filter.
                IList<Page> pageCache = doc.Repository.CacheAll<Page>();
                IEnumerable<EntryNode> nodes = doc.Repository.SearchEntryNodes(pageCache, nodeFilter);
                foreach (EntryNode node in nodes) {
                    // Null entries from the search are skipped, so the id list and row count hold
                    // only real nodes.
                    if (node == null) continue;
                    this.nodeIdList.Add(node.Id);
                }
            }
            this.profiler.ExitTask();

            // The count must be set before RefreshItems so the list view requests rows for the new
            // results.
            this.uiNodeListView.ItemCount = this.nodeIdList.Count;
            this.uiNodeListView.RefreshItems();

            // Display Result
            int ms = (this.nodeFilter.IsReady)
                ? (int)Math.Round(this.profiler.Elapsed.TotalMilliseconds)
                : 0;
            // A null format provider makes string.Format use the current culture. The elapsed time
            // is rounded to whole milliseconds, for example 12.6 ms is shown as "(13 ms)", and it
            // is 0 when the filter was not ready.
            this.itemCountLabel.Text = string.Format(null, UIText.NodeCountFormat, this.nodeIdList.Count);
            this.elapsedTimeLabel.Text = string.Format(null, "({0:N0} ms)", ms);
        }

        [System.ComponentModel.Browsable(false)]
        public App App { get; private set; }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
        public Document Document {
            get {
                return this.document;
            }
            // Assigning the same document does nothing. Otherwise handlers move from the old
            // repository to the new one, so they stay registered on one repository at most, and
            // the search is re-run.
            set {
                if (value != this.document) {
                    Document document = this.document;
                    if (document != null) {
                        DetachEventHandlers(document);
                    }
                    this.document = value;
                    document = this.document;
                    if (document != null) {
                        AttachEventHandlers(document);
                    }
                    this.nodeListUpdater.Execute();
                }
            }
        }

        /// <summary>
        /// Each of the six repository events re-runs the whole search; DetachEventHandlers must
        /// remove exactly the same set.
        /// </summary>
        private void AttachEventHandlers(Document document) {
            document.Repository.NodeCreated += Repository_NodeCreated;
            document.Repository.NodeUpdated += Repository_NodeUpdated;
            document.Repository.NodeDeleted += Repository_NodeDeleted;
            document.Repository.PageCreated += Repository_PageCreated;
            document.Repository.PageUpdated += Repository_PageUpdated;
            document.Repository.PageDeleted += Repository_PageDeleted;
        }

        private void DetachEventHandlers(Document document) {
            document.Repository.NodeCreated -= Repository_NodeCreated;
            document.Repository.NodeUpdated -= Repository_NodeUpdated;
            document.Repository.NodeDeleted -= Repository_NodeDeleted;
            document.Repository.PageCreated -= Repository_PageCreated;
            document.Repository.PageUpdated -= Repository_PageUpdated;
            document.Repository.PageDeleted -= Repository_PageDeleted;
        }

        /// <summary>
        /// Maps the current row to its id and looks the node up again; nothing happens when no row
        /// is current or the node is gone.
        /// </summary>
        private void ShowCurrentNode() {
            Document doc = this.document;
            if (doc == null) return;
            MainForm mainForm = this.App.MainForm;
            if (mainForm == null) return;
            int itemIndex = this.uiNodeListView.CurrentItemIndex;
            if (0 <= itemIndex && itemIndex < this.nodeIdList.Count) {
                long id = this.nodeIdList[itemIndex];
                Core.INode node = doc.Repository.FindEntity<Core.INode>(id);
                if (node != null) {
                    mainForm.ShowNode(node);
                }
            }
        }

        /// <summary>
        /// The same lookup as ShowCurrentNode, but calls ShowNodeWithoutActivate. It is used when
        /// the current row changes, while ShowCurrentNode is used on activation.
        /// </summary>
        private void ShowCurrentNodeWithoutActivate() {
            Document doc = this.document;
            if (doc == null) return;
            MainForm mainForm = this.App.MainForm;
            if (mainForm == null) return;
            int itemIndex = this.uiNodeListView.CurrentItemIndex;
            if (0 <= itemIndex && itemIndex < this.nodeIdList.Count) {
                long id = this.nodeIdList[itemIndex];
                Core.INode node = doc.Repository.FindEntity<Core.INode>(id);
                if (node != null) {
                    mainForm.ShowNodeWithoutActivate(node);
                }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Browsable(false)]
        public string SearchText {
            get {
                return this.nodeFilter.SearchText;
            }
            set {
                // The ordinal comparison means a change in case alone still counts as new text and
                // re-runs the search.
                if (!string.Equals(value, this.nodeFilter.SearchText, StringComparison.Ordinal)) {
                    this.nodeFilter.SearchText = value;
                    this.nodeListUpdater.Execute();
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Node and page changes all trigger a full re-search rather than updating single rows.
        /// </summary>
        void Repository_NodeCreated(object sender, EntityEventArgs e) {
            this.nodeListUpdater.Execute();
        }

        void Repository_NodeUpdated(object sender, EntityEventArgs e) {
            this.nodeListUpdater.Execute();
        }

        void Repository_NodeDeleted(object sender, EntityEventArgs e) {
            this.nodeListUpdater.Execute();
        }

        void Repository_PageCreated(object sender, EntityEventArgs e) {
            this.nodeListUpdater.Execute();
        }

        void Repository_PageUpdated(object sender, EntityEventArgs e) {
            this.nodeListUpdater.Execute();
        }

        void Repository_PageDeleted(object sender, EntityEventArgs e) {
            this.nodeListUpdater.Execute();
        }

        private void uiNodeListView_ColumnHeaderClick(object sender, ListViewColumnHeaderEventArgs e) {
            Document doc = this.document;
            if (doc == null) return;
        }

        private void uiNodeListView_CurrentItemIndexChanged(object sender, EventArgs e) {
            ShowCurrentNodeWithoutActivate();
        }

        private void uiNodeListView_CurrentItemActivate(object sender, EventArgs e) {
            ShowCurrentNode();
        }

        /// <summary>
        /// Return moves keyboard focus from the search box to the result list.
        /// </summary>
        private void nodeSearchTextBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                this.nodeListWidgetScreen.Focus();
            }
        }

        /// <summary>
        /// Copies the box text through SearchText, which re-searches only if the text differs.
        /// </summary>
        private void nodeSearchTextBox_SearchInvoked(object sender, EventArgs e) {
            this.SearchText = this.nodeSearchTextBox.Text;
        }

        private void matchCaseCheckBox_CheckedChanged(object sender, EventArgs e) {
            bool newMatchCase = this.matchCaseCheckBox.Checked;
            // The search is re-run only when the case setting actually changes.
            if (newMatchCase != this.nodeFilter.CaseSensitive) {
                this.nodeFilter.CaseSensitive = newMatchCase;
                this.nodeListUpdater.Execute();
            }
        }

        private void closeButton_Click(object sender, EventArgs e) {
            this.Close();
        }

        #endregion

        public void FocusToSearchTextBox() {
            this.nodeSearchTextBox.Focus();
        }

        private LockableAction nodeListUpdater;

        private Font uiFont;
        private StackPanel uiMainPanel;
        private ListView uiNodeListView;

        /// <summary>
        /// Holds only ids, in the same order as the rows, so row texts are always read from the
        /// repository's current state.
        /// </summary>
        private List<long> nodeIdList;
        private SearchTextFilter nodeFilter;
        private TaskProfiler profiler;
        private Document document;
    }

}
