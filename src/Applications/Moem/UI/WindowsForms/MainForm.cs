/*
 * Runs the application's main window, which opens one repository, shows its pages in a list and
 * its nodes in a notebook control, and keeps the status bar, menus and toolbar in step with it. On
 * the first Shown event the form loads its images, upgrades the stored repository format on a
 * worker thread behind a modal progress dialog, and only then opens the repository. Repository,
 * view and history events drive a list of LockableAction refreshers, which are run as a group
 * between SuspendUpdate and ResumeUpdate. Every history change restarts a five-minute save timer.
 * The form also handles tray minimization, a global activation hotkey, import, export and backup,
 * and saves settings and the repository when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using CysaTor.Applications.Moem.Core;
using CysaTor.Applications.Moem.UI;
using CysaTor.Collections;
using CysaTor.Entities.Operations;
using CysaTor.IO;
using CysaTor.Media.Imaging.Text;
using CysaTor.Text;
using CysaTor.UI;
using CysaTor.WindowsForms;

namespace CysaTor.Applications.Moem.UI.WindowsForms {
    internal class MainForm : Form {
        /// <summary>
        /// Counts Shown events so that MainForm_Shown does its startup work only on the first one.
        /// </summary>
        private int shownCount = 0;
        /// <summary>
        /// Held locked while a modal dialog is open; MainForm_DragEnter checks it and refuses to
        /// set a drop effect while any such dialog is up.
        /// </summary>
        private LockCounter allowDropLockCounter;
        private ShortcutKeysManager shortcutKeysManager;
        /// <summary>
        /// Every UI refresher, in the order the constructor adds them. LockableAction.Execute,
        /// Suspend and Resume act on the whole list at once.
        /// </summary>
        private List<LockableAction> uiUpdaters;
        /// <summary>
        /// These four fields point into uiUpdaters so that an event handler can run just the
        /// refresher it needs instead of the whole list.
        /// </summary>
        private LockableAction uiEntryListUpdater;
        private LockableAction uiNodeListUpdater;
        private LockableAction uiPageListUpdater;
        private LockableAction uiPageUpdater;
        /// <summary>
        /// Null until OpenRepository runs successfully. Most commands return early while it is
        /// null.
        /// </summary>
        private Document currentDocument;
        private NodeSearchForm nodeSearchForm;
        private MessageForm messageForm;
        /// <summary>
        /// Every message appended since start-up. It is kept so that a message form created later
        /// can show the whole history, and it is emptied when that form's MessageCleared fires.
        /// </summary>
        private List<MessageEntry> messages;
        private ProgressForm progressForm;
        /// <summary>
        /// Set by the format-upgrade thread after it has closed the progress dialog;
        /// UpdateRepositoryFormat waits on it before re-enabling the form.
        /// </summary>
        private AutoResetEvent repositoryUpdaterExitEvent;
        private Thread repositoryUpdaterThread;
        /// <summary>
        /// Registered and unregistered from settings by UpdateHotkey. A press toggles the window
        /// between the tray and normal state.
        /// </summary>
        private Hotkey activationHotkey;

        private IContainer components;
        private MenuStrip mainMenuStrip;
        private ToolStripMenuItem fileMenuItem;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem editMenuItem;
        private ToolStripMenuItem undoMenuItem;
        private ToolStripMenuItem redoMenuItem;
        private ToolStripMenuItem toolsMenuItem;
        private ToolStripMenuItem helpMenuItem;
        private ToolStripMenuItem aboutMenuItem;
        private StatusStrip mainStatusStrip;
        private NotebookControl mainNotebookControl;
        private ToolStripSeparator editMenuSeparator1;
        private ToolStripMenuItem newEntryNodeMenuItem;
        private ToolStripStatusLabel entryCountLabel;
        private ToolStripStatusLabel pageNodeCountLabel;
        private ToolStripStatusLabel repositoryNameLabel;
        private ToolStripStatusLabel pageCountLabel;
        private SplitContainer splitContainer1;
        private PageListControl pageListControl;
        private ToolStripMenuItem newPageMenuItem;
        private ToolStripMenuItem importMenuItem;
        private ToolStripMenuItem exportMenuItem;
        private ToolStripSeparator fileMenuSeparator1;
        private ToolStripMenuItem showDataDirectoryMenuItem;
        private ToolStripSeparator fileMenuSeparator2;
        private ToolStripMenuItem viewMenuItem;
        private ToolStripMenuItem viewMessageLogMenuItem;
        private TableLayoutPanel pagePanel;
        private SearchTextBox pageSearchTextBox;
        private ToolStrip mainToolStrip;
        private ToolStripButton undoButton;
        private ToolStripButton redoButton;
        private TableLayoutPanel pageToolPanel;
        private ToolStripMenuItem findNodeMenuItem;
        private ToolStripSeparator editMenuSeparator2;
        private ToolStripStatusLabel nodeCountLabel;
        private System.Windows.Forms.Timer saveTimer;
        private ToolStripMenuItem showWebsiteMenuItem;
        private ToolStripMenuItem showManualMenuItem;
        private ToolStripSeparator helpMenuSeparator1;
        private ToolStripMenuItem importTextMenuItem;
        private ToolStripMenuItem sendEmailMenuItem;
        private ToolStripSeparator helpMenuSeparator2;
        private ToolStripMenuItem backupMenuItem;
        private ToolStripSeparator fileMenuSeparator3;
        private ToolStripSeparator mainToolSeparator1;
        private ToolStripButton newPageButton;
        private ToolStripButton duplicatePageButton;
        private ToolStripButton deletePageButton;
        private ToolStripSeparator viewMenuSeparator1;
        private ToolStripSeparator viewMenuSeparator2;
        private ToolStripMenuItem toggleStayOnTopMenuItem;
        private ToolStripMenuItem viewFontMenuItem;
        private NotifyIcon mainNotifyIcon;
        private ContextMenuStrip mainNotifyIconContextMenuStrip;
        private ToolStripMenuItem mainNotifyIconShowMenuItem;
        private ToolStripSeparator mainNotifyIconMenuSeparator1;
        private ToolStripMenuItem mainNotifyIconExitMenuItem;
        private ToolStripSeparator mainToolSeparator2;
        private ToolStripButton minimizeToTrayButton;
        private ToolStripMenuItem minimizeToTrayMenuItem;
        private ToolStripMenuItem toolsOptionsMenuItem;
        
        /// <summary>
        /// Builds the refresher list and designer controls, applies fonts, icons and saved window
        /// settings, subscribes to notebook events and registers the menu shortcuts. The repository
        /// is not opened here; that waits for the first Shown event. Throws ArgumentNullException
        /// when app is null.
        /// </summary>
        public MainForm(App app) {
            // このフォームのインスタンスを作成する。
            if (app == null) {
                throw new ArgumentNullException("app");
            }

            App = app;
            allowDropLockCounter = new LockCounter();
            shortcutKeysManager = new ShortcutKeysManager();

            // The refreshers read currentDocument, which is still null here, so this first pass
            // shows the no-repository state: commands disabled and counts at zero.
            uiUpdaters = new List<LockableAction>();
            uiUpdaters.Add(new LockableAction(UpdateRepositoryUI));
            uiUpdaters.Add(new LockableAction(UpdateUndoRedoUI));
            uiUpdaters.Add(uiEntryListUpdater = new LockableAction(UpdateEntryListUI));
            uiUpdaters.Add(uiNodeListUpdater = new LockableAction(UpdateNodeListUI));
            uiUpdaters.Add(uiPageListUpdater = new LockableAction(UpdatePageListUI));
            uiUpdaters.Add(uiPageUpdater = new LockableAction(UpdatePageUI));

            messages = new List<MessageEntry>();

            // Must come before anything that touches designer fields such as mainNotifyIcon or
            // splitContainer1, since InitializeComponent is what creates them.
            InitializeComponent();
            
            this.SuspendLayout();

            try {
                this.Font = SystemFonts.MenuFont;
                this.Text = App.Caption;
                mainNotifyIcon.Icon = App.SmallIcon;
                mainNotifyIcon.Text = App.Caption;
                // The tray icon is shown when settings ask for it always, or when the previous
                // session ended minimized to the tray, because in that case the main window starts
                // hidden.
                mainNotifyIcon.Visible = App.Settings.Dock.AlwaysShowNotifyIcon || App.Settings.Dock.Minimized;
                
                activationHotkey = new Hotkey();
                activationHotkey.HotkeyPress += activationHotkey_HotkeyPress;
                
                App.InstallWindowIcon(this);
            }
            finally {
                this.ResumeLayout(false);
            }

            // Set before LoadUISettings so that any restored window size is kept at no less than
            // 640 by 480.
            this.MinimumSize = new Size(640, 480);

            LoadUISettings();

            // Notebook
            mainNotebookControl.App = App;
            // Notebook-to-view synchronization: each of these handlers copies the notebook's
            // current page, current node or selection into the repository view, then refreshes the
            // page status.
            mainNotebookControl.Notebook.CurrentPageIdChanged += Notebook_CurrentPageIdChanged;
            mainNotebookControl.Notebook.CurrentNodeIdChanged += Notebook_CurrentNodeIdChanged;
            mainNotebookControl.Notebook.SelectedNodeIdsChanged += Notebook_SelectedNodeIdsChanged;
            mainNotebookControl.Notebook.NodeEdittingChanged += Notebook_NodeEdittingChanged;
            
            // Shortcut
            shortcutKeysManager.Append(undoMenuItem);
            // Only these four menu items take part in Notebook_NodeEdittingChanged, which turns
            // their shortcut keys off while a node is being edited.
            shortcutKeysManager.Append(redoMenuItem);
            shortcutKeysManager.Append(newPageMenuItem);
            shortcutKeysManager.Append(newEntryNodeMenuItem);

            // The try/finally makes sure ResumeUpdate runs even if a refresher throws; otherwise
            // the controls would stay suspended.
            SuspendUpdate();
            try {
                LockableAction.Execute(uiUpdaters);
            }
            finally {
                ResumeUpdate();
            }
            
            // 再起動時にデフォルトのリポジトリを開くための設定がファイルに保存されていないので、
            // アプリケーション終了時に現在のリポジトリを保存する。
            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;

            App.Logger.AppendLine("MainForm Initialized");
        }
        #region プロパティ

        [Browsable(false)]
        public App App{get; private set;}

        #endregion

        #region メソッド

        /// <summary>
        /// 現在のリポジトリに加えられた、保存場所を指定せずに行える直前の変更を、保存する。
        /// </summary>
        public void Save() {
            // saveTimer and the form geometry read by SaveSettings belong to a live window, so
            // both are skipped once the handle is gone, as during shutdown. Stopping the timer
            // cancels a pending autosave that would now repeat work already done.
            if (IsHandleCreated) {
                saveTimer.Stop();
                SaveSettings();
            }
            // Repository changes are saved whether or not the handle exists.
            if (currentDocument != null) {
                currentDocument.Repository.SaveChanges();
            }
        }

        /// <summary>
        /// 一時的に画面の更新を無視する。
        /// </summary>
        public void SuspendUpdate() {
            // Suspends the form layout, the page list, the notebook control and its notebook, the
            // search form if one exists, and every refresher. Each call must be paired with
            // ResumeUpdate, which undoes the same items.
            SuspendLayout();
            pageListControl.SuspendRepositoryViewUpdate();
            mainNotebookControl.SuspendUpdate();
            mainNotebookControl.Notebook.SuspendUpdate();
            
            if (nodeSearchForm != null) {
                nodeSearchForm.SuspendUpdate();
            }

            LockableAction.Suspend(uiUpdaters);
        }

        /// <summary>
        /// 更新抑止を解除する。
        /// </summary>
        public void ResumeUpdate() {
            // Mirrors SuspendUpdate item by item. Callers place it in a finally block so that an
            // exception during an update cannot leave the UI suspended.
            ResumeLayout();
            pageListControl.ResumeRepositoryViewUpdate();
            mainNotebookControl.ResumeUpdate();
            mainNotebookControl.Notebook.ResumeUpdate();
            
            if (nodeSearchForm != null) {
                nodeSearchForm.ResumeUpdate();
            }

            LockableAction.Resume(uiUpdaters);
        }
        
        /// <summary>
        /// 記録テキストエディターにフォーカスを移す。
        /// </summary>
        public void FocusToNotebook() {
            mainNotebookControl.Focus();
        }

        /// <summary>
        /// 指定のノードを表示し、有効にする。
        /// </summary>
        /// <param name="node">表示させるノード。</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="node"/> が null である。
        /// </exception>
        public void ShowNode(INode node) {
            // Focus is moved only when the node could actually be shown; a false result leaves the
            // window and focus as they were.
            if (ShowNodeWithoutActivate(node)) {
                Activate();
                FocusToNotebook();
            }
        }

        /// <summary>
        /// 指定のノードを表示する。
        /// </summary>
        /// <param name="node">表示させるノード。</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="node"/> が null である。
        /// </exception>
        public bool ShowNodeWithoutActivate(INode node) {
            // Returns true after selecting the node's containing page in the repository view and
            // making the node current in the notebook. Returns false when no repository is open or
            // the containing page id matches no Page entity. The page is set before the node, so
            // the node id is applied to a notebook that already shows the node's page.
            if (node == null) {
                throw new ArgumentNullException("node");
            }

            if (currentDocument == null) {
                return false;
            }

            Page containingPage = currentDocument.Repository.FindEntity<Page>(node.ContainingPageId);
            if (containingPage != null) {
                // ノードが所属するページを表示する。
                currentDocument.Repository.View.CurrentPage = containingPage;

                // ノードを表示する。
                mainNotebookControl.Notebook.CurrentNodeId = node.Id;

                return true;
            }
            return false;
        }

        /// <summary>
        /// ノード検索フォームを表示する。
        /// </summary>
        public void ShowNodeSearchForm() {
            // With no repository open there is nothing to search, so no form is created.
            if (currentDocument == null) {
                return;
            }

            // ノード検索窓を表示する。
            if (nodeSearchForm != null && !nodeSearchForm.IsHandleCreated) {
                // 既に閉じられていた場合
                DisposableHelper.Null(ref nodeSearchForm);
            }
            // Reuses a single search form. A form whose handle no longer exists has been closed,
            // so it is released above and a new one is built here, bound to the current document.
            if (nodeSearchForm == null) {
                // 初回の場合
                nodeSearchForm = new NodeSearchForm(App) {
                    Owner = this,
                    Text = UIText.FindNodes,
                    Document = currentDocument
                };
            }
            if (nodeSearchForm != null) {
                nodeSearchForm.Visible = true;
                nodeSearchForm.Activate();
                nodeSearchForm.FocusToSearchTextBox();
            }
        }

        /// <summary>
        /// メッセージフォームを表示する。
        /// </summary>
        public void ShowMessageForm() {
            // Uses the same lifecycle as the search form: a closed form is released and rebuilt on
            // the next call, and the full messages list is replayed into the new form so that no
            // earlier entry is lost.
            if (messageForm != null && !messageForm.IsHandleCreated) {
                // 既に閉じられていた場合
                DisposableHelper.Null(ref messageForm);
            }
            if (messageForm == null) {
                // 初回の場合
                messageForm = new MessageForm() {
                    Owner = this,
                    Text = UIText.MessageLog,
                    MessageLabelText = UIText.MessagesLabel,
                    CopyButtonText = UIText.Copy,
                    ClearButtonText = UIText.Clear,
                    CloseButtonText = UIText.Close
                };
                // On close, the form's geometry is written back to settings and both the settings
                // flag and the View menu check are cleared, so that the next call starts a fresh
                // form.
                messageForm.FormClosing += (sender, e) => {
                    App.Settings.MessageForm.ReadFromForm((Form)sender);
                    App.Settings.MessageForm.Visible = false;
                    viewMessageLogMenuItem.Checked = false;
                };
                // Keeps the View menu check and the stored geometry in step when the form is
                // hidden or shown, including by MinimizeToTray.
                messageForm.VisibleChanged += (sender, e) => {
                    App.Settings.MessageForm.ReadFromForm(messageForm);
                    viewMessageLogMenuItem.Checked = messageForm.Visible;
                };
                messageForm.MessageCleared += (sender, e) => {
                    messages.Clear();
                };
                App.InstallWindowIcon(messageForm);
                if (App.HasSettings) {
                    App.Settings.MessageForm.WriteToForm(messageForm);
                }

                // 過去のメッセージを追加表示する。
                messageForm.AppendMessages(messages);
            }
            if (messageForm != null) {
                messageForm.Visible = true;
            }
        }

        /// <summary>
        /// フォントダイアログを表示する。
        /// </summary>
        public Font ShowFontDialog(IWin32Window owner, Font source) {
            // Stays null when the dialog is cancelled or returns no selection, so the caller can
            // tell "unchanged" apart from a new font. source must not be null, because its name
            // and point size seed the dialog.
            Font result = null;
            // The dialog runs inside the drop lock, so files dragged onto the main window are
            // ignored while it is open.
            allowDropLockCounter.Lock(() => {
                using (CysaTor.Win32.Gdi.Font original = new CysaTor.Win32.Gdi.Font(source.Name, source.SizeInPoints)) {
                    using (FontForm fontForm = new FontForm() {
                        Font = Font,
                        Text = UIText.Font,
                        FontNameLabel = UIText.FontName,
                        FontSizeLabel = UIText.FontSize,
                        SelectedFont = original
                    }) {
                        App.InstallWindowIcon(fontForm);
                        if (fontForm.ShowDialog(owner) == DialogResult.OK) {
                            IFont font = fontForm.SelectedFont;
                            if (font != null) {
                                // Only the name and size carry over; the returned font is built
                                // from those two values alone.
                                result = new Font(font.Name, font.Size);
                            }
                        }
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// このアプリケーションを画面下のタスクバーに最小化させる。
        /// </summary>
        public void MinimizeToTray() {
            // The flag is set before Save so that the settings Save captures already record the
            // minimized state, and LoadUISettings at the next start then keeps the window hidden.
            App.Settings.Dock.Minimized = true;

            Save();

            mainNotifyIcon.Visible = true;
            // Child forms are hidden only while they still have a handle; closed forms are left
            // for their Show method to rebuild.
            if (nodeSearchForm != null && nodeSearchForm.IsHandleCreated) {
                nodeSearchForm.Visible = false;
            }
            if (messageForm != null && messageForm.IsHandleCreated) {
                messageForm.Visible = false;
            }
            this.Visible = false;
        }

        /// <summary>
        /// 画面下のタスクバーへの最小化から通常状態へ戻する。
        /// </summary>
        public void NormalizeFromTray() {
            // The window is made visible first, then restored from the minimized state if needed.
            // The tray icon stays only when settings ask for it always.
            this.Visible = true;
            if (this.WindowState == FormWindowState.Minimized) {
                this.WindowState = FormWindowState.Normal;
            }
            mainNotifyIcon.Visible = App.Settings.Dock.AlwaysShowNotifyIcon;
            Activate();

            App.Settings.Dock.Minimized = false;
        }

        #endregion

        #region ローカルメソッド

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void Dispose(bool disposing) {
            // The document is detached from the page list and notebook before its repository is
            // disposed, so that neither control is left holding a disposed repository.
            // base.Dispose runs in the finally block even if an earlier step throws.
            try {
                if (disposing) {
                    if (currentDocument != null) {
                        pageListControl.Document = null;
                        mainNotebookControl.Document = null;
                        mainNotebookControl.Notebook.CurrentRepository = null;

                        DisposableHelper.Dispose(currentDocument.Repository);
                        currentDocument = null;
                    }

                    // DisposableHelper.Null is used on fields the form may rebuild later, so that
                    // each one is released and cleared in a single step.
                    DisposableHelper.Null(ref nodeSearchForm);
                    DisposableHelper.Null(ref messageForm);
                    DisposableHelper.Null(ref progressForm);
                    DisposableHelper.Null(ref repositoryUpdaterExitEvent);
                    DisposableHelper.Dispose(activationHotkey);
                    // Mono's NotifyIcon(IContainer) does not join the container; left to its
                    // finalizer, a shown tray icon crashes or hangs the exit.
                    DisposableHelper.Dispose(mainNotifyIcon);
                    DisposableHelper.Dispose(components);
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region private

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "エラーを握りつぶす。")]
        private static void UpdateSplitterDistance(SplitContainer target, int value) {
            // Values below the first panel's minimum size are ignored. For example, with
            // Panel1MinSize at 25 a saved distance of 10 is skipped and the designer value stays.
            // A value the current window size cannot fit makes the setter throw, and that is
            // swallowed too.
            if (value >= target.Panel1MinSize) {
                // 初回起動の場合、ウィンドウのサイズが小さすぎると、エラーが発生する。
                try {
                    target.SplitterDistance = value;
                }
                catch (ArgumentOutOfRangeException) {
                }
                catch (InvalidOperationException) {
                }
            }
        }

        /// <summary>
        /// The hotkey is always unregistered before any new registration, so that calling this
        /// again with changed settings replaces the old key instead of adding a second one. Nothing
        /// is registered when the settings are null or disabled.
        /// </summary>
        private static void UpdateHotkey(Hotkey hotkey, HotkeySettings settings) {
            if (hotkey != null) {
                hotkey.Unregister();
            }
            if (hotkey != null && settings != null && settings.Enabled) {
                hotkey.Register(settings.ModifierKeys, settings.Key);
            }
        }
        
        /// <summary>
        /// Runs from the first Shown event, after the window has been painted once. Each image is
        /// loaded from a file in the resource directory; the tray button reuses the application's
        /// small icon.
        /// </summary>
        private void LoadControlImages() {
            undoButton.Image = ImageHelper.LoadBitmapFromFile(Path.Combine(App.ResourceDirectory, "Undo.png"));
            redoButton.Image = ImageHelper.LoadBitmapFromFile(Path.Combine(App.ResourceDirectory, "Redo.png"));
            newPageButton.Image = ImageHelper.LoadBitmapFromFile(Path.Combine(App.ResourceDirectory, "Page-New.png"));
            duplicatePageButton.Image = ImageHelper.LoadBitmapFromFile(Path.Combine(App.ResourceDirectory, "Page-Copy.png"));
            deletePageButton.Image = ImageHelper.LoadBitmapFromFile(Path.Combine(App.ResourceDirectory, "Page-Delete.png"));
            minimizeToTrayButton.Image = App.SmallIcon.ToBitmap();

            // ページ検索
            App.SearchTextBoxClearButtonImage = ImageHelper.LoadBitmapFromFile(Path.Combine(App.ResourceDirectory, "Close.png"));
            pageSearchTextBox.ClearButtonImage = App.SearchTextBoxClearButtonImage;
        }

        /// <summary>
        /// Sets the theme icons the notebook uses. OpenRepository later hands this same Theme
        /// object to the page list, so both controls draw with these icons.
        /// </summary>
        private void LoadNotebookTheme() {
            mainNotebookControl.Notebook.Theme.PageIcon = App.LoadResourceImage("Page.png");
            mainNotebookControl.Notebook.Theme.PageCurrentIcon = App.LoadResourceImage("Page-Current.png");
            mainNotebookControl.Notebook.Theme.PagePinnedIcon = App.LoadResourceImage("Page-Pinned.png");
            mainNotebookControl.Notebook.Theme.NodeBulletIcon = App.LoadResourceImage("Bullet.png");
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "バージョン情報")]
        private bool UpdateRepositoryFormat() {
            RepositoryUpdater updater = new RepositoryUpdater() {
                Directory = App.ContentDirectory
            };

            // A null result means the stored format is current, and the method ends at the final
            // return with true.
            IList<IRepositoryConverter> converters = updater.CheckNeedsUpdate();
            if (converters != null) {
                bool backup = true;
                // When LastVersion is greater than 1, a backup is required before converting.
                // Declining the folder dialog then makes backup false and aborts the upgrade.
                if (updater.LastVersion > 1) {
                    // まだバックアップを作ったことがないのに、アップデートが必要な場合
                    // 作った方がよい場合があるので、強制的にバックアップを作る。
                    backup = BackupRepository();
                }
                if (backup) {
                    DisposableHelper.Null(ref progressForm);
                    DisposableHelper.Null(ref repositoryUpdaterExitEvent);

                    repositoryUpdaterExitEvent = new AutoResetEvent(false);
                    // The converters run in list order on the content directory, on this thread.
                    // The progress dialog is then closed through Invoke, because the form belongs
                    // to the UI thread. Closing it ends the ShowDialog call below, and the event
                    // is set after that.
                    repositoryUpdaterThread = new Thread(() => {
                        foreach (IRepositoryConverter converter in converters) {
                            converter.Execute(updater.Directory);
                        }
                        MethodInvoker finishProgressDialog = () => {
                            DisposableHelper.Null(ref progressForm);
                        };
                        Invoke(finishProgressDialog);
                        repositoryUpdaterExitEvent.Set();
                    }) {
                        // A foreground thread, so the process cannot end in the middle of a
                        // conversion.
                        IsBackground = false
                    };

                    // The form is disabled and drops are refused until the converters finish, so
                    // the user cannot act on a repository that is only half converted.
                    Enabled = false;
                    AllowDrop = false;

                    progressForm = new ProgressForm() {
                        Font = Font,
                        Message = UIText.RepositoryUpdating,
                        Text = App.Caption
                    };
                    App.InstallWindowIcon(progressForm);

                    repositoryUpdaterThread.Start();
                    // Blocks the UI thread in a modal loop until the worker closes this dialog.
                    progressForm.ShowDialog(this);

                    // Waits for the worker's final signal, which comes just after the dialog has
                    // been closed.
                    bool finished = repositoryUpdaterExitEvent.WaitOne();
                    if (finished) {
                        Enabled = true;
                        AllowDrop = true;

                        IRepositoryConverter first = CollectionHelper.GetFirst(converters);
                        IRepositoryConverter last = CollectionHelper.GetLast(converters);

                        // The reported range runs from the first converter's old version to the
                        // last converter's new version. For example, converters 2→3 and 3→4 report
                        // 2 and 4. An empty list falls back to 0 and 1.
                        int oldVersion = first != null ? first.OldVersion : 0;
                        int newVersion = last != null ? last.NewVersion : 1;
                        string text = string.Format(CultureInfo.CurrentCulture, UIText.RepositoryUpdated, oldVersion, newVersion);

                        AppendMessage(new MessageEntry() {
                            CreationTime = DateTime.Now,
                            Icon = MessageEntryIcon.Information,
                            Body = text
                        });
                        ShowMessageForm();
                    }

                    return finished;
                }
            }
            return converters == null;
        }

        /// <summary>
        /// Does nothing if a document is already open. Handlers are attached before Open, so that
        /// changes raised while opening and initializing reach the form.
        /// </summary>
        private void OpenRepository() {
            if (currentDocument == null) {
                Repository repository = new Repository() {
                    DatabaseFileName = App.DefaultDatabaseFileName
                };
                App.Logger.AppendLine("Repository Created");

                currentDocument = new Document(App, repository);
                currentDocument.PageListContext.PageListChanged += PageListContext_PageListChanged;
                currentDocument.Repository.UI.DateTimeText.TodayLabel = UIText.DateTimeToday;
                currentDocument.Repository.EntryListChanged += Repository_EntryListChanged;
                currentDocument.Repository.NodeListChanged += Repository_NodeListChanged;
                currentDocument.Repository.View.CurrentPageChanged += RepositoryView_CurrentPageChanged;
                currentDocument.Repository.View.CurrentNodeChanged += RepositoryView_CurrentNodeChanged;
                currentDocument.Repository.View.SelectedNodesChanged += RepositoryView_SelectedNodesChanged;
                currentDocument.Repository.OperationHistory.HistoryChanged += OperationHistory_HistoryChanged;
                currentDocument.Repository.Open();

                App.Logger.AppendLine("Repository Opened");

                // Repository に UI のテキストを設定した。
                DateTime now = DateTime.Now;
                // A null creation time marks a repository created just now. It gets the current
                // time and the default new name, and the repository entry is written back.
                if (currentDocument.Repository.Property.CreationTime == null) {
                    currentDocument.Repository.Property.CreationTime = now;
                    currentDocument.Repository.Property.Name = UIText.NewRepositoryName;
                    currentDocument.Repository.UpdateRepositoryEntry(currentDocument.Repository.Property);
                }

                SuspendUpdate();
                try {
                    // The page list shares the notebook's theme object, so the icons set in
                    // LoadNotebookTheme apply to both controls.
                    pageListControl.Theme = mainNotebookControl.Notebook.Theme;
                    pageListControl.Document = currentDocument;
                    mainNotebookControl.Document = currentDocument;
                    mainNotebookControl.Notebook.CurrentRepository = currentDocument.Repository;

                    // A repository with no pages gets one empty page, made current, so that the
                    // notebook always has a page to show.
                    if (currentDocument.Repository.PageCount == 0) {
                        // 新しく作られたリポジトリの場合
                        Page firstPage = currentDocument.Repository.CreatePage();
                        firstPage.CreationTime = now;
                        currentDocument.Repository.UpdateEntity(firstPage);

                        currentDocument.Repository.View.CurrentPage = firstPage;
                    }

                    // The saved page id is applied after any first page is created, so a stored id
                    // takes precedence. The notebook is then pointed at whichever page the view
                    // ended on, and all refreshers run once.
                    LoadRepositorySettings();
                    mainNotebookControl.Notebook.CurrentPageId = currentDocument.Repository.View.CurrentPageId;
                    LockableAction.Execute(uiUpdaters);
                }
                finally {
                    ResumeUpdate();
                }
            }
        }

        /// <summary>
        /// Save runs first, so the settings and pending repository changes are written before the
        /// repository is closed.
        /// </summary>
        private void CloseRepository() {
            Save();
            if (currentDocument != null) {
                currentDocument.Repository.Close();
            }
        }
        
        /// <summary>
        /// Every repository-dependent command is enabled only while a repository is open. An empty
        /// or missing name shows the Untitled text.
        /// </summary>
        private void UpdateRepositoryUI() {
            Repository repository = currentDocument != null ? currentDocument.Repository : null;

            importTextMenuItem.Enabled = !(repository == null);
            importMenuItem.Enabled = !(repository == null);
            exportMenuItem.Enabled = !(repository == null);
            backupMenuItem.Enabled = !(repository == null);
            findNodeMenuItem.Enabled = !(repository == null);
            
            string name = repository != null ? repository.Property.Name : string.Empty;
            repositoryNameLabel.Text = !string.IsNullOrEmpty(name) ? name : UIText.Untitled;
            
            // Page
            newPageMenuItem.Enabled = !(repository == null);
        }

        /// <summary>
        /// Buttons and menu items follow the history's next visible undo or redo operation; the
        /// caption is built from that operation, or from the plain label when there is none.
        /// </summary>
        private void UpdateUndoRedoUI() {
            Repository repository = currentDocument != null ? currentDocument.Repository : null;
            IUndoableOperation undoOperation = repository != null ? repository.OperationHistory.NextVisibleUndoOperation : null;
            IUndoableOperation redoOperation = repository != null ? repository.OperationHistory.NextVisibleRedoOperation : null;

            undoMenuItem.Enabled = !(undoOperation == null);
            redoMenuItem.Enabled = !(redoOperation == null);
            undoMenuItem.Text = UndoableOperationUIHelper.GetText(undoOperation, UIText.UndoLabel);
            redoMenuItem.Text = UndoableOperationUIHelper.GetText(redoOperation, UIText.RedoLabel);
            undoButton.Enabled = !(undoOperation == null);
            redoButton.Enabled = !(redoOperation == null);
            undoButton.ToolTipText = UndoableOperationUIHelper.GetText(undoOperation, UIText.Undo);
            redoButton.ToolTipText = UndoableOperationUIHelper.GetText(redoOperation, UIText.Redo);
        }

        private void UpdateEntryListUI() {
            Repository repository = currentDocument != null ? currentDocument.Repository : null;
            // Reports 0 when no repository is open.
            long count = repository != null ? repository.EntryCount : 0;
            entryCountLabel.Text = string.Format(CultureInfo.CurrentCulture, UIText.EntryCountFormat, count);
        }

        private void UpdateNodeListUI() {
            Repository repository = currentDocument != null ? currentDocument.Repository : null;
            long count = repository != null ? repository.NodeCount : 0;
            nodeCountLabel.Text = string.Format(CultureInfo.CurrentCulture, UIText.NodeCountFormat, count);
        }

        /// <summary>
        /// Duplicate and delete need a current page, while creating a new page only needs an open
        /// repository.
        /// </summary>
        private void UpdatePageListUI() {
            Repository repository = currentDocument != null ? currentDocument.Repository : null;

            newPageButton.Enabled = !(repository == null);
            duplicatePageButton.Enabled = repository != null && repository.View.CurrentPage != null;
            deletePageButton.Enabled = repository != null && repository.View.CurrentPage != null;

            long pageCount = repository != null ? repository.PageCount : 0;
            int filteredPageCount = currentDocument != null ? currentDocument.PageListContext.FilteredPageIdList.Count : 0;
            // When a filter hides some pages, both numbers are shown. For example, 10 pages with 3
            // matching the filter format as (10, 3) through PageFilteredCountFormat; with no
            // filter, or when all 10 match, only 10 is shown.
            if (filteredPageCount != pageCount) {
                pageCountLabel.Text = string.Format(CultureInfo.CurrentCulture, UIText.PageFilteredCountFormat, pageCount, filteredPageCount);
            }
            else {
                pageCountLabel.Text = string.Format(CultureInfo.CurrentCulture, UIText.PageCountFormat, pageCount);
            }
        }
        
        private void UpdatePageUI() {
            Repository repository = currentDocument != null ? currentDocument.Repository : null;
            Page page = repository != null ? repository.View.CurrentPage : null;
            // Adding a node is allowed only on a current page that is not read-only.
            newEntryNodeMenuItem.Enabled = page != null && !page.ReadOnly;

            int nodeCount = page != null ? page.NodeIds.Count : 0;
            int selectedNodeCount = mainNotebookControl.Notebook.SelectedNodeIds.Count;
            // The selection count from the notebook is shown next to the page's node count only
            // when at least one node is selected.
            if (selectedNodeCount > 0) {
                pageNodeCountLabel.Text = string.Format(CultureInfo.CurrentCulture, UIText.NodeSelectedCountFormat, nodeCount, selectedNodeCount);
            }
            else {
                pageNodeCountLabel.Text = string.Format(CultureInfo.CurrentCulture, UIText.NodeCountFormat, nodeCount);
            }
        }

        /// <summary>
        /// Both methods apply the history step to the current repository. The resulting
        /// HistoryChanged event then resynchronizes the notebook and refreshes the UI.
        /// </summary>
        private void UndoOperation() {
            if (currentDocument == null) {
                return;
            }

            currentDocument.Repository.OperationHistory.Undo(currentDocument.Repository);
        }

        private void RedoOperation() {
            if (currentDocument == null) {
                return;
            }

            currentDocument.Repository.OperationHistory.Redo(currentDocument.Repository);
        }

        /// <summary>
        /// A RepositoryDocumentException while loading shows the error, and nothing is imported.
        /// Other exceptions are not caught here.
        /// </summary>
        private void ImportDocument(string path) {
            if (currentDocument == null) {
                return;
            }

            XmlRepositoryDocument document = new XmlRepositoryDocument();
            try {
                FileIOHelper.ReadText(path, sourceReader => document.Load(sourceReader));
            }
            catch (RepositoryDocumentException exception) {
                MessageBoxHelper.ShowErrorMessage(this, App.Caption, exception.Message);
                document = null;
            }
            if (document != null) {
                ImportDocumentCore(document);
            }
        }

        /// <summary>
        /// Merges the loaded document into the current one, then logs its content, entry, node and
        /// page counts and opens the message form.
        /// </summary>
        private void ImportDocumentCore(IRepositoryDocument document) {
            currentDocument.Import(document);

            AppendMessage(new MessageEntry() {
                CreationTime = DateTime.Now,
                Icon = MessageEntryIcon.Information,
                Body = CreateImportDocumentMessage(document)
            });
            ShowMessageForm();
        }

        private void ShowImportTextDialog(string path) {
            if (currentDocument == null) {
                return;
            }

            // The text import dialog runs inside the drop lock. Only an OK result creates a page,
            // using the text and the creation and modification times the dialog returns.
            allowDropLockCounter.Lock(() => {
                using (TextImportForm form = new TextImportForm(App) {
                    NewTextPath = path
                }) {
                    if (form.ShowDialog(this) == DialogResult.OK) {
                        currentDocument.NewPage(form.NewTextCreationTime, form.NewTextModificationTime, form.NewText);
                    }
                }
            });
        }
        
        /// <summary>
        /// Builds a document from the repository's property and every cached Content, Entry,
        /// EntryNode and Page, writes it to path, and logs the counts. Entry nodes are widened to
        /// INode to fit the document's node collection.
        /// </summary>
        private void ExportDocument(string path) {
            if (currentDocument == null) {
                return;
            }

            XmlRepositoryDocument document = new XmlRepositoryDocument();
            document.RepositoryEntry = currentDocument.Repository.Property;
            CollectionHelper.CopyTo<Content>(document.Contents, currentDocument.Repository.CacheAll<Content>());
            CollectionHelper.CopyTo<Entry>(document.Entries, currentDocument.Repository.CacheAll<Entry>());
            CollectionHelper.CopyTo<INode>(document.Nodes, CollectionHelper.Convert<EntryNode, INode>(currentDocument.Repository.CacheAll<EntryNode>(), source => source));
            CollectionHelper.CopyTo<Page>(document.Pages, currentDocument.Repository.CacheAll<Page>());

            FileIOHelper.WriteText(path, outputWriter => document.Save(outputWriter));

            AppendMessage(new MessageEntry() {
                CreationTime = DateTime.Now,
                Icon = MessageEntryIcon.Information,
                Body = CreateExportDocumentMessage(document)
            });
            ShowMessageForm();
        }

        private static string CreateImportDocumentMessage(IRepositoryDocument document) {
            StringBuilder buffer = new StringBuilder();
            buffer.AppendLine(UIText.ImportDocument);
            buffer.AppendLine();
            WriteDocumentMessageCore(buffer, document);
            return buffer.ToString();
        }

        private static string CreateExportDocumentMessage(IRepositoryDocument document) {
            StringBuilder buffer = new StringBuilder();
            buffer.AppendLine(UIText.ExportDocument);
            buffer.AppendLine();
            WriteDocumentMessageCore(buffer, document);
            return buffer.ToString();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "言語に依存しない文字列")]
        private static void WriteDocumentMessageCore(StringBuilder buffer, IRepositoryDocument document) {
            buffer.AppendFormat(CultureInfo.CurrentCulture, "Content: {0}", document.Contents.Count);
            buffer.AppendLine();
            buffer.AppendFormat(CultureInfo.CurrentCulture, "Entry: {0}", document.Entries.Count);
            buffer.AppendLine();
            buffer.AppendFormat(CultureInfo.CurrentCulture, "Node: {0}", document.Nodes.Count);
            buffer.AppendLine();
            buffer.AppendFormat(CultureInfo.CurrentCulture, "Page: {0}", document.Pages.Count);
            buffer.AppendLine();
        }
        
        /// <summary>
        /// Every message goes into the history list. It reaches the message form directly only
        /// while that form is alive, and a form built later replays the list.
        /// </summary>
        private void AppendMessage(MessageEntry entry) {
            messages.Add(entry);
            if (messageForm != null && messageForm.IsHandleCreated) {
                messageForm.AppendMessage(entry);
            }
        }

        /// <summary>
        /// The main form's Visible setting is derived from the tray flag before it is applied, so a
        /// session that ended in the tray starts hidden. The hotkey is registered from settings
        /// here as well.
        /// </summary>
        private void LoadUISettings() {
            if (App.HasSettings) {
                App.Settings.MainForm.Visible = !App.Settings.Dock.Minimized;
                App.Settings.MainForm.WriteToForm(this);
                UpdateSplitterDistance(splitContainer1, App.Settings.MainForm.SplitterDistance1);
                
                UpdateHotkey(activationHotkey, App.Settings.Dock.ActivationHotkey);
            }
        }

        private void LoadRepositorySettings() {
            if (App.HasSettings && currentDocument != null) {
                // A stored id of 0 means no page was saved, and the view's current page is left as
                // it is.
                long pageId = App.Settings.MainForm.CurrentPageId;
                if (pageId != 0) {
                    currentDocument.Repository.View.CurrentPageId = pageId;
                }
            }
        }

        /// <summary>
        /// Copies the window geometry, splitter position and current page id into the in-memory
        /// settings; this method does not write them to disk.
        /// </summary>
        private void SaveSettings() {
            App.Settings.MainForm.ReadFromForm(this);
            App.Settings.MainForm.SplitterDistance1 = splitContainer1.SplitterDistance;
            if (currentDocument != null) {
                App.Settings.MainForm.CurrentPageId = currentDocument.Repository.View.CurrentPageId;
            }
        }
        
        /// <summary>
        /// Writes the application settings and pending repository changes first, so that the copied
        /// database is up to date. Returns true only when the user confirms a folder and the copies
        /// are made.
        /// </summary>
        private bool BackupRepository() {
            App.Save();
            Repository repository = currentDocument != null ? currentDocument.Repository : null;
            if (repository != null) {
                // 元ファイルを更新する。
                repository.SaveChanges();
            }

            using (FolderBrowserDialog dialog = new FolderBrowserDialog() {
                Description = UIText.SelectBackupDirectory,
                SelectedPath = App.Settings.LastBackupDirectory,
                ShowNewFolderButton = true
            }) {
                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    string directory = dialog.SelectedPath;
                    string backupDirectory = null;
                    DateTime now = DateTime.Now;
                    // The backup folder is named after the current date. If that folder already
                    // exists, the serial is appended starting at 2 (prefix_2, prefix_3 and so on)
                    // until an unused name is found, so an earlier backup is never written into.
                    string prefix = Serializer.EncodeDateTime(now, "yyyyMMdd");
                    backupDirectory = Path.Combine(directory, prefix);
                    int serial = 2;
                    while (Directory.Exists(backupDirectory)) {
                        backupDirectory = Path.Combine(directory, prefix + '_' + Serializer.EncodeInt32(serial));
                        serial++;
                    }
                    Directory.CreateDirectory(backupDirectory);

                    string databaseFileName = App.DefaultDatabaseFileName;
                    // Only files that exist are copied: the database file and the content
                    // Version.txt.
                    if (File.Exists(databaseFileName)) {
                        File.Copy(databaseFileName, Path.Combine(backupDirectory, Path.GetFileName(databaseFileName)));
                    }
                    
                    string contentVersionFileName = Path.Combine(App.ContentDirectory, "Version.txt");
                    if (File.Exists(contentVersionFileName)) {
                        File.Copy(contentVersionFileName, Path.Combine(backupDirectory, Path.GetFileName(contentVersionFileName)));
                    }

                    // The chosen parent folder is remembered and saved right away, so the next
                    // backup dialog starts there.
                    App.Settings.LastBackupDirectory = directory;
                    App.Save();
                    return true;
                }
            }
            return false;
        }

        private void ShowOptionsDialog() {
            allowDropLockCounter.Lock(() => {
                // The activation hotkey is off while the dialog is open, so pressing it there
                // cannot toggle the window. The finally block re-registers it from the possibly
                // changed settings, even if the dialog throws.
                activationHotkey.Unregister();
                try {
                    using (OptionsForm form = new OptionsForm(App)) {
                        if (form.ShowDialog(this) == DialogResult.OK) {
                            // Only an OK result applies the tray-icon setting.
                            mainNotifyIcon.Visible = App.Settings.Dock.AlwaysShowNotifyIcon;
                        }
                    }
                }
                finally {
                    UpdateHotkey(activationHotkey, App.Settings.Dock.ActivationHotkey);
                }
            });
        }

        #endregion

        #region イベント メソッド (発行)

        /// <summary>
        /// Saves settings and repository changes when the user's session ends.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e) {
            Save();
        }

        private void Repository_EntryListChanged(object sender, EventArgs e) {
            uiEntryListUpdater.Execute();
        }
        
        private void Repository_NodeListChanged(object sender, EventArgs e) {
            uiNodeListUpdater.Execute();
        }
        
        /// <summary>
        /// The next three handlers copy the view's current page, current node and selection into
        /// the notebook. Together with the Notebook_ handlers below, this keeps the two in step in
        /// both directions.
        /// </summary>
        private void RepositoryView_CurrentPageChanged(object sender, EventArgs e) {
            RepositoryView view = sender as RepositoryView;
            mainNotebookControl.Notebook.CurrentPageId = view.CurrentPageId;
        }
        
        private void RepositoryView_CurrentNodeChanged(object sender, EventArgs e) {
            RepositoryView view = sender as RepositoryView;
            mainNotebookControl.Notebook.CurrentNodeId = view.CurrentNodeId;
        }
        
        private void RepositoryView_SelectedNodesChanged(object sender, EventArgs e) {
            RepositoryView view = sender as RepositoryView;
            mainNotebookControl.Notebook.ResetNodeSelection(view.SelectedNodeIds);
        }
        
        /// <summary>
        /// After an undo, redo or new operation, the notebook is realigned with the view, every
        /// refresher runs, and the save timer is restarted. Each change therefore pushes the
        /// autosave back by the full interval.
        /// </summary>
        private void OperationHistory_HistoryChanged(object sender, EventArgs e) {
            RepositoryView view = currentDocument != null ? currentDocument.Repository.View : null;
            if (view != null) {
                mainNotebookControl.Notebook.CurrentPageId = view.CurrentPageId;
                mainNotebookControl.Notebook.CurrentNodeId = view.CurrentNodeId;
                mainNotebookControl.Notebook.ResetNodeSelection(view.SelectedNodeIds);
            }

            SuspendUpdate();
            try {
                LockableAction.Execute(uiUpdaters);
            }
            finally {
                ResumeUpdate();
            }

            saveTimer.Stop();
            saveTimer.Start();
        }

        private void PageListContext_PageListChanged(object sender, EventArgs e) {
            uiPageListUpdater.Execute();
        }

        /// <summary>
        /// Pushes the notebook's new current page into the repository view, then refreshes the page
        /// status only.
        /// </summary>
        private void Notebook_CurrentPageIdChanged(object sender, EventArgs e) {
            if (currentDocument != null) {
                currentDocument.Repository.View.CurrentPageId = mainNotebookControl.Notebook.CurrentPageId;
            }
            uiPageUpdater.Execute();
        }
        
        private void Notebook_CurrentNodeIdChanged(object sender, EventArgs e) {
            if (currentDocument != null) {
                currentDocument.Repository.View.CurrentNodeId = mainNotebookControl.Notebook.CurrentNodeId;
            }
            uiPageUpdater.Execute();
        }
        
        private void Notebook_SelectedNodeIdsChanged(object sender, EventArgs e) {
            if (currentDocument != null) {
                currentDocument.Repository.View.ResetSelectedNodeIds(mainNotebookControl.Notebook.SelectedNodeIds);
            }
            uiPageUpdater.Execute();
        }

        private void Notebook_NodeEdittingChanged(object sender, EventArgs e) {
            // Shortcut keys are disabled while a node is being edited and enabled again when
            // editing stops.
            shortcutKeysManager.ToggleShortcutKeys(!mainNotebookControl.Notebook.NodeEditting);
        }

        #endregion

        #region イベント メソッド

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "言語に依存しない文字列")]
        private void MainForm_Shown(object sender, EventArgs e) {
            // Shown can be raised more than once; startup must run only once.
            if (shownCount > 0) {
                return;
            }
            shownCount++;

            App.Logger.AppendLine("MainForm Shown 1");
            // Update and DoEvents paint the window before the slower image loading and format
            // upgrade, so it does not appear blank during them.
            this.Update();
            Application.DoEvents();
            App.Logger.AppendLine("MainForm Shown 2");
            LoadControlImages();
            App.Logger.AppendLine("MainForm Shown 3");
            LoadNotebookTheme();
            App.Logger.AppendLine("MainForm Shown 4");
            this.Update();
            Application.DoEvents();
            App.Logger.AppendLine("MainForm Shown 5");
            // The repository is opened only when the format upgrade succeeded or was not needed.
            if (UpdateRepositoryFormat()) {
                OpenRepository();
            }
            App.Logger.AppendLine("MainForm Shown 6");
        }

        private void MainForm_DragEnter(object sender, DragEventArgs e) {
            if (allowDropLockCounter.IsLocked) {
                return;
            }
            // Only file drops are accepted, and only as Copy when the source allows it. Copy &
            // AllowedEffect gives None if Copy is not among the allowed effects.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop, false) ? DragDropEffects.Copy & e.AllowedEffect : DragDropEffects.None;
        }

        private void MainForm_DragDrop(object sender, DragEventArgs e) {
            // Only the first dropped file is used, and only if it exists; it opens the text import
            // dialog.
            string[] names = e.Data.GetData(DataFormats.FileDrop, false) as string[];
            if (names != null && names.Length > 0) {
                string path = names[0];
                if (!string.IsNullOrEmpty(path) && File.Exists(path)) {
                    ShowImportTextDialog(path);
                }
            }
        }

        /// <summary>
        /// Saves and closes the repository before the form goes away.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            CloseRepository();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e) {
            // メインウィンドウを閉じると、アプリケーションを終了する。
            // 他のフォームを開いている場合でもアプリケーションを終了する。
            Application.Exit();
        }
        
        private void showDataDirectoryMenuItem_Click(object sender, EventArgs e) {
            ShellHelper.Execute(App.DataDirectory);
        }

        private void importTextMenuItem_Click(object sender, EventArgs e) {
            // A null path opens the import dialog with no file preselected.
            ShowImportTextDialog(null);
        }

        private void importMenuItem_Click(object sender, EventArgs e) {
            if (currentDocument == null) {
                return;
            }

            // The open-file dialog runs inside the drop lock, so drag and drop stays off while it
            // is open.
            allowDropLockCounter.Lock(() => {
                using (OpenFileDialog dialog = new OpenFileDialog() {
                    Filter = App.DocumentFileFilter
                }) {
                    if (dialog.ShowDialog(this) == DialogResult.OK) {
                        ImportDocument(dialog.FileName);
                    }
                }
            });
        }
        
        private void exportMenuItem_Click(object sender, EventArgs e) {
            if (currentDocument == null) {
                return;
            }

            allowDropLockCounter.Lock(() => {
                using (SaveFileDialog dialog = new SaveFileDialog() {
                    DefaultExt = App.DocumentFileDefaultExt,
                    Filter = App.DocumentFileFilter
                }) {
                    if (dialog.ShowDialog(this) == DialogResult.OK) {
                        ExportDocument(dialog.FileName);
                    }
                }
            });
        }
        
        private void backupMenuItem_Click(object sender, EventArgs e) {
            BackupRepository();
        }

        private void exitMenuItem_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void undoMenuItem_Click(object sender, EventArgs e) {
            UndoOperation();
        }

        private void redoMenuItem_Click(object sender, EventArgs e) {
            RedoOperation();
        }
        
        private void findNodeMenuItem_Click(object sender, EventArgs e) {
            ShowNodeSearchForm();
        }

        private void newPageMenuItem_Click(object sender, EventArgs e) {
            if (currentDocument == null) {
                return;
            }

            // Both this item and the toolbar button create a page through the document and do
            // nothing without a repository.
            currentDocument.NewPage();
        }
        
        private void newEntryNodeMenuItem_Click(object sender, EventArgs e) {
            if (currentDocument == null) {
                return;
            }

            Page page = currentDocument.Repository.View.CurrentPage;
            if (page == null) {
                return;
            }

            // Requires an open repository with a current page, then starts node editing in the
            // notebook.
            mainNotebookControl.Notebook.EnterNodeEdit(0);
        }
        
        private void viewMenuItem_DropDownOpening(object sender, EventArgs e) {
            // The check mark is refreshed from TopMost each time the menu opens, instead of being
            // tracked separately.
            toggleStayOnTopMenuItem.Checked = TopMost;
        }

        private void viewFontMenuItem_Click(object sender, EventArgs e) {
            // Settings change only when the dialog returns a font.
            Font font = ShowFontDialog(this, App.Settings.EditorFont.Font);
            if (font != null) {
                App.Settings.EditorFont.Font = font;
            }
        }
        
        private void viewMessageLogMenuItem_Click(object sender, EventArgs e) {
            // The menu's check state decides the action: unchecked shows the form, checked hides
            // it if it still exists.
            bool visible = !viewMessageLogMenuItem.Checked;
            if (visible) {
                ShowMessageForm();
            }
            else {
                if (messageForm != null && messageForm.IsHandleCreated) {
                    messageForm.Visible = false;
                }
            }
        }

        private void toggleStayOnTopMenuItem_Click(object sender, EventArgs e) {
            TopMost = !TopMost;
        }

        private void minimizeToTrayMenuItem_Click(object sender, EventArgs e) {
            MinimizeToTray();
        }

        private void toolsOptionsMenuItem_Click(object sender, EventArgs e) {
            ShowOptionsDialog();
        }

        private void showManualMenuItem_Click(object sender, EventArgs e) {
            // Opens the readme from the working directory only if the file exists.
            string path = Path.Combine(App.WorkingDirectory, "Readme_ja.html");
            if (File.Exists(path)) {
                ShellHelper.Execute(path);
            }
        }

        private void showWebsiteMenuItem_Click(object sender, EventArgs e) {
            ShellHelper.Execute(App.ProductUri.AbsoluteUri);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "言語に依存しない文字列")]
        private void sendEmailMenuItem_Click(object sender, EventArgs e) {
            string address = "webmaster@contact.example";
            // The caption is URI-escaped and placed in the mail body parameter, so spaces or
            // symbols in it cannot break the link.
            string subject = Uri.EscapeDataString(App.Caption);
            ShellHelper.Execute("mailto:" + address + "?body=" + subject);
        }

        private void aboutMenuItem_Click(object sender, EventArgs e) {
            // The about dialog also runs inside the drop lock.
            allowDropLockCounter.Lock(() => {
                using (AboutForm about = new AboutForm(App) {
                    CloseButtonText = UIText.Close,
                    Font = Font,
                    Text = string.Format(CultureInfo.CurrentCulture, UIText.AboutFormat, App.Title)
                }) {
                    about.ShowDialog(this);
                }
            });
        }

        private void undoButton_Click(object sender, EventArgs e) {
            UndoOperation();
        }

        private void redoButton_Click(object sender, EventArgs e) {
            RedoOperation();
        }

        private void newPageButton_Click(object sender, EventArgs e) {
            if (currentDocument == null) {
                return;
            }

            currentDocument.NewPage();
        }

        private void duplicatePageButton_Click(object sender, EventArgs e) {
            if (currentDocument == null) {
                return;
            }

            // Acts on the view's current page. The buttons are enabled only while such a page
            // exists.
            currentDocument.DuplicatePage(currentDocument.Repository.View.CurrentPage);
        }

        private void deletePageButton_Click(object sender, EventArgs e) {
            if (currentDocument == null) {
                return;
            }

            currentDocument.DeletePage(currentDocument.Repository.View.CurrentPage);
        }

        private void minimizeToTrayButton_Click(object sender, EventArgs e) {
            MinimizeToTray();
        }
        
        private void pageSearchTextBox_SearchInvoked(object sender, EventArgs e) {
            if (currentDocument == null) {
                return;
            }
            // The filter is applied only when a search is invoked, not on every keystroke. A
            // PageListChanged event then updates the page count.
            currentDocument.PageListContext.PageFilterText = pageSearchTextBox.Text;
        }
        
        private void repositoryNameLabel_Click(object sender, EventArgs e) {
            if (currentDocument == null) {
                return;
            }
            // Renaming runs inside the drop lock.
            allowDropLockCounter.Lock(() => {
                currentDocument.Rename();
            });
        }
        
        private void nodeCountLabel_Click(object sender, EventArgs e) {
            // InitializeComponent wires this to the page node count label's Click, so clicking
            // that label clears the node selection.
            mainNotebookControl.Notebook.ClearNodeSelection();
        }

        private void mainNotifyIcon_MouseClick(object sender, MouseEventArgs e) {
            // Only a left click restores the window; the right click is left to the icon's context
            // menu.
            if (e.Button == MouseButtons.Left) {
                NormalizeFromTray();
            }
        }

        private void mainNotifyIconShowMenuItem_Click(object sender, EventArgs e) {
            NormalizeFromTray();
        }

        private void mainNotifyIconExitMenuItem_Click(object sender, EventArgs e) {
            // A visible window closes through Close, which runs FormClosing and FormClosed. A
            // hidden one saves and closes the repository here, then exits directly.
            if (this.Visible) {
                this.Close();
            }
            else {
                CloseRepository();
                Application.Exit();
            }
        }

        private void saveTimer_Tick(object sender, EventArgs e) {
            if (currentDocument != null) {
                // Saves only when the repository reports pending operations. The timer is then
                // stopped, so it fires once per restart by OperationHistory_HistoryChanged.
                if (currentDocument.Repository.OperationCount != 0) {
                    currentDocument.Repository.SaveChanges();
                }
            }
            saveTimer.Stop();
        }

        private void activationHotkey_HotkeyPress(object sender, EventArgs e) {
            // When this form is active, the hotkey sends it to the tray; otherwise it restores and
            // activates the window.
            if (Form.ActiveForm == this) {
                MinimizeToTray();
            }
            else {
                NormalizeFromTray();
            }
        }
        
        #endregion

        #region コントロールの初期化

        /// <summary>
        /// Creates every designer control and lays them out: a split container with a fixed-width
        /// left panel holding the toolbar, search box and page list, and the notebook on the right,
        /// under the menu strip and above the status strip. It applies resource strings and
        /// geometry and wires each event handler. The save timer, tray icon and tray menu are
        /// created with components, and the save timer's 300000 ms interval is five minutes.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.splitContainer1 = new SplitContainer();
            this.pagePanel = new TableLayoutPanel();
            this.pageToolPanel = new TableLayoutPanel();
            this.mainToolStrip = new ToolStrip();
            this.undoButton = new ToolStripButton();
            this.redoButton = new ToolStripButton();
            this.mainToolSeparator1 = new ToolStripSeparator();
            this.newPageButton = new ToolStripButton();
            this.duplicatePageButton = new ToolStripButton();
            this.deletePageButton = new ToolStripButton();
            this.mainToolSeparator2 = new ToolStripSeparator();
            this.minimizeToTrayButton = new ToolStripButton();
            this.pageSearchTextBox = new SearchTextBox();
            this.pageListControl = new PageListControl();
            this.mainNotebookControl = new NotebookControl();
            this.mainMenuStrip = new MenuStrip();
            this.fileMenuItem = new ToolStripMenuItem();
            this.showDataDirectoryMenuItem = new ToolStripMenuItem();
            this.fileMenuSeparator1 = new ToolStripSeparator();
            this.importTextMenuItem = new ToolStripMenuItem();
            this.importMenuItem = new ToolStripMenuItem();
            this.exportMenuItem = new ToolStripMenuItem();
            this.fileMenuSeparator2 = new ToolStripSeparator();
            this.backupMenuItem = new ToolStripMenuItem();
            this.fileMenuSeparator3 = new ToolStripSeparator();
            this.exitMenuItem = new ToolStripMenuItem();
            this.editMenuItem = new ToolStripMenuItem();
            this.undoMenuItem = new ToolStripMenuItem();
            this.redoMenuItem = new ToolStripMenuItem();
            this.editMenuSeparator1 = new ToolStripSeparator();
            this.findNodeMenuItem = new ToolStripMenuItem();
            this.editMenuSeparator2 = new ToolStripSeparator();
            this.newPageMenuItem = new ToolStripMenuItem();
            this.newEntryNodeMenuItem = new ToolStripMenuItem();
            this.viewMenuItem = new ToolStripMenuItem();
            this.viewFontMenuItem = new ToolStripMenuItem();
            this.viewMenuSeparator1 = new ToolStripSeparator();
            this.viewMessageLogMenuItem = new ToolStripMenuItem();
            this.viewMenuSeparator2 = new ToolStripSeparator();
            this.toggleStayOnTopMenuItem = new ToolStripMenuItem();
            this.minimizeToTrayMenuItem = new ToolStripMenuItem();
            this.toolsMenuItem = new ToolStripMenuItem();
            this.toolsOptionsMenuItem = new ToolStripMenuItem();
            this.helpMenuItem = new ToolStripMenuItem();
            this.showManualMenuItem = new ToolStripMenuItem();
            this.helpMenuSeparator1 = new ToolStripSeparator();
            this.showWebsiteMenuItem = new ToolStripMenuItem();
            this.sendEmailMenuItem = new ToolStripMenuItem();
            this.helpMenuSeparator2 = new ToolStripSeparator();
            this.aboutMenuItem = new ToolStripMenuItem();
            this.mainStatusStrip = new StatusStrip();
            this.repositoryNameLabel = new ToolStripStatusLabel();
            this.entryCountLabel = new ToolStripStatusLabel();
            this.nodeCountLabel = new ToolStripStatusLabel();
            this.pageCountLabel = new ToolStripStatusLabel();
            this.pageNodeCountLabel = new ToolStripStatusLabel();
            this.saveTimer = new System.Windows.Forms.Timer(this.components);
            this.mainNotifyIcon = new NotifyIcon(this.components);
            this.mainNotifyIconContextMenuStrip = new ContextMenuStrip(this.components);
            this.mainNotifyIconShowMenuItem = new ToolStripMenuItem();
            this.mainNotifyIconMenuSeparator1 = new ToolStripSeparator();
            this.mainNotifyIconExitMenuItem = new ToolStripMenuItem();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.pagePanel.SuspendLayout();
            this.pageToolPanel.SuspendLayout();
            this.mainToolStrip.SuspendLayout();
            this.mainMenuStrip.SuspendLayout();
            this.mainStatusStrip.SuspendLayout();
            this.mainNotifyIconContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.FixedPanel = FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.pagePanel);
            this.splitContainer1.Panel2.Controls.Add(this.mainNotebookControl);
            // 
            // pagePanel
            // 
            resources.ApplyResources(this.pagePanel, "pagePanel");
            this.pagePanel.Controls.Add(this.pageToolPanel, 0, 0);
            this.pagePanel.Controls.Add(this.pageListControl, 0, 1);
            this.pagePanel.Name = "pagePanel";
            // 
            // pageToolPanel
            // 
            resources.ApplyResources(this.pageToolPanel, "pageToolPanel");
            this.pageToolPanel.Controls.Add(this.mainToolStrip, 0, 0);
            this.pageToolPanel.Controls.Add(this.pageSearchTextBox, 1, 0);
            this.pageToolPanel.Name = "pageToolPanel";
            // 
            // mainToolStrip
            // 
            resources.ApplyResources(this.mainToolStrip, "mainToolStrip");
            this.mainToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.mainToolStrip.Items.AddRange(new ToolStripItem[] {
                this.undoButton,
                this.redoButton,
                this.mainToolSeparator1,
                this.newPageButton,
                this.duplicatePageButton,
                this.deletePageButton,
                this.mainToolSeparator2,
                this.minimizeToTrayButton});
            this.mainToolStrip.Name = "mainToolStrip";
            // 
            // undoButton
            // 
            this.undoButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.undoButton, "undoButton");
            this.undoButton.Name = "undoButton";
            this.undoButton.Click += this.undoButton_Click;
            // 
            // redoButton
            // 
            this.redoButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.redoButton, "redoButton");
            this.redoButton.Name = "redoButton";
            this.redoButton.Click += this.redoButton_Click;
            // 
            // mainToolSeparator1
            // 
            this.mainToolSeparator1.Name = "mainToolSeparator1";
            resources.ApplyResources(this.mainToolSeparator1, "mainToolSeparator1");
            // 
            // newPageButton
            // 
            this.newPageButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.newPageButton, "newPageButton");
            this.newPageButton.Name = "newPageButton";
            this.newPageButton.Click += this.newPageButton_Click;
            // 
            // duplicatePageButton
            // 
            this.duplicatePageButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.duplicatePageButton, "duplicatePageButton");
            this.duplicatePageButton.Name = "duplicatePageButton";
            this.duplicatePageButton.Click += this.duplicatePageButton_Click;
            // 
            // deletePageButton
            // 
            this.deletePageButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.deletePageButton, "deletePageButton");
            this.deletePageButton.Name = "deletePageButton";
            this.deletePageButton.Click += this.deletePageButton_Click;
            // 
            // mainToolSeparator2
            // 
            this.mainToolSeparator2.Name = "mainToolSeparator2";
            resources.ApplyResources(this.mainToolSeparator2, "mainToolSeparator2");
            // 
            // minimizeToTrayButton
            // 
            this.minimizeToTrayButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.minimizeToTrayButton, "minimizeToTrayButton");
            this.minimizeToTrayButton.Name = "minimizeToTrayButton";
            this.minimizeToTrayButton.Click += this.minimizeToTrayButton_Click;
            // 
            // pageSearchTextBox
            // 
            resources.ApplyResources(this.pageSearchTextBox, "pageSearchTextBox");
            this.pageSearchTextBox.Name = "pageSearchTextBox";
            this.pageSearchTextBox.SearchInvoked += this.pageSearchTextBox_SearchInvoked;
            // 
            // pageListControl
            // 
            resources.ApplyResources(this.pageListControl, "pageListControl");
            this.pageListControl.Name = "pageListControl";
            // 
            // mainNotebookControl
            // 
            resources.ApplyResources(this.mainNotebookControl, "mainNotebookControl");
            this.mainNotebookControl.Name = "mainNotebookControl";
            // 
            // mainMenuStrip
            // 
            this.mainMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.fileMenuItem,
                this.editMenuItem,
                this.viewMenuItem,
                this.toolsMenuItem,
                this.helpMenuItem});
            resources.ApplyResources(this.mainMenuStrip, "mainMenuStrip");
            this.mainMenuStrip.Name = "mainMenuStrip";
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.showDataDirectoryMenuItem,
                this.fileMenuSeparator1,
                this.importTextMenuItem,
                this.importMenuItem,
                this.exportMenuItem,
                this.fileMenuSeparator2,
                this.backupMenuItem,
                this.fileMenuSeparator3,
                this.exitMenuItem});
            this.fileMenuItem.Name = "fileMenuItem";
            resources.ApplyResources(this.fileMenuItem, "fileMenuItem");
            // 
            // showDataDirectoryMenuItem
            // 
            this.showDataDirectoryMenuItem.Name = "showDataDirectoryMenuItem";
            resources.ApplyResources(this.showDataDirectoryMenuItem, "showDataDirectoryMenuItem");
            this.showDataDirectoryMenuItem.Click += this.showDataDirectoryMenuItem_Click;
            // 
            // fileMenuSeparator1
            // 
            this.fileMenuSeparator1.Name = "fileMenuSeparator1";
            resources.ApplyResources(this.fileMenuSeparator1, "fileMenuSeparator1");
            // 
            // importTextMenuItem
            // 
            this.importTextMenuItem.Name = "importTextMenuItem";
            resources.ApplyResources(this.importTextMenuItem, "importTextMenuItem");
            this.importTextMenuItem.Click += this.importTextMenuItem_Click;
            // 
            // importMenuItem
            // 
            this.importMenuItem.Name = "importMenuItem";
            resources.ApplyResources(this.importMenuItem, "importMenuItem");
            this.importMenuItem.Click += this.importMenuItem_Click;
            // 
            // exportMenuItem
            // 
            this.exportMenuItem.Name = "exportMenuItem";
            resources.ApplyResources(this.exportMenuItem, "exportMenuItem");
            this.exportMenuItem.Click += this.exportMenuItem_Click;
            // 
            // fileMenuSeparator2
            // 
            this.fileMenuSeparator2.Name = "fileMenuSeparator2";
            resources.ApplyResources(this.fileMenuSeparator2, "fileMenuSeparator2");
            // 
            // backupMenuItem
            // 
            this.backupMenuItem.Name = "backupMenuItem";
            resources.ApplyResources(this.backupMenuItem, "backupMenuItem");
            this.backupMenuItem.Click += this.backupMenuItem_Click;
            // 
            // fileMenuSeparator3
            // 
            this.fileMenuSeparator3.Name = "fileMenuSeparator3";
            resources.ApplyResources(this.fileMenuSeparator3, "fileMenuSeparator3");
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            resources.ApplyResources(this.exitMenuItem, "exitMenuItem");
            this.exitMenuItem.Click += this.exitMenuItem_Click;
            // 
            // editMenuItem
            // 
            this.editMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.undoMenuItem,
                this.redoMenuItem,
                this.editMenuSeparator1,
                this.findNodeMenuItem,
                this.editMenuSeparator2,
                this.newPageMenuItem,
                this.newEntryNodeMenuItem});
            this.editMenuItem.Name = "editMenuItem";
            resources.ApplyResources(this.editMenuItem, "editMenuItem");
            // 
            // undoMenuItem
            // 
            this.undoMenuItem.Name = "undoMenuItem";
            resources.ApplyResources(this.undoMenuItem, "undoMenuItem");
            this.undoMenuItem.Click += this.undoMenuItem_Click;
            // 
            // redoMenuItem
            // 
            this.redoMenuItem.Name = "redoMenuItem";
            resources.ApplyResources(this.redoMenuItem, "redoMenuItem");
            this.redoMenuItem.Click += this.redoMenuItem_Click;
            // 
            // editMenuSeparator1
            // 
            this.editMenuSeparator1.Name = "editMenuSeparator1";
            resources.ApplyResources(this.editMenuSeparator1, "editMenuSeparator1");
            // 
            // findNodeMenuItem
            // 
            this.findNodeMenuItem.Name = "findNodeMenuItem";
            resources.ApplyResources(this.findNodeMenuItem, "findNodeMenuItem");
            this.findNodeMenuItem.Click += this.findNodeMenuItem_Click;
            // 
            // editMenuSeparator2
            // 
            this.editMenuSeparator2.Name = "editMenuSeparator2";
            resources.ApplyResources(this.editMenuSeparator2, "editMenuSeparator2");
            // 
            // newPageMenuItem
            // 
            this.newPageMenuItem.Name = "newPageMenuItem";
            resources.ApplyResources(this.newPageMenuItem, "newPageMenuItem");
            this.newPageMenuItem.Click += this.newPageMenuItem_Click;
            // 
            // newEntryNodeMenuItem
            // 
            this.newEntryNodeMenuItem.Name = "newEntryNodeMenuItem";
            resources.ApplyResources(this.newEntryNodeMenuItem, "newEntryNodeMenuItem");
            this.newEntryNodeMenuItem.Click += this.newEntryNodeMenuItem_Click;
            // 
            // viewMenuItem
            // 
            this.viewMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.viewFontMenuItem,
                this.viewMenuSeparator1,
                this.viewMessageLogMenuItem,
                this.viewMenuSeparator2,
                this.toggleStayOnTopMenuItem,
                this.minimizeToTrayMenuItem});
            this.viewMenuItem.Name = "viewMenuItem";
            resources.ApplyResources(this.viewMenuItem, "viewMenuItem");
            this.viewMenuItem.DropDownOpening += this.viewMenuItem_DropDownOpening;
            // 
            // viewFontMenuItem
            // 
            this.viewFontMenuItem.Name = "viewFontMenuItem";
            resources.ApplyResources(this.viewFontMenuItem, "viewFontMenuItem");
            this.viewFontMenuItem.Click += this.viewFontMenuItem_Click;
            // 
            // viewMenuSeparator1
            // 
            this.viewMenuSeparator1.Name = "viewMenuSeparator1";
            resources.ApplyResources(this.viewMenuSeparator1, "viewMenuSeparator1");
            // 
            // viewMessageLogMenuItem
            // 
            this.viewMessageLogMenuItem.Name = "viewMessageLogMenuItem";
            resources.ApplyResources(this.viewMessageLogMenuItem, "viewMessageLogMenuItem");
            this.viewMessageLogMenuItem.Click += this.viewMessageLogMenuItem_Click;
            // 
            // viewMenuSeparator2
            // 
            this.viewMenuSeparator2.Name = "viewMenuSeparator2";
            resources.ApplyResources(this.viewMenuSeparator2, "viewMenuSeparator2");
            // 
            // toggleStayOnTopMenuItem
            // 
            this.toggleStayOnTopMenuItem.Name = "toggleStayOnTopMenuItem";
            resources.ApplyResources(this.toggleStayOnTopMenuItem, "toggleStayOnTopMenuItem");
            this.toggleStayOnTopMenuItem.Click += this.toggleStayOnTopMenuItem_Click;
            // 
            // minimizeToTrayMenuItem
            // 
            this.minimizeToTrayMenuItem.Name = "minimizeToTrayMenuItem";
            resources.ApplyResources(this.minimizeToTrayMenuItem, "minimizeToTrayMenuItem");
            this.minimizeToTrayMenuItem.Click += this.minimizeToTrayMenuItem_Click;
            // 
            // toolsMenuItem
            // 
            this.toolsMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.toolsOptionsMenuItem});
            this.toolsMenuItem.Name = "toolsMenuItem";
            resources.ApplyResources(this.toolsMenuItem, "toolsMenuItem");
            // 
            // toolsOptionsMenuItem
            // 
            this.toolsOptionsMenuItem.Name = "toolsOptionsMenuItem";
            resources.ApplyResources(this.toolsOptionsMenuItem, "toolsOptionsMenuItem");
            this.toolsOptionsMenuItem.Click += this.toolsOptionsMenuItem_Click;
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.showManualMenuItem,
                this.helpMenuSeparator1,
                this.showWebsiteMenuItem,
                this.sendEmailMenuItem,
                this.helpMenuSeparator2,
                this.aboutMenuItem});
            this.helpMenuItem.Name = "helpMenuItem";
            resources.ApplyResources(this.helpMenuItem, "helpMenuItem");
            // 
            // showManualMenuItem
            // 
            this.showManualMenuItem.Name = "showManualMenuItem";
            resources.ApplyResources(this.showManualMenuItem, "showManualMenuItem");
            this.showManualMenuItem.Click += this.showManualMenuItem_Click;
            // 
            // helpMenuSeparator1
            // 
            this.helpMenuSeparator1.Name = "helpMenuSeparator1";
            resources.ApplyResources(this.helpMenuSeparator1, "helpMenuSeparator1");
            // 
            // showWebsiteMenuItem
            // 
            this.showWebsiteMenuItem.Name = "showWebsiteMenuItem";
            resources.ApplyResources(this.showWebsiteMenuItem, "showWebsiteMenuItem");
            this.showWebsiteMenuItem.Click += this.showWebsiteMenuItem_Click;
            // 
            // sendEmailMenuItem
            // 
            this.sendEmailMenuItem.Name = "sendEmailMenuItem";
            resources.ApplyResources(this.sendEmailMenuItem, "sendEmailMenuItem");
            this.sendEmailMenuItem.Click += this.sendEmailMenuItem_Click;
            // 
            // helpMenuSeparator2
            // 
            this.helpMenuSeparator2.Name = "helpMenuSeparator2";
            resources.ApplyResources(this.helpMenuSeparator2, "helpMenuSeparator2");
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Name = "aboutMenuItem";
            resources.ApplyResources(this.aboutMenuItem, "aboutMenuItem");
            this.aboutMenuItem.Click += this.aboutMenuItem_Click;
            // 
            // mainStatusStrip
            // 
            this.mainStatusStrip.Items.AddRange(new ToolStripItem[] {
                this.repositoryNameLabel,
                this.entryCountLabel,
                this.nodeCountLabel,
                this.pageCountLabel,
                this.pageNodeCountLabel});
            resources.ApplyResources(this.mainStatusStrip, "mainStatusStrip");
            this.mainStatusStrip.Name = "mainStatusStrip";
            // 
            // repositoryNameLabel
            // 
            this.repositoryNameLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            this.repositoryNameLabel.BorderStyle = Border3DStyle.SunkenOuter;
            this.repositoryNameLabel.Name = "repositoryNameLabel";
            resources.ApplyResources(this.repositoryNameLabel, "repositoryNameLabel");
            this.repositoryNameLabel.Spring = true;
            this.repositoryNameLabel.Click += this.repositoryNameLabel_Click;
            // 
            // entryCountLabel
            // 
            this.entryCountLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            this.entryCountLabel.BorderStyle = Border3DStyle.SunkenOuter;
            this.entryCountLabel.Name = "entryCountLabel";
            resources.ApplyResources(this.entryCountLabel, "entryCountLabel");
            // 
            // nodeCountLabel
            // 
            this.nodeCountLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            this.nodeCountLabel.BorderStyle = Border3DStyle.SunkenOuter;
            this.nodeCountLabel.Name = "nodeCountLabel";
            resources.ApplyResources(this.nodeCountLabel, "nodeCountLabel");
            // 
            // pageCountLabel
            // 
            this.pageCountLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            this.pageCountLabel.BorderStyle = Border3DStyle.SunkenOuter;
            this.pageCountLabel.Name = "pageCountLabel";
            resources.ApplyResources(this.pageCountLabel, "pageCountLabel");
            // 
            // pageNodeCountLabel
            // 
            this.pageNodeCountLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            this.pageNodeCountLabel.BorderStyle = Border3DStyle.SunkenOuter;
            this.pageNodeCountLabel.Name = "pageNodeCountLabel";
            resources.ApplyResources(this.pageNodeCountLabel, "pageNodeCountLabel");
            this.pageNodeCountLabel.Click += this.nodeCountLabel_Click;
            // 
            // saveTimer
            // 
            this.saveTimer.Interval = 300000;
            this.saveTimer.Tick += this.saveTimer_Tick;
            // 
            // mainNotifyIcon
            // 
            this.mainNotifyIcon.ContextMenuStrip = this.mainNotifyIconContextMenuStrip;
            this.mainNotifyIcon.MouseClick += this.mainNotifyIcon_MouseClick;
            // 
            // mainNotifyIconContextMenuStrip
            // 
            this.mainNotifyIconContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.mainNotifyIconShowMenuItem,
                this.mainNotifyIconMenuSeparator1,
                this.mainNotifyIconExitMenuItem});
            this.mainNotifyIconContextMenuStrip.Name = "mainNotifyIconContextMenuStrip";
            resources.ApplyResources(this.mainNotifyIconContextMenuStrip, "mainNotifyIconContextMenuStrip");
            // 
            // mainNotifyIconShowMenuItem
            // 
            this.mainNotifyIconShowMenuItem.Name = "mainNotifyIconShowMenuItem";
            resources.ApplyResources(this.mainNotifyIconShowMenuItem, "mainNotifyIconShowMenuItem");
            this.mainNotifyIconShowMenuItem.Click += this.mainNotifyIconShowMenuItem_Click;
            // 
            // mainNotifyIconMenuSeparator1
            // 
            this.mainNotifyIconMenuSeparator1.Name = "mainNotifyIconMenuSeparator1";
            resources.ApplyResources(this.mainNotifyIconMenuSeparator1, "mainNotifyIconMenuSeparator1");
            // 
            // mainNotifyIconExitMenuItem
            // 
            this.mainNotifyIconExitMenuItem.Name = "mainNotifyIconExitMenuItem";
            resources.ApplyResources(this.mainNotifyIconExitMenuItem, "mainNotifyIconExitMenuItem");
            this.mainNotifyIconExitMenuItem.Click += this.mainNotifyIconExitMenuItem_Click;
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.mainStatusStrip);
            this.Controls.Add(this.mainMenuStrip);
            this.MainMenuStrip = this.mainMenuStrip;
            this.Name = "MainForm";
            this.Shown += this.MainForm_Shown;
            this.DragDrop += this.MainForm_DragDrop;
            this.FormClosed += this.MainForm_FormClosed;
            this.DragEnter += this.MainForm_DragEnter;
            this.FormClosing += this.MainForm_FormClosing;
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.pagePanel.ResumeLayout(false);
            this.pageToolPanel.ResumeLayout(false);
            this.pageToolPanel.PerformLayout();
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            this.mainMenuStrip.ResumeLayout(false);
            this.mainMenuStrip.PerformLayout();
            this.mainStatusStrip.ResumeLayout(false);
            this.mainStatusStrip.PerformLayout();
            this.mainNotifyIconContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
