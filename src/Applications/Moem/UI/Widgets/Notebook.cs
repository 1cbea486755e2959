/*
 * Shows one page of a Repository as an outline of entry nodes on numbered lines, and turns
 * keyboard and mouse input into navigation, selection, edit requests and node-move requests.
 * Setting CurrentRepository and then CurrentPageId loads the page's node ids in location order.
 * Each layout pass (UpdateLayoutCore) ensures one ghost per node, rebuilds the node lines and
 * creates boxes only for visible physical lines, which UpdateBoxesImpl then attaches to the
 * screen. Drags change only the ghosts; the class does not write to the repository, and NodeEdit,
 * NodeEditExit and NodeMove carry proposed locations to handlers instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CysaTor.Applications.Moem.Core;
using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.Media.Imaging;
using CysaTor.Media.Imaging.Text;
using CysaTor.Text;
using CysaTor.UI;
using CysaTor.UI.Framework;
using CysaTor.UI.Framework.Widgets;
using CysaTor.UI.Text;
using CysaTor.UI.Windows;
using CysaTor.UI.Windows.Win32;

namespace CysaTor.Applications.Moem.UI.Widgets
{
    /// <summary>
    /// A node location's X is an indent level and its Y a node line index. A node line can wrap
    /// into several physical lines, each LineHeight pixels tall. Scrolling and hit-testing work in
    /// physical lines, while navigation, line numbers and node locations work in node lines.
    /// </summary>
    internal class Notebook
        : Widget
    {
        #region Interscope Delegates

        /// <summary>
        /// Wraps UpdateCurrentSortedNodeIds so that SuspendUpdate and ResumeUpdate can suspend and
        /// resume the re-sorting that repository node events trigger; the page-switch path calls
        /// UpdateCurrentSortedNodeIds directly instead.
        /// </summary>
        private LockableAction currentSortedNodeIdsUpdater;

        #endregion // Interscope Delegates
        #region Private Fields

        /// <summary>
        /// The body settings supply every pixel metric of the node area (line height, body height,
        /// baseline offset); the info settings go only to nodeInfoView.
        /// </summary>
        private NotebookTextLineSettings nodeBodyTextLineSettings;
        private NotebookTextLineSettings nodeInfoTextLineSettings;
        /// <summary>
        /// A single chunk builder is shared by all text creation and its Font is switched per call:
        /// bold for title entries, regular for other entries and for line numbers. Each CreateBlock
        /// or CreateLines call therefore needs the font set just before it.
        /// </summary>
        private TextChunkBuilder textChunkBuilder;
        private TextBlockBuilder textBlockBuilder;

        private PanelBox frameBox;
        private NotebookBackgroundBox backgroundBox;
        private NotebookLineNumberAreaBox lineNumberAreaBox;
        private PanelBox gripBox;
        /// <summary>
        /// The keyed caches keep one box per line index or node id alive across layouts, so the
        /// same box object is reused from one pass to the next. The lists below hold only what the
        /// current pass decided to show and are cleared at the start of UpdateLayoutCore.
        /// </summary>
        private Dictionary<int, NotebookLineNumberItemBox> lineNumberItemBoxCache;
        /// <summary>
        /// Keyed by the displayed 1-based line number. Emptied when Font changes, because the
        /// cached blocks were measured with the old font.
        /// </summary>
        private Dictionary<int, TextBlockBoxBase> lineNumberTextBlockBoxCache;
        /// <summary>
        /// Node and bullet box caches are emptied on a page switch. lineNumberItemBoxCache is kept,
        /// and GetLineNumberItemBox rebinds its Line on each use.
        /// </summary>
        private Dictionary<long, NotebookNodeBox> nodeBoxCache;
        private Dictionary<long, NotebookNodeBulletBox> nodeBulletBoxCache;
        private List<TextBlockBoxBase> textBlockBoxList;
        private List<NotebookLineNumberItemBox> lineNumberItemBoxList;
        private List<NotebookNodeBox> nodeBoxList;
        private List<NotebookNodeBulletBox> nodeBulletBoxList;
        private NodeInfoView nodeInfoView;

        private IFont nodeRegularFont;
        private IFont nodeBoldFont;
        private IFont nodeInfoFont;

        private Repository currentRepository;
        /// <summary>
        /// Zero means no page; backgroundBox and lineNumberAreaBox get HasPage from this.
        /// </summary>
        private long currentPageId;
        /// <summary>
        /// Ids of the current page's nodes ordered by NodeHelper.CompareByLocation, and empty when
        /// there is no repository or page. Most lookups here rebuild INode lists in this order.
        /// </summary>
        private List<long> currentSortedNodeIds;
        private long currentNodeId;
        private List<long> selectedNodeIds;
        /// <summary>
        /// Scratch buffer rebuilt on every read of CurrentOrSelectedNodeIds and exposed through the
        /// read-only wrapper on the next field. A collection returned by an earlier read therefore
        /// shows the contents of the latest read.
        /// </summary>
        private List<long> currentOrSelectedNodeIds;
        private ReadOnlyCollection<long> currentOrSelectedNodeIdsReadOnly;
        private bool nodeEditting;
        /// <summary>
        /// Moves implied by a pending insertion, where nodes at or below the insertion line are
        /// shifted. The Insert* methods fill it and ExitNodeEdit hands it to NodeEditExit handlers.
        /// </summary>
        private List<NodeMoveEventItem> newInsertionMoveEventItems;
        /// <summary>
        /// Physical-line window of the view, recomputed in UpdateLayoutCore from the vertical
        /// scroll position. Hit-testing and drawing are expressed against these values.
        /// </summary>
        private int viewPhysicalLineCount;
        private int topVisiblePhysicalLineIndex;
        private int endVisiblePhysicalLineIndex;
        /// <summary>
        /// One ghost per node id. OldLocation is the node's stored location and NewLocation is
        /// where it is shown while dragging. Layout places nodes at NewLocation, so the ghost
        /// rather than the node decides where a node appears.
        /// </summary>
        private Dictionary<long, NotebookNodeGhost> nodeGhosts;
        /// <summary>
        /// Node lines in index order; each records its first physical line and how many physical
        /// lines it spans.
        /// </summary>
        private List<NotebookNodeLine> nodeLineList;
        /// <summary>
        /// Drag state: a non-empty draggingNodeIds means a drag is armed. A non-null
        /// draggingLineNumberItemBox means it started in the line number area rather than on a
        /// node.
        /// </summary>
        private int lineNumberItemDraggingLineIndex;
        private NotebookLineNumberItemBox draggingLineNumberItemBox;
        private List<long> draggingNodeIds;
        /// <summary>
        /// Node location under the mouse when a node drag was armed. Dragged ghosts move by the
        /// difference between this and the current mouse location.
        /// </summary>
        private Vector2I nodeDraggingAnchor;
        private NotebookLineNumberItemBox focusedLineNumberItemBox;
        private NotebookLineNumberItemBox hoveredLineNumberItemBox;
        private NotebookNodeBox hoveredNodeBox;
        private RectangleBoundsSelector nodeSelector;
        private NotebookSelectionRectangleBox nodeSelectionRectangleBox;

        private DragScrollManager dragScrollManager;
        /// <summary>
        /// Per-page view state saved when CurrentPageId leaves a page and read back when it
        /// returns. Entries for deleted pages are dropped in CurrentRepository_PageDeleted.
        /// </summary>
        private Dictionary<long, int> pageTopVisibleLineIndexDictionary;
        private Dictionary<long, long> pageCurrentNodeIdDictionary;
        private Dictionary<long, List<long>> pageSelectedNodeIdsDictionary;

        /// <summary>
        /// Node location under the mouse shifted one indent right, refreshed on each mouse move and
        /// used by EnterMouseCursorLocationNewNodeEdit.
        /// </summary>
        private Vector2I cursorNodeLocation;
        private Vector2I draggingStartMousePoint;
        /// <summary>
        /// While true, layout shows only the first physical line of each entry, so every node line
        /// spans exactly one physical line during a drag.
        /// </summary>
        private bool oneLineViewMode;

        #endregion // Private Fields
        #region Constructors

        public Notebook()
        {
            SetAttribute(WidgetAttributes.Focusable, true);
            // Theme must exist before nodeInfoView is created below, because the info view shares
            // the same theme object.
            Theme = new NotebookTheme();
            currentSortedNodeIdsUpdater = new LockableAction(UpdateCurrentSortedNodeIds);

            nodeBodyTextLineSettings = new NotebookTextLineSettings();
            nodeBodyTextLineSettings.LineHeightZoom = 1.25;
            nodeInfoTextLineSettings = new NotebookTextLineSettings();
            nodeInfoTextLineSettings.LineHeightZoom = 1;
            textChunkBuilder = new TextChunkBuilder();
            // Every block the builder creates is a TextBlockBox owned by this widget, measured
            // through the shared chunk builder.
            textBlockBuilder = new TextBlockBuilder
            {
                TextBlockActivator = () => new TextBlockBox(this),
                ChunkBuilder = textChunkBuilder,
            };

            // Widget boxes.
            frameBox = new PanelBox(this)
            {
                BackgroundColorType = ColorType.Unknown,
                ShowsBorder = true,
                BorderColorType = ColorType.Frame,
            };
            backgroundBox = new NotebookBackgroundBox(this);
            lineNumberAreaBox = new NotebookLineNumberAreaBox(this);
            gripBox = new PanelBox(this)
            {
                BackgroundColorType = ColorType.Frame,
            };
            lineNumberItemBoxCache = new Dictionary<int, NotebookLineNumberItemBox>();
            lineNumberTextBlockBoxCache = new Dictionary<int, TextBlockBoxBase>();
            nodeBoxCache = new Dictionary<long, NotebookNodeBox>();
            nodeBulletBoxCache = new Dictionary<long, NotebookNodeBulletBox>();

            textBlockBoxList = new List<TextBlockBoxBase>();
            lineNumberItemBoxList = new List<NotebookLineNumberItemBox>();
            nodeBoxList = new List<NotebookNodeBox>();
            nodeBulletBoxList = new List<NotebookNodeBulletBox>();

            nodeGhosts = new Dictionary<long, NotebookNodeGhost>();
            nodeLineList = new List<NotebookNodeLine>();
            draggingNodeIds = new List<long>();
            currentSortedNodeIds = new List<long>();
            selectedNodeIds = new List<long>();
            // The read-only wrapper views the live selectedNodeIds list, so holders of
            // SelectedNodeIds see later changes without reading the property again.
            SelectedNodeIds = new ReadOnlyCollection<long>(selectedNodeIds);
            currentOrSelectedNodeIds = new List<long>();
            currentOrSelectedNodeIdsReadOnly = new ReadOnlyCollection<long>(currentOrSelectedNodeIds);
            nodeSelector = new RectangleBoundsSelector();
            nodeSelectionRectangleBox = new NotebookSelectionRectangleBox(this);

            dragScrollManager = new DragScrollManager();
            newInsertionMoveEventItems = new List<NodeMoveEventItem>();
            pageTopVisibleLineIndexDictionary = new Dictionary<long, int>();
            pageCurrentNodeIdDictionary = new Dictionary<long, long>();
            pageSelectedNodeIdsDictionary = new Dictionary<long, List<long>>();

            // Child widgets.
            HScrollBar = new ScrollBar
            {
                Size = new Vector2I(0, 16),
                Orientation = ScrollOrientation.Horizontal,
            };
            // Both scroll bars share one handler, which ends any rubber-band selection and
            // requests a new layout.
            HScrollBar.ScrollPositionChanged += ScrollBar_ScrollPositionChanged;
            VScrollBar = new ScrollBar
            {
                Size = new Vector2I(16, 0),
                Orientation = ScrollOrientation.Vertical,
            };
            VScrollBar.ScrollPositionChanged += ScrollBar_ScrollPositionChanged;

            nodeInfoView = new NodeInfoView
            {
                Theme = Theme,
                TextLineSettings = nodeInfoTextLineSettings,
            };
            // Keeps the info view anchored to the bottom-right corner whenever its own size
            // changes.
            nodeInfoView.SizeChanged += NodeInfoView_SizeChanged;

            Children.Add(HScrollBar);
            Children.Add(VScrollBar);
            Children.Add(nodeInfoView);
        }
        #endregion

        #region Public Events

        // CurrentRepositoryChanging
        private static readonly object CurrentRepositoryChangingEventKey = new object();
        /// <summary>
        /// Each event stores its handlers in the shared EventHandlers table under a static key
        /// instead of in a delegate field. The matching On* method below raises it through the same
        /// key.
        /// </summary>
        public event EventHandler CurrentRepositoryChanging
        {
            add
            {
                EventHandlers.AttachHandler(CurrentRepositoryChangingEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(CurrentRepositoryChangingEventKey, value);
            }
        }

        // CurrentRepositoryChanged
        private static readonly object CurrentRepositoryChangedEventKey = new object();
        public event EventHandler CurrentRepositoryChanged
        {
            add
            {
                EventHandlers.AttachHandler(CurrentRepositoryChangedEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(CurrentRepositoryChangedEventKey, value);
            }
        }

        // CurrentPageIdChanged
        private static readonly object CurrentPageIdChangedEventKey = new object();
        public event EventHandler CurrentPageIdChanged
        {
            add
            {
                EventHandlers.AttachHandler(CurrentPageIdChangedEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(CurrentPageIdChangedEventKey, value);
            }
        }

        // CurrentNodeIdChanged
        private static readonly object CurrentNodeIdChangedEventKey = new object();
        public event EventHandler CurrentNodeIdChanged
        {
            add
            {
                EventHandlers.AttachHandler(CurrentNodeIdChangedEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(CurrentNodeIdChangedEventKey, value);
            }
        }

        // SelectedNodeIdsChanged
        private static readonly object SelectedNodeIdsChangedEventKey = new object();
        public event EventHandler SelectedNodeIdsChanged
        {
            add
            {
                EventHandlers.AttachHandler(SelectedNodeIdsChangedEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(SelectedNodeIdsChangedEventKey, value);
            }
        }

        // NodeEdit
        private static readonly object NodeEditEventKey = new object();
        /// <summary>
        /// Raised by EnterNodeEdit with the edited entry node id (0 for a new entry) and the target
        /// location. The widget itself neither creates nor edits the entry.
        /// </summary>
        public event EventHandler<NodeEditEventArgs> NodeEdit
        {
            add
            {
                EventHandlers.AttachHandler(NodeEditEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(NodeEditEventKey, value);
            }
        }

        // NodeEditExit
        private static readonly object NodeEditExitEventKey = new object();
        /// <summary>
        /// Raised by ExitNodeEdit, but not by CancelNodeEdit. Its args also carry
        /// newInsertionMoveEventItems, the shifts a new entry implies.
        /// </summary>
        public event EventHandler<NodeEditEventArgs> NodeEditExit
        {
            add
            {
                EventHandlers.AttachHandler(NodeEditExitEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(NodeEditExitEventKey, value);
            }
        }

        // NodeEdittingChanged
        private static readonly object NodeEdittingChangedEventKey = new object();
        public event EventHandler NodeEdittingChanged
        {
            add
            {
                EventHandlers.AttachHandler(NodeEdittingChangedEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(NodeEdittingChangedEventKey, value);
            }
        }

        // NodeMove
        private static readonly object NodeMoveEventKey = new object();
        /// <summary>
        /// Raised on primary mouse-up after a drag, with one item per ghost whose NewLocation
        /// differs from its OldLocation.
        /// </summary>
        public event EventHandler<NodeMoveEventArgs> NodeMove
        {
            add
            {
                EventHandlers.AttachHandler(NodeMoveEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(NodeMoveEventKey, value);
            }
        }
        #endregion
        #region Public Properties

        public NotebookTheme Theme
        {
            get;
            private set;
        }

        // TextLineSettings
        public NotebookTextLineSettings TextLineSettings
        {
            get
            {
                return nodeBodyTextLineSettings;
            }
        }

        // CurrentRepository
        public Repository CurrentRepository
        {
            get
            {
                return currentRepository;
            }
            set
            {
                if (value != currentRepository)
                {
                    // Switching to page 0 first saves the old page's view state, then clears the
                    // current node, selection, ghosts and box caches. It runs while the old
                    // repository is still assigned and subscribed.
                    CurrentPageId = 0;
                    // The top-line cache is emptied, which also discards the entry just written
                    // for the old page. The current-node and selection caches are left as they
                    // are.
                    pageTopVisibleLineIndexDictionary.Clear();

                    if (currentRepository != null)
                    {
                        currentRepository.EntryListChanged -= CurrentRepository_EntryListChanged;
                        currentRepository.EntryUpdated -= CurrentRepository_EntryUpdated;
                        currentRepository.NodeCreated -= CurrentRepository_NodeCreated;
                        currentRepository.NodeDeleted -= CurrentRepository_NodeDeleted;
                        currentRepository.NodeUpdated -= CurrentRepository_NodeUpdated;
                        currentRepository.PageListChanged -= CurrentRepository_PageListChanged;
                        currentRepository.PageUpdated -= CurrentRepository_PageUpdated;
                        currentRepository.PageDeleted -= CurrentRepository_PageDeleted;
                    }

                    // Changing fires after the old subscriptions are removed but before the field
                    // changes, so handlers still read the old repository from CurrentRepository.
                    OnCurrentRepositoryChanging(EventArgs.Empty);
                    currentRepository = value;

                    if (currentRepository != null)
                    {
                        currentRepository.EntryListChanged += CurrentRepository_EntryListChanged;
                        currentRepository.EntryUpdated += CurrentRepository_EntryUpdated;
                        currentRepository.NodeCreated += CurrentRepository_NodeCreated;
                        currentRepository.NodeDeleted += CurrentRepository_NodeDeleted;
                        currentRepository.NodeUpdated += CurrentRepository_NodeUpdated;
                        currentRepository.PageListChanged += CurrentRepository_PageListChanged;
                        currentRepository.PageUpdated += CurrentRepository_PageUpdated;
                        currentRepository.PageDeleted += CurrentRepository_PageDeleted;
                    }
                    // Changed fires once the new repository is assigned and subscribed, before the
                    // info view is pointed at it.
                    OnCurrentRepositoryChanged(EventArgs.Empty);

                    nodeInfoView.Repository = currentRepository;

                    PerformLayout();
                }
            }
        }

        // CurrentPageId
        public long CurrentPageId
        {
            get
            {
                return currentPageId;
            }
            set
            {
                if (value != currentPageId)
                {
                    #region Cache the view state for the current, previous page.

                    // record the top visible line index for the current, previous page to the cache.
                    pageTopVisibleLineIndexDictionary.Remove(currentPageId);
                    // Remove followed by Add replaces any earlier entry for the same page, because
                    // Add alone throws on a duplicate key. TopVisibleLineIndex is read here,
                    // before the node lines are cleared further down.
                    pageTopVisibleLineIndexDictionary.Add(currentPageId, TopVisibleLineIndex);

                    // record the current node id for the current, previous page to the cache.
                    pageCurrentNodeIdDictionary.Remove(currentPageId);
                    pageCurrentNodeIdDictionary.Add(currentPageId, currentNodeId);

                    // record the selected node ids for the current, previous page to the cache.
                    pageSelectedNodeIdsDictionary.Remove(currentPageId);
                    // An empty selection leaves no entry rather than an empty list, so returning
                    // to the page restores no selection.
                    if (selectedNodeIds.Count > 0)
                    {
                        pageSelectedNodeIdsDictionary.Add(
                            currentPageId, new List<long>(selectedNodeIds));
                    }

                    #endregion // Cache the view state for the current, previous page.

                    // The current node and edit target are reset while currentPageId still names
                    // the old page. Setting CurrentNodeId to 0 skips the page check, because that
                    // check runs only for non-zero ids.
                    CurrentNodeId = 0;
                    CurrentEdittingEntryNodeId = 0;
                    ClearNodeSelection();
                    currentPageId = value;
                    // The sorted ids are rebuilt directly rather than through
                    // currentSortedNodeIdsUpdater, so a suspended updater does not hold back a
                    // page switch.
                    UpdateCurrentSortedNodeIds();
                    OnCurrentPageIdChanged(EventArgs.Empty);

                    // Node boxes.
                    nodeGhosts.Clear();
                    // Ghosts and box caches of the old page are dropped so the next layout builds
                    // them from the new page's nodes.
                    nodeLineList.Clear();

                    nodeBoxCache.Clear();
                    nodeBulletBoxCache.Clear();
                    textBlockBoxList.Clear();
                    lineNumberItemBoxList.Clear();
                    nodeBoxList.Clear();
                    nodeBulletBoxList.Clear();

                    // page availability.
                    backgroundBox.HasPage = value != 0;
                    lineNumberAreaBox.HasPage = value != 0;

                    // perform layout.
                    PerformLayout();

                    #region Restore the view state for the current, new page.

                    // restore the cached current node id.
                    long nodeId;
                    // The cached node goes through the CurrentNodeId setter, which turns an id no
                    // longer on the page into 0 and may scroll to the node.
                    if (pageCurrentNodeIdDictionary.TryGetValue(currentPageId, out nodeId))
                    {
                        CurrentNodeId = nodeId;
                    }

                    // restore the cached node selection.
                    List<long> nodeIds;
                    if (pageSelectedNodeIdsDictionary.TryGetValue(currentPageId, out nodeIds))
                    {
                        ResetNodeSelection(nodeIds);
                    }

                    // Scroll resets to the top, which undoes any scrolling done while restoring
                    // the current node. A cached top line, when present, then takes precedence.
                    VScrollBar.ScrollPosition = 0;

                    // ovewrite the current node with the cached top visible line index.
                    int lineIndex;
                    if (pageTopVisibleLineIndexDictionary.TryGetValue(currentPageId, out lineIndex))
                    {
                        TopVisibleLineIndex = lineIndex;
                    }

                    #endregion // Restore the view state for the current, new page.

                    // A page with no restored current node that is scrolled to the top gets its
                    // first node in sorted order as current. For example, a cached top line of 3
                    // with no current node leaves the current node at 0 even when the page has
                    // nodes.
                    if (currentNodeId == 0 && TopVisibleLineIndex == 0 && currentSortedNodeIds.Count > 0)
                    {
                        CurrentNodeId = currentSortedNodeIds[0];
                    }
                }
            }
        }

        // CurrentNodeId
        public long CurrentNodeId
        {
            get
            {
                return currentNodeId;
            }
            set
            {
                // A non-zero id that is not among the current page's NodeIds is turned into 0, as
                // is any non-zero id when there is no repository or page. At the time it is set,
                // currentNodeId therefore names a node of the current page or is 0.
                if (value != 0)
                {
                    Page page = (currentRepository != null) ? currentRepository.FindEntity<Page>(currentPageId) : null;
                    if (page == null || !page.NodeIds.Contains(value))
                    {
                        value = 0;
                    }
                }

                if (value != currentNodeId)
                {
                    currentNodeId = value;
                    OnCurrentNodeIdChanged(EventArgs.Empty);

                    nodeInfoView.CurrentNodeId = currentNodeId;
                    PerformLayout();

                    // After requesting layout, the new current node's line is scrolled into view
                    // through EnsureVisible, which does nothing when the line is already shown.
                    if (currentRepository != null && currentNodeId != 0)
                    {
                        INode node = currentRepository.FindEntity<INode>(currentNodeId);
                        if (node != null)
                        {
                            EnsureVisible(node.LineIndex);
                        }
                    }
                }
            }
        }

        // SelectedNodeIds
        public ReadOnlyCollection<long> SelectedNodeIds
        {
            get;
            private set;
        }

        // CurrentOrSelectedNodeIds
        public ReadOnlyCollection<long> CurrentOrSelectedNodeIds
        {
            get
            {
                // The current node comes first, followed by the selected ids other than it in
                // selection order. Example: current 7 and selection [3, 7, 9] give [7, 3, 9]; with
                // no current node the result is just the selection.
                currentOrSelectedNodeIds.Clear();
                if (currentNodeId != 0)
                {
                    currentOrSelectedNodeIds.Add(currentNodeId);
                }
                currentOrSelectedNodeIds.AddRange(
                    selectedNodeIds.FindAll((long nodeId) => nodeId != currentNodeId));
                return currentOrSelectedNodeIdsReadOnly;
            }
        }

        // CanEdit
        public bool CanEdit
        {
            get
            {
                // Editing needs a repository, an existing current page that is not read-only, and
                // no edit already in progress. EnterNodeEdit exits any running edit before it
                // checks this.
                if (currentRepository == null)
                {
                    return false;
                }
                Page page = currentRepository.FindEntity<Page>(currentPageId);
                if (page == null || page.ReadOnly)
                {
                    return false;
                }
                return !NodeEditting;
            }
        }

        // NodeEditting
        public bool NodeEditting
        {
            get
            {
                return nodeEditting;
            }
            private set
            {
                // NodeEdittingChanged is raised only when the value actually changes.
                if (value != nodeEditting)
                {
                    nodeEditting = value;
                    OnNodeEdittingChanged(EventArgs.Empty);
                }
            }
        }

        // CurrentEdittingEntryNodeId
        public long CurrentEdittingEntryNodeId
        {
            get;
            private set;
        }

        // CurrentEdittingEntryNodeLocation
        public Vector2I? CurrentEdittingEntryNodeLocation
        {
            get;
            private set;
        }

        // CursorNodeLocation
        public Vector2I CursorNodeLocation
        {
            get
            {
                return cursorNodeLocation;
            }
        }

        // Font
        public IFont Font
        {
            get
            {
                return nodeRegularFont;
            }
            set
            {
                if (value != nodeRegularFont)
                {
                    nodeRegularFont = value;
                    // Bold and info fonts are derived from the new regular font after the previous
                    // derived fonts are disposed. Info text is capped at 10.5, so a regular size
                    // of 12 gives 10.5 and a size of 9 gives 9. Setting null keeps the previously
                    // derived fonts.
                    if (nodeRegularFont != null)
                    {
                        DisposableHelper.Dispose(nodeBoldFont);
                        DisposableHelper.Dispose(nodeInfoFont);
                        nodeBoldFont = nodeRegularFont.NewWeight(FontWeights.Bold);
                        nodeInfoFont = nodeRegularFont.NewSize(Math.Min(nodeRegularFont.Size, 10.5f));
                    }

                    textChunkBuilder.Font = value;
                    // Cached line number blocks were measured with the old font, so they are
                    // discarded and rebuilt on the next layout.
                    lineNumberTextBlockBoxCache.Clear();

                    nodeBodyTextLineSettings.Font = nodeRegularFont;
                    nodeInfoTextLineSettings.Font = nodeInfoFont;
                    PerformLayout();
                    // Without a screen, only layout is requested and no area is invalidated.
                    WidgetScreen screen = Root.Screen;
                    if (screen != null)
                    {
                        screen.InvalidateVisual(ScreenBounds);
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets top visible line index.
        /// </summary>
        /// <remarks>
        /// 'TopVisibleLineIndex' is the index of the node line that contains the top
        /// visible physical line, not the physical line index itself.
        /// </remarks>
        public int TopVisibleLineIndex
        {
            get
            {
                // Maps the top visible physical line back to the node line containing it. Returns
                // 0 when no line contains it, such as before any layout or after scrolling past
                // the content.
                NotebookNodeLine line = GetLine(topVisiblePhysicalLineIndex);
                if (line != null)
                {
                    return line.Index;
                }
                return 0;
            }
            set
            {
                if (0 <= value && value < nodeLineList.Count)
                {
                    NotebookNodeLine line = nodeLineList[value];
                    if (line != null)
                    {
                        int lineHeight = nodeBodyTextLineSettings.LineHeight;
                        VScrollBar.ScrollPosition = line.PhysicalLineIndex * lineHeight;
                        VScrollBar.ScrollPosition = line.PhysicalLineIndex * lineHeight;
                    }
                }
            }
        }

        // HScrollBar
        public ScrollBar HScrollBar
        {
            get;
            private set;
        }

        // VScrollBar
        public ScrollBar VScrollBar
        {
            get;
            private set;
        }

        #endregion // Public Properties
        #region Interscope Properties

        // CurrentNodeOutlineNode
        private TreeNode<INode> CurrentNodeOutlineNode
        {
            get
            {
                // The outline tree is rebuilt from the sorted nodes on every read, so each
                // keyboard move walks the whole page. Returns null when no outline can be built or
                // the current node is not in it.
                List<INode> nodes = new List<INode>(CollectionHelper.Convert(
                    currentSortedNodeIds, (long nodeId) => currentRepository.FindEntity<INode>(nodeId)));
                TreeNode<INode> parent = NodeHelper.CreateOutline(nodes);
                return (parent != null) ? parent.Find((INode item) => item != null && item.Id == currentNodeId) : null;
            }
            set
            {
                // Moving past either end of the outline yields null, and null leaves the current
                // node unchanged.
                if (value != null && value.Data != null)
                {
                    CurrentNodeId = value.Data.Id;
                }
            }
        }

        // HoveredLineNumberItemBox
        private NotebookLineNumberItemBox HoveredLineNumberItemBox
        {
            get
            {
                return hoveredLineNumberItemBox;
            }
            set
            {
                // Clears the flag on the previous box before setting it on the new one, so this
                // setter leaves at most one line number item marked hovered. The two setters that
                // follow use the same pattern for Focused and for node boxes.
                if (value != hoveredLineNumberItemBox)
                {
                    if (hoveredLineNumberItemBox != null)
                    {
                        hoveredLineNumberItemBox.Hovered = false;
                    }
                    hoveredLineNumberItemBox = value;
                    if (hoveredLineNumberItemBox != null)
                    {
                        hoveredLineNumberItemBox.Hovered = true;
                    }
                }
            }
        }

        // FocusedLineNumberItemBox
        private NotebookLineNumberItemBox FocusedLineNumberItemBox
        {
            get
            {
                return focusedLineNumberItemBox;
            }
            set
            {
                if (value != focusedLineNumberItemBox)
                {
                    if (focusedLineNumberItemBox != null)
                    {
                        focusedLineNumberItemBox.Focused = false;
                    }
                    focusedLineNumberItemBox = value;
                    if (focusedLineNumberItemBox != null)
                    {
                        focusedLineNumberItemBox.Focused = true;
                    }
                }
            }
        }

        // HoveredNodeBox
        private NotebookNodeBox HoveredNodeBox
        {
            get
            {
                return hoveredNodeBox;
            }
            set
            {
                if (value != hoveredNodeBox)
                {
                    if (hoveredNodeBox != null)
                    {
                        hoveredNodeBox.Hovered = false;
                    }
                    hoveredNodeBox = value;
                    if (hoveredNodeBox != null)
                    {
                        hoveredNodeBox.Hovered = true;
                    }
                }
            }
        }

        #endregion // Interscope Properties
        #region Public Methods

        /// <summary>
        /// Pairs with ResumeUpdate: it suspends the sorted-id updater and the info view's updates.
        /// </summary>
        public void SuspendUpdate()
        {
            currentSortedNodeIdsUpdater.Suspend();
            nodeInfoView.SuspendUpdate();
        }

        /// <summary>
        /// Resumes both and asks the screen for a full invalidation, not only this widget's bounds.
        /// </summary>
        public void ResumeUpdate()
        {
            currentSortedNodeIdsUpdater.Resume();
            nodeInfoView.ResumeUpdate();
            WidgetScreen screen = Root.Screen;
            if (screen != null)
            {
                screen.Invalidate();
            }
        }

        public void ClearNodeSelection()
        {
            // The changed event and layout follow even when the selection was already empty; the
            // same holds for the other selection methods below.
            selectedNodeIds.Clear();
            OnSelectedNodeIdsChanged(EventArgs.Empty);
            PerformLayout();
        }

        /// <summary>
        /// The selection becomes the page's nodes that were not selected, in page order, and any
        /// selected id no longer on the page drops out. Example: page nodes [1, 2, 3] with [2]
        /// selected give [1, 3].
        /// </summary>
        public void InvertNodeSelection()
        {
            if (currentRepository == null)
            {
                return;
            }

            Page page = currentRepository.FindEntity<Page>(currentPageId);
            if (page == null)
            {
                return;
            }

            IList<long> nodeIds = CollectionHelper.ToList(
                CollectionHelper.FindAll(page.NodeIds, (long nodeId) => !selectedNodeIds.Contains(nodeId)));

            selectedNodeIds.Clear();
            selectedNodeIds.AddRange(nodeIds);

            OnSelectedNodeIdsChanged(EventArgs.Empty);
            PerformLayout();
        }

        public void SelectAllNodes()
        {
            if (currentRepository == null)
            {
                return;
            }

            Page page = currentRepository.FindEntity<Page>(currentPageId);
            if (page == null)
            {
                return;
            }

            selectedNodeIds.Clear();
            selectedNodeIds.AddRange(page.NodeIds);
            OnSelectedNodeIdsChanged(EventArgs.Empty);
            PerformLayout();
        }

        /// <summary>
        /// Keeps only non-zero ids of the current page, in the given order. With no repository or
        /// page the selection is left unchanged, but a null argument throws even then.
        /// </summary>
        public void ResetNodeSelection(IEnumerable<long> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            if (currentRepository == null)
            {
                return;
            }

            Page page = currentRepository.FindEntity<Page>(currentPageId);
            if (page == null)
            {
                return;
            }

            selectedNodeIds.Clear();
            selectedNodeIds.AddRange(CollectionHelper.FindAll(ids,
                (long nodeId) => (nodeId != 0 && page.NodeIds.Contains(nodeId))));
            OnSelectedNodeIdsChanged(EventArgs.Empty);
            PerformLayout();
        }

        /// <summary>
        /// Appends the filtered ids without checking what is already selected. The Ctrl-click path
        /// in MouseDownImpl passes only ids that are not yet selected.
        /// </summary>
        public void AppendNodeSelection(IEnumerable<long> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            if (currentRepository == null)
            {
                return;
            }

            Page page = currentRepository.FindEntity<Page>(currentPageId);
            if (page == null)
            {
                return;
            }

            selectedNodeIds.AddRange(CollectionHelper.FindAll(ids,
                (long nodeId) => (nodeId != 0 && page.NodeIds.Contains(nodeId))));
            OnSelectedNodeIdsChanged(EventArgs.Empty);
            PerformLayout();
        }

        /// <summary>
        /// Removes ids without the page filter; List.Remove drops one occurrence per id, and ids
        /// not present are ignored.
        /// </summary>
        public void RemoveNodeSelection(IEnumerable<long> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            if (currentRepository == null)
            {
                return;
            }

            Page page = currentRepository.FindEntity<Page>(currentPageId);
            if (page == null)
            {
                return;
            }

            foreach (long nodeId in ids)
            {
                selectedNodeIds.Remove(nodeId);
            }

            OnSelectedNodeIdsChanged(EventArgs.Empty);
            PerformLayout();
        }

        // HasNode
        public bool HasNode(Vector2I location)
        {
            // Compares only the line (Y) with each ghost's OldLocation, so any node on that line
            // counts regardless of indent, and positions shown during a drag are not considered.
            return CollectionHelper.MatchesAny(nodeGhosts.Values, (NotebookNodeGhost ghost) =>
            {
                return ghost.OldLocation.Y == location.Y;
            });
        }

        public void EnterMouseCursorLocationNewNodeEdit()
        {
            // A new entry is started at the cursor location only when no node already occupies
            // that line.
            if (!HasNode(cursorNodeLocation))
            {
                CurrentEdittingEntryNodeLocation = cursorNodeLocation;
                EnterNodeEdit(0);
            }
        }

        /// <summary>
        /// When id is on the current page, editing of that existing entry node starts. Otherwise a
        /// new entry is placed at CurrentEdittingEntryNodeLocation, which callers set before
        /// passing 0.
        /// </summary>
        public void EnterNodeEdit(long id)
        {
            // An edit in progress is ended first through ExitNodeEdit, which raises its
            // NodeEditExit event.
            if (NodeEditting)
            {
                ExitNodeEdit();
            }

            if (!CanEdit)
            {
                return;
            }

            if (currentRepository == null)
            {
                return;
            }
            Page page = currentRepository.FindEntity<Page>(currentPageId);
            if (page == null)
            {
                return;
            }

            if (page.NodeIds.Contains(id))
            {
                // Non-entry nodes, entries that cannot be found and read-only entries return
                // without starting an edit.
                EntryNode node = currentRepository.FindEntity<INode>(id) as EntryNode;
                if (node == null)
                {
                    return;
                }

                Entry entry = currentRepository.FindEntity<Entry>(node.EntryId);
                if (entry == null || entry.ReadOnly)
                {
                    return;
                }

                CurrentEdittingEntryNodeId = node.Id;
                CurrentEdittingEntryNodeLocation = node.Location;
            }
            else
            {
                // With no preset location and at least one node line, the new entry goes on the
                // line after the last node line, one indent deeper than the last node that
                // currentRepository.UI.SelectPageTitleNodes yields. Example: that title node at
                // indent 0 and last node line index 9 give (1, 10); with no such node X is 0.
                if (CurrentEdittingEntryNodeLocation == null && nodeLineList.Count > 0)
                {
                    IEnumerable<EntryNode> entryNodes = currentRepository.SelectEntryNodes(
                        currentRepository.FindEntities<INode>(page.NodeIds));
                    EntryNode entryNode = CollectionHelper.GetLast(currentRepository.UI.SelectPageTitleNodes(entryNodes));
                    int x = (entryNode != null) ? (entryNode.IndentLevel + 1) : 0;
                    int y = nodeLineList[nodeLineList.Count - 1].Index + 1;
                    CurrentEdittingEntryNodeLocation = new Vector2I(x, y);
                }
            }

            // The location passed is (0, 0) when none was set. NodeEditting becomes true whether
            // or not a handler is attached.
            if (HasEventHandlers && EventHandlers.HasHandler(NodeEditEventKey))
            {
                OnNodeEdit(new NodeEditEventArgs(CurrentEdittingEntryNodeId, CurrentEdittingEntryNodeLocation.GetValueOrDefault()));
            }
            NodeEditting = true;
        }

        public void ExitNodeEdit()
        {
            // NodeEditExit is raised before the state is reset, so handlers still see the edited
            // id, its location and the insertion moves.
            if (NodeEditting)
            {
                if (HasEventHandlers && EventHandlers.HasHandler(NodeEditExitEventKey))
                {
                    OnNodeEditExit(new NodeEditEventArgs(CurrentEdittingEntryNodeId, CurrentEdittingEntryNodeLocation.GetValueOrDefault(), newInsertionMoveEventItems));
                }
                ExitNodeEditCore();
            }
        }

        public void CancelNodeEdit()
        {
            if (NodeEditting)
            {
                ExitNodeEditCore();
            }
        }

        public void EnsureVisible(int lineIndex)
        {
            NotebookNodeLine topLine = GetLine(topVisiblePhysicalLineIndex);
            NotebookNodeLine endLine = GetLine(endVisiblePhysicalLineIndex);
            if (endLine == null && nodeLineList.Count > 0)
            {
                endLine = nodeLineList[nodeLineList.Count - 1];
            }
            if (topLine != null && endLine != null)
            {
                if (topLine.Index <= lineIndex && lineIndex <= endLine.Index
                    && endLine.PhysicalLineIndex <= endVisiblePhysicalLineIndex)
                {
                    return;
                }

                TopVisibleLineIndex = lineIndex;
            }
        }

        /// <remarks>
        /// Assumption:
        ///   Scroll position has been already set to mean proper current node's.
        /// Requirements:
        ///   Current node does not exist.
        ///   Scroll position has been reset.
        /// </remarks>
        public void EnsureCurrentNode()
        {
            // Walks node lines downward from the top visible one and makes current the first node,
            // in sorted order, whose ghost lies on that line. It stops at the last line without
            // change if no line holds a node.
            NotebookNodeLine topLine = GetLine(topVisiblePhysicalLineIndex);
            if (topLine != null)
            {
                NotebookNodeLine nodeLine = topLine;
                while (nodeLine != null)
                {
                    long id = 0;
                    NotebookNodeGhost ghost;
                    foreach (long nodeId in currentSortedNodeIds)
                    {
                        if (nodeGhosts.TryGetValue(nodeId, out ghost)
                            && nodeLine.ContainsNode(ghost))
                        {
                            id = nodeId;
                            break;
                        }
                    }
                    if (id != 0)
                    {
                        CurrentNodeId = id;
                        break;
                    }
                    int nextIndex = nodeLine.Index + 1;
                    if (nextIndex >= nodeLineList.Count)
                    {
                        break;
                    }
                    nodeLine = nodeLineList[nextIndex];
                }
            }
        }

        #endregion // Public Methods
        #region Protected Methods

        protected override void UpdateBoxesImpl(WidgetScreen screen)
        {
            // Boxes are attached in this order: background and line number area, then line items,
            // node boxes, bullets and text blocks, then the selection rectangle while one exists,
            // and finally the grip and frame.
            screen.AttachBox(backgroundBox);
            screen.AttachBox(lineNumberAreaBox);
            foreach (NotebookLineNumberItemBox lineNumberItemBox in lineNumberItemBoxList)
            {
                screen.AttachBox(lineNumberItemBox);
            }
            foreach (NotebookNodeBox nodeBox in nodeBoxList)
            {
                screen.AttachBox(nodeBox);
            }
            foreach (NotebookNodeBulletBox nodeBulletBox in nodeBulletBoxList)
            {
                screen.AttachBox(nodeBulletBox);
            }
            foreach (TextBlockBoxBase textBlockBox in textBlockBoxList)
            {
                screen.AttachBox(textBlockBox);
            }
            if (nodeSelector.HasSelection)
            {
                screen.AttachBox(nodeSelectionRectangleBox);
            }
            screen.AttachBox(gripBox);
            screen.AttachBox(frameBox);
        }

        protected override void LayoutImpl()
        {
            // The info view is positioned before the main layout pass runs.
            UpdateNodeInfoViewLocation();
            UpdateLayoutCore();
        }

        protected override void GotFocusImpl()
        {
            // Node and bullet boxes are invalidated on focus changes so they are repainted.
            foreach (NotebookNodeBox nodeBox in nodeBoxList)
            {
                nodeBox.Invalidate();
            }
            foreach (NotebookNodeBulletBox nodeBulletBox in nodeBulletBoxList)
            {
                nodeBulletBox.Invalidate();
            }
        }

        protected override void LostFocusImpl()
        {
            foreach (NotebookNodeBox nodeBox in nodeBoxList)
            {
                nodeBox.Invalidate();
            }
            foreach (NotebookNodeBulletBox nodeBulletBox in nodeBulletBoxList)
            {
                nodeBulletBox.Invalidate();
            }
        }

        protected override void KeyDownImpl(KeyCode keyCode)
        {
            #region Key handling

            if (currentRepository == null)
            {
                return;
            }

            bool controlDown = Keyboard.Instance.IsKeyPressed(KeyCode.Control);
            bool shiftDown = Keyboard.Instance.IsKeyPressed(KeyCode.Shift);
            bool altDown = Keyboard.Instance.IsKeyPressed(KeyCode.Alt);

            switch (keyCode)
            {
                // Space: select the current node.
                case KeyCode.Space:
                    // Space toggles the current node in the selection, and only when no modifier
                    // key is held.
                    if (!controlDown && !shiftDown && !altDown && currentNodeId != 0)
                    {
                        if (selectedNodeIds.Contains(currentNodeId))
                        {
                            RemoveNodeSelection(CollectionHelper.ToItems(currentNodeId));
                        }
                        else
                        {
                            AppendNodeSelection(CollectionHelper.ToItems(currentNodeId));
                        }
                    }
                    break;

                // 'E':
                //   Enter editing of the current node.
                case KeyCode.E:
                    if (!controlDown && !shiftDown && !altDown && currentNodeId != 0)
                    {
                        EnterNodeEdit(currentNodeId);
                    }
                    break;

                // 'Enter':
                //   Insert a new entry node as the next sibling node
                //   (with 'Shift', as the previous sibling node).
                case KeyCode.Enter:
                    // Enter inserts a next sibling, or a previous sibling with Shift. With Ctrl or
                    // Alt held it does nothing.
                    if (shiftDown)
                    {
                        InsertnewPreviousSiblingEntryNode();
                    }
                    else if (controlDown || altDown)
                    {
                        // Ignore.
                    }
                    else
                    {
                        InsertNewNextSiblingEntryNode();
                    }
                    break;

                // 'Insert':
                //   Insert a new entry node as the child node
                //   (with 'Shift', as the parent node).
                case KeyCode.Insert:
                    if (shiftDown)
                    {
                        InsertNewParentEntryNode();
                    }
                    else if (controlDown || altDown)
                    {
                        // Ignore.
                    }
                    else
                    {
                        InsertNewChildEntryNode();
                    }
                    break;

                // 'Left' / 'H':
                //   Move the current node to the left node of the outline.
                //   With 'Control', insert a new parent entry node.
                case KeyCode.ArrowLeft:
                case KeyCode.H:
                    // With Ctrl it inserts a parent. Without modifiers it moves to the outline's
                    // Left neighbour; when the current node is not in the outline,
                    // EnsureCurrentNode picks one from the view instead. J, K, L, the arrow keys,
                    // B and N below follow the same pattern.
                    if (controlDown)
                    {
                        InsertNewParentEntryNode();
                    }
                    else if (!shiftDown && !altDown)
                    {
                        TreeNode<INode> node = CurrentNodeOutlineNode;
                        if (node != null)
                        {
                            CurrentNodeOutlineNode = node.Left;
                        }
                        else
                        {
                            EnsureCurrentNode();
                        }
                    }
                    break;

                // 'J':
                //   Move the current node to the next sibling node.
                //   With 'Control', insert a new next sibling entry node.
                case KeyCode.J:
                    if (controlDown)
                    {
                        InsertNewNextSiblingEntryNode();
                    }
                    else if (!shiftDown && !altDown)
                    {
                        TreeNode<INode> node = CurrentNodeOutlineNode;
                        if (node != null)
                        {
                            CurrentNodeOutlineNode = node.NextSibling;
                        }
                        else
                        {
                            EnsureCurrentNode();
                        }
                    }
                    break;

                // 'K':
                //   Move the current node to the previous sibling node.
                //   With 'Control', insert a new previous sibling entry node.
                case KeyCode.K:
                    if (controlDown)
                    {
                        InsertnewPreviousSiblingEntryNode();
                    }
                    else if (!shiftDown && !altDown)
                    {
                        TreeNode<INode> node = CurrentNodeOutlineNode;
                        if (node != null)
                        {
                            CurrentNodeOutlineNode = node.PreviousSibling;
                        }
                        else
                        {
                            EnsureCurrentNode();
                        }
                    }
                    break;

                // 'Right' / 'L':
                //   Move the current node to the right node of the outline.
                //   With 'Control', insert a new child entry node.
                case KeyCode.ArrowRight:
                case KeyCode.L:
                    if (controlDown)
                    {
                        InsertNewChildEntryNode();
                    }
                    else if (!shiftDown && !altDown)
                    {
                        TreeNode<INode> node = CurrentNodeOutlineNode;
                        if (node != null)
                        {
                            CurrentNodeOutlineNode = node.Right;
                        }
                        else
                        {
                            EnsureCurrentNode();
                        }
                    }
                    break;

                // Move to previous node.
                case KeyCode.ArrowUp:
                case KeyCode.B:
                    if (!controlDown && !shiftDown && !altDown)
                    {
                        TreeNode<INode> node = CurrentNodeOutlineNode;
                        if (node != null)
                        {
                            CurrentNodeOutlineNode = node.Previous;
                        }
                        else
                        {
                            EnsureCurrentNode();
                        }
                    }
                    break;

                // Move to next node.
                case KeyCode.ArrowDown:
                case KeyCode.N:
                    if (!controlDown && !shiftDown && !altDown)
                    {
                        TreeNode<INode> node = CurrentNodeOutlineNode;
                        if (node != null)
                        {
                            CurrentNodeOutlineNode = node.Next;
                        }
                        else
                        {
                            EnsureCurrentNode();
                        }
                    }
                    break;

                // Move to the top.
                case KeyCode.Home:
                    if (!controlDown && !shiftDown && !altDown)
                    {
                        // Home, End and the page keys only change the vertical scroll position;
                        // the current node is not moved.
                        VScrollBar.ScrollPosition = 0;
                    }
                    break;

                // Move to the end.
                case KeyCode.End:
                    if (!controlDown && !shiftDown && !altDown)
                    {
                        VScrollBar.ScrollPosition = VScrollBar.ScrollSize;
                    }
                    break;

                // Page-Up.
                case KeyCode.PageUp:
                    if (!controlDown && !shiftDown && !altDown)
                    {
                        VScrollBar.ScrollPosition -= VScrollBar.ScrollPageSize;
                    }
                    break;

                // Page-Down.
                case KeyCode.PageDown:
                    if (!controlDown && !shiftDown && !altDown)
                    {
                        VScrollBar.ScrollPosition += VScrollBar.ScrollPageSize;
                    }
                    break;

                default:
                    break;
            }

            #endregion // Key handling
        }

        protected override void MouseMoveImpl(Box target, Vector2I point)
        {
            if (currentRepository == null)
            {
                return;
            }

            // Mouse cursor location.
            Vector2I clickedLocation = PointToNodeLocation(point);
            // The stored cursor sits one indent right of the column under the mouse, which is the
            // location a new entry would take.
            cursorNodeLocation = clickedLocation + new Vector2I(1, 0);

            // Start one-line view mode.
            if (draggingNodeIds.Count > 0 && point != draggingStartMousePoint)
            {
                // Once an armed drag moves away from the press point, layout switches to one
                // physical line per node line and the node line that was at the top is brought
                // back into view. This runs on every such move.
                int topLineIndex = TopVisibleLineIndex;
                oneLineViewMode = true;
                UpdateLayoutCore();
                EnsureVisible(topLineIndex);
            }

            // Node ghosts update.
            bool updated = false;

            // Mouse over.
            if (CollectionHelper.IsNullOrEmpty(draggingNodeIds))
            {
                // Hover is tracked only while nothing is being dragged.
                HoveredNodeBox = target as NotebookNodeBox;
            }
            else
            {
                HoveredNodeBox = null;
            }

            // Node selection drag selecting.
            if (nodeSelector.Selecting)
            {
                // Selection points are content coordinates, the view point plus the scroll offset.
                nodeSelector.UpdateSelection(point + new Vector2I(0, VScrollBar.ScrollPosition));
                UpdateNodeSelectionRectangleBox();
            }

            // Save the original top visible line index.
            int oldTopVisibleLineIndex = topVisiblePhysicalLineIndex;

            // Drag scrolling.
            if (dragScrollManager.IsCaptured)
            {
                // Middle-button drag scrolling sets the scroll position from the captured start
                // position and the current mouse point.
                Vector2I newScrollPosition = dragScrollManager.GetScrollPosition(point);
                VScrollBar.ScrollPosition = newScrollPosition.Y;
            }

            int newLineIndex = 0;

            // Node ghosts dragging.
            if (draggingNodeIds.Count > 0)
            {
                // From line-number area, so move the nodes to another line.
                if (draggingLineNumberItemBox != null)
                {
                    #region Move the specific nodes to another line (line-number-area dragged)

                    List<INode> nodes = new List<INode>(CollectionHelper.Convert(
                        currentSortedNodeIds, (long nodeId) => currentRepository.FindEntity<INode>(nodeId)));
                    INode last = CollectionHelper.FindLast(nodes,
                        (INode node) => node.LineIndex < lineNumberItemDraggingLineIndex);

                    // Try to move to the specific line.
                    newLineIndex = lineNumberItemDraggingLineIndex > 0
                        ? Math.Max(last != null ? last.LineIndex + 1 : 0, clickedLocation.Y)
                        : clickedLocation.Y;

                    NotebookNodeGhost current = nodeGhosts[draggingNodeIds[0]];
                    Vector2I origin = current.OldLocation;
                    foreach (long nodeId in draggingNodeIds)
                    {
                        NotebookNodeGhost ghost = nodeGhosts[nodeId];
                        Vector2I old = ghost.OldLocation;
                        Vector2I location = new Vector2I(
                            old.X, newLineIndex + (old.Y - origin.Y));

                        if (location != ghost.NewLocation)
                        {
                            ghost.NewLocation = location;
                            updated = true;
                        }
                    }

                    #endregion // Move the specific nodes to another line (line-number-area dragged)
                }
                // From node, so move the nodes beyond the movement range.
                else
                {
                    #region Move the specific nodes beyond the movement range (node dragged)

                    // Each ghost moves by the mouse delta from the anchor, clamped at zero on both
                    // axes. Example: anchor (3, 5) and mouse (5, 4) give delta (2, -1), so a ghost
                    // at (1, 0) moves to (3, 0). A move is skipped when any other ghost is already
                    // shown on that line.
                    Vector2I delta = clickedLocation - nodeDraggingAnchor;
                    foreach (long nodeId in draggingNodeIds)
                    {
                        NotebookNodeGhost ghost = nodeGhosts[nodeId];
                        Vector2I newLocation = Vector2I.Max(
                            Vector2I.Zero, ghost.OldLocation + delta);

                        // If all nodes (other than dragging node ghost) are in not overlapping,
                        // then update so a drag.
                        if (CollectionHelper.MatchesAll(nodeGhosts.Values,
                            (NotebookNodeGhost item) =>
                            {
                                return (item == ghost || item.NewLocation.Y != newLocation.Y);
                            })
                            && newLocation != ghost.NewLocation)
                        {
                            ghost.NewLocation = newLocation;
                            updated = true;
                        }
                    }

                    #endregion // Move the specific nodes beyond the movement range (node dragged)
                }
            }

            // Mouse over.
            if (CollectionHelper.IsNullOrEmpty(draggingNodeIds))
            {
                // As for node hover, line item hover is cleared during a drag.
                HoveredLineNumberItemBox = target as NotebookLineNumberItemBox;
            }
            else
            {
                HoveredLineNumberItemBox = null;
            }

            // Dragging visual fields.
            FocusedLineNumberItemBox = (draggingLineNumberItemBox != null
                && lineNumberItemBoxCache.ContainsKey(newLineIndex))
                    ? lineNumberItemBoxCache[newLineIndex] : null;

            // Layout for dragging.
            if (updated)
            {
                // After a ghost moved, layout runs and the scroll position is set back from the
                // physical top line saved before the change.
                PerformLayout();
                VScrollBar.ScrollPosition = oldTopVisibleLineIndex * nodeBodyTextLineSettings.LineHeight;
            }
        }

        protected override void MouseDownImpl(Box target, Vector2I point, MouseButton button)
        {
            if (currentRepository == null)
            {
                return;
            }

            // Exit editting on mouse down to switch editting target, if any.
            ExitNodeEdit();

            // Lookups are against sorted node ids, so later filters and outlines follow location
            // order.
            List<INode> nodes = new List<INode>(CollectionHelper.Convert(
                currentSortedNodeIds, (long nodeId) => currentRepository.FindEntity<INode>(nodeId)));
            if (nodes == null)
            {
                return;
            }

            // Drag-and-drop of node on line number area.
            NotebookLineNumberItemBox targetLineNumberItemBox = target as NotebookLineNumberItemBox;
            if (targetLineNumberItemBox != null && targetLineNumberItemBox.HasNodes
                && button == MouseButton.Primary)
            {
                IEnumerable<INode> lineNodes = CollectionHelper.FindAll(
                    nodes, (INode node) => node.LineIndex >= targetLineNumberItemBox.Line.Index);
                if (lineNodes != null)
                {
                    FocusedLineNumberItemBox = targetLineNumberItemBox;

                    if (CanEdit)
                    {
                        draggingLineNumberItemBox = targetLineNumberItemBox;
                        draggingNodeIds.Clear();
                        foreach (INode node in lineNodes)
                        {
                            draggingNodeIds.Add(node.Id);
                        }
                        lineNumberItemDraggingLineIndex = targetLineNumberItemBox.Line.Index;
                        draggingStartMousePoint = point;
                    }
                }
            }

            // Target of node on node box.
            NotebookNodeBulletBox targetNodeBulletBox = target as NotebookNodeBulletBox;
            NotebookNodeBox targetNodeBox = target as NotebookNodeBox;
            if (targetNodeBulletBox != null || targetNodeBox != null)
            {
                // Primary/secondary mouse button click to set current node.
                #region Set current node (left/right click)

                long id = (targetNodeBulletBox != null) ? targetNodeBulletBox.NodeId : targetNodeBox.NodeId;
                // Ctrl toggles selection: a node box toggles its node, and a bullet toggles the
                // node and its outline descendants. Example: bullet of node 4 with children 5 and
                // 6 while [5] is selected removes 5 and appends 4 and 6.
                if (Keyboard.Instance.IsKeyPressed(KeyCode.Control))
                {
                    List<long> idsToSelect = new List<long>();
                    idsToSelect.Add(id);
                    if (targetNodeBulletBox != null)
                    {
                        TreeNode<INode> root = NodeHelper.CreateOutline(nodes);
                        if (root != null)
                        {
                            TreeNode<INode> node = root.Find(
                                (INode item) => item != null && item.Id == id);
                            if (node != null)
                            {
                                foreach (TreeNode<INode> descendant in node.TraverseDescendants())
                                {
                                    if (descendant != null && descendant.Data != null)
                                    {
                                        idsToSelect.Add(descendant.Data.Id);
                                    }
                                }
                            }
                        }
                    }
                    IList<long> idsToUnselect = CollectionHelper.ToList(
                        CollectionHelper.FindAll(idsToSelect, (long item) => selectedNodeIds.Contains(item)));
                    IList<long> idsToSelectFinal = CollectionHelper.ToList(
                        CollectionHelper.FindAll(idsToSelect, (long item) => !selectedNodeIds.Contains(item)));
                    RemoveNodeSelection(idsToUnselect);
                    AppendNodeSelection(idsToSelectFinal);
                }
                else
                {
                    switch (button)
                    {
                        case MouseButton.Primary:
                        case MouseButton.Secondary:
                            CurrentNodeId = id;
                            break;
                    }
                }
                #endregion // Set current node (left/right click)

                // On an editable page a primary press arms a drag of the current and selected
                // nodes. Ghosts do not move until the mouse leaves the press point.
                if (CanEdit && button == MouseButton.Primary)
                {
                    #region Drag-and-drop (left click)

                    nodeDraggingAnchor = PointToNodeLocation(point);
                    draggingNodeIds.Clear();
                    draggingNodeIds.AddRange(CurrentOrSelectedNodeIds);
                    draggingStartMousePoint = point;

                    #endregion // Drag-and-drop (left click)
                }

                // Returning here skips the empty-area handling below.
                return;
            }

            #region No target item matched

            // A primary press on empty area outside the line items starts a rubber-band selection
            // in content coordinates.
            if (targetLineNumberItemBox == null && button == MouseButton.Primary)
            {
                nodeSelector.StartSelection(
                    point + new Vector2I(0, VScrollBar.ScrollPosition));
                UpdateNodeSelectionRectangleBox();
            }

            switch (button)
            {
                case MouseButton.Primary:
                case MouseButton.Secondary:
                    CurrentNodeId = 0;
                    break;
            }

            // The middle button starts drag scrolling from the current vertical position.
            if (button == MouseButton.Tertiary)
            {
                dragScrollManager.Capture(new Vector2I(0, VScrollBar.ScrollPosition), point);
            }

            #endregion // No target item matched
        }

        protected override void MouseUpImpl(Box target, Vector2I point, MouseButton button)
        {
            if (currentRepository == null)
            {
                return;
            }

            // A rubber-band selection in progress is finished first, whichever button was
            // released.
            EndNodeSelection(point);

            switch (button)
            {
                case MouseButton.Primary:
                    #region Update dragging nodes

                    if (draggingNodeIds.Count > 0)
                    {
                        if (HasEventHandlers && EventHandlers.HasHandler(NodeMoveEventKey))
                        {
                            List<NodeMoveEventItem> eventItems = new List<NodeMoveEventItem>();
                            // Every ghost is compared, not only the dragged ones. Ghosts keep
                            // their NewLocation after the event until
                            // CurrentRepository_NodeUpdated sets both locations to the node's
                            // stored one.
                            foreach (NotebookNodeGhost ghost in nodeGhosts.Values)
                            {
                                if (ghost.NewLocation != ghost.OldLocation)
                                {
                                    INode node = currentRepository.FindEntity<INode>(ghost.Id);
                                    if (node != null)
                                    {
                                        eventItems.Add(new NodeMoveEventItem(
                                            node, ghost.OldLocation, ghost.NewLocation));
                                    }
                                }
                            }
                            if (eventItems.Count > 0)
                            {
                                OnNodeMove(new NodeMoveEventArgs(eventItems));
                            }
                        }

                        FocusedLineNumberItemBox = null;
                        if (draggingLineNumberItemBox != null)
                        {
                            draggingLineNumberItemBox = null;
                        }
                        draggingNodeIds.Clear();

                        // End one-line view mode.
                        {
                            // One-line view ends and the node line that was at the top is brought
                            // back into view in the normal layout.
                            int oldTopVisibleLineIndex = TopVisibleLineIndex;
                            oneLineViewMode = false;
                            UpdateLayoutCore();
                            EnsureVisible(oldTopVisibleLineIndex);
                            PerformLayout();
                        }
                    }

                    #endregion // Update dragging nodes
                    break;

                case MouseButton.Secondary:
                    #region Restore dragging nodes

                    // The secondary button cancels a drag: every ghost returns to its OldLocation
                    // and no NodeMove is raised.
                    if (draggingNodeIds.Count > 0)
                    {
                        // Restore ghost locations.
                        foreach (NotebookNodeGhost ghost in nodeGhosts.Values)
                        {
                            ghost.NewLocation = ghost.OldLocation;
                        }

                        FocusedLineNumberItemBox = null;
                        if (draggingLineNumberItemBox != null)
                        {
                            draggingLineNumberItemBox = null;
                        }
                        draggingNodeIds.Clear();

                        // End one-line view mode.
                        int oldTopVisibleLineIndex = TopVisibleLineIndex;
                        oneLineViewMode = false;
                        UpdateLayoutCore();
                        EnsureVisible(oldTopVisibleLineIndex);
                        PerformLayout();
                    }
                    #endregion // Restore dragging nodes
                    break;

                case MouseButton.Tertiary:
                    #region End drag-scrolling

                    if (dragScrollManager.IsCaptured)
                    {
                        dragScrollManager.ReleaseCapture();
                    }
                    #endregion // End drag-scrolling
                    break;
            }
        }

        protected override void MouseWheelImpl(Box target, Vector2I point, int notches)
        {
            if (currentRepository == null)
            {
                return;
            }

            // The wheel is ignored while a rubber-band selection exists.
            if (nodeSelector.HasSelection)
            {
                return;
            }

            if (target is NotebookLineNumberAreaBox || target is NotebookLineNumberItemBox)
            {
                if (draggingLineNumberItemBox == null)
                {
                    List<INode> nodes = new List<INode>(CollectionHelper.Convert(
                        currentSortedNodeIds, (long nodeId) => currentRepository.FindEntity<INode>(nodeId)));
                    TreeNode<INode> root = NodeHelper.CreateOutline(nodes);
                    if (root == null)
                    {
                        return;
                    }
                    TreeNode<INode> current = null;
                    for (int i = TopVisibleLineIndex; i < nodeLineList.Count; i++)
                    {
                        current = root.Find((INode item) => (item != null && item.LineIndex == i));
                        if (current != null)
                        {
                            break;
                        }
                    }
                    if (current == null)
                    {
                        return;
                    }
                    TreeNode<INode> newCurrent = null;
                    int delta = -Math.Sign(notches);
                    if (delta > 0)
                    {
                        newCurrent = current.Next;
                    }
                    else if (delta < 0)
                    {
                        newCurrent = current.Previous;
                    }
                    if (newCurrent == null || newCurrent.Data == null)
                    {
                        return;
                    }
                    TopVisibleLineIndex = newCurrent.Data.LineIndex;
                    return;
                }
            }

            #region Mouse wheel scroll fall-down

            // Otherwise the view scrolls one line per notch. Example: notches 2 at a line height
            // of 20 moves the position up by 40.
            VScrollBar.ScrollPosition += -notches * nodeBodyTextLineSettings.LineHeight;
            #endregion // Mouse wheel scroll fall-down
        }

        protected override void MouseClickImpl(
            Box target, Vector2I point, MouseButton button, int clickCount)
        {
            if (currentRepository == null)
            {
                return;
            }

            // Only a primary double click acts here; it runs after MouseDownImpl has already
            // handled the press.
            bool doubleClick = button == MouseButton.Primary && clickCount == 2;

            NotebookNodeBox nodeBox = target as NotebookNodeBox;
            if (nodeBox != null)
            {
                if (doubleClick)
                {
                    EnterNodeEdit(nodeBox.NodeId);
                }
            }
            else
            {
                if (doubleClick)
                {
                    // Off a node box, a new entry is started one indent right of the clicked
                    // column, but only if no node is on that line.
                    Vector2I location = PointToNodeLocation(point) + new Vector2I(1, 0);
                    if (!HasNode(location))
                    {
                        CurrentEdittingEntryNodeLocation = location;
                        EnterNodeEdit(0);
                    }
                }
            }
        }

        #endregion // Protected Methods
        #region Protected Methods for events.

        // OnCurrentRepositoryChanging
        protected virtual void OnCurrentRepositoryChanging(EventArgs e)
        {
            // Each On* method raises its event only when the widget has any handler table.
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(CurrentRepositoryChangingEventKey, this, e);
            }
        }

        // OnCurrentRepositoryChanged
        protected virtual void OnCurrentRepositoryChanged(EventArgs e)
        {
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(CurrentRepositoryChangedEventKey, this, e);
            }
        }

        // OnCurrentPageIdChanged
        protected virtual void OnCurrentPageIdChanged(EventArgs e)
        {
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(CurrentPageIdChangedEventKey, this, e);
            }
        }

        // OnCurrentNodeIdChanged
        protected virtual void OnCurrentNodeIdChanged(EventArgs e)
        {
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(CurrentNodeIdChangedEventKey, this, e);
            }
        }

        // OnSelectedNodeIdsChanged
        protected virtual void OnSelectedNodeIdsChanged(EventArgs e)
        {
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(SelectedNodeIdsChangedEventKey, this, e);
            }
        }

        protected virtual void OnNodeEdit(NodeEditEventArgs e)
        {
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(NodeEditEventKey, this, e);
            }
        }

        protected virtual void OnNodeEditExit(NodeEditEventArgs e)
        {
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(NodeEditExitEventKey, this, e);
            }
        }

        protected virtual void OnNodeEdittingChanged(EventArgs e)
        {
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(NodeEdittingChangedEventKey, this, e);
            }
        }

        protected virtual void OnNodeMove(NodeMoveEventArgs e)
        {
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(NodeMoveEventKey, this, e);
            }
        }

        #endregion // Protected Methods for events
        #region Private Methods

        private Vector2I PointToNodeLocation(Vector2I point)
        {
            int lineHeight = nodeBodyTextLineSettings.LineHeight;

            point -= backgroundBox.Location;

            int x = 0;
            int y = topVisiblePhysicalLineIndex + (point.Y / lineHeight);
            NotebookNodeLine line = GetLine(y);
            if (line != null)
            {
                x = line.Index;
            }
            else
            {
                NotebookNodeLine last = (nodeLineList.Count > 0)
                    ? nodeLineList[nodeLineList.Count - 1] : null;
                if (last != null)
                {
                    x = last.Index + (y - last.PhysicalLineIndex);
                }
                else
                {
                    x = y;
                }
            }

            return new Vector2I(point.X / lineHeight - 1, x);
        }

        private void UpdateCurrentSortedNodeIds()
        {
            // The list is emptied first, so it stays empty when there is no repository or page.
            currentSortedNodeIds.Clear();

            if (currentRepository == null)
            {
                return;
            }

            Page page = currentRepository.FindEntity<Page>(currentPageId);
            if (page == null)
            {
                return;
            }

            List<INode> nodes = new List<INode>(currentRepository.FindEntities<INode>(page.NodeIds));
            nodes.Sort(NodeHelper.CompareByLocation);
            currentSortedNodeIds.AddRange(CollectionHelper.Convert(nodes, (INode node) => node.Id));
        }

        private NotebookLineNumberItemBox GetLineNumberItemBox(NotebookNodeLine line)
        {
            NotebookLineNumberItemBox itemBox;
            // One item box per line index is created once and reused. Its Line is reassigned on
            // every call because line objects are rebuilt.
            if (!lineNumberItemBoxCache.TryGetValue(line.Index, out itemBox))
            {
                itemBox = new NotebookLineNumberItemBox(this);
                lineNumberItemBoxCache.Add(line.Index, itemBox);
            }

            itemBox.Line = line;
            return itemBox;
        }

        private TextBlockBoxBase GetLineNumberTextBlockBox(int number)
        {
            TextBlockBoxBase block;
            if (!lineNumberTextBlockBoxCache.TryGetValue(number, out block))
            {
                // The number is turned into text with Serializer.EncodeInt32 and built in the
                // regular font. The chunk builder's font is set here because entry layout may have
                // left it bold.
                string s = Serializer.EncodeInt32(number);

                // Construct a new text block box.
                textChunkBuilder.Font = nodeRegularFont;
                block = textBlockBuilder.CreateBlock(s);
                lineNumberTextBlockBoxCache.Add(number, block);
            }
            return block;
        }

        private void InsertNewNextSiblingEntryNode()
        {
            // The new sibling goes on the line after the last node that node.TraverseDescendants
            // yields (the node itself if it yields none), at the node's indent. Example: node (1,
            // 3) whose last descendant is at (3, 5) gives (1, 6).
            TreeNode<INode> node = CurrentNodeOutlineNode;
            if (node == null)
            {
                return;
            }

            TreeNode<INode> lastDescendant = CollectionHelper.GetLast(node.TraverseDescendants());
            if (lastDescendant == null)
            {
                lastDescendant = node;
            }
            if (lastDescendant != null && lastDescendant.Data != null)
            {
                Vector2I location = lastDescendant.Data.Location;
                location.X = node.Data.IndentLevel;
                location.Y += 1;

                // Set items.
                newInsertionMoveEventItems.Clear();
                // Every outline node on the insertion line or below is recorded as moving down one
                // line. The list travels with NodeEditExit.
                foreach (TreeNode<INode> descendant in node.Root.TraverseDescendants())
                {
                    if (descendant != null && descendant.Data != null && descendant.Data.LineIndex >= location.Y)
                    {
                        newInsertionMoveEventItems.Add(new NodeMoveEventItem(
                            descendant.Data, descendant.Data.Location, descendant.Data.Location + new Vector2I(0, 1)));
                    }
                }

                CurrentEdittingEntryNodeLocation = location;
                EnterNodeEdit(0);
            }
        }

        private void InsertnewPreviousSiblingEntryNode()
        {
            TreeNode<INode> node = CurrentNodeOutlineNode;
            if (node == null)
            {
                return;
            }

            // The new previous sibling takes the current node's own location, so the node itself
            // and everything below it shift down one line.
            Vector2I location = node.Data.Location;

            // Set items.
            newInsertionMoveEventItems.Clear();
            foreach (TreeNode<INode> descendant in node.Root.TraverseDescendants())
            {
                if (descendant != null && descendant.Data != null && descendant.Data.LineIndex >= location.Y)
                {
                    newInsertionMoveEventItems.Add(new NodeMoveEventItem(
                        descendant.Data, descendant.Data.Location, descendant.Data.Location + new Vector2I(0, 1)));
                }
            }

            CurrentEdittingEntryNodeLocation = location;
            EnterNodeEdit(0);
        }

        private void InsertNewParentEntryNode()
        {
            TreeNode<INode> node = CurrentNodeOutlineNode;
            if (node == null)
            {
                return;
            }

            Vector2I location = node.Data.Location;

            // Set items.
            newInsertionMoveEventItems.Clear();
            // The new parent takes the current node's location. The node and its descendants shift
            // one line down and one indent right; other nodes at or below it only shift down.
            // Example: node (1, 4), child (2, 5) and sibling (1, 6) become (2, 5), (3, 6) and (1,
            // 7).
            Dictionary<long, INode> ignoreNodes = new Dictionary<long, INode>();
            ignoreNodes.Add(node.Data.Id, node.Data);
            foreach (TreeNode<INode> descendant in node.TraverseDescendants())
            {
                if (descendant != null && descendant.Data != null)
                {
                    ignoreNodes.Add(descendant.Data.Id, descendant.Data);
                }
            }
            foreach (TreeNode<INode> descendant in node.Root.TraverseDescendants())
            {
                if (descendant != null && descendant.Data != null && descendant.Data.LineIndex >= location.Y)
                {
                    int yDelta = ignoreNodes.ContainsKey(descendant.Data.Id) ? 1 : 0;
                    newInsertionMoveEventItems.Add(new NodeMoveEventItem(
                        descendant.Data, descendant.Data.Location, descendant.Data.Location + new Vector2I(yDelta, 1)));
                }
            }

            CurrentEdittingEntryNodeLocation = location;
            EnterNodeEdit(0);
        }

        private void InsertNewChildEntryNode()
        {
            TreeNode<INode> node = CurrentNodeOutlineNode;
            if (node == null)
            {
                return;
            }

            Vector2I location = node.Data.Location + new Vector2I(1, 1);

            // Set items.
            newInsertionMoveEventItems.Clear();
            foreach (TreeNode<INode> descendant in node.Root.TraverseDescendants())
            {
                if (descendant != null && descendant.Data != null && descendant.Data.LineIndex >= location.Y)
                {
                    newInsertionMoveEventItems.Add(new NodeMoveEventItem(
                        descendant.Data, descendant.Data.Location, descendant.Data.Location + new Vector2I(0, 1)));
                }
            }

            CurrentEdittingEntryNodeLocation = location;
            EnterNodeEdit(0);
        }

        private void ExitNodeEditCore()
        {
            // Shared by ExitNodeEdit and CancelNodeEdit: clears the edit target and pending
            // insertion moves before NodeEdittingChanged is raised.
            CurrentEdittingEntryNodeId = 0;
            CurrentEdittingEntryNodeLocation = null;
            newInsertionMoveEventItems.Clear();
            NodeEditting = false;
        }

        private void UpdateLayoutCore()
        {
            // The inner rectangle is inset by one pixel for the frame border. The vertical bar
            // runs down the right edge and the horizontal bar along the bottom, leaving the corner
            // for gripBox.
            Rectangle2I notebookRect = new Rectangle2I(BoundsField.Size);
            Rectangle2I innerRect = Rectangle2I.FromVertices(
                notebookRect.X1 + 1, notebookRect.Y1 + 1, notebookRect.X2 - 1, notebookRect.Y2 - 1);

            VScrollBar.Bounds = new Rectangle2I(innerRect.X2 - VScrollBar.ScrollBarWidth,
                innerRect.Y1, VScrollBar.ScrollBarWidth, innerRect.SizeY - HScrollBar.ScrollBarWidth);
            HScrollBar.Bounds = new Rectangle2I(innerRect.X1,
                innerRect.Y2 - HScrollBar.ScrollBarWidth, innerRect.SizeX - VScrollBar.ScrollBarWidth, HScrollBar.ScrollBarWidth);

            // Clear widgets.
            lineNumberItemBoxList.Clear();
            nodeBoxList.Clear();
            nodeBulletBoxList.Clear();
            textBlockBoxList.Clear();

            // Update widget metrics.
            int lineNumberAreaWidth = 32;
            // The node area is the inner rectangle minus the 32-pixel line number column and the
            // scroll bars. Example: an inner size of 500x300 with 16-pixel bars gives 452x284.
            Rectangle2I nodeArea = new Rectangle2I(
                innerRect.X1 + lineNumberAreaWidth, innerRect.Y1, innerRect.SizeX - (lineNumberAreaWidth + VScrollBar.ScrollBarWidth), innerRect.SizeY - HScrollBar.ScrollBarWidth);

            int lineHeight = nodeBodyTextLineSettings.LineHeight;
            int lineBodyHeight = nodeBodyTextLineSettings.LineBodyHeight;

            // Update text block builder settings.
            textBlockBuilder.LineHeight = lineHeight;

            // The vertical scroll position is the same as the node index minus scroll height.
            viewPhysicalLineCount = (int)Math.Floor((double)nodeArea.SizeY / lineHeight);
            topVisiblePhysicalLineIndex = VScrollBar.ScrollPosition / lineHeight;
            endVisiblePhysicalLineIndex = (int)Math.Ceiling(
                (double)VScrollBar.ScrollPosition / lineHeight) + viewPhysicalLineCount;

            // The partial-line offset lies between minus one line height and zero. With the same
            // numbers, 2 * 20 - 50 gives -10, which shifts the background up by 10 pixels.
            int yTopDelta = topVisiblePhysicalLineIndex * lineHeight - VScrollBar.ScrollPosition;

            frameBox.Bounds = notebookRect;
            backgroundBox.Bounds = nodeArea;
            backgroundBox.LocationOffset = new Vector2I(0, yTopDelta);
            lineNumberAreaBox.Bounds = new Rectangle2I(
                innerRect.X1, innerRect.Y1, lineNumberAreaWidth, nodeArea.SizeY);
            gripBox.Bounds = new Rectangle2I(
                nodeArea.X2, nodeArea.Y2, VScrollBar.ScrollBarWidth, HScrollBar.ScrollBarWidth);

            // Setup node ghosts.
            EnsureNodeGhosts();

            // Setup node lines.
            if (currentRepository != null)
            {
                // The node lines are updated from the repository and the ghosts before any line is
                // looked up below.
                NotebookNodeLine.UpdateLineCount(nodeLineList, currentRepository, nodeGhosts.Values);
            }

            // Visible node items per frame.
            int nodeX = nodeArea.X1 + 4;
            // Text rows start at the area top plus the line height minus the baseline offset.
            // Example: line height 20 and offset 15 give Y1 + 5.
            int nodeTextAreaY = nodeArea.Y1 + (lineHeight - nodeBodyTextLineSettings.BaselineOffset);

            Vector2I notePadImageMargin = new Vector2I(16, 16);

            // The loop advances by the number of visible physical lines each node line produced,
            // so a wrapped entry is drawn once rather than once per physical line.
            for (int physicalLineIndex = topVisiblePhysicalLineIndex; physicalLineIndex <= endVisiblePhysicalLineIndex; )
            {
                NotebookNodeLine nodeLine = GetLine(physicalLineIndex);
                int maxPhysicalLineCount = 0;
                int physicalLineCount = 0;

                if (nodeLine != null)
                {
                    // Node ghost for measuring actual dragging mouse moment.
                    NotebookNodeGhost ghost = CollectionHelper.Find(
                        nodeGhosts.Values, (NotebookNodeGhost item) => nodeLine.ContainsNode(item));
                    // Node ghost for immediate snapshot at this frame.
                    int y = nodeTextAreaY + physicalLineIndex * lineHeight - VScrollBar.ScrollPosition;
                    // Nodes are placed from the ghost's NewLocation, with indent levels one line
                    // height wide. Text starts one line height right of the bullet cell. Example:
                    // indent 2 and line height 20 put the bullet at nodeX + 40 and the text at
                    // nodeX + 60.
                    Vector2I nodeGhostLocation = (ghost != null) ? ghost.NewLocation : Vector2I.Zero;
                    Vector2I nodeLocation = new Vector2I(
                        nodeX + nodeGhostLocation.X * lineHeight, nodeTextAreaY + physicalLineIndex * lineHeight - VScrollBar.ScrollPosition);
                    Vector2I textBoxPosition = nodeLocation + new Vector2I(lineHeight, 0);

                    // Determine the preferred text block box width.
                    int w = nodeArea.X2 - 4 - textBoxPosition.X;
                    // The width used for wrapping is the space to the right edge, clamped between
                    // 4 and 20 line heights. Example: at a line height of 20, 50 becomes 80 and
                    // 600 becomes 400.
                    int preferredTextBlockBoxWidth = MathHelper.Clamp(w,
                        4 * lineHeight, 20 * lineHeight);
                    int textBlockBoxWidth = preferredTextBlockBoxWidth;

                    // Line number item box states initialization.
                    TextBlockBoxBase lineNumberBlock = GetLineNumberTextBlockBox(nodeLine.Index + 1);
                    // Line numbers are 1-based and right-aligned with a 2-pixel margin. Example: a
                    // block 14 pixels wide in the 32-pixel column starts 16 pixels in.
                    int gap = lineNumberAreaWidth - (lineNumberBlock.Size.X + 2);
                    lineNumberBlock.Location = new Vector2I(innerRect.X1 + gap, y);
                    textBlockBoxList.Add(lineNumberBlock);

                    NotebookLineNumberItemBox lineNumberItemBox = GetLineNumberItemBox(nodeLine);
                    lineNumberItemBox.Bounds = new Rectangle2I(
                        innerRect.X1, y, lineNumberAreaWidth, lineBodyHeight);
                    // Only lines holding a node report HasNodes, which MouseDownImpl needs before
                    // it arms a line drag.
                    lineNumberItemBox.HasNodes = ghost != null;
                    lineNumberItemBoxList.Add(lineNumberItemBox);

                    INode node = (ghost != null && currentRepository != null) ? currentRepository.FindEntity<INode>(ghost.Id) : null;
                    if (node != null)
                    {
                        switch (node.NodeType)
                        {
                            case NodeType.Entry:
                            {
                                #region Entry node

                                EntryNode entryNode = node as EntryNode;
                                Content content = currentRepository.FindSourceContent(entryNode);
                                // A missing content shows UIText.ContentIsMissing and an empty
                                // body shows UIText.Empty. Only the empty-body case is drawn in
                                // the gray text color.
                                string nodeBody = (content != null) ? content.Body : UIText.ContentIsMissing;
                                string s = !string.IsNullOrEmpty(nodeBody) ? nodeBody : UIText.Empty;
                                textBlockBoxWidth = 0;

                                textChunkBuilder.Font = entryNode.IsTitle ? nodeBoldFont : nodeRegularFont;
                                int k = 0;

                                int fromEndDelta = physicalLineIndex - nodeLine.PhysicalLineIndex;
                                Vector2I accumulatedTextAreaOffset = new Vector2I(0, -(lineHeight * fromEndDelta));

                                Rgba32Color nodeTextColor = !string.IsNullOrEmpty(nodeBody)
                                    ? Theme.TextColor : Theme.GrayTextColor;

                                foreach (TextBlockLine line in textBlockBuilder.CreateLines(s, preferredTextBlockBoxWidth))
                                {
                                    foreach (TextBlockPhysicalLine physicalLine in line.PhysicalLines)
                                    {
                                        // For display.
                                        int k2 = nodeLine.PhysicalLineIndex + k;
                                        // All physical lines are measured and counted in
                                        // maxPhysicalLineCount, but only those inside the window
                                        // are added for display.
                                        bool visible = physicalLineIndex <= k2 && k2 <= endVisiblePhysicalLineIndex;
                                        if (visible)
                                        {
                                            ++physicalLineCount;
                                        }

                                        k++;
                                        maxPhysicalLineCount++;

                                        foreach (TextBlockBoxBase textBlock in physicalLine.TextBlocks)
                                        {
                                            textBlock.Location += textBoxPosition + accumulatedTextAreaOffset;

                                            // Update the text block width.
                                            textBlockBoxWidth = Math.Max(
                                                textBlockBoxWidth, textBlock.Bounds.X2 - textBoxPosition.X);

                                            // Update node infos.
                                            if (visible)
                                            {
                                                textBlock.TextColor = nodeTextColor;
                                                textBlockBoxList.Add(textBlock);
                                            }
                                        }

                                        // Single-line.
                                        if (oneLineViewMode)
                                        {
                                            break;
                                        }
                                    }

                                    // Single-line.
                                    if (oneLineViewMode)
                                    {
                                        break;
                                    }
                                }

                                // The measured count, at least 1, is stored on the line and the
                                // following lines' start indexes are updated from it, so GetLine
                                // in later iterations of this pass sees the new positions.
                                nodeLine.PhysicalLineCount = Math.Max(1, maxPhysicalLineCount);
                                NotebookNodeLine.UpdateNextPhysicalLineIndexes(nodeLineList, nodeLine);

                                IRasterImage nodeBulletImage = Theme.NodeBulletIcon;
                                if (nodeBulletImage != null)
                                {
                                    NotebookNodeBulletBox nodeBulletBox;
                                    if (!nodeBulletBoxCache.TryGetValue(node.Id, out nodeBulletBox))
                                    {
                                        nodeBulletBox = new NotebookNodeBulletBox(this)
                                        {
                                            NodeId = node.Id,
                                            Icon = nodeBulletImage,
                                        };
                                        nodeBulletBoxCache.Add(node.Id, nodeBulletBox);
                                    }

                                    // The bullet cell is at least 16x16 and is centered in a cell
                                    // one line height wide and one body height tall. Example: a
                                    // 10x10 icon at line height 20 and body 16 becomes 16x16,
                                    // offset by (2, 0).
                                    Vector2I paddedSize = Vector2I.Max(nodeBulletImage.Size, notePadImageMargin);
                                    nodeBulletBox.Bounds = new Rectangle2I(nodeLocation + accumulatedTextAreaOffset + new Vector2I(
                                        (lineHeight - paddedSize.X) / 2, (lineBodyHeight - paddedSize.Y) / 2), paddedSize);
                                    nodeBulletBox.Selected = selectedNodeIds.Contains(node.Id);
                                    nodeBulletBoxList.Add(nodeBulletBox);
                                }

                                NotebookNodeBox nodeBox;
                                if (!nodeBoxCache.TryGetValue(node.Id, out nodeBox))
                                {
                                    nodeBox = new NotebookNodeBox(this)
                                    {
                                        NodeId = node.Id,
                                    };
                                    nodeBoxCache.Add(node.Id, nodeBox);
                                }

                                // The height covers all physical lines minus the gap below the
                                // last body. Example: line height 20, body 16 and 2 lines give 40
                                // - 3 = 37.
                                int height = (lineHeight * maxPhysicalLineCount - (lineHeight - lineBodyHeight - 1));

                                nodeBox.Bounds = new Rectangle2I(
                                    textBoxPosition + accumulatedTextAreaOffset,
                                    textBlockBoxWidth, height);
                                nodeBox.PhysicalLineCount = maxPhysicalLineCount;
                                nodeBox.Focused = (node.Id == currentNodeId);
                                nodeBox.Selected = selectedNodeIds.Contains(node.Id);
                                nodeBox.HasTitleAttribute = entryNode.IsTitle;
                                nodeBoxList.Add(nodeBox);
                                #endregion
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A line without a node takes one physical line.
                        nodeLine.PhysicalLineCount = 1;
                        NotebookNodeLine.UpdateNextPhysicalLineIndexes(nodeLineList, nodeLine);
                    }
                }

                // Advances by at least one, so an empty or fully hidden line still moves the loop
                // forward.
                physicalLineIndex += Math.Max(physicalLineCount, 1);
            }

            UpdateVScrollSize();
        }

        private void UpdateVScrollSize()
        {
            // Content height is padded by one view's worth when more than one physical line
            // exists. Example: 30 lines, 15 view lines and a line height of 20 give a scroll size
            // of 900.
            int physicalLineCount = NotebookNodeLine.GetPhysicalLineCount(nodeLineList);
            // Pad empty space for the user to be able to tap onto blank notebook area.
            if (physicalLineCount > 1)
            {
                physicalLineCount += viewPhysicalLineCount;
            }
            int oldPosition = VScrollBar.ScrollPosition;
            VScrollBar.ScrollSize = physicalLineCount * nodeBodyTextLineSettings.LineHeight;
            // The bar moves a non-zero position by the change in size; the top line stays. Taking
            // the change back instead scrolled a view at the top down past shrunken content.
            VScrollBar.ScrollPosition = oldPosition;
        }

        private void EnsureNodeGhosts()
        {
            if (currentRepository == null)
            {
                return;
            }

            // Only ids without a ghost get one, at the node's stored location. Existing ghosts
            // keep both locations, so a drag's NewLocation survives relayouts.
            List<INode> nodes = new List<INode>(currentRepository.FindEntities<INode>(currentSortedNodeIds));
            if (CollectionHelper.IsNullOrEmpty(nodes))
            {
                return;
            }

            foreach (INode node in nodes)
            {
                NotebookNodeGhost ghost;
                if (!nodeGhosts.TryGetValue(node.Id, out ghost))
                {
                    Vector2I l = node.Location;
                    ghost = new NotebookNodeGhost
                    {
                        Id = node.Id,
                        OldLocation = l,
                        NewLocation = l,
                    };
                    nodeGhosts.Add(node.Id, ghost);
                }
            }
        }

        private void UpdateNodeInfoViewLocation()
        {
            // The info view sits 32 pixels in from the bottom-right corner. Example: a 600x400
            // notebook and a 200x100 view give (368, 268).
            Vector2I notePadMargin = BoundsField.Size - new Vector2I(32, 32);
            Vector2I ps = nodeInfoView.Size;
            nodeInfoView.Location = new Vector2I(
                notePadMargin.X - ps.X,
                notePadMargin.Y - ps.Y);
        }

        private void EndNodeSelection()
        {
            // Ends the selector's selection without applying it to the node selection; the scroll
            // handler uses this.
            if (nodeSelector.HasSelection)
            {
                nodeSelector.EndSelection(Vector2I.Zero);
                UpdateNodeSelectionRectangleBox();
            }
        }

        private void EndNodeSelection(Vector2I point)
        {
            if (nodeSelector.Selecting)
            {
                // The final rectangle is taken in content coordinates, converted back to view
                // coordinates, and matched against node boxes. Only boxes from the current layout,
                // which are the visible nodes, can be selected.
                Rectangle2I selectionBounds = nodeSelector.EndSelection(
                    point + new Vector2I(0, VScrollBar.ScrollPosition));
                selectionBounds.Location -= new Vector2I(0, VScrollBar.ScrollPosition);
                ResetNodeSelection(CollectionHelper.Convert(
                    CollectionHelper.FindAll(nodeBoxList,
                        (NotebookNodeBox nodeBox) => selectionBounds.Intersects(nodeBox.Bounds)),
                    (NotebookNodeBox nodeBox) => nodeBox.NodeId));
                UpdateNodeSelectionRectangleBox();
            }
        }

        private void UpdateNodeSelectionRectangleBox()
        {
            if (nodeSelector.HasSelection)
            {
                Rectangle2I selectionBounds = nodeSelector.SelectionBounds;
                selectionBounds.Location -= new Vector2I(0, VScrollBar.ScrollPosition);
                nodeSelectionRectangleBox.Bounds = selectionBounds;
            }
            else
            {
                nodeSelectionRectangleBox.Bounds = Rectangle2I.Zero;
            }
        }

        private NotebookNodeLine GetLine(int physicalLineIndex)
        {
            // Linear search for the node line containing the physical line; null before any layout
            // or past the content.
            return CollectionHelper.Find(nodeLineList,
                ((NotebookNodeLine nodeLine) => nodeLine.ContainsPhysicalLine(physicalLineIndex)));
        }

        #endregion // Private Methods
        #region Event Handlers

        #region Repository Events

        private void CurrentRepository_EntryListChanged(object sender, EventArgs e)
        {
            PerformLayout();
        }

        private void CurrentRepository_EntryUpdated(object sender, EntityEventArgs e)
        {
            PerformLayout();
        }

        private void CurrentRepository_NodeCreated(object sender, EntityEventArgs e)
        {
            // Sorted ids are refreshed through the lockable updater, so SuspendUpdate can hold the
            // work back.
            currentSortedNodeIdsUpdater.Execute();
            PerformLayout();
        }

        private void CurrentRepository_NodeDeleted(object sender, EntityEventArgs e)
        {
            currentSortedNodeIdsUpdater.Execute();
            // The deleted node's ghost is removed so it no longer occupies a line for HasNode or
            // drag checks, and it stops being current.
            nodeGhosts.Remove(e.Id);
            if (e.Id == currentNodeId)
            {
                CurrentNodeId = 0;
            }
            PerformLayout();
        }

        private void CurrentRepository_NodeUpdated(object sender, EntityEventArgs e)
        {
            // The ghost is reset to the node's stored location, which ends any drag offset shown
            // for that node and picks up the moved location.
            currentSortedNodeIdsUpdater.Execute();

            Repository repository = sender as Repository;
            INode node = repository.FindEntity<INode>(e.Id);
            NotebookNodeGhost ghost;
            if (node != null && nodeGhosts.TryGetValue(e.Id, out ghost))
            {
                Vector2I location = node.Location;
                ghost.OldLocation = location;
                ghost.NewLocation = location;
                PerformLayout();
            }
        }

        private void CurrentRepository_PageListChanged(object sender, EventArgs e)
        {
            PerformLayout();
        }

        private void CurrentRepository_PageUpdated(object sender, EntityEventArgs e)
        {
            // Only updates to the current page re-sort and re-lay out.
            if (e.Id == currentPageId)
            {
                // Update 'currentSortedNodeIds' because the current page's nodes may have changed.
                currentSortedNodeIdsUpdater.Execute();
                PerformLayout();
            }
        }

        private void CurrentRepository_PageDeleted(object sender, EntityEventArgs e)
        {
            // Cached view state for the deleted page is dropped so it is not restored.
            pageTopVisibleLineIndexDictionary.Remove(e.Id);
            pageCurrentNodeIdDictionary.Remove(e.Id);
            pageSelectedNodeIdsDictionary.Remove(e.Id);
        }

        #endregion // Repository Events

        private void ScrollBar_ScrollPositionChanged(object sender, EventArgs e)
        {
            // Any scroll ends an active rubber-band selection without applying it, then lays out
            // the newly visible lines.
            EndNodeSelection();
            PerformLayout();
        }

        private void NodeInfoView_SizeChanged(object sender, EventArgs e)
        {
            UpdateNodeInfoViewLocation();
        }

        #endregion // Event Handlers
    }
}
