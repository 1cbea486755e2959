/*
 * Hosts a widget-based notebook under a page-title label and overlays a floating text editor panel
 * used to edit one node's body, turning notebook events into Document commands. The App and
 * Document setters move event subscriptions so the title label, the node context menu and the
 * notebook font follow the current page, repository and editor font. An edit opens in the NodeEdit
 * handler, which fills, sizes and centers the editor. It is committed in the NodeEditExit handler,
 * which writes the text back as an existing entry's body or as a new entry node. Dropped files or
 * text reach a new node through newEntryNodeBody, and each context menu item maps to a Document
 * operation on the current or selected nodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using CysaTor.Applications.Moem.Core;
using CysaTor.Applications.Moem.UI.Widgets;
using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.Geometry.WindowsForms;
using CysaTor.Text;
using CysaTor.UI;
using CysaTor.UI.Framework;
using CysaTor.UI.Framework.Widgets;
using CysaTor.UI.Windows;
using CysaTor.WindowsForms;
using Font = CysaTor.Win32.Gdi.Font;
using Label = CysaTor.UI.Framework.Widgets.Label;
using HorizontalAlignment = CysaTor.UI.Framework.HorizontalAlignment;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
    /// <summary>
    /// UserControl whose child widgetScreen renders the widget tree built in InitializeWidgets, and
    /// whose outerPanel sits in front of it and is shown only while a node body is being edited.
    /// </summary>
    internal class NotebookControl : UserControl
    {
        #region fields...

        /// <summary>
        /// Held locked while the blank-line dialog is modal; widgetScreen_DragEnter returns early
        /// while it is locked, so drags entering during the dialog get no effect set here.
        /// </summary>
        private LockCounter   allowDropLockCounter   = new LockCounter();
        /// <summary>
        /// Wraps UpdatePageTitleUI so callers go through Execute, and SuspendUpdate and
        /// ResumeUpdate can suspend it together with the menu updater.
        /// </summary>
        private LockableAction uiPageTitleUpdater    = null;
        /// <summary>
        /// Same wrapper for UpdateNodeContextMenu, run from notebook selection events, repository
        /// update events and hover changes.
        /// </summary>
        private LockableAction uiNodeContextMenuUpdater = null;
        /// <summary>
        /// Menu font created in InitializeWidgets and shared by the title label and the notebook
        /// until an App supplies an editor font; disposed in Dispose.
        /// </summary>
        private Font           uiFont                = null;

        /// <summary>
        /// Vertical stack with the title label on top at a fixed height and the notebook below,
        /// taking the remaining space.
        /// </summary>
        private StackPanel uiMainPanel      = null;
        private Label      uiPageTitleLabel = null;
        private Notebook   uiNotebook       = null;

        /// <summary>
        /// Set through the App property; its editor font drives both the notebook and the editor
        /// text box.
        /// </summary>
        private App      app      = null;
        /// <summary>
        /// Set through the Document property; its repository view supplies the current page for the
        /// title and for the node commands, and every command handler returns early while it is
        /// null.
        /// </summary>
        private Document document = null;

        /// <summary>
        /// Text from the last drop, waiting to become the body of the new node whose edit the drop
        /// starts; uiNotebook_NodeEdit uses it only when the node has no body, and then resets it
        /// to null.
        /// </summary>
        private string  newEntryNodeBody = null;

        #endregion


        #region constructor...

        /// <summary>
        /// The updaters are built first, then the designer controls and widgets, because the first
        /// Execute calls read the title label, the notebook and the menu items, which exist only
        /// after InitializeComponent and InitializeWidgets have run.
        /// </summary>
        public NotebookControl()
        {
            uiPageTitleUpdater        = new LockableAction(UpdatePageTitleUI);
            uiNodeContextMenuUpdater = new LockableAction(UpdateNodeContextMenu);

            InitializeComponent();

            InitializeWidgets();
            InitializeTextBox();

            // With no document yet, the title label starts empty.
            uiPageTitleUpdater.Execute();
            uiNodeContextMenuUpdater.Execute();

            // Sets the text menu and the Accept button from the editor's starting state, before
            // any edit has opened.
            UpdateTextBoxContextMenu();
            UpdateTextBoxAcceptButton();
        }

        #endregion


        #region properties...

        #region public...
        #region App

        /// <summary>
        /// Assigning a different App moves the FontChanged subscription from the old settings to
        /// the new ones and then reapplies the font; assigning the same App does nothing. Assigning
        /// null leaves the notebook on its last font, because UpdateNotebookFont returns early.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public App App
        {
            get { return app; }
            set
            {
                if ( value != app )
                {
                    if ( app != null )
                    {
                        app.Settings.EditorFont.FontChanged
                                         -= App_Settings_EditorFont_FontChanged;
                    }

                    app = value;

                    if ( app != null )
                    {
                        app.Settings.EditorFont.FontChanged
                                         += App_Settings_EditorFont_FontChanged;
                    }

                    UpdateNotebookFont();
                }
            }
        }

        #endregion
        #region Document

        /// <summary>
        /// Moves the PageUpdated and CurrentPageChanged subscriptions to the new document's
        /// repository and then refreshes the title and the node menu. EntryUpdated and NodeUpdated
        /// are not handled here; they follow the notebook's CurrentRepository through the
        /// CurrentRepositoryChanging and CurrentRepositoryChanged handlers.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public Document Document
        {
            get { return document; }
            set
            {
                if ( value != document )
                {
                    if ( document != null )
                    {
                        document.Repository.PageUpdated -= Repository_PageUpdated;
                        document.Repository.View
                                .CurrentPageChanged
                                         -= RepositoryView_CurrentPageChanged;
                    }

                    document = value;

                    if ( document != null )
                    {
                        document.Repository.PageUpdated += Repository_PageUpdated;
                        document.Repository.View
                                .CurrentPageChanged
                                         += RepositoryView_CurrentPageChanged;
                    }

                    uiPageTitleUpdater.Execute();
                    uiNodeContextMenuUpdater.Execute();
                }
            }
        }

        #endregion
        #region Notebook

        /// <summary>
        /// Exposes the notebook widget so owners can drive it directly; there is no setter because
        /// the widget is created once, in InitializeWidgets.
        /// </summary>
        [Browsable(false)]
        public Notebook Notebook
        {
            get { return uiNotebook; }
        }

        #endregion
        #endregion
        #endregion


        #region methods...

        #region public...

        /// <summary>
        /// Pair each call with ResumeUpdate; the two updaters are always suspended and resumed
        /// together.
        /// </summary>
        public void SuspendUpdate()
        {
            uiPageTitleUpdater.Suspend();
            uiNodeContextMenuUpdater.Suspend();
        }

        public void ResumeUpdate()
        {
            uiPageTitleUpdater.Resume();
            uiNodeContextMenuUpdater.Resume();
        }

        #endregion
        #region protected...

        /// <summary>
        /// Disposes the shared menu font and the designer components only on explicit disposal;
        /// base.Dispose sits in finally, so it runs even if either of those calls throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if ( disposing )
                {
                    DisposableHelper.Dispose(uiFont);
                    DisposableHelper.Dispose(components);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
        #region private static...
        #region GetText

        /// <summary>
        /// Prefers a file drop: each non-empty path goes on its own line and the trailing newline
        /// is cut, so the paths "a.txt" and "b.txt" give "a.txt", NewLine, "b.txt". A drop holding
        /// only empty paths yields an empty string, which the drop handler ignores. Without file
        /// paths it falls back to text, allowing conversion from other text formats, and returns
        /// null when there is none.
        /// </summary>
        private static string GetText(IDataObject data)
        {
            string[] paths = data.GetData(DataFormats.FileDrop, false) as string[];
            if ( paths != null && paths.Length > 0 )
            {
                StringBuilder buffer = new StringBuilder();
                foreach ( string path in paths )
                {
                    if ( !string.IsNullOrEmpty(path) )
                    {
                        buffer.AppendLine(path);
                    }
                }

                // Keeps the trim from running on an empty buffer; a non-empty buffer holds at
                // least one character before its newline, so it always passes.
                if ( buffer.Length > Environment.NewLine.Length )
                {
                    buffer.Length -= Environment.NewLine.Length;
                }

                return buffer.ToString();
            }

            return data.GetData(DataFormats.Text, true) as string;
        }

        #endregion
        #region TextBoxInsertNewLine

        /// <summary>
        /// Bound to Ctrl+Return while Enter ends the edit. It replaces the current selection with a
        /// platform newline, or inserts one at the caret when start equals end.
        /// </summary>
        private static void TextBoxInsertNewLine(Sgry.Azuki.IUserInterface ui)
        {
            int start, end;
            ui.GetSelection(out start, out end);
            ui.Document.Replace(Environment.NewLine, start, end);
        }

        #endregion
        #endregion
        #region private instance...
        #region InitializeWidgets

        /// <summary>
        /// Builds the widget tree shown by widgetScreen: a bordered title label 32 pixels high
        /// above the notebook, both using uiFont. It also wires the notebook's events to this
        /// control's handlers. It must run after InitializeComponent, because it writes to
        /// widgetScreen.
        /// </summary>
        private void InitializeWidgets()
        {
            uiFont = new Font(Win32.Gdi.SystemFonts.Instance.MenuFont);

            uiMainPanel = new StackPanel();

            uiPageTitleLabel = new Label
            {
                Size               = new Vector2I(0, 32),
                TextAlignmentH     = HorizontalAlignment.Left,
                TextAlignmentV     = VerticalAlignment.Middle,
                Font               = uiFont,
                ShowsBorder        = true,
                Padding            = new Margin(4),
                BorderColor        = Media.Rgba32Colors.Gray,
                BackgroundColor    = Media.Rgba32Colors.White,
                TextColor          = Media.Rgba32Colors.Black
            };
            // A double-click on the label renames the current page.
            uiPageTitleLabel.MouseClick += uiPageTitleLabel_MouseClick;

            uiNotebook = new Notebook
            {
                Font = uiFont
            };
            // Changing fires while the old repository is still current, so its handlers can be
            // unhooked; Changed then hooks the new one.
            uiNotebook.CurrentRepositoryChanging += uiNotebook_CurrentRepositoryChanging;
            uiNotebook.CurrentRepositoryChanged += uiNotebook_CurrentRepositoryChanged;
            uiNotebook.CurrentNodeIdChanged      += uiNotebook_CurrentNodeIdChanged;
            uiNotebook.SelectedNodeIdsChanged    += uiNotebook_SelectedNodeIdsChanged;
            uiNotebook.NodeEdit                  += uiNotebook_NodeEdit;
            uiNotebook.NodeEditExit              += uiNotebook_NodeEditExit;
            uiNotebook.NodeMove                  += uiNotebook_NodeMove;

            // Layout is suspended while the children, margins and stack styles are set, so the
            // panel lays out once in ResumeLayout; the finally block restores layout even if a
            // setter throws.
            uiMainPanel.SuspendLayout();
            try
            {
                uiMainPanel.Orientation = StackOrientation.Vertical;
                uiMainPanel.Children.Add(uiPageTitleLabel);
                uiMainPanel.Children.Add(uiNotebook);
                // A 1-pixel bottom margin on the label plus a 1-pixel top margin on the notebook
                // leave a 2-pixel gap between them.
                uiMainPanel.SetMargin(uiPageTitleLabel,
                                      new Margin(0, 0, 0, 1)
                                      );
                uiMainPanel.SetMargin(uiNotebook,
                                      new Margin(0, 1, 0, 0)
                                      );
                // Fixed keeps the label at its own height; Flexible lets the notebook take the
                // rest of the panel's height.
                uiMainPanel.SetStackStyle(uiPageTitleLabel,
                                          StackStyle.Fixed
                                          );
                uiMainPanel.SetStackStyle(uiNotebook,
                                          StackStyle.Flexible
                                          );
            }
            finally
            {
                uiMainPanel.ResumeLayout();
            }

            widgetScreen.Screen.RootWidget    = uiMainPanel;
            // The notebook, not the label, receives keyboard input at start.
            widgetScreen.Screen.FocusedWidget = uiNotebook;

            // Attaches or detaches the node context menu as the hovered widget changes.
            widgetScreen.Screen.MouseHoveredWidgetChanged += Screen_MouseHoveredWidgetChanged;
        }

        #endregion
        #region InitializeTextBox

        /// <summary>
        /// Replaces the designer's TabWidth of 8 with 4 and binds Escape to end the edit through
        /// the notebook, the same call the Accept button makes. Return and Ctrl+Return are bound
        /// later, per edit, in UpdateTextBoxAcceptsReturn.
        /// </summary>
        private void InitializeTextBox()
        {
            textBox.TabWidth = 4;
            textBox.SetKeyBind(
                Keys.Escape,
                TextBoxExitNodeEdit
            );
            // Every text change refreshes the line-number display, the undo and redo items and the
            // Accept button.
            textBox.Document.ContentChanged += textBox_Document_ContentChanged;
        }

        #endregion
        #region UpdateNotebookFont

        /// <summary>
        /// Builds a new GDI font from the editor font's name and point size on each call. Without
        /// an App it does nothing, so the notebook keeps uiFont or its last font.
        /// </summary>
        private void UpdateNotebookFont()
        {
            if ( app != null )
            {
                var sysFont = app.Settings.EditorFont.Font;
                uiNotebook.Font = new Font(
                    sysFont.Name,
                    sysFont.SizeInPoints
                );
            }
        }

        #endregion
        #region UpdatePageTitleUI

        /// <summary>
        /// Shows empty text when there is no document or no current page, UIText.Untitled when the
        /// page's title is null or empty, and the title otherwise.
        /// </summary>
        private void UpdatePageTitleUI()
        {
            Page currentPage = ( document != null )
                             ? document.Repository.View.CurrentPage
                             : null;
            String title = RepositoryUI.GetPageTitle(currentPage);

            uiPageTitleLabel.Text = ( currentPage != null )
                                  ? ( String.IsNullOrEmpty(title) )
                                    ? UIText.Untitled
                                    : title
                                  : String.Empty;
        }

        #endregion
        #region UpdateNodeContextMenu

        /// <summary>
        /// Recomputes every node context menu item from the notebook's current repository and
        /// selection. hasNodeSelection needs a page and at least one current-or-selected node.
        /// isEditable needs a page that is not read-only. hasSelectedContent needs a nonzero
        /// current node and every source entry of the selection writable. Each item's Enabled
        /// combines these flags with the document's CanCutNodes and CanCopyNodes checks.
        /// </summary>
        private void UpdateNodeContextMenu()
        {
            Repository        repository        = uiNotebook.CurrentRepository;
            Page              currentPage       = ( repository != null )
                                                ? repository.View.CurrentPage
                                                : null;
            // Turned into a list because it is read several times below: for the emptiness check,
            // by FindSourceEntries, by the title check and by CanCutNodes.
            IList<INode> selectedNodes = ( repository != null )
                ? CollectionHelper.ToList(repository.FindEntities<INode>(uiNotebook.CurrentOrSelectedNodeIds))
                : null;
            IEnumerable<Entry> selectedEntries
                                               = ( repository != null )
                                                ? repository.FindSourceEntries(selectedNodes)
                                                : null;
            bool hasNodeSelection             = ( currentPage != null )
                                             && !CollectionHelper.IsNullOrEmpty(selectedNodes);
            bool isEditable                   = ( currentPage != null )
                                             && !currentPage.ReadOnly;
            // A CurrentNodeId of 0 is treated here as having no current node.
            bool hasSelectedContent           = ( repository != null )
                                             && ( uiNotebook.CurrentNodeId != 0 )
                                             && ( CollectionHelper.MatchesAll(
                                                          selectedEntries,
                                                          entry => !entry.ReadOnly
                                                          ) );
            
            // Copy as text only reads nodes, so it is allowed on read-only pages too.
            nodeCopyAsTextMenuItem.Enabled = hasNodeSelection;

            nodeReadOnlyMenuItem.Enabled
                                           = isEditable && hasNodeSelection;
            // The item is checked only when every source entry of the selection is read-only.
            nodeReadOnlyMenuItem.Checked   = hasNodeSelection
                                          && ( CollectionHelper.MatchesAll(
                                                      selectedEntries,
                                                      entry => entry.ReadOnly
                                                      ) );
            
            // Toggling the title style needs writable content as well as a writable page.
            nodeTitleMenuItem.Enabled      = isEditable && hasSelectedContent
                                          && hasNodeSelection;
            // A selected node that is not an EntryNode counts as not a title.
            nodeTitleMenuItem.Checked     = hasNodeSelection
                                         && ( CollectionHelper.MatchesAll(
                                                     selectedNodes,
                                                     node => node is EntryNode && ( (EntryNode)node ).IsTitle
                                                     ) );

            nodeCutMenuItem.Enabled        = isEditable
                                          && hasSelectedContent
                                          && hasNodeSelection
                                          && document != null
                                          && document.CanCutNodes(currentPage, selectedNodes);
            nodeCopyMenuItem.Enabled       = hasNodeSelection
                                          && document != null
                                          && document.CanCopyNodes(selectedNodes);
            // Paste is set here without CanPasteNodes; nodeContextMenuStrip_Opening narrows it
            // with that check each time the menu opens.
            nodePasteMenuItem.Enabled      = isEditable
                                          && document != null;

            // Select All is disabled once the selection count equals the page's node count; with 5
            // of 5 selected it is off, with 3 of 5 it stays on.
            nodeSelectAllMenuItem.Enabled       = ( currentPage != null )
                                               && !( uiNotebook.SelectedNodeIds.Count == currentPage.NodeIds.Count );
            // Invert and Clear need an explicit selection; a current node alone, which still
            // counts toward hasNodeSelection, is not enough.
            nodeInvertSelectionMenuItem.Enabled = hasNodeSelection
                                               && uiNotebook.SelectedNodeIds.Count > 0;
            nodeClearSelectionMenuItem.Enabled  = hasNodeSelection
                                               && uiNotebook.SelectedNodeIds.Count > 0;

            nodeEditBlankLinesMenuItem.Enabled      = isEditable;

            nodeDuplicateMenuItem.Enabled           = isEditable
                                                   && hasNodeSelection;
            // Duplicating into a new page does not need the current page to be writable.
            nodeDuplicateInNewPageMenuItem.Enabled  = hasNodeSelection;
            nodeDeleteMenuItem.Enabled      = isEditable
                                           && hasNodeSelection;
            nodeEditBodyMenuItem.Enabled    = isEditable
                                           && hasSelectedContent;
        }

        #endregion
        #region UpdateTextBoxAccepts*

        /// <summary>
        /// Applies the checkbox state. When checked, Return and Ctrl+Return lose their custom
        /// bindings and Return is left to the text box with AcceptsReturn set. When unchecked,
        /// Return ends the edit and Ctrl+Return inserts a newline. LButton (1), MButton (4) and
        /// Back (8) OR to 13, the value of Keys.Return, so that combination plus Control is
        /// Ctrl+Return.
        /// </summary>
        private void UpdateTextBoxAcceptsReturn()
        {
            textBox.AcceptsReturn = enterToNewLineCheckBox.Checked;
            if ( textBox.AcceptsReturn )
            {
                textBox.SetKeyBind(Keys.Return, null);
                textBox.SetKeyBind(
                    Keys.LButton
                    | Keys.MButton
                    | Keys.Back
                    | Keys.Control,
                    null
                    );
            }
            else
            {
                textBox.SetKeyBind(
                    Keys.Return,
                    TextBoxExitNodeEdit
                    );
                textBox.SetKeyBind(
                    Keys.LButton
                    | Keys.MButton
                    | Keys.Back
                    | Keys.Control,
                    TextBoxInsertNewLine
                    );
            }
        }

        #endregion
        #region UpdateTextBoxShowsLineNumber

        /// <summary>
        /// Line numbers appear only for two or more lines, so a one-line body hides them. ViewWidth
        /// follows the client width minus 8, so a width of 400 gives 392, and it is recomputed on
        /// every content change.
        /// </summary>
        private void UpdateTextBoxShowsLineNumber()
        {
            textBox.ShowsLineNumber = ( textBox.Document.LineCount > 1 );
            textBox.ViewWidth = textBox.ClientSize.Width - 8;
        }

        #endregion
        #region UpdateTextBoxContextMenu

        /// <summary>
        /// All text menu items are disabled while the editor panel is hidden; Undo and Redo also
        /// need history in the text box.
        /// </summary>
        private void UpdateTextBoxContextMenu()
        {
            bool textBoxVisible = outerPanel.Visible;
            textUndoMenuItem.Enabled      = textBoxVisible
                                         && textBox.CanUndo;
            textRedoMenuItem.Enabled      = textBoxVisible
                                         && textBox.CanRedo;
            textCutMenuItem.Enabled       = textBoxVisible;
            textCopyMenuItem.Enabled      = textBoxVisible;
            textPasteMenuItem.Enabled     = textBoxVisible;
        }

        #endregion
        #region UpdateTextBoxAcceptButton

        /// <summary>
        /// Accept is enabled only when the box holds at least one character.
        /// </summary>
        private void UpdateTextBoxAcceptButton()
        {
            acceptButton.Enabled = textBox.TextLength > 0;
        }

        #endregion
        #region GetDragDropEffect

        /// <summary>
        /// Copy is offered only when a document is loaded, the data holds files or text (text
        /// allowing conversion), the notebook can edit, and no node occupies the cursor location.
        /// Every other case gives None, so drops are accepted only on empty locations.
        /// </summary>
        private DragDropEffects GetDragDropEffect(IDataObject data)
        {
            DragDropEffects effect = DragDropEffects.None;

            if ( document == null )
            {
                return effect;
            }

            if ( data.GetDataPresent(DataFormats.FileDrop, false) || 
                 data.GetDataPresent(DataFormats.Text, true)
               )
            {
                if ( uiNotebook.CanEdit )
                {
                    if ( !uiNotebook.HasNode(uiNotebook.CursorNodeLocation) )
                    {
                        effect = DragDropEffects.Copy;
                    }
                }
            }

            return effect;
        }

        #endregion
        #region TextBoxExitNodeEdit

        /// <summary>
        /// Key-binding action for Escape and, when Enter does not insert newlines, for Return; it
        /// asks the notebook to end the current edit.
        /// </summary>
        private void TextBoxExitNodeEdit(Sgry.Azuki.IUserInterface ui)
        {
            uiNotebook.ExitNodeEdit();
        }

        #endregion
        #region App_Settings_EditorFont_FontChanged

        /// <summary>
        /// Rebuilds the notebook font whenever the App's editor font changes.
        /// </summary>
        private void App_Settings_EditorFont_FontChanged(object sender, EventArgs e)
        {
            UpdateNotebookFont();
        }

        #endregion
        #region Repository_EntryUpdated

        /// <summary>
        /// An entry change can alter its read-only state, which several menu items depend on.
        /// </summary>
        private void Repository_EntryUpdated(object sender, EntityEventArgs e)
        {
            uiNodeContextMenuUpdater.Execute();
        }

        #endregion
        #region Repository_NodeUpdated

        private void Repository_NodeUpdated(object sender, EntityEventArgs e)
        {
            uiNodeContextMenuUpdater.Execute();
        }

        #endregion
        #region Repository_PageUpdated

        /// <summary>
        /// A page update can change its title, so the label is refreshed.
        /// </summary>
        private void Repository_PageUpdated(object sender, EntityEventArgs e)
        {
            uiPageTitleUpdater.Execute();
        }

        #endregion
        #region RepositoryView_CurrentPageChanged

        private void RepositoryView_CurrentPageChanged(object sender, EventArgs e)
        {
            uiPageTitleUpdater.Execute();
        }

        #endregion
        #region Screen_MouseHoveredWidgetChanged

        private void Screen_MouseHoveredWidgetChanged(object sender, EventArgs e)
        {
            // The hovered widget comes from the screen that raised the event. Only the notebook
            // gets the node menu; every other widget, the title label included, gets none.
            WidgetScreen screen        = sender as WidgetScreen;
            ContextMenuStrip selectContextMenuStrip =
                (screen.MouseHoveredWidget == uiNotebook) ? nodeContextMenuStrip
                                                          : null;

            // The node menu is attached only while the mouse is over the notebook. The menu is
            // refreshed only when the attachment changes, not on every hover. Mono reports the
            // pointer leaving as the menu opens over it, which must not undo the Opening state.
            if ( selectContextMenuStrip != widgetScreen.ContextMenuStrip && !nodeContextMenuStrip.Visible )
            {
                widgetScreen.ContextMenuStrip = selectContextMenuStrip;
                uiNodeContextMenuUpdater.Execute();
            }
        }

        #endregion
        #region uiPageTitleLabel_MouseClick

        /// <summary>
        /// Only a primary-button double-click renames, handing the current page to the document;
        /// single clicks and other buttons do nothing.
        /// </summary>
        private void uiPageTitleLabel_MouseClick(object sender, MouseClickEventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            if ( e.Button == MouseButton.Primary
                 && e.ClickCount == 2
               )
            {
                document.RenamePage(document.Repository.View.CurrentPage);
            }
        }

        #endregion
        #region uiNotebook_CurrentRepositoryChanging

        /// <summary>
        /// Unhooks entry and node updates from the repository the notebook is about to leave, so a
        /// replaced repository no longer refreshes this menu.
        /// </summary>
        private void uiNotebook_CurrentRepositoryChanging(object sender, EventArgs e)
        {
            Repository oldRepository = uiNotebook.CurrentRepository;
            if ( oldRepository != null )
            {
                oldRepository.EntryUpdated -= Repository_EntryUpdated;
                oldRepository.NodeUpdated  -= Repository_NodeUpdated;
            }
        }

        #endregion
        #region uiNotebook_CurrentRepositoryChanged

        /// <summary>
        /// Hooks the new repository; together with the Changing handler, this keeps at most one
        /// repository subscribed.
        /// </summary>
        private void uiNotebook_CurrentRepositoryChanged(object sender, EventArgs e)
        {
            Repository newRepository = uiNotebook.CurrentRepository;
            if ( newRepository != null )
            {
                newRepository.EntryUpdated += Repository_EntryUpdated;
                newRepository.NodeUpdated  += Repository_NodeUpdated;
            }
        }

        #endregion
        #region uiNotebook_CurrentNodeIdChanged

        private void uiNotebook_CurrentNodeIdChanged(object sender, EventArgs e)
        {
            uiNodeContextMenuUpdater.Execute();
        }

        #endregion
        #region uiNotebook_SelectedNodeIdsChanged

        private void uiNotebook_SelectedNodeIdsChanged(object sender, EventArgs e)
        {
            uiNodeContextMenuUpdater.Execute();
        }

        #endregion
        #region uiNotebook_NodeEdit

        /// <summary>
        /// Opens the floating editor for the node in e.NodeId. The body comes from the entry node's
        /// source content; if that is missing or empty, the pending drop text is used, otherwise an
        /// empty string. The editor is sized to 60% of the control, capped at 32 by 16 line
        /// heights, and filled with the body with its undo history cleared. It is then centered and
        /// shown with focus, and the pending drop text is cleared last.
        /// </summary>
        private void uiNotebook_NodeEdit(object sender, NodeEditEventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            EntryNode  entryNode   = document.Repository
                                             .FindEntity<INode>(e.NodeId)
                                         as EntryNode;
            Content currentContent = ( entryNode != null )
                                   ? document.Repository
                                             .FindSourceContent(entryNode)
                                   : null;
            string  body           = ( currentContent != null )
                                   ? currentContent.Body
                                   : String.Empty;
            // An existing non-empty body takes precedence over pending drop text.
            if ( String.IsNullOrEmpty(body) )
            {
                body = ( newEntryNodeBody != null )
                     ? newEntryNodeBody
                     : String.Empty;
            }

            var control = new Rectangle2I(DrawingHelper.Convert(ClientSize));
            SuspendLayout();
            try
            {
                // Example: with a line height of 20 and a control of 800 by 500, maxSize is 480 by
                // 300 and the cap is 640 by 320, so Min gives 480 by 300.
                int lineHeight = uiNotebook.TextLineSettings.LineHeight;

                // Resize
                Vector2I maxSize = Vector2I.Round((Vector2F)control.Size * 0.6f);
                Vector2I size    = Vector2I.Min(
                    maxSize,
                    new Vector2I(
                        lineHeight * 32,
                        lineHeight * 16
                    )
                );
                textBox.Size = DrawingHelper.ConvertToSize(size);

                // Set text
                textBox.Text = body;
                // The same text box is reused for every edit, so without this, undo could step
                // back into the previous edit's text.
                textBox.ClearHistory();
            }
            finally
            {
                ResumeLayout();
            }

            SuspendLayout();
            try
            {
                // A multi-line body starts with Enter inserting newlines, and a one-line body
                // starts with Enter committing. Setting Checked may already run
                // UpdateTextBoxAcceptsReturn through CheckedChanged; the explicit call below also
                // covers a value that did not change.
                enterToNewLineCheckBox.Checked = LineHelper.GetLineCount(body) > 1;

                // Uses the App's editor font, or this control's own font when there is no App.
                textBox.Font = ( app != null )
                               ? app.Settings.EditorFont.Font
                               : Font;

                UpdateTextBoxAcceptsReturn();
                UpdateTextBoxShowsLineNumber();

                // Locate
                outerPanel.Location =
                    DrawingHelper.ConvertToPoint(
                        GeometryHelper.GetCenterLocation(
                            new Rectangle2I(
                                DrawingHelper.Convert(outerPanel.Size)
                            ),
                            control
                        )
                    );

                // outerPanel has just been centered in the client area and is made visible only
                // after it is placed; the text menu is refreshed because it reads Visible.
                outerPanel.Visible = true;
                UpdateTextBoxContextMenu();
            }
            finally
            {
                ResumeLayout();
            }

            // Gives the text box keyboard focus, so typing goes straight into the body.
            ActiveControl = textBox;

            // Cleared whether or not it was used, so a later edit does not pick up stale drop
            // text.
            newEntryNodeBody = null;
        }

        #endregion
        #region uiNotebook_NodeEditExit

        /// <summary>
        /// Commits only while the editor panel is visible; cancelButton_Click hides the panel
        /// first, so a cancel skips this. For an existing entry node, the text replaces its body,
        /// even when the text is empty. For any other node id, non-empty text first applies the
        /// moves in e.MoveEventItems and then creates a new entry node at e.Location; empty text
        /// creates nothing.
        /// </summary>
        private void uiNotebook_NodeEditExit(object sender, NodeEditEventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            Page currentPage = document.Repository.View.CurrentPage;
            if ( currentPage == null )
            {
                return;
            }

            if ( outerPanel.Visible )
            {
                SuspendLayout();
                try
                {
                    string body = textBox.Text;

                    var entryNode = document.Repository
                                            .FindEntity<INode>(e.NodeId)
                                        as EntryNode;
                    if ( entryNode != null )
                    {
                        document.SetEntryNodeBody(
                            currentPage,
                            entryNode,
                            body
                        );
                    }
                    else if ( !String.IsNullOrEmpty(body) )
                    {
                        // The moves are applied before the new node is placed at e.Location; with
                        // an empty body neither happens.
                        document.MoveNodes(
                            currentPage,
                            e.MoveEventItems
                        );
                        document.NewEntryNode(
                            currentPage,
                            e.Location,
                            body
                        );
                    }

                    // Hiding the panel ends the edit state that the text menu and this handler
                    // check.
                    outerPanel.Visible = false;
                    UpdateTextBoxContextMenu();
                }
                finally
                {
                    ResumeLayout();
                }

                // Moves focus from the hidden text box back to the notebook. Mono ignores a null
                // ActiveControl and leaves focus, and the keys, on the hidden box.
                ActiveControl = widgetScreen;
            }
        }

        #endregion
        #region uiNotebook_NodeMove

        /// <summary>
        /// Applies a node drag from the notebook to the current page through the document; with no
        /// document or no page, the move is dropped.
        /// </summary>
        private void uiNotebook_NodeMove(object sender, NodeMoveEventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            Page currentPage = document.Repository.View.CurrentPage;
            if ( currentPage == null )
            {
                return;
            }
            
            document.MoveNodes(currentPage, e.Items);
        }

        #endregion
        #region widgetScreen_DragEnter

        /// <summary>
        /// While the blank-line dialog holds the lock, returns without setting e.Effect.
        /// </summary>
        private void widgetScreen_DragEnter(object sender, DragEventArgs e)
        {
            if ( allowDropLockCounter.IsLocked )
            {
                return;
            }

            // ANDing with AllowedEffect gives None when the source does not allow Copy.
            e.Effect = GetDragDropEffect(e.Data) & e.AllowedEffect;
        }

        #endregion
        #region widgetScreen_DragOver

        /// <summary>
        /// Recomputed on every move, because the cursor location, and with it whether a node lies
        /// under it, changes as the pointer moves.
        /// </summary>
        private void widgetScreen_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = GetDragDropEffect(e.Data) & e.AllowedEffect;
        }

        #endregion
        #region widgetScreen_DragDrop

        /// <summary>
        /// Stores the dropped text (file paths joined by newlines, or plain text) as the pending
        /// body and asks the notebook to start a new-node edit at the mouse cursor location; null
        /// or empty text starts nothing.
        /// </summary>
        private void widgetScreen_DragDrop(object sender, DragEventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            String text = GetText(e.Data);
            if ( !String.IsNullOrEmpty(text) )
            {
                newEntryNodeBody = text;
                uiNotebook.EnterMouseCursorLocationNewNodeEdit();
            }
        }

        #endregion
        #region nodeContextMenuStrip_Opening

        /// <summary>
        /// Runs each time the menu opens and narrows Paste beyond UpdateNodeContextMenu by asking
        /// the document whether nodes can be pasted into the current page.
        /// </summary>
        private void nodeContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            Repository repository  = uiNotebook.CurrentRepository;
            Page       currentPage = ( repository != null )
                                   ? repository.View.CurrentPage
                                   : null;
            bool       isEditable  = ( currentPage != null )
                                   && !currentPage.ReadOnly;
            nodePasteMenuItem.Enabled = isEditable
                                     && document != null
                                     && document.CanPasteNodes(currentPage);
        }

        #endregion
        #region nodeCopyAsTextMenuItem_Click

        /// <summary>
        /// Converts the current-or-selected nodes to text with NodeHelper and puts the result on
        /// the clipboard; this needs no current page.
        /// </summary>
        private void nodeCopyAsTextMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            var selectedNodes = document.Repository
                                        .FindEntities<INode>(
                                             uiNotebook.CurrentOrSelectedNodeIds
                                       );
            string text  = NodeHelper.ConvertToText(
                               document.Repository,
                               selectedNodes
                           );
            ClipboardHelper.SetText(text);
        }

        #endregion
        #region nodeReadOnlyMenuItem_Click

        /// <summary>
        /// Toggles read-only on the selected entry nodes. If every source entry of the selection is
        /// already read-only, all are made writable; otherwise all become read-only. selectedNodes
        /// is a list because it is enumerated twice below.
        /// </summary>
        private void nodeReadOnlyMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            Page currentPage = document.Repository.View.CurrentPage;
            if ( currentPage == null )
            {
                return;
            }

            var selectedNodes = CollectionHelper.ToList(
                                    document.Repository
                                            .FindEntities<INode>(
                                                 uiNotebook.CurrentOrSelectedNodeIds
                                             ));
            var selectedEntries = CollectionHelper.ToList(
                                      document.Repository
                                              .SelectEntryNodes(selectedNodes));
            var selectedContent = document.Repository
                                          .FindSourceEntries(selectedNodes);
            
            bool isAllReadOnly = CollectionHelper.MatchesAll(
                                     selectedContent,
                                     entry => entry.ReadOnly
                                     );
            document.SetEntryReadOnly(
                currentPage,
                selectedEntries,
                !isAllReadOnly
            );
        }

        #endregion
        #region nodeTitleMenuItem_Click

        /// <summary>
        /// Toggles the title style. If every entry node picked by SelectEntryNodes is a title, they
        /// all become Item; otherwise they all become Title. Only those entry nodes are restyled.
        /// </summary>
        private void nodeTitleMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            Page currentPage = document.Repository.View.CurrentPage;
            if ( currentPage == null )
            {
                return;
            }

            var selectedNodes = document.Repository
                                        .FindEntities<INode>(
                                             uiNotebook.CurrentOrSelectedNodeIds
                                         );
            var selectedEntries = CollectionHelper.ToList(
                                      document.Repository
                                              .SelectEntryNodes(selectedNodes));
            bool isAllTitle = CollectionHelper.MatchesAll(
                                  selectedEntries,
                                  node => node.IsTitle
                                  );
            document.SetEntryNodeStyle(
                currentPage,
                selectedEntries,
                isAllTitle ? EntryNodeStyle.Item
                               : EntryNodeStyle.Title
            );
        }

        #endregion
        #region nodeCutMenuItem_Click

        /// <summary>
        /// Cuts the current-or-selected nodes from the current page through the document.
        /// </summary>
        private void nodeCutMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            Page currentPage = document.Repository.View.CurrentPage;
            if ( currentPage == null )
            {
                return;
            }

            var selectedNodes = document.Repository
                                        .FindEntities<INode>(
                                             uiNotebook.CurrentOrSelectedNodeIds
                                         );
            document.CutNodes(currentPage, selectedNodes);
        }

        #endregion
        #region nodeCopyMenuItem_Click

        /// <summary>
        /// Copying needs no current page, only the resolved nodes.
        /// </summary>
        private void nodeCopyMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            var selectedNodes = document.Repository
                                        .FindEntities<INode>(
                                             uiNotebook.CurrentOrSelectedNodeIds
                                         );
            document.CopyNodes(selectedNodes);
        }

        #endregion
        #region nodePasteMenuItem_Click

        /// <summary>
        /// Pastes at the current node's location, or at the notebook cursor location when there is
        /// no current node.
        /// </summary>
        private void nodePasteMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            INode currentNode = document.Repository.View.CurrentNode;
            Vector2I location = ( currentNode != null )
                              ? currentNode.Location
                              : uiNotebook.CursorNodeLocation;
            document.PasteNodes(
                document.Repository.View.CurrentPage,
                location
            );
        }

        #endregion
        #region nodeSelectAllMenuItem_Click

        /// <summary>
        /// The selection commands act on the notebook widget alone; the document is not involved.
        /// </summary>
        private void nodeSelectAllMenuItem_Click(object sender, EventArgs e)
        {
            uiNotebook.SelectAllNodes();
        }

        #endregion
        #region nodeInvertSelectionMenuItem_Click

        private void nodeInvertSelectionMenuItem_Click(object sender, EventArgs e)
        {
            uiNotebook.InvertNodeSelection();
        }

        #endregion
        #region nodeClearSelectionMenuItem_Click

        private void nodeClearSelectionMenuItem_Click(object sender, EventArgs e)
        {
            uiNotebook.ClearNodeSelection();
        }

        #endregion
        #region nodeEditBlankLinesMenuItem_Click

        /// <summary>
        /// Opens the blank-line dialog modally and, on OK, applies the chosen minimum and maximum
        /// to the current page. It needs a document, a page and a parent form, and returns silently
        /// without any of them.
        /// </summary>
        private void nodeEditBlankLinesMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            Page page = document.Repository.View.CurrentPage;
            if ( page == null )
            {
                return;
            }

            var parentForm = FindForm();
            if ( parentForm == null )
            {
                return;
            }

            using ( var dialog = new BlankLineForm(App) )
            {
                // Preset before ShowDialog, so the dialog opens with a maximum of 2.
                dialog.MaxBlankLineCount = 2;
                // The lock spans the modal dialog, so drags entering the widget screen meanwhile
                // get no effect from DragEnter.
                allowDropLockCounter.Lock(() =>
                {
                    if ( dialog.ShowDialog(parentForm)
                         == DialogResult.OK
                       )
                    {
                        document.EditBlankLines(
                            page,
                            dialog.MinBlankLineCount,
                            dialog.MaxBlankLineCount
                        );
                    }
                });
            }
        }

        #endregion
        #region nodeDuplicateMenuItem_Click

        /// <summary>
        /// Duplicates the selection with the target one row below the current node, so a current
        /// node at (3, 5) gives (3, 6). Without a current node, nothing happens.
        /// </summary>
        private void nodeDuplicateMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            var currentNode = document.Repository.View.CurrentNode;
            if ( currentNode == null )
            {
                return;
            }

            var selectedNodes = document.Repository
                                        .FindEntities<INode>(
                                             uiNotebook.CurrentOrSelectedNodeIds
                                         );
            Vector2I targetPosition = currentNode.Location
                                    + new Vector2I(0, 1);
            document.DuplicateNodes(
                document.Repository.View.CurrentPage,
                selectedNodes,
                targetPosition
            );
        }

        #endregion
        #region nodeDuplicateInNewPageMenuItem_Click

        /// <summary>
        /// Copies the current-or-selected nodes into a new page created by the document.
        /// </summary>
        private void nodeDuplicateInNewPageMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            Page currentPage = document.Repository.View.CurrentPage;
            if ( currentPage == null )
            {
                return;
            }

            var selectedNodes = document.Repository
                                        .FindEntities<INode>(
                                             uiNotebook.CurrentOrSelectedNodeIds
                                         );
            document.DuplicateNodesInNewPage(
                currentPage,
                selectedNodes
            );
        }

        #endregion
        #region nodeDeleteMenuItem_Click

        /// <summary>
        /// Deletes the current-or-selected nodes from the current page through the document.
        /// </summary>
        private void nodeDeleteMenuItem_Click(object sender, EventArgs e)
        {
            if ( document == null )
            {
                return;
            }

            Page currentPage = document.Repository.View.CurrentPage;
            if ( currentPage == null )
            {
                return;
            }

            var selectedNodes = document.Repository
                                        .FindEntities<INode>(
                                             uiNotebook.CurrentOrSelectedNodeIds
                                         );
            document.DeleteNodes(currentPage, selectedNodes);
        }

        #endregion
        #region nodeEditBodyMenuItem_Click

        /// <summary>
        /// Asks the notebook to edit the current node; the item is enabled only when that node has
        /// writable content on a writable page.
        /// </summary>
        private void nodeEditBodyMenuItem_Click(object sender, EventArgs e)
        {
            uiNotebook.EnterNodeEdit(uiNotebook.CurrentNodeId);
        }

        #endregion
        #region textBox_Document_ContentChanged

        /// <summary>
        /// Any text change can add or remove lines, undo history or characters, so the line
        /// numbers, the text menu and Accept are all refreshed.
        /// </summary>
        private void textBox_Document_ContentChanged(object sender, Sgry.Azuki.ContentChangedEventArgs e)
        {
            UpdateTextBoxShowsLineNumber();
            UpdateTextBoxContextMenu();
            UpdateTextBoxAcceptButton();
        }

        #endregion
        #region textUndoMenuItem_Click

        /// <summary>
        /// The text menu handlers act on the Azuki text box; their items are enabled only while the
        /// editor panel is visible.
        /// </summary>
        private void textUndoMenuItem_Click(object sender, EventArgs e)
        {
            textBox.Undo();
        }

        #endregion
        #region textRedoMenuItem_Click

        private void textRedoMenuItem_Click(object sender, EventArgs e)
        {
            textBox.Redo();
        }

        #endregion
        #region textCutMenuItem_Click

        private void textCutMenuItem_Click(object sender, EventArgs e)
        {
            textBox.Cut();
        }

        #endregion
        #region textCopyMenuItem_Click

        private void textCopyMenuItem_Click(object sender, EventArgs e)
        {
            textBox.Copy();
        }

        #endregion
        #region textPasteMenuItem_Click

        private void textPasteMenuItem_Click(object sender, EventArgs e)
        {
            textBox.Paste();
        }

        #endregion
        #region enterToNewLineCheckBox_CheckedChanged

        /// <summary>
        /// Changing the checkbox during an edit rebinds Return and Ctrl+Return at once.
        /// </summary>
        private void enterToNewLineCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateTextBoxAcceptsReturn();
        }

        #endregion
        #region acceptButton_Click

        /// <summary>
        /// Accept ends the edit through the notebook, just as Escape does; the saving happens in
        /// uiNotebook_NodeEditExit.
        /// </summary>
        private void acceptButton_Click(object sender, EventArgs e)
        {
            uiNotebook.ExitNodeEdit();
        }

        #endregion
        #region cancelButton_Click

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // The panel is hidden before the notebook ends the edit. The edit-exit handler checks
            // Visible, and here no save takes place.
            outerPanel.Visible = false;
            uiNotebook.CancelNodeEdit();
            // Returns focus to the widget screen so keys reach the notebook again.
            ActiveControl = widgetScreen;
        }

        #endregion

        #endregion
        #endregion


        #region designer...

        /// <summary>
        /// Designer container that owns both context menu strips; disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Hosts the widget screen whose root is uiMainPanel; drag and drop and the node menu
        /// attach here.
        /// </summary>
        private CysaTor.UI.Framework.Win32.WindowsForms.WidgetScreenControl widgetScreen;
        private System.Windows.Forms.ContextMenuStrip nodeContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem nodeCopyAsTextMenuItem;
        private System.Windows.Forms.ToolStripSeparator nodeMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem nodeReadOnlyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nodeTitleMenuItem;
        private System.Windows.Forms.ToolStripSeparator nodeMenuSeparator2;
        private System.Windows.Forms.ToolStripMenuItem nodeCutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nodeCopyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nodePasteMenuItem;
        private System.Windows.Forms.ToolStripSeparator nodeMenuSeparator3;
        private System.Windows.Forms.ToolStripMenuItem nodeDuplicateMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nodeDeleteMenuItem;
        private System.Windows.Forms.ToolStripSeparator nodeMenuSeparator4;
        private System.Windows.Forms.ToolStripMenuItem nodeEditBodyMenuItem;
        private System.Windows.Forms.TableLayoutPanel textEditConsolePanel;
        private System.Windows.Forms.FlowLayoutPanel buttonPanel;
        private System.Windows.Forms.Button acceptButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.CheckBox enterToNewLineCheckBox;
        /// <summary>
        /// Floating bordered panel holding the text box, the checkbox and the buttons; its Visible
        /// flag marks an edit in progress for NodeEditExit and the text menu.
        /// </summary>
        private System.Windows.Forms.Panel outerPanel;
        private System.Windows.Forms.ToolStripMenuItem nodeSelectAllMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nodeInvertSelectionMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nodeClearSelectionMenuItem;
        private System.Windows.Forms.ToolStripSeparator nodeMenuSeparator5;
        private System.Windows.Forms.ContextMenuStrip textBoxContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem textUndoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textRedoMenuItem;
        private System.Windows.Forms.ToolStripSeparator textMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem textCutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textCopyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textPasteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nodeDuplicateInNewPageMenuItem;
        /// <summary>
        /// Azuki editor reused for every node edit; its size, text, font and bindings are reset per
        /// edit in uiNotebook_NodeEdit.
        /// </summary>
        private Sgry.Azuki.Windows.AzukiControl textBox;
        private System.Windows.Forms.ToolStripSeparator nodeMenuSeparator6;
        private System.Windows.Forms.ToolStripMenuItem nodeEditBlankLinesMenuItem;

        /// <summary>
        /// Creates and wires the designer controls, with their layout and text taken from
        /// resources. outerPanel is added to Controls before widgetScreen, so it sits in front in
        /// z-order and overlays the notebook when shown. widgetScreen starts with AllowDrop and the
        /// node menu attached. The text box's TabWidth of 8 set here is replaced by
        /// InitializeTextBox.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotebookControl));
            this.widgetScreen = new CysaTor.UI.Framework.Win32.WindowsForms.WidgetScreenControl();
            this.nodeContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.nodeCopyAsTextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.nodeReadOnlyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeTitleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.nodeCutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeCopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodePasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeMenuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.nodeSelectAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeInvertSelectionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeClearSelectionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeMenuSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.nodeEditBlankLinesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeMenuSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.nodeDuplicateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeDuplicateInNewPageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeDeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodeMenuSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.nodeEditBodyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textEditConsolePanel = new System.Windows.Forms.TableLayoutPanel();
            this.textBox = new Sgry.Azuki.Windows.AzukiControl();
            this.textBoxContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.textUndoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textRedoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.textCutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textCopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textPasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.acceptButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.enterToNewLineCheckBox = new System.Windows.Forms.CheckBox();
            this.outerPanel = new System.Windows.Forms.Panel();
            this.nodeContextMenuStrip.SuspendLayout();
            this.textEditConsolePanel.SuspendLayout();
            this.textBoxContextMenuStrip.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.outerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // widgetScreen
            // 
            this.widgetScreen.AllowDrop = true;
            this.widgetScreen.ContextMenuStrip = this.nodeContextMenuStrip;
            resources.ApplyResources(this.widgetScreen, "widgetScreen");
            this.widgetScreen.Name = "widgetScreen";
            this.widgetScreen.DragOver += new System.Windows.Forms.DragEventHandler(this.widgetScreen_DragOver);
            this.widgetScreen.DragDrop += new System.Windows.Forms.DragEventHandler(this.widgetScreen_DragDrop);
            this.widgetScreen.DragEnter += new System.Windows.Forms.DragEventHandler(this.widgetScreen_DragEnter);
            // 
            // nodeContextMenuStrip
            // 
            this.nodeContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nodeCopyAsTextMenuItem,
            this.nodeMenuSeparator1,
            this.nodeReadOnlyMenuItem,
            this.nodeTitleMenuItem,
            this.nodeMenuSeparator2,
            this.nodeCutMenuItem,
            this.nodeCopyMenuItem,
            this.nodePasteMenuItem,
            this.nodeMenuSeparator3,
            this.nodeSelectAllMenuItem,
            this.nodeInvertSelectionMenuItem,
            this.nodeClearSelectionMenuItem,
            this.nodeMenuSeparator4,
            this.nodeEditBlankLinesMenuItem,
            this.nodeMenuSeparator5,
            this.nodeDuplicateMenuItem,
            this.nodeDuplicateInNewPageMenuItem,
            this.nodeDeleteMenuItem,
            this.nodeMenuSeparator6,
            this.nodeEditBodyMenuItem});
            this.nodeContextMenuStrip.Name = "nodeContextMenuStrip";
            resources.ApplyResources(this.nodeContextMenuStrip, "nodeContextMenuStrip");
            this.nodeContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.nodeContextMenuStrip_Opening);
            // 
            // nodeCopyAsTextMenuItem
            // 
            this.nodeCopyAsTextMenuItem.Name = "nodeCopyAsTextMenuItem";
            resources.ApplyResources(this.nodeCopyAsTextMenuItem, "nodeCopyAsTextMenuItem");
            this.nodeCopyAsTextMenuItem.Click += new System.EventHandler(this.nodeCopyAsTextMenuItem_Click);
            // 
            // nodeMenuSeparator1
            // 
            this.nodeMenuSeparator1.Name = "nodeMenuSeparator1";
            resources.ApplyResources(this.nodeMenuSeparator1, "nodeMenuSeparator1");
            // 
            // nodeReadOnlyMenuItem
            // 
            this.nodeReadOnlyMenuItem.Name = "nodeReadOnlyMenuItem";
            resources.ApplyResources(this.nodeReadOnlyMenuItem, "nodeReadOnlyMenuItem");
            this.nodeReadOnlyMenuItem.Click += new System.EventHandler(this.nodeReadOnlyMenuItem_Click);
            // 
            // nodeTitleMenuItem
            // 
            this.nodeTitleMenuItem.Name = "nodeTitleMenuItem";
            resources.ApplyResources(this.nodeTitleMenuItem, "nodeTitleMenuItem");
            this.nodeTitleMenuItem.Click += new System.EventHandler(this.nodeTitleMenuItem_Click);
            // 
            // nodeMenuSeparator2
            // 
            this.nodeMenuSeparator2.Name = "nodeMenuSeparator2";
            resources.ApplyResources(this.nodeMenuSeparator2, "nodeMenuSeparator2");
            // 
            // nodeCutMenuItem
            // 
            this.nodeCutMenuItem.Name = "nodeCutMenuItem";
            resources.ApplyResources(this.nodeCutMenuItem, "nodeCutMenuItem");
            this.nodeCutMenuItem.Click += new System.EventHandler(this.nodeCutMenuItem_Click);
            // 
            // nodeCopyMenuItem
            // 
            this.nodeCopyMenuItem.Name = "nodeCopyMenuItem";
            resources.ApplyResources(this.nodeCopyMenuItem, "nodeCopyMenuItem");
            this.nodeCopyMenuItem.Click += new System.EventHandler(this.nodeCopyMenuItem_Click);
            // 
            // nodePasteMenuItem
            // 
            this.nodePasteMenuItem.Name = "nodePasteMenuItem";
            resources.ApplyResources(this.nodePasteMenuItem, "nodePasteMenuItem");
            this.nodePasteMenuItem.Click += new System.EventHandler(this.nodePasteMenuItem_Click);
            // 
            // nodeMenuSeparator3
            // 
            this.nodeMenuSeparator3.Name = "nodeMenuSeparator3";
            resources.ApplyResources(this.nodeMenuSeparator3, "nodeMenuSeparator3");
            // 
            // nodeSelectAllMenuItem
            // 
            this.nodeSelectAllMenuItem.Name = "nodeSelectAllMenuItem";
            resources.ApplyResources(this.nodeSelectAllMenuItem, "nodeSelectAllMenuItem");
            this.nodeSelectAllMenuItem.Click += new System.EventHandler(this.nodeSelectAllMenuItem_Click);
            // 
            // nodeInvertSelectionMenuItem
            // 
            this.nodeInvertSelectionMenuItem.Name = "nodeInvertSelectionMenuItem";
            resources.ApplyResources(this.nodeInvertSelectionMenuItem, "nodeInvertSelectionMenuItem");
            this.nodeInvertSelectionMenuItem.Click += new System.EventHandler(this.nodeInvertSelectionMenuItem_Click);
            // 
            // nodeClearSelectionMenuItem
            // 
            this.nodeClearSelectionMenuItem.Name = "nodeClearSelectionMenuItem";
            resources.ApplyResources(this.nodeClearSelectionMenuItem, "nodeClearSelectionMenuItem");
            this.nodeClearSelectionMenuItem.Click += new System.EventHandler(this.nodeClearSelectionMenuItem_Click);
            // 
            // nodeMenuSeparator4
            // 
            this.nodeMenuSeparator4.Name = "nodeMenuSeparator4";
            resources.ApplyResources(this.nodeMenuSeparator4, "nodeMenuSeparator4");
            // 
            // nodeEditBlankLinesMenuItem
            // 
            this.nodeEditBlankLinesMenuItem.Name = "nodeEditBlankLinesMenuItem";
            resources.ApplyResources(this.nodeEditBlankLinesMenuItem, "nodeEditBlankLinesMenuItem");
            this.nodeEditBlankLinesMenuItem.Click += new System.EventHandler(this.nodeEditBlankLinesMenuItem_Click);
            // 
            // nodeMenuSeparator5
            // 
            this.nodeMenuSeparator5.Name = "nodeMenuSeparator5";
            resources.ApplyResources(this.nodeMenuSeparator5, "nodeMenuSeparator5");
            // 
            // nodeDuplicateMenuItem
            // 
            this.nodeDuplicateMenuItem.Name = "nodeDuplicateMenuItem";
            resources.ApplyResources(this.nodeDuplicateMenuItem, "nodeDuplicateMenuItem");
            this.nodeDuplicateMenuItem.Click += new System.EventHandler(this.nodeDuplicateMenuItem_Click);
            // 
            // nodeDuplicateInNewPageMenuItem
            // 
            this.nodeDuplicateInNewPageMenuItem.Name = "nodeDuplicateInNewPageMenuItem";
            resources.ApplyResources(this.nodeDuplicateInNewPageMenuItem, "nodeDuplicateInNewPageMenuItem");
            this.nodeDuplicateInNewPageMenuItem.Click += new System.EventHandler(this.nodeDuplicateInNewPageMenuItem_Click);
            // 
            // nodeDeleteMenuItem
            // 
            this.nodeDeleteMenuItem.Name = "nodeDeleteMenuItem";
            resources.ApplyResources(this.nodeDeleteMenuItem, "nodeDeleteMenuItem");
            this.nodeDeleteMenuItem.Click += new System.EventHandler(this.nodeDeleteMenuItem_Click);
            // 
            // nodeMenuSeparator6
            // 
            this.nodeMenuSeparator6.Name = "nodeMenuSeparator6";
            resources.ApplyResources(this.nodeMenuSeparator6, "nodeMenuSeparator6");
            // 
            // nodeEditBodyMenuItem
            // 
            this.nodeEditBodyMenuItem.Name = "nodeEditBodyMenuItem";
            resources.ApplyResources(this.nodeEditBodyMenuItem, "nodeEditBodyMenuItem");
            this.nodeEditBodyMenuItem.Click += new System.EventHandler(this.nodeEditBodyMenuItem_Click);
            // 
            // textEditConsolePanel
            // 
            resources.ApplyResources(this.textEditConsolePanel, "textEditConsolePanel");
            this.textEditConsolePanel.Controls.Add(this.textBox, 0, 0);
            this.textEditConsolePanel.Controls.Add(this.buttonPanel, 0, 2);
            this.textEditConsolePanel.Controls.Add(this.enterToNewLineCheckBox, 0, 1);
            this.textEditConsolePanel.Name = "textEditConsolePanel";
            // 
            // textBox
            // 
            this.textBox.ContextMenuStrip = this.textBoxContextMenuStrip;
            this.textBox.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.textBox, "textBox");
            this.textBox.DrawingOption = ((Sgry.Azuki.DrawingOption)((((( Sgry.Azuki.DrawingOption.DrawsFullWidthSpace
            | Sgry.Azuki.DrawingOption.DrawsTab)
            | Sgry.Azuki.DrawingOption.DrawsEol)
            | Sgry.Azuki.DrawingOption.HighlightCurrentLine)
            | Sgry.Azuki.DrawingOption.ShowsLineNumber)));
            this.textBox.FirstVisibleLine = 0;
            this.textBox.Name = "textBox";
            this.textBox.ShowsHScrollBar = false;
            this.textBox.TabWidth = 8;
            this.textBox.ViewType = Sgry.Azuki.ViewType.WrappedProportional;
            this.textBox.ViewWidth = 1053;
            // 
            // textBoxContextMenuStrip
            // 
            this.textBoxContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.textUndoMenuItem,
            this.textRedoMenuItem,
            this.textMenuSeparator1,
            this.textCutMenuItem,
            this.textCopyMenuItem,
            this.textPasteMenuItem});
            this.textBoxContextMenuStrip.Name = "textBoxContextMenuStrip";
            resources.ApplyResources(this.textBoxContextMenuStrip, "textBoxContextMenuStrip");
            // 
            // textUndoMenuItem
            // 
            this.textUndoMenuItem.Name = "textUndoMenuItem";
            resources.ApplyResources(this.textUndoMenuItem, "textUndoMenuItem");
            this.textUndoMenuItem.Click += new System.EventHandler(this.textUndoMenuItem_Click);
            // 
            // textRedoMenuItem
            // 
            this.textRedoMenuItem.Name = "textRedoMenuItem";
            resources.ApplyResources(this.textRedoMenuItem, "textRedoMenuItem");
            this.textRedoMenuItem.Click += new System.EventHandler(this.textRedoMenuItem_Click);
            // 
            // textMenuSeparator1
            // 
            this.textMenuSeparator1.Name = "textMenuSeparator1";
            resources.ApplyResources(this.textMenuSeparator1, "textMenuSeparator1");
            // 
            // textCutMenuItem
            // 
            this.textCutMenuItem.Name = "textCutMenuItem";
            resources.ApplyResources(this.textCutMenuItem, "textCutMenuItem");
            this.textCutMenuItem.Click += new System.EventHandler(this.textCutMenuItem_Click);
            // 
            // textCopyMenuItem
            // 
            this.textCopyMenuItem.Name = "textCopyMenuItem";
            resources.ApplyResources(this.textCopyMenuItem, "textCopyMenuItem");
            this.textCopyMenuItem.Click += new System.EventHandler(this.textCopyMenuItem_Click);
            // 
            // textPasteMenuItem
            // 
            this.textPasteMenuItem.Name = "textPasteMenuItem";
            resources.ApplyResources(this.textPasteMenuItem, "textPasteMenuItem");
            this.textPasteMenuItem.Click += new System.EventHandler(this.textPasteMenuItem_Click);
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
            resources.ApplyResources(this.acceptButton, "acceptButton");
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.UseVisualStyleBackColor = true;
            this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // enterToNewLineCheckBox
            // 
            resources.ApplyResources(this.enterToNewLineCheckBox, "enterToNewLineCheckBox");
            this.enterToNewLineCheckBox.Name = "enterToNewLineCheckBox";
            this.enterToNewLineCheckBox.UseVisualStyleBackColor = true;
            this.enterToNewLineCheckBox.CheckedChanged += new System.EventHandler(this.enterToNewLineCheckBox_CheckedChanged);
            // 
            // outerPanel
            // 
            resources.ApplyResources(this.outerPanel, "outerPanel");
            this.outerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.outerPanel.Controls.Add(this.textEditConsolePanel);
            this.outerPanel.Name = "outerPanel";
            // 
            // NotebookControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.outerPanel);
            this.Controls.Add(this.widgetScreen);
            this.Name = "NotebookControl";
            this.nodeContextMenuStrip.ResumeLayout(false);
            this.textEditConsolePanel.ResumeLayout(false);
            this.textEditConsolePanel.PerformLayout();
            this.textBoxContextMenuStrip.ResumeLayout(false);
            this.buttonPanel.ResumeLayout(false);
            this.outerPanel.ResumeLayout(false);
            this.outerPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
