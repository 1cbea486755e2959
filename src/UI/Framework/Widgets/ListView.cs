using System;
using System.Collections.Generic;
using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.Media.Imaging;
using CysaTor.Media.Imaging.Text;
using CysaTor.UI.Text;
using CysaTor.UI.Windows;

namespace CysaTor.UI.Framework.Widgets
{
    /// <summary>
    /// Displays a list of items.
    /// </summary>
    public class ListView : Widget
    {
        /// <summary>
        /// Provides a <see cref="Box"/> that is drawn as part of the <see cref="ColumnHeaderStyle"/>.
        /// </summary>
        private sealed class ColumnHeaderAreaBox : Box
        {
            /// <summary>Initializes a new instance of the <see cref="ColumnHeaderAreaBox"/> class with a reference to its associated <see cref="Widget"/>.</summary>
            /// <param name="owner">The <see cref="Widget"/> that is associated with this <see cref="Box"/> instance.</param>
            public ColumnHeaderAreaBox(Widget owner)
                : base(owner)
            {
            }

            /// <summary>When overridden by a sub-type, draws the current box to the given context.</summary>
            /// <param name="context">The <see cref="IRenderingContext"/> that the UI library is using to draw the current state of the user interface.</param>
            public override void Draw(RenderingContext context)
            {
                DefaultRenderingContext defContext = context as DefaultRenderingContext;
                if (defContext == null)
                    return;
                Canvas canvas = defContext.Canvas;
                if (canvas == null)
                    return;
                Rectangle2I screenBounds = this.ScreenBounds;
                canvas.SourceState.Color = defContext.ColorTheme.Control;
                canvas.FillRectangle(screenBounds);
                canvas.SourceState.Color = defContext.ColorTheme.Frame;
                // This draws the separator on the last row of the header area, and the header
                // boxes stop one pixel short so it stays visible.
                canvas.DrawHLine(new Vector2I(screenBounds.X1, screenBounds.Y2 - 1), screenBounds.SizeX);
            }
        }

        /// <summary>Provides column header box.</summary>
        private sealed class ColumnHeaderBox : Box
        {
            /// <summary>Initializes a new instance of the <see cref="ColumnHeaderBox"/> class with a reference to its associated <see cref="Widget"/>.</summary>
            /// <param name="owner">The <see cref="Widget"/> that is associated with this <see cref="Box"/> instance.</param>
            public ColumnHeaderBox(Widget owner)
                : base(owner)
            {
                this.TextBlockBox = new TextBlockBox(owner);
            }

            /// <summary>Gets the index of the column in <see cref="ColumnHeaders"/> that this box reprsents.</summary>
            public int ColumnIndex
            {
                get;
                set;
            }

            /// <summary>Gets the text block box object associated with this box object.</summary>
            public TextBlockBox TextBlockBox
            {
                get;
                private set;
            }

            /// <summary>When overridden by a sub-type, draws the current box to the given context.</summary>
            /// <param name="context">The <see cref="IRenderingContext"/> that the UI library is using to draw the current state of the user interface.</param>
            public override void Draw(RenderingContext context)
            {
                DefaultRenderingContext defContext = context as DefaultRenderingContext;
                if (defContext == null)
                    return;
                Canvas canvas = defContext.Canvas;
                if (canvas == null)
                    return;
                Rectangle2I screenBounds = this.ScreenBounds;
                if (this.MouseHovered)
                {
                    // A small brightening translation is applied while the header is hovered.
                    canvas.OutputState.ColorTransform = Matrix5F.CreateTranslation(0.05f, 0.05f, 0.05f, 0f);
                }
                canvas.SourceState.Color = defContext.ColorTheme.Control;
                canvas.FillRectangle(screenBounds);
            }
        }

        /// <summary>Represents a item cell.</summary>
        private sealed class ItemCellBox : Box
        {
            /// <summary>Stores the index of the item that this cell represents.</summary>
            private int itemIndex;

            /// <summary>Stores whether the item owning this cell is the current item.</summary>
            private bool currentItem;

            /// <summary>Stores background color 1.</summary>
            private Rgba32Color backgroundColor1;

            /// <summary>Stores background color 2.</summary>
            private Rgba32Color backgroundColor2;

            /// <summary>Initializes a new instance of the <see cref="ItemCellBox"/> class with a reference to its associated <see cref="Widget"/>.</summary>
            /// <param name="owner">The <see cref="Widget"/> that is associated with this <see cref="Box"/> instance.</param>
            public ItemCellBox(Widget owner)
                : base(owner)
            {
                // These handlers subscribe once per cell and are never removed, so each pooled
                // cell repaints on every focus change for the widget's lifetime.
                owner.GotFocus += (sender, e) => Invalidate();
                owner.LostFocus += (sender, e) => Invalidate();
                IconImageBox = new ImageBox(owner);
                ColumnTextBlockBoxes = new ObjectPool<TextBlockBox>();
            }

            /// <summary>Gets or sets the index of the item that this cell represents.</summary>
            public int ItemIndex
            {
                get
                {
                    return this.itemIndex;
                }
                set
                {
                    if (value != this.itemIndex)
                    {
                        this.itemIndex = value;
                        this.Invalidate();
                    }
                }
            }

            /// <summary>Gets whether the item owning this cell is the current item.</summary>
            public bool CurrentItem
            {
                get
                {
                    return this.currentItem;
                }
                set
                {
                    if (value != this.currentItem)
                    {
                        this.currentItem = value;
                        this.Invalidate();
                    }
                }
            }

            /// <summary>Gets or sets the background color of this cell when alternating.</summary>
            public Rgba32Color BackgroundColor1
            {
                get
                {
                    return this.backgroundColor1;
                }
                set
                {
                    if (value != this.backgroundColor1)
                    {
                        this.backgroundColor1 = value;
                        this.Invalidate();
                    }
                }
            }
            /// <summary>Gets or sets the background color of this cell when alternating.</summary>
            public Rgba32Color BackgroundColor2
            {
                get
                {
                    return this.backgroundColor2;
                }
                set
                {
                    if (value != this.backgroundColor2)
                    {
                        this.backgroundColor2 = value;
                        this.Invalidate();
                    }
                }
            }

            /// <summary>Gets the image box displaying the icon of this cell.</summary>
            public ImageBox IconImageBox
            {
                get;
                private set;
            }

            /// <summary>Gets the collection of text block box objects for each column in this cell.</summary>
            public ObjectPool<TextBlockBox> ColumnTextBlockBoxes
            {
                get;
                private set;
            }

            /// <summary>When overridden by a sub-type, draws the current box to the given context.</summary>
            /// <param name="context">The <see cref="IRenderingContext"/> that the UI library is using to draw the current state of the user interface.</param>
            public override void Draw(RenderingContext context)
            {
                DefaultRenderingContext defContext = context as DefaultRenderingContext;
                if (defContext == null)
                    return;
                Canvas canvas = defContext.Canvas;
                if (canvas == null)
                    return;
                Rectangle2I screenBounds = this.ScreenBounds;

                // A row that is neither current nor hovered gets the alternating stripe, even rows
                // colour 1 and odd rows colour 2. Current or hovered rows get the frame and fill
                // below instead.
                if (!this.currentItem && !this.MouseHovered)
                {
                    canvas.SourceState.Color = this.itemIndex % 2 == 0 ? this.backgroundColor1 : this.backgroundColor2;
                    canvas.FillRectangle(screenBounds);
                }

                if (this.currentItem || this.MouseHovered)
                {
                    // Hover takes priority for the frame colour, so hovering the current row shows
                    // the hover frame over the selection fill.
                    Rgba32Color frameColor = (this.MouseHovered ? defContext.ColorTheme.HoverFrame : defContext.ColorTheme.SelectionFrame);
                    // The frame and the fill turn grayscale when the list loses focus. The focus
                    // handlers in the constructor trigger the repaint for that.
                    if (!this.Owner.Focused)
                        frameColor = RgbaHelper.Grayscale(frameColor);
                    canvas.SourceState.Color = frameColor;
                    // The frame reaches one pixel past each side horizontally and is inset one
                    // pixel vertically. The fill below is inset three pixels, which leaves a gap
                    // between frame and fill.
                    canvas.DrawRectangle(new Rectangle2I(screenBounds.X1 - 1, screenBounds.Y1 + 1, screenBounds.SizeX + 2, screenBounds.SizeY - 2));
                }

                if (this.currentItem || this.MouseHovered)
                {
                    Rgba32Color bgColor = !this.currentItem && this.MouseHovered ? defContext.ColorTheme.Hover : defContext.ColorTheme.Selection;
                    if (!this.Owner.Focused)
                        bgColor = RgbaHelper.Grayscale(bgColor);
                    canvas.SourceState.Color = bgColor;
                    canvas.FillRectangle(new Rectangle2I(screenBounds.X1, screenBounds.Y1 + 3, screenBounds.SizeX, screenBounds.SizeY - 6));
                }
            }
        }


        /// <summary>Defines an event key for the <see cref="ItemCountChanged"/> event.</summary>
        private static readonly object ItemCountChangedEventKey = new object();

        /// <summary>Defines an event key for the <see cref="TopItemIndexChanged"/> event.</summary>
        private static readonly object TopItemIndexChangedEventKey = new object();

        /// <summary>Defines an event key for the <see cref="CurrentItemIndexChanged"/> event.</summary>
        private static readonly object CurrentItemIndexChangedEventKey = new object();

        /// <summary>Defines an event key for the <see cref="ColumnHeaderClick"/> event.</summary>
        private static readonly object ColumnHeaderClickEventKey = new object();

        /// <summary>Defines an event key for the <see cref="CurrentItemActivate"/> event.</summary>
        private static readonly object CurrentItemActivateEventKey = new object();


        /// <summary>Defines the default height of the control in pixels, if the font is <see langword="null"/>.</summary>
        private const int DefaultLineHeight = 16;

        /// <summary>Defines the minimum size we allow for the icon glyph, in pixels.</summary>
        private const int MinimumIconSize = 16;

        /// <summary>Defines the size in pixels, of the margin between the icon and the first text column.</summary>
        private const int IconMargin = 2;

        /// <summary>Defines the horizontal margin between columns.</summary>
        private const int ColumnMarginX = 3;

        /// <summary>Defines the horizontal margin between the left and right edges of each text in a column.</summary>
        private const int TextMarginX = 2;

        /// <summary>Defines the width of the scroll bars.</summary>
        private const int ScrollBarWidth = 16;


        /// <summary>Stores the text chunk builder.</summary>
        private TextChunkBuilder textChunkBuilder;

        /// <summary>Stores the text block builder.</summary>
        private TextBlockBuilder textBlockBuilder;

        /// <summary>Stores the background box.</summary>
        private PanelBox backgroundBox;

        /// <summary>Stores the column header grip box.</summary>
        private PanelBox gripBox1;

        /// <summary>Stores the item count grip box.</summary>
        private PanelBox gripBox2;

        /// <summary>Stores the column header area box.</summary>
        private ColumnHeaderAreaBox columnHeaderAreaBox;

        /// <summary>Stores the column header boxes.</summary>
        private ObjectPool<ColumnHeaderBox> columnHeaderBoxList;

        /// <summary>Stores the column line boxes.</summary>
        private ObjectPool<PanelBox> columnLineBoxList;

        /// <summary>Maps index to items for visible items only.</summary>
        private Dictionary<int, ListViewItem> visibleItemMap;

        /// <summary>Stores the visible list view items, even for items that are not on the screen.</summary>
        private ObjectPool<ListViewItem> visibleItemList;

        /// <summary>Stores the current text item boxes, even for rows that are not visible.</summary>
        private ObjectPool<ItemCellBox> visibleItemCellBoxList;

        /// <summary>Stores vertical scroll bar.</summary>
        private ScrollBar vScrollBar;

        /// <summary>Stores horizontal scroll bar.</summary>
        private ScrollBar hScrollBar;

        /// <summary>Stores the column header style.</summary>
        private ListViewColumnHeaderStyle columnHeaderStyle;

        /// <summary>Stores the number of visible items.</summary>
        private int viewItemCount;

        /// <summary>Stores the item count.</summary>
        private int itemCount;

        /// <summary>Stores the top item index. This may be -1.</summary>
        private int topItemIndex;

        /// <summary>Stores the currently-selected item's index. This may be -1.</summary>
        private int currentItemIndex;

        /// <summary>Stores the item selector delegate.</summary>
        private ListViewItemSelector itemSelector;

        /// <summary>Stores the icon dimensions to produce from the font.</summary>
        private Vector2I iconSize;

        /// <summary>Stores background color 1.</summary>
        private Rgba32Color itemBackgroundColor1;

        /// <summary>Stores background color 2.</summary>
        private Rgba32Color itemBackgroundColor2;


        /// <summary>Initializes a new instance of the <see cref="ListView"/> class.</summary>
        public ListView()
        {
            this.SetAttribute(WidgetAttributes.Focusable, true);

            this.columnHeaderStyle = ListViewColumnHeaderStyle.Clickable;
            this.ColumnHeaders = new ObservableCollection<ListViewColumnHeader>();
            this.ColumnHeaders.CollectionChanging += this.ColumnHeaders_CollectionChanging;
            this.ColumnHeaders.CollectionChanged += this.ColumnHeaders_CollectionChanged;
            this.topItemIndex = -1;
            this.currentItemIndex = -1;
            this.iconSize = new Vector2I(MinimumIconSize, MinimumIconSize);
            this.itemBackgroundColor2 = Rgba32Color.FromRgba(Rgba32Colors.Gray, 32);

            this.textChunkBuilder = new TextChunkBuilder();
            this.textBlockBuilder = new TextBlockBuilder()
            {
                TextBlockActivator = () => new TextBlockBox(this),
                ChunkBuilder = this.textChunkBuilder,
            };

            this.backgroundBox = new PanelBox(this)
            {
                Clickable = true,
                BackgroundColorType = ColorType.Window,
                ShowsBorder = true,
                BorderColorType = ColorType.Frame,
            };
            this.gripBox1 = new PanelBox(this)
            {
                BackgroundColorType = ColorType.Frame,
            };
            this.gripBox2 = new PanelBox(this)
            {
                BackgroundColorType = ColorType.Frame,
            };

            this.columnHeaderAreaBox = new ColumnHeaderAreaBox(this);
            this.columnHeaderBoxList = new ObjectPool<ColumnHeaderBox>();
            this.columnLineBoxList = new ObjectPool<PanelBox>();
            this.visibleItemMap = new Dictionary<int, ListViewItem>();
            this.visibleItemList = new ObjectPool<ListViewItem>();
            this.visibleItemCellBoxList = new ObjectPool<ItemCellBox>();
            this.vScrollBar = new ScrollBar()
            {
                Orientation = ScrollOrientation.Vertical
            };
            this.vScrollBar.VisibleChanged += this.ScrollBar_VisibleChanged;
            this.vScrollBar.ScrollPositionChanged += this.ScrollBar_ScrollPositionChanged;
            this.hScrollBar = new ScrollBar()
            {
                Orientation = ScrollOrientation.Horizontal
            };
            this.hScrollBar.VisibleChanged += this.ScrollBar_VisibleChanged;
            this.hScrollBar.ScrollPositionChanged += this.ScrollBar_ScrollPositionChanged;
            this.Children.Add(this.vScrollBar);
            this.Children.Add(this.hScrollBar);
        }


        /// <summary>Raised when the value of the <see cref="ItemCount"/> property has been changed.</summary>
        public event EventHandler ItemCountChanged
        {
            add
            {
                this.EventHandlers.AttachHandler(ListView.ItemCountChangedEventKey, value);
            }
            remove
            {
                this.EventHandlers.DetachHandler(ListView.ItemCountChangedEventKey, value);
            }
        }

        /// <summary>Raised when the value of the <see cref="TopItemIndex"/> property has been changed.</summary>
        public event EventHandler TopItemIndexChanged
        {
            add
            {
                this.EventHandlers.AttachHandler(ListView.TopItemIndexChangedEventKey, value);
            }
            remove
            {
                this.EventHandlers.DetachHandler(ListView.TopItemIndexChangedEventKey, value);
            }
        }

        /// <summary>Raised when the value of the <see cref="CurrentItemIndex"/> property has been changed.</summary>
        public event EventHandler CurrentItemIndexChanged
        {
            add
            {
                this.EventHandlers.AttachHandler(ListView.CurrentItemIndexChangedEventKey, value);
            }
            remove
            {
                this.EventHandlers.DetachHandler(ListView.CurrentItemIndexChangedEventKey, value);
            }
        }

        /// <summary>Raised when a column header has been clicked.</summary>
        public event EventHandler<ListViewColumnHeaderEventArgs> ColumnHeaderClick
        {
            add
            {
                this.EventHandlers.AttachHandler(ListView.ColumnHeaderClickEventKey, value);
            }
            remove
            {
                this.EventHandlers.DetachHandler(ListView.ColumnHeaderClickEventKey, value);
            }
        }

        /// <summary>Raised when the current item was activated by the user, typically due to a keyboard or mouse operation.</summary>
        public event EventHandler CurrentItemActivate
        {
            add
            {
                this.EventHandlers.AttachHandler(ListView.CurrentItemActivateEventKey, value);
            }
            remove
            {
                this.EventHandlers.DetachHandler(ListView.CurrentItemActivateEventKey, value);
            }
        }


        /// <summary>Gets or sets the style of the column headers.</summary>
        public ListViewColumnHeaderStyle ColumnHeaderStyle
        {
            get
            {
                return this.columnHeaderStyle;
            }
            set
            {
                if (value != this.columnHeaderStyle)
                {
                    this.columnHeaderStyle = value;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>Gets the collection of column header objects.</summary>
        public ObservableCollection<ListViewColumnHeader> ColumnHeaders
        {
            get;
            private set;
        }

        /// <summary>Gets or sets the number of items in this list view.</summary>
        public int ItemCount
        {
            get
            {
                return this.itemCount;
            }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                if (value != this.itemCount)
                {
                    this.itemCount = value;
                    this.OnItemCountChanged(EventArgs.Empty);
                    // Reassigning the current values re-clamps both indices to the new count. For
                    // example, shrinking to 0 items sets both to -1 and raises their changed
                    // events.
                    this.TopItemIndex = this.topItemIndex;
                    this.CurrentItemIndex = this.currentItemIndex;

                    // Refresh the cache if the user has emptied the list, but do not refresh otherwise.
                    if (this.itemCount == 0)
                    {
                        this.visibleItemList.ClearCache();
                        this.visibleItemCellBoxList.ClearCache();
                    }

                    this.PerformLayout();
                }
            }
        }

        /// <summary>Gets or sets the index of the item that appears at the top of the screen, or -1 if there are no items.</summary>
        public int TopItemIndex
        {
            get
            {
                return this.topItemIndex;
            }
            set
            {
                if (this.SetTopItemIndexCore(value))
                {
                    // The scroll bar is moved to match because layout derives the top index back
                    // from the scroll position.
                    this.vScrollBar.ScrollPosition = this.topItemIndex * this.ItemHeight;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>Gets or sets the index of the current item, or -1 if there are no items.</summary>
        public int CurrentItemIndex
        {
            get
            {
                return this.currentItemIndex;
            }
            set
            {
                // Clamping allows -1 whenever items exist, so "no current item" is a valid value.
                // With no items the result is always -1.
                int clamped = this.ClampItemIndex(value);
                if (clamped != this.currentItemIndex)
                {
                    this.currentItemIndex = clamped;
                    this.OnCurrentItemIndexChanged(EventArgs.Empty);
                    this.PerformLayout();
                    // The scroll happens after layout, so viewItemCount reflects the current size.
                    this.EnsureItemVisible(this.currentItemIndex);
                }
            }
        }

        /// <summary>Gets or sets the delegate that is invoked to select text and icons to display for each item in the list.</summary>
        public ListViewItemSelector ItemSelector
        {
            get
            {
                return this.itemSelector;
            }
            set
            {
                if (value != this.itemSelector)
                {
                    this.itemSelector = value;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>Gets or sets the font to draw the text with, or <see langword="null"/> to use the system default.</summary>
        public IFont Font
        {
            get
            {
                return this.textChunkBuilder.Font;
            }
            set
            {
                if ((object)value != this.textChunkBuilder.Font)
                {
                    this.textChunkBuilder.Font = value;
                    this.PerformLayout();
                    var screen = this.Root.Screen;
                    if (screen != null)
                        screen.InvalidateVisual(this.ScreenBounds);
                }
            }
        }

        /// <summary>Gets or sets the size of the icon displayed to the left of each item in the list.</summary>
        public Vector2I IconSize
        {
            get
            {
                return this.iconSize;
            }
            set
            {
                if (value != this.iconSize)
                {
                    this.iconSize = value;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>Gets the height, in pixels, of each item.</summary>
        public int ItemHeight
        {
            get
            {
                int height = DefaultLineHeight;
                var font = this.textChunkBuilder.Font;
                if (font != null)
                    height = (int)Math.Ceiling(UnitConverter.PointsToPixels(font.LineHeight, 96));
                int iconHeight = Math.Max(MinimumIconSize, this.iconSize.Y);
                return Math.Max(iconHeight, height + 2);
            }
        }

        /// <summary>Gets or sets the first background color of each item in the list.</summary>
        public Rgba32Color ItemBackgroundColor1
        {
            get
            {
                return this.itemBackgroundColor1;
            }
            set
            {
                if (value != this.itemBackgroundColor1)
                {
                    this.itemBackgroundColor1 = value;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>Gets or sets the second background color of each other item in the list.</summary>
        public Rgba32Color ItemBackgroundColor2
        {
            get
            {
                return this.itemBackgroundColor2;
            }
            set
            {
                if (value != this.itemBackgroundColor2)
                {
                    this.itemBackgroundColor2 = value;
                    this.PerformLayout();
                }
            }
        }


        /// <summary>Invalidates all items so that they are re-drawn the next time the widget is resized or receives a call to <see cref="PerformLayout"/>.</summary>
        public void RefreshItems()
        {
            this.PerformLayout();
        }

        /// <summary>Ensures that the given item is visible, making the vertical scroll bar adjust to meet this goal.</summary>
        /// <param name="index">The index of the item to make visible.</param>
        public void EnsureItemVisible(int index)
        {
            if (0 <= index && index < this.itemCount)
            {
                int startIndex = this.topItemIndex;
                int endIndex = startIndex + this.viewItemCount - 1;
                // The last counted row is excluded because it may be only partly shown. Reaching
                // it scrolls by a single row instead of jumping.
                if (startIndex <= index && index < endIndex)
                    return;
                // An index on the boundary row scrolls down by one. Any other index outside the
                // view becomes the top row, including indexes above the view.
                if (index == endIndex)
                    this.TopItemIndex = this.TopItemIndex + 1;
                else
                    this.TopItemIndex = index;
            }
        }


        /// <summary>Updates the collection of boxes to be rendered by the screen containing this widget.</summary>
        /// <param name="screen">The screen containing this widget. This is also the screen to which boxes should be rendered.</param>
        protected override void UpdateBoxesImpl(WidgetScreen screen)
        {
            // Add the background box and border.
            screen.AttachBox(this.backgroundBox);

            // Add column header box.
            screen.AttachBox(this.gripBox1);
            screen.AttachBox(this.gripBox2);
            screen.AttachBox(this.columnHeaderAreaBox);
            foreach (var columnHeaderBox in this.columnHeaderBoxList)
            {
                screen.AttachBox(columnHeaderBox);
                screen.AttachBox(columnHeaderBox.TextBlockBox);
            }

            // Add the currently visible list items.
            foreach (var itemCellBox in this.visibleItemCellBoxList)
            {
                screen.AttachBox(itemCellBox);
                screen.AttachBox(itemCellBox.IconImageBox);
                foreach (var textBlockBox in itemCellBox.ColumnTextBlockBoxes)
                    screen.AttachBox(textBlockBox);
            }

            // Add the column line boxes.
            foreach (var columnLineBox in this.columnLineBoxList)
            {
                screen.AttachBox(columnLineBox);
            }
        }

        /// <summary>Changes the layout of child widgets in this widget.</summary>
        protected override void LayoutImpl()
        {
            int itemHeight = this.ItemHeight;
            int hScrollPos = this.hScrollBar.ScrollPosition;
            int vScrollPos = this.vScrollBar.ScrollPosition;

            // Update the top item index property to reflect the scroll position. This will correct any value set by the user that is not permitted.
            this.SetTopItemIndexCore(vScrollPos / itemHeight);
            // When the list is empty the top index is -1, so it is floored to 0 to keep row
            // arithmetic non-negative.
            int topItem = Math.Max(0, this.topItemIndex);
            int xOff = -hScrollPos;
            // This is the sub-row offset that makes scrolling smooth. With a scroll position of
            // 50, 16-pixel rows and top item 3, rows shift up by 50 - 48 = 2 pixels.
            int yOff = -(vScrollPos - topItem * itemHeight);

            // Determine size and position of background box.
            Rectangle2I bounds = new Rectangle2I(this.BoundsField.Size);
            Rectangle2I innerBounds = Rectangle2I.Resize(bounds, -1);
            this.backgroundBox.Bounds = bounds;

            // Determine number of columns to add.
            int columnCount = Math.Max(1, this.ColumnHeaders.Count);

            // Determine whether the column header bar will be displayed.
            bool showColumnHeaderBar = this.columnHeaderStyle != ListViewColumnHeaderStyle.None && this.ColumnHeaders.Count > 0;
            int columnHeaderHeight = showColumnHeaderBar ? itemHeight : 0;

            // Determine dimensions for the column header area box.
            Rectangle2I columnHeaderAreaBoxBounds = new Rectangle2I(innerBounds.Location, innerBounds.SizeX - ScrollBarWidth, columnHeaderHeight);
            if (showColumnHeaderBar)
            {
                // Update the column header boxes.
                foreach (var columnHeaderBox in this.columnHeaderBoxList)
                {
                    columnHeaderBox.Clickable = this.columnHeaderStyle == ListViewColumnHeaderStyle.Clickable;
                    this.textBlockBuilder.UpdateBlock(columnHeaderBox.TextBlockBox, this.ColumnHeaders[columnHeaderBox.ColumnIndex].Text);
                }
            }

            // Update the column header area box.
            this.columnHeaderAreaBox.Bounds = columnHeaderAreaBoxBounds;
            this.columnHeaderAreaBox.ClippingBounds = innerBounds;

            // Determine areas to position various boxes.
            Rectangle2I itemBounds = new Rectangle2I
            (
                innerBounds.X1,
                innerBounds.Y1 + columnHeaderHeight,
                innerBounds.SizeX - ScrollBarWidth,
                innerBounds.SizeY - columnHeaderHeight - ScrollBarWidth
            );
            this.gripBox1.Location = new Vector2I(itemBounds.X2, innerBounds.Y1);
            this.gripBox1.Size = new Vector2I(ScrollBarWidth, itemHeight);
            this.gripBox2.Location = new Vector2I(itemBounds.X2, itemBounds.Y2);
            this.gripBox2.Size = new Vector2I(ScrollBarWidth, ScrollBarWidth);

            // Determine the number of rows on the screen.
            this.viewItemCount = (int)Math.Ceiling(itemBounds.SizeY / (double)itemHeight);

            // Determine the visible items from the list using the user's item selector.
            int lastVisItem = this.itemCount > 0 ? Math.Min((vScrollPos + itemBounds.SizeY) / itemHeight, this.itemCount - 1) : -1;
            // Despite its name, this is the number of rows to fill, counting from the top item.
            // For example, last row 9 and top row 3 give 7 rows.
            int startVisItem = this.itemCount > 0 ? lastVisItem - topItem + 1 : 0;
            this.visibleItemMap.Clear();
            this.visibleItemList.Clear();
            if (this.itemSelector != null)
            {
                // Query all visible items and store them in visibleItemList and visibleItemMap.
                for (int i = 0; i < startVisItem; i++)
                {
                    int itemIndex = topItem + i;
                    if (0 <= itemIndex && itemIndex <= lastVisItem)
                    {
                        var listViewItem = this.visibleItemList.GetNextItem(() => new ListViewItem());
                        listViewItem.Reset();
                        listViewItem.Index = itemIndex;
                        this.itemSelector(listViewItem);
                        this.visibleItemMap.Add(itemIndex, listViewItem);
                    }
                }
            }

            // Determine whether any items actually have an icon.
            bool itemsHaveIcons = this.visibleItemMap.Values.MatchesAny(item => item.Icon != null);
            // Determine the offset needed to account for icons.
            int iconOff = itemsHaveIcons ? this.iconSize.X + IconMargin * 2 : 0;

            // Generate item cells for whatever items will be visible.
            int itemsToAdjust = Math.Max(this.viewItemCount, startVisItem);
            this.EnsureItemCellBoxList(itemsToAdjust);
            foreach (var itemCellBox in this.visibleItemCellBoxList)
                itemCellBox.ColumnTextBlockBoxes.Clear();

            // Update the text box for each item.
            for (int i = 0; i < startVisItem; i++)
            {
                int itemIndex = topItem + i;
                if (0 <= itemIndex && itemIndex <= lastVisItem)
                {
                    // Update the text blocks.
                    var itemCell = this.visibleItemCellBoxList[i];
                    // Every filled row gets exactly columnCount text boxes, even when the selector
                    // supplied fewer texts. The width loop below relies on this when it indexes
                    // every column.
                    itemCell.ColumnTextBlockBoxes.Allocate(columnCount, () => new TextBlockBox(this));
                    if (this.visibleItemMap.TryGetValue(itemIndex, out ListViewItem listViewItem))
                    {
                        // Extra texts beyond the column count are ignored, and columns with no
                        // matching text are given an empty text.
                        for (int j = 0; j < columnCount; j++)
                            this.textBlockBuilder.UpdateBlock(itemCell.ColumnTextBlockBoxes[j], j < listViewItem.Texts.Count ? listViewItem.Texts[j] : string.Empty);
                    }
                }
            }

            // Determine column sizing by measuring text on the screen.
            List<int> columnSizeList = new List<int>(columnCount);
            if (showColumnHeaderBar)
            {
                for (int i = 0; i < columnCount; i++)
                    columnSizeList.Add(this.columnHeaderBoxList[i].TextBlockBox.Size.X);
            }
            else
            {
                for (int i = 0; i < columnCount; i++)
                    columnSizeList.Add(0);
            }
            for (int i = 0; i < startVisItem; i++)
            {
                var itemCell = this.visibleItemCellBoxList[i];
                for (int j = 0; j < columnCount; j++)
                    columnSizeList[j] = Math.Max(itemCell.ColumnTextBlockBoxes[j].Size.X, columnSizeList[j]);
            }
            // The total width is huge if the text is long, but this will stretch the first column to fit.
            int totalWidth = 0;
            foreach (int v in columnSizeList)
                totalWidth += v;
            if (totalWidth > 0)
            {
                totalWidth += iconOff;
                totalWidth += columnCount * TextMarginX * 2;
                if (columnCount > 1)
                    totalWidth += (columnCount - 1) * ColumnMarginX;
            }
            // When everything fits, the first column absorbs the leftover width so the rows fill
            // the area. For example, an area of 300 with a total of 200 and a first column of 50
            // gives a first column of 150.
            if (columnSizeList.Count > 0 && totalWidth <= itemBounds.SizeX)
            {
                columnSizeList[0] = itemBounds.SizeX - (totalWidth - columnSizeList[0]);
            }

            // Update the scroll bar bounds.
            this.vScrollBar.Location = new Vector2I(itemBounds.X2, itemBounds.Y1);
            this.vScrollBar.Size = new Vector2I(ScrollBarWidth, itemBounds.SizeY);
            this.vScrollBar.ScrollSize = itemHeight * this.itemCount;
            this.vScrollBar.ScrollLineHeight = itemHeight;
            this.hScrollBar.Location = new Vector2I(itemBounds.X1, itemBounds.Y2);
            this.hScrollBar.Size = new Vector2I(itemBounds.SizeX, ScrollBarWidth);
            this.hScrollBar.ScrollSize = totalWidth;
            this.hScrollBar.ScrollLineHeight = itemHeight;

            // Update the location and sizes of the header box cells.
            int colHeaderX = 0;
            for (int i = 0; i < this.columnHeaderBoxList.Count; i++)
            {
                // Heights are one pixel short so the area box's bottom frame line shows
                // underneath. The first header also widens to cover the icon column.
                var sizeEx = new Vector2I(columnSizeList[i] + TextMarginX * 2, columnHeaderHeight - 1);
                if (i == 0)
                    sizeEx.X += iconOff;
                var colHeaderBox = this.columnHeaderBoxList[i];
                colHeaderBox.Location = innerBounds.Location + new Vector2I(colHeaderX + xOff, 0);
                colHeaderBox.Size = sizeEx;
                colHeaderBox.ClippingBounds = columnHeaderAreaBoxBounds;

                // The text goes in the center.
                var textBlockBox = colHeaderBox.TextBlockBox;
                // The location is added to, not assigned, which assumes UpdateBlock has just reset
                // the text box location. Headers that were not rebuilt this pass would drift.
                textBlockBox.Location += colHeaderBox.Location + RectangleHelper.Layout(sizeEx, textBlockBox.Size, HorizontalAlignment.Center, VerticalAlignment.Middle);
                textBlockBox.ClippingBounds = columnHeaderAreaBoxBounds;

                // The header advance matches the column line and text advance: width, plus two
                // text margins, plus the column margin.
                colHeaderX += sizeEx.X + ColumnMarginX;
            }

            // Update the locations of the column lines.
            this.columnLineBoxList.Clear();
            int columnX = iconOff;
            for (int i = 0; i < columnCount - 1; i++)
            {
                columnX += columnSizeList[i] + TextMarginX * 2 + ColumnMarginX;
                var columnLine = this.columnLineBoxList.GetNextItem(() => new PanelBox(this)
                {
                    BackgroundColorType = ColorType.Frame
                });
                // The line sits 2 pixels left of the next column start, inside the column margin.
                columnLine.Location = innerBounds.Location + new Vector2I(columnX + xOff - 2, 0);
                columnLine.Size = new Vector2I(1, innerBounds.SizeY);
            }

            // Update the locations of boxes for each visible item.
            for (int i = 0; i < itemsToAdjust; i++)
            {
                int itemIndex = topItem + i;
                this.visibleItemMap.TryGetValue(itemIndex, out ListViewItem listViewItem);
                var itemRelLocation = new Vector2I(itemBounds.X1, itemBounds.Y1 + i * itemHeight + yOff);
                var iconRelLocation = new Vector2I(xOff + iconOff, 0);

                var itemCell = this.visibleItemCellBoxList[i];
                itemCell.Location = itemRelLocation;
                itemCell.Size = new Vector2I(itemBounds.SizeX, itemHeight);
                itemCell.ClippingBounds = itemBounds;
                // Only real items are clickable. Spare cells below the last item still draw their
                // background, but ignore clicks.
                itemCell.Clickable = 0 <= itemIndex && itemIndex <= lastVisItem;
                itemCell.ItemIndex = itemIndex;
                itemCell.CurrentItem = 0 <= itemIndex && itemIndex <= lastVisItem && itemIndex == this.currentItemIndex;
                itemCell.BackgroundColor1 = this.itemBackgroundColor1;
                itemCell.BackgroundColor2 = this.itemBackgroundColor2;
                // The icon is centred vertically in the row and placed after the icon margin. The
                // horizontal term from Layout is zero because the reference width is 0.
                itemCell.IconImageBox.Location = itemRelLocation + new Vector2I(xOff + IconMargin, 0) +
                    RectangleHelper.Layout(new Vector2I(0, itemHeight), this.iconSize, HorizontalAlignment.Center, VerticalAlignment.Middle);
                itemCell.IconImageBox.Size = (listViewItem != null && listViewItem.Icon != null) ? this.iconSize : Vector2I.Zero;
                itemCell.IconImageBox.ClippingBounds = itemBounds;

                // Set the icon.
                itemCell.IconImageBox.Image = listViewItem != null ? listViewItem.Icon : null;

                // Set the text blocks.
                if (0 <= itemIndex && itemIndex <= lastVisItem)
                {
                    // Text starts one icon margin past the icon area, and each column then
                    // advances by the same step the column lines use.
                    int offSoFar = IconMargin;
                    for (int j = 0; j < itemCell.ColumnTextBlockBoxes.Count; j++)
                    {
                        // Columns beyond the defined headers fall back to left alignment. The
                        // alignment value is cast directly, so the two enums must keep matching
                        // values.
                        var colAlignment = j < this.ColumnHeaders.Count ? (HorizontalAlignment)this.ColumnHeaders[j].TextAlignment : HorizontalAlignment.Left;
                        var colTextBlockBox = itemCell.ColumnTextBlockBoxes[j];
                        // As with the headers, this adds to the location that UpdateBlock left, so
                        // text boxes must be rebuilt before each pass.
                        colTextBlockBox.Location += itemRelLocation + iconRelLocation + new Vector2I(offSoFar, 0) +
                            RectangleHelper.Layout(new Vector2I(columnSizeList[j], itemHeight), colTextBlockBox.Size, colAlignment, VerticalAlignment.Middle);
                        colTextBlockBox.ClippingBounds = itemBounds;
                        offSoFar += columnSizeList[j] + TextMarginX * 2 + ColumnMarginX;
                    }
                }
            }
        }


        /// <summary>Handles keyboard events.</summary>
        /// <param name="keyCode">The key that was pressed.</param>
        protected override void KeyDownImpl(KeyCode keyCode)
        {
            switch (keyCode)
            {
                case KeyCode.Enter:
                    if (this.currentItemIndex >= 0)
                        this.OnCurrentItemActivate(EventArgs.Empty);
                    break;
                case KeyCode.ArrowUp:
                    this.CurrentItemIndex = Math.Max(0, this.currentItemIndex - 1);
                    break;
                case KeyCode.ArrowDown:
                    // ArrowDown from -1 selects item 0. Going past the end is clamped by the
                    // setter.
                    this.CurrentItemIndex = (this.currentItemIndex + 1);
                    break;
                case KeyCode.PageUp:
                    // Paging moves by one less than the number of rows in view, so one row stays
                    // in view across the jump.
                    this.CurrentItemIndex = Math.Max(0, this.currentItemIndex - (this.viewItemCount - 1));
                    break;
                case KeyCode.PageDown:
                    this.CurrentItemIndex = (this.currentItemIndex + (this.viewItemCount - 1));
                    break;
                case KeyCode.Home:
                    this.CurrentItemIndex = 0;
                    break;
                case KeyCode.End:
                    this.CurrentItemIndex = (this.itemCount - 1);
                    break;
                case KeyCode.ArrowLeft:
                    break;
                case KeyCode.ArrowRight:
                    break;
            }
        }

        /// <summary>Handles mouse wheel events.</summary>
        /// <param name="target">The box object receiving the event which is typically related to the mouse pointer's current location.</param>
        /// <param name="point">A vector containing the mouse pointer's X,Y coordinates where the event occurred.</param>
        /// <param name="notches">The number of notches the wheel was rotated. If positive, this means that the wheel was rotated away from the user.</param>
        protected override void MouseWheelImpl(Box target, Vector2I point, int notches)
        {
            // Positive notches scroll up by one row per notch.
            this.vScrollBar.ScrollPosition -= notches * this.ItemHeight;
        }


        /// <summary>Handles mouse click events.</summary>
        /// <param name="target">The box object receiving the event which is typically related to the mouse pointer's current location.</param>
        /// <param name="point">A vector containing the mouse pointer's X,Y coordinates where the event occurred.</param>
        /// <param name="button">The button that was released.</param>
        /// <param name="clickCount">The number of times the button was clicked.</param>
        protected override void MouseClickImpl(Box target, Vector2I point, MouseButton button, int clickCount)
        {
            var columnHeaderBox = target as ColumnHeaderBox;
            if (columnHeaderBox != null && button == MouseButton.Primary && clickCount == 1)
            {
                // Header clicks are raised only when a handler exists, which avoids allocating
                // event args for nothing.
                if (this.HasEventHandlers && this.EventHandlers.HasHandler(ColumnHeaderClickEventKey))
                    this.OnColumnHeaderClick(new ListViewColumnHeaderEventArgs(columnHeaderBox.ColumnIndex));
            }
            var itemCellBox = target as ItemCellBox;
            // A double click activates whatever is current. The preceding mouse-down has already
            // made the clicked row current.
            if (itemCellBox != null && button == MouseButton.Primary && clickCount == 2)
            {
                this.OnCurrentItemActivate(EventArgs.Empty);
            }
        }


        /// <summary>Raises the <see cref="ItemCountChanged"/> event of this <see cref="ListView"/>.</summary>
        /// <param name="e">An <see cref="EventArgs"/> object containing information about the event.</param>
        protected virtual void OnItemCountChanged(EventArgs e)
        {
            if (this.HasEventHandlers)
                this.EventHandlers.Invoke(ListView.ItemCountChangedEventKey, this, e);
        }

        /// <summary>Raises the <see cref="TopItemIndexChanged"/> event of this <see cref="ListView"/>.</summary>
        /// <param name="e">An <see cref="EventArgs"/> object containing information about the event.</param>
        protected virtual void OnTopItemIndexChanged(EventArgs e)
        {
            if (this.HasEventHandlers)
                this.EventHandlers.Invoke(ListView.TopItemIndexChangedEventKey, this, e);
        }

        /// <summary>Raises the <see cref="CurrentItemIndexChanged"/> event of this <see cref="ListView"/>.</summary>
        /// <param name="e">An <see cref="EventArgs"/> object containing information about the event.</param>
        protected virtual void OnCurrentItemIndexChanged(EventArgs e)
        {
            if (this.HasEventHandlers)
                this.EventHandlers.Invoke(ListView.CurrentItemIndexChangedEventKey, this, e);
        }

        /// <summary>Raises the <see cref="ColumnHeaderClick"/> event of this <see cref="ListView"/>.</summary>
        /// <param name="e">An <see cref="ListViewColumnHeaderEventArgs"/> object containing information about the event.</param>
        protected virtual void OnColumnHeaderClick(ListViewColumnHeaderEventArgs e)
        {
            if (this.HasEventHandlers)
                this.EventHandlers.Invoke(ListView.ColumnHeaderClickEventKey, this, e);
        }

        /// <summary>Raises the <see cref="CurrentItemActivate"/> event of this <see cref="ListView"/>.</summary>
        /// <param name="e">An <see cref="EventArgs"/> object containing information about the event.</param>
        protected virtual void OnCurrentItemActivate(EventArgs e)
        {
            if (this.HasEventHandlers)
                this.EventHandlers.Invoke(ListView.CurrentItemActivateEventKey, this, e);
        }


        /// <summary>Clamp the given item index to the list's bounds.</summary>
        /// <param name="value">The input value.</param>
        /// <returns>The clamped value.</returns>
        private int ClampItemIndex(int value)
        {
            if (this.itemCount > 0)
                return MathHelper.Clamp(value, -1, this.itemCount - 1);
            return -1;
        }

        /// <summary>Updates <see cref="topItemIndex"/> to the given value, checking for <see cref="TopItemIndexChanged"/>.</summary>
        /// <param name="value">The value to set.</param>
        /// <returns><see langword="true"/> if the value was changed.</returns>
        private bool SetTopItemIndexCore(int value)
        {
            int clamped = this.ClampItemIndex(value);
            if (clamped != this.topItemIndex)
            {
                this.topItemIndex = clamped;
                this.OnTopItemIndexChanged(EventArgs.Empty);
                return true;
            }
            return false;
        }

        /// <summary>Attaches to all internal column header event handlers for the given object.</summary>
        /// <param name="columnHeader">The column header to attach to.</param>
        private void AttachEventHandlers(ListViewColumnHeader columnHeader)
        {
            columnHeader.TextChanged += this.ColumnHeader_TextChanged;
            columnHeader.TextAlignmentChanged += this.ColumnHeader_TextAlignmentChanged;
        }

        /// <summary>Detaches from all internal column header event handlers for the given object.</summary>
        /// <param name="columnHeader">The column header to detach from.</param>
        private void DetachEventHandlers(ListViewColumnHeader columnHeader)
        {
            columnHeader.TextChanged -= this.ColumnHeader_TextChanged;
            columnHeader.TextAlignmentChanged -= this.ColumnHeader_TextAlignmentChanged;
        }

        /// <summary>Builds the column header box object pair list using prior column header objects if possible.</summary>
        private void EnsureColumnHeaderBoxList()
        {
            // Headers are rebuilt from the pool by position. A reused box keeps the ColumnIndex it
            // was created with, which holds only while pool order matches header order.
            this.columnHeaderBoxList.Clear();
            for (int i = 0; i < this.ColumnHeaders.Count; i++)
                this.columnHeaderBoxList.GetNextItem(() => new ColumnHeaderBox(this) { ColumnIndex = i });
        }

        /// <summary>Enguarantees that the visible item cell box list contains at least the given number of items.</summary>
        /// <param name="count">The minimum number of items to enguarantee.</param>
        private void EnsureItemCellBoxList(int count)
        {
            // Handlers are detached and then reattached so that each pooled cell holds exactly one
            // MouseDown subscription.
            foreach (var itemCellBox in this.visibleItemCellBoxList)
            {
                itemCellBox.MouseDown -= this.ItemCellBox_MouseDown;
            }
            this.visibleItemCellBoxList.Clear();
            for (int i = 0; i < count; i++)
            {
                var itemCellBox = this.visibleItemCellBoxList.GetNextItem(() => new ItemCellBox(this));
                itemCellBox.MouseDown += this.ItemCellBox_MouseDown;
            }
        }

        /// <summary>Called when <see cref="ColumnHeaders"/> is updated.</summary>
        /// <param name="sender">The event sender. This will be <see cref="ColumnHeaders"/>.</param>
        /// <param name="e">A <see cref="ObservableCollectionChangeEventArgs{T}"/> object containing information about the event.</param>
        private void ColumnHeaders_CollectionChanging(object sender, ObservableCollectionChangeEventArgs<ListViewColumnHeader> e)
        {
            var collection = sender as ObservableCollection<ListViewColumnHeader>;
            switch (e.Action)
            {
                case ObservableCollectionChangeAction.Clear:
                    // Detaching happens before the clear, while the old headers are still in the
                    // collection. After a clear there would be nothing left to detach from.
                    foreach (var colHeader in collection)
                    {
                        if (colHeader != null)
                            this.DetachEventHandlers(colHeader);
                    }
                    break;
                case ObservableCollectionChangeAction.Replace:
                case ObservableCollectionChangeAction.Remove:
                    if (e.OldItem != null)
                        this.DetachEventHandlers(e.OldItem);
                    break;
                default:
                    break;
            }
        }

        /// <summary>Called when <see cref="ColumnHeaders"/> is updated.</summary>
        /// <param name="sender">The event sender. This will be <see cref="ColumnHeaders"/>.</param>
        /// <param name="e">A <see cref="ObservableCollectionChangeEventArgs{T}"/> object containing information about the event.</param>
        private void ColumnHeaders_CollectionChanged(object sender, ObservableCollectionChangeEventArgs<ListViewColumnHeader> e)
        {
            switch (e.Action)
            {
                case ObservableCollectionChangeAction.Clear:
                    // Clearing the headers drops the pooled header and line boxes, so new headers
                    // get fresh boxes with correct indexes.
                    this.columnHeaderBoxList.ClearCache();
                    this.columnLineBoxList.ClearCache();
                    break;
                case ObservableCollectionChangeAction.Insert:
                case ObservableCollectionChangeAction.Replace:
                    if (e.NewItem != null)
                        this.AttachEventHandlers(e.NewItem);
                    break;
            }

            this.EnsureColumnHeaderBoxList();
            this.PerformLayout();
        }

        /// <summary>Called when any <see cref="ColumnHeaders"/> element receives a new value for <see cref="ListViewColumnHeader.Text"/>.</summary>
        /// <param name="sender">The event sender. This will be a <see cref="ListViewColumnHeader"/> object.</param>
        /// <param name="e">An <see cref="EventArgs"/> object containing information about the event.</param>
        private void ColumnHeader_TextChanged(object sender, EventArgs e)
        {
            this.PerformLayout();
        }

        /// <summary>Called when any <see cref="ColumnHeaders"/> element receives a new value for <see cref="ListViewColumnHeader.TextAlignment"/>.</summary>
        /// <param name="sender">The event sender. This will be a <see cref="ListViewColumnHeader"/> object.</param>
        /// <param name="e">An <see cref="EventArgs"/> object containing information about the event.</param>
        private void ColumnHeader_TextAlignmentChanged(object sender, EventArgs e)
        {
            this.PerformLayout();
        }


        /// <summary>Handles mouse events occurring on an item cell.</summary>
        /// <param name="sender">The event sender. This will be an <see cref="ItemCellBox"/> object.</param>
        /// <param name="e">A <see cref="MouseEventArgs"/> object containing information about the event.</param>
        private void ItemCellBox_MouseDown(object sender, MouseEventArgs e)
        {
            var itemCellBox = sender as ItemCellBox;
            switch (e.Button)
            {
                case MouseButton.Primary:
                case MouseButton.Secondary:
                    // Primary and secondary buttons both select the row. Cells past the last item
                    // are not clickable, so they are not expected to reach this handler.
                    this.CurrentItemIndex = itemCellBox.ItemIndex;
                    break;
            }
        }

        /// <summary>Called when the <see cref="Widget.Visible"/> property of either scroll bar has changed.</summary>
        /// <param name="sender">The event sender. This will be <see cref="vScrollBar"/> or <see cref="hScrollBar"/>.</param>
        /// <param name="e">An <see cref="EventArgs"/> object containing information about the event.</param>
        private void ScrollBar_VisibleChanged(object sender, EventArgs e)
        {
            this.PerformLayout();
        }

        /// <summary>Called when the <see cref="ScrollBar.ScrollPositionChanged"/> event raised by either scroll bar.</summary>
        /// <param name="sender">The event sender. This will be <see cref="vScrollBar"/> or <see cref="hScrollBar"/>.</param>
        /// <param name="e">An <see cref="EventArgs"/> object containing information about the event.</param>
        private void ScrollBar_ScrollPositionChanged(object sender, EventArgs e)
        {
            // Each scroll change triggers a full layout, which re-queries the item selector for
            // the rows now shown.
            this.PerformLayout();
        }
    }
}
