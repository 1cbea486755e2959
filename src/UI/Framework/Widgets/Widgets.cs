/*
 * Builds basic widgets that paint themselves onto a canvas taken from a DefaultRenderingContext: a
 * list row record, plain and themed panel boxes, a scroll bar, a stack panel and text line boxes.
 * ScrollBarBase holds the scroll state (content size, position, line height, orientation) and
 * takes its page size from its own bounds. Each state setter stores the value, runs a protected
 * hook and then raises a public event. ScrollBar's hooks call PerformLayout, and its LayoutImpl
 * places a track box and a thumb box. Those boxes send primary-button clicks and drags back to
 * ScrollTo, so input and layout use the same position mapping. StackPanel places its visible
 * children in a row or column using per-child margins and styles kept in dictionaries.
 */
using System;
using System.Collections.Generic;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.Media.Imaging;
using CysaTor.Media.Imaging.Text;
using CysaTor.Text;
using CysaTor.UI.Windows;

namespace CysaTor.UI.Framework.Widgets
{
  /// <summary>
  /// Holds the data for one list row: its index, an optional icon and one string per column.
  /// </summary>
  public class ListViewItem
  {
    public ListViewItem()
    {
      Texts = new List<string>();
    }

    public int Index { get; set; }

    public IRasterImage Icon { get; set; }

    /// <summary>
    /// The list is created once in the constructor and the setter is private, so Texts is never
    /// null to callers and keeps the same instance for the life of the item.
    /// </summary>
    public IList<string> Texts { get; private set; }

    public void Reset()
    {
      Index = 0;
      Icon = null;
      // Clears the existing list in place instead of replacing it, so any reference to Texts taken
      // earlier sees the emptied list.
      Texts.Clear();
    }
  }

  /// <summary>
  /// Fills its screen bounds with a theme color and can outline them. Colors are stored as
  /// ColorType keys and resolved through the context's ColorTheme on each draw, so the painted
  /// colors follow the active theme.
  /// </summary>
  public class PanelBox : Box
  {
    private ColorType backgroundColorType;
    private bool showsBorder;
    private ColorType borderColorType;

    public PanelBox(Widget owner)
    : base(owner)
    {
    }

    public ColorType BackgroundColorType
    {
      get { return backgroundColorType; }

      set
      {
        // Invalidate runs only on a real change, so assigning the same value again does not
        // request a redraw; the other setters in this file follow the same rule.
        if (value != backgroundColorType)
        {
          backgroundColorType = value;
          Invalidate();
        }
      }
    }

    public bool ShowsBorder
    {
      get { return showsBorder; }

      set
      {
        if (value != showsBorder)
        {
          showsBorder = value;
          Invalidate();
        }
      }
    }

    public ColorType BorderColorType
    {
      get { return borderColorType; }

      set
      {
        if (value != borderColorType)
        {
          borderColorType = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Paints nothing unless the context is a DefaultRenderingContext with a non-null canvas. The
    /// fill comes before the border so the outline is drawn on top of it.
    /// </summary>
    public override void Draw(RenderingContext context)
    {
      var drawingContext = context as DefaultRenderingContext;
      if (drawingContext == null)
      {
        return;
      }

      var canvas = drawingContext.Canvas;
      if (canvas == null)
      {
        return;
      }

      var bounds = ScreenBounds;

      // Draw background
      canvas.SourceState.Color = drawingContext.ColorTheme.GetColor(backgroundColorType);
      canvas.FillRectangle(bounds);

      // Draw border
      if (showsBorder)
      {
        canvas.SourceState.Color = drawingContext.ColorTheme.GetColor(borderColorType);
        canvas.DrawRectangle(bounds);
      }
    }
  }

  /// <summary>
  /// Draws the scroll bar's track, with a 2-pixel groove centred across it. A primary click on the
  /// track moves the owning bar's position by way of ScrollTo.
  /// </summary>
  public class ScrollBarBox : Box
  {
    public ScrollBarBox(Widget owner)
    : base(owner)
    {
      ClickableField = true;
    }

    public override void Draw(RenderingContext context)
    {
      var drawingContext = context as DefaultRenderingContext;
      if (drawingContext == null)
      {
        return;
      }

      var canvas = drawingContext.Canvas;
      if (canvas == null)
      {
        return;
      }

      var scrollBar = Owner as ScrollBarBase;
      if (scrollBar == null)
      {
        return;
      }

      var bounds = ScreenBounds;

      // Highlight scrollbar if the mouse is over it
      if (MouseHovered)
      {
        // Applies a color translation of 0.05 to the first three components and 0 to the fourth,
        // so the hovered track is drawn slightly shifted from its normal colors.
        canvas.OutputState.ColorTransform = Matrix5F.CreateTranslation(0.05f, 0.05f, 0.05f, 0.0f);
      }

      // Draw background
      canvas.SourceState.Color = drawingContext.ColorTheme.FrameLight;
      canvas.FillRectangle(bounds);

      // Draw track
      canvas.SourceState.Color = drawingContext.ColorTheme.Frame;
      switch (scrollBar.Orientation)
      {
        case ScrollOrientation.Horizontal:
          // The groove is inset 1 pixel at each end and is 2 pixels thick, centred across the bar.
          // For bounds 100 wide and 16 high: x from X1+1, width 98, y offset (16-2)/2 = 7.
          canvas.FillRectangle(new Rectangle2I(bounds.X1 + 1, bounds.Y1 + (bounds.SizeY - 2) / 2, bounds.SizeX - 2, 2));
          break;
        case ScrollOrientation.Vertical:
          canvas.FillRectangle(new Rectangle2I(bounds.X1 + (bounds.SizeX - 2) / 2, bounds.Y1 + 1, 2, bounds.SizeY - 2));
          break;
      }
    }

    /// <summary>
    /// The click point goes to ScrollTo unchanged, and ScrollTo reads the coordinate on the scroll
    /// axis as a thumb offset. Other buttons and owners that are not scroll bars are ignored.
    /// </summary>
    protected override void MouseDownImpl(Vector2I point, MouseButton button)
    {
      if (button == MouseButton.Primary)
      {
        var scrollBar = Owner as ScrollBarBase;
        if (scrollBar != null)
        {
          scrollBar.ScrollTo(point);
        }
      }
    }
  }

  /// <summary>
  /// Keeps the scroll model. ScrollSize is the content length, ScrollPosition is the offset of the
  /// view, and the page size is the bar's own length along its axis. Each setter runs its *Impl
  /// hook before raising the public event, so a subclass can re-lay out before listeners run.
  /// </summary>
  public abstract class ScrollBarBase : Widget
  {
    /// <summary>
    /// Each event has its own key into the shared EventHandlers store, which lets the event
    /// accessors attach and detach handlers without a backing delegate field per event.
    /// </summary>
    private static readonly object OrientationChangedEventKey = new object();
    private static readonly object ScrollSizeChangedEventKey = new object();
    private static readonly object ScrollPositionChangedEventKey = new object();

    private ScrollOrientation orientation;
    private int scrollSize;
    private int scrollLineHeight;
    private int scrollPosition;

    protected ScrollBarBase()
    {
      orientation = ScrollOrientation.Vertical;
    }

    public event EventHandler OrientationChanged
    {
      add { EventHandlers.AttachHandler(OrientationChangedEventKey, value); }
      remove { EventHandlers.DetachHandler(OrientationChangedEventKey, value); }
    }

    public event EventHandler ScrollSizeChanged
    {
      add { EventHandlers.AttachHandler(ScrollSizeChangedEventKey, value); }
      remove { EventHandlers.DetachHandler(ScrollSizeChangedEventKey, value); }
    }

    public event EventHandler ScrollPositionChanged
    {
      add { EventHandlers.AttachHandler(ScrollPositionChangedEventKey, value); }
      remove { EventHandlers.DetachHandler(ScrollPositionChangedEventKey, value); }
    }

    /// <summary>
    /// Lower limit on the thumb's length, so the thumb stays at least 12 pixels long even when the
    /// content is many pages long.
    /// </summary>
    public static int MinimumScrollThumbHeight
    {
      get { return 12; }
    }

    public ScrollOrientation Orientation
    {
      get { return orientation; }

      set
      {
        if (value != orientation)
        {
          orientation = value;
          OrientationChangedImpl();
          OnOrientationChanged(EventArgs.Empty);
        }
      }
    }

    public int ScrollSize
    {
      get { return scrollSize; }

      // Negative sizes throw. When the position is above zero it is moved by the same delta, which
      // keeps the view the same distance from the end of the content. For example, with size 1000
      // changed to 1200 and position 500, the new position is 700 and the gap to the maximum is
      // unchanged. A position of 0 stays at the top. The size event fires before any position
      // event.
      set
      {
        if (value < 0)
        {
          throw new ArgumentOutOfRangeException("value");
        }

        if (value != scrollSize)
        {
          int delta = value - scrollSize;
          scrollSize = value;
          ScrollSizeChangedImpl();
          OnScrollSizeChanged(EventArgs.Empty);
          if (scrollPosition > 0)
          {
            ScrollPosition += delta;
          }
          // When the whole content fits in one page, the view is pushed back to the top.
          if (scrollSize <= ScrollPageSize)
          {
            ScrollPosition = 0;
          }
        }
      }
    }

    /// <summary>
    /// Only negatives are rejected. The value is read by the mouse-wheel handler to decide how much
    /// overlap to keep between pages.
    /// </summary>
    public int ScrollLineHeight
    {
      get { return scrollLineHeight; }

      set
      {
        if (value < 0)
        {
          throw new ArgumentOutOfRangeException("value");
        }

        scrollLineHeight = value;
      }
    }

    public int ScrollPosition
    {
      get { return scrollPosition; }

      // The value is clamped into 0..size-page first. The hook and event run only if the clamped
      // result differs, so pushing past either end while already there changes nothing.
      set
      {
        int clampedValue = ClampScrollPosition(value, scrollSize, ScrollPageSize);
        if (clampedValue != scrollPosition)
        {
          scrollPosition = clampedValue;
          ScrollPositionChangedImpl();
          OnScrollPositionChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Uses the bar's own length along the scroll axis as the visible viewport length: height when
    /// vertical, width for any other orientation.
    /// </summary>
    public int ScrollPageSize
    {
      get
      {
        switch (orientation)
        {
          case ScrollOrientation.Vertical:
            return BoundsField.SizeY;
          default:
            return BoundsField.SizeX;
        }
      }
    }

    /// <summary>
    /// Thickness of the bar across the scroll axis, used as the thumb's cross size.
    /// </summary>
    public int ScrollBarWidth
    {
      get
      {

        switch (orientation)
        {
          case ScrollOrientation.Vertical:
            return BoundsField.SizeX;
          default:
            return BoundsField.SizeY;
        }
      }
    }

    /// <summary>
    /// Thumb length is page × page/size, rounded with Math.Round's default round-half-to-even and
    /// raised to at least 12. For page 200 and size 800: ratio 0.25, length 50. With size 0 the
    /// ratio is 1 and the thumb spans the page. When the size is below the page, the thumb comes
    /// out longer than the page.
    /// </summary>
    public int ScrollThumbHeight
    {
      get
      {
        var pageSize = ScrollPageSize;
        var viewRatio = scrollSize > 0
        ? pageSize / (double)scrollSize
        : 1.0;
        return Math.Max(MinimumScrollThumbHeight, (int)Math.Round(pageSize * viewRatio));
      }
    }

    /// <summary>
    /// Maximum position is size minus page. With size 1000 and page 200, 900 becomes 800 and -5
    /// becomes 0. With size 150 the maximum is -50, so every value gives 0.
    /// </summary>
    public static int ClampScrollPosition(int value, int size, int pageSize)
    {
      var maxPosition = size - pageSize;
      return maxPosition <= 0
      ? 0
      : MathHelper.Clamp(value, 0, maxPosition);
    }

    /// <summary>
    /// Maps a thumb offset linearly from 0..page-thumb onto 0..size-page, the inverse of the
    /// mapping in UpdateThumbBox. For page 200, thumb 50 (range 150), size 800 and offset 75:
    /// 75/150 × 600 = 300. Out-of-range offsets are clamped by the ScrollPosition setter. When the
    /// thumb fills the track, nothing changes.
    /// </summary>
    public void ScrollTo(Vector2I point)
    {
      var scrollPageSize = ScrollPageSize;
      var maxScrollThumbPosition = scrollPageSize - ScrollThumbHeight;
      if (maxScrollThumbPosition <= 0)
      {
        return;
      }

      var thumbPosition = 0;
      switch (orientation)
      {
        case ScrollOrientation.Vertical:
          thumbPosition = point.Y;
          break;
        default:
          thumbPosition = point.X;
          break;
      }

      ScrollPosition = (int)Math.Round(thumbPosition / (double)maxScrollThumbPosition * (scrollSize - scrollPageSize));
    }

    protected override void MouseWheelImpl(Box target, Vector2I point, int notches)
    {
      // Each notch moves one page minus one line, so one line of the old page stays visible.
      // Positive notches move toward the start. For page 200, line height 20 and one notch, the
      // position drops by 180.
      ScrollPosition += -notches * (ScrollPageSize - scrollLineHeight);
    }

    /// <summary>
    /// The three hooks run after the new value is stored and before the matching public event is
    /// raised.
    /// </summary>
    protected virtual void OrientationChangedImpl()
    {
      // do nothing
    }

    protected virtual void ScrollSizeChangedImpl()
    {
      // do nothing
    }

    protected virtual void ScrollPositionChangedImpl()
    {
      // do nothing
    }

    /// <summary>
    /// The HasEventHandlers check skips the keyed lookup when no handler has ever been attached.
    /// </summary>
    protected virtual void OnOrientationChanged(EventArgs e)
    {
      if (HasEventHandlers)
      {
        EventHandlers.Invoke(OrientationChangedEventKey, this, e);
      }
    }

    protected virtual void OnScrollSizeChanged(EventArgs e)
    {
      if (HasEventHandlers)
      {
        EventHandlers.Invoke(ScrollSizeChangedEventKey, this, e);
      }
    }

    protected virtual void OnScrollPositionChanged(EventArgs e)
    {
      if (HasEventHandlers)
      {
        EventHandlers.Invoke(ScrollPositionChangedEventKey, this, e);
      }
    }
  }

  /// <summary>
  /// Concrete bar built from a track box and a thumb box. Every orientation, size or position
  /// change calls PerformLayout, and LayoutImpl re-places the track before the thumb.
  /// </summary>
  public class ScrollBar : ScrollBarBase
  {
    private ScrollBarBox barBox;
    private ScrollBarThumbBox thumbBox;

    public ScrollBar()
    : base()
    {
      barBox = new ScrollBarBox(this);
      thumbBox = new ScrollBarThumbBox(this);
    }

    protected override void UpdateBoxesImpl(WidgetScreen screen)
    {
      screen.AttachBox(barBox);
      screen.AttachBox(thumbBox);
    }

    protected override void LayoutImpl()
    {
      UpdateBarBox();
      UpdateThumbBox();
    }

    protected override void OrientationChangedImpl()
    {
      base.OrientationChangedImpl();
      PerformLayout();
    }

    protected override void ScrollSizeChangedImpl()
    {
      base.ScrollSizeChangedImpl();
      PerformLayout();
    }

    protected override void ScrollPositionChangedImpl()
    {
      base.ScrollPositionChangedImpl();
      PerformLayout();
    }

    /// <summary>
    /// The track covers the whole widget from its local origin. It accepts clicks only while the
    /// content is longer than the page, so clicking a bar with nothing to scroll does nothing.
    /// </summary>
    private void UpdateBarBox()
    {
      var location = Vector2I.Zero;
      var size = BoundsField.Size;

      barBox.Location = location;
      barBox.Size = size;

      barBox.Clickable = ScrollSize > ScrollPageSize;
    }

    /// <summary>
    /// The thumb collapses to zero size at the origin unless the content is non-empty and the track
    /// is longer than the thumb. Its offset is position/(size-page) × range, clamped to the range.
    /// For size 800, page 200, thumb 50 (range 150) and position 300: 300/600 × 150 = 75.
    /// </summary>
    private void UpdateThumbBox()
    {
      var location = Vector2I.Zero;
      var size = Vector2I.Zero;

      var scrollSize = ScrollSize;
      var pageSize = ScrollPageSize;
      var thumbHeight = ScrollThumbHeight;
      var maxThumbRange = pageSize - thumbHeight;
      if (scrollSize > 0 && maxThumbRange > 0 && scrollSize > maxThumbRange)
      {
        var thumbPosition = MathHelper.Clamp((int)Math.Round(ScrollPosition / (double)(scrollSize - pageSize) * maxThumbRange), 0, maxThumbRange);
        switch (Orientation)
        {
          case ScrollOrientation.Vertical:
            location = new Vector2I(0, thumbPosition);
            size = new Vector2I(ScrollBarWidth, thumbHeight);
            break;
          default:
            location = new Vector2I(thumbPosition, 0);
            size = new Vector2I(thumbHeight, ScrollBarWidth);
            break;
        }
      }

      thumbBox.Location = location;
      thumbBox.Size = size;
    }
  }

  /// <summary>
  /// Draggable thumb. On a primary press it hands the Floater the press point and its own location,
  /// and while the Floater is captured the Floater's result for each mouse move drives ScrollTo.
  /// </summary>
  public class ScrollBarThumbBox : Box
  {
    private Floater floater;

    public ScrollBarThumbBox(Widget owner)
    : base(owner)
    {
      ClickableField = true;
      floater = new Floater();
    }

    public override void Draw(RenderingContext context)
    {
      var drawingContext = context as DefaultRenderingContext;
      if (drawingContext == null)
      {
        return;
      }

      var canvas = drawingContext.Canvas;
      if (canvas == null)
      {
        return;
      }

      var scrollBar = Owner as ScrollBarBase;
      if (scrollBar == null)
      {
        return;
      }

      var bounds = ScreenBounds;
      // Half of the interior left after a 3-pixel inset on each side. For a width of 16: (16-6)/2
      // = 5, so the 10-pixel interior splits into two 5-pixel halves. For an odd interior such as
      // 9, the two halves of 4 leave one strip unfilled.
      var halfWidth = (bounds.SizeX - 6) / 2;
      var halfHeight = (bounds.SizeY - 6) / 2;

      // Highlight thumb if the mouse is over it
      if (MouseHovered)
      {
        canvas.OutputState.ColorTransform = Matrix5F.CreateTranslation(0.05f, 0.05f, 0.05f, 0.0f);
      }

      // Draw background
      canvas.SourceState.Color = drawingContext.ColorTheme.Frame;
      // Two nested outlines inset 1 and 2 pixels, then the interior from inset 3. The interior is
      // filled with Control on the first half and ControlShadow on the second. The split runs
      // top/bottom for a horizontal bar and left/right for a vertical one.
      canvas.DrawRectangle(Rectangle2I.FromVertices(bounds.X1 + 1, bounds.Y1 + 1, bounds.X2 - 1, bounds.Y2 - 1));
      canvas.SourceState.Color = drawingContext.ColorTheme.ControlHighlight;
      canvas.DrawRectangle(Rectangle2I.FromVertices(bounds.X1 + 2, bounds.Y1 + 2, bounds.X2 - 2, bounds.Y2 - 2));
      canvas.SourceState.Color = drawingContext.ColorTheme.Control;
      switch (scrollBar.Orientation)
      {
        case ScrollOrientation.Horizontal:
          canvas.FillRectangle(new Rectangle2I(bounds.X1 + 3, bounds.Y1 + 3, bounds.SizeX - 6, halfHeight));
          break;
        case ScrollOrientation.Vertical:
          canvas.FillRectangle(new Rectangle2I(bounds.X1 + 3, bounds.Y1 + 3, halfWidth, bounds.SizeY - 6));
          break;
      }

      // Draw shadows
      canvas.SourceState.Color = drawingContext.ColorTheme.ControlShadow;
      switch (scrollBar.Orientation)
      {
        case ScrollOrientation.Horizontal:
          canvas.FillRectangle(new Rectangle2I(bounds.X1 + 3, bounds.Y1 + 3 + halfHeight, bounds.SizeX - 6, halfHeight));
          break;
        case ScrollOrientation.Vertical:
          canvas.FillRectangle(new Rectangle2I(bounds.X1 + 3 + halfWidth, bounds.Y1 + 3, halfWidth, bounds.SizeY - 6));
          break;
      }
    }

    protected override void MouseMoveImpl(Vector2I point)
    {
      if (floater.IsCaptured)
      {
        // Update the scroll position while the primary mouse button is held
        var scrollBar = Owner as ScrollBarBase;
        if (scrollBar != null)
        {
          // Adds the box's Location to the point, the same way as at capture, so both points given
          // to the Floater are in the same coordinate frame.
          scrollBar.ScrollTo(floater.GetLocation(point + Location));
        }
      }
    }

    protected override void MouseDownImpl(Vector2I point, MouseButton button)
    {
      if (button == MouseButton.Primary)
      {
        // Capture mouse when the main button is pressed
        floater.Capture(point + Location, Location);
        var screen = Owner.Root.Screen;
        if (screen != null)
        {
          screen.MouseCapturedBox = this;
        }
      }
    }

    protected override void MouseUpImpl(Vector2I point, MouseButton button)
    {
      if (button == MouseButton.Primary)
      {
        // Release capture when the main button is released
        floater.ReleaseCapture();
        var screen = Owner.Root.Screen;
        if (screen != null)
        {
          screen.MouseCapturedBox = null;
        }
      }
    }
  }

  /// <summary>
  /// Same drawing as PanelBox, but the colors are fixed RGBA values set directly instead of theme
  /// keys.
  /// </summary>
  public class SolidColoredBox : Box
  {
    private Rgba32Color backgroundColor;
    private bool showsBorder;
    private Rgba32Color borderColor;

    public SolidColoredBox(Widget owner)
    : base(owner)
    {
    }

    public Rgba32Color BackgroundColor
    {
      get { return backgroundColor; }

      set
      {
        if (value != backgroundColor)
        {
          backgroundColor = value;
          Invalidate();
        }
      }
    }

    public bool ShowsBorder
    {
      get { return showsBorder; }

      set
      {
        if (value != showsBorder)
        {
          showsBorder = value;
          Invalidate();
        }
      }
    }

    public Rgba32Color BorderColor
    {
      get { return borderColor; }

      set
      {
        if (value != borderColor)
        {
          borderColor = value;
          Invalidate();
        }
      }
    }

    public override void Draw(RenderingContext context)
    {
      var drawingContext = context as DefaultRenderingContext;
      if (drawingContext == null)
      {
        return;
      }

      var canvas = drawingContext.Canvas;
      if (canvas == null)
      {
        return;
      }

      var bounds = ScreenBounds;

      // Draw background
      canvas.SourceState.Color = backgroundColor;
      canvas.FillRectangle(bounds);

      // Draw border
      if (showsBorder)
      {
        canvas.SourceState.Color = borderColor;
        canvas.DrawRectangle(bounds);
      }
    }
  }

  /// <summary>
  /// Lays out visible children one after another in a row or a column over a background panel
  /// colored with the Control theme color. Margins and stack styles are looked up per child by
  /// reference, and entries for widgets that are not children are never read. A visible child with
  /// no stack style entry is neither positioned nor counted in the stack position.
  /// </summary>
  public class StackPanel : Widget
  {
    static readonly object AutoSizeChangedEventKey = new object();
    static readonly object OrientationChangedEventKey = new object();

    private PanelBox backgroundBox;
    private Dictionary<Widget, Margin> widgetMargins;
    private Dictionary<Widget, StackStyle> widgetStackStyles;
    private bool autoSize;
    private StackOrientation orientation;

    public StackPanel()
    {
      backgroundBox = new PanelBox(this)
      {
        BackgroundColorType = ColorType.Control,
      };
      widgetMargins = new Dictionary<Widget, Margin>();
      widgetStackStyles = new Dictionary<Widget, StackStyle>();
      orientation = StackOrientation.Horizontal;
    }

    public event EventHandler AutoSizeChanged
    {
      add { EventHandlers.AttachHandler(AutoSizeChangedEventKey, value); }
      remove { EventHandlers.DetachHandler(AutoSizeChangedEventKey, value); }
    }

    public event EventHandler OrientationChanged
    {
      add { EventHandlers.AttachHandler(OrientationChangedEventKey, value); }
      remove { EventHandlers.DetachHandler(OrientationChangedEventKey, value); }
    }

    /// <summary>
    /// AutoSizeChanged is raised before the layout runs, so handlers see the new flag but the old
    /// sizes.
    /// </summary>
    public bool AutoSize
    {
      get { return autoSize; }

      set
      {
        if (value != autoSize)
        {
          autoSize = value;
          OnAutoSizeChanged(EventArgs.Empty);
          PerformLayout();
        }
      }
    }

    public StackOrientation Orientation
    {
      get { return orientation; }

      set
      {
        if (value != orientation)
        {
          orientation = value;
          OnOrientationChanged(EventArgs.Empty);
          PerformLayout();
        }
      }
    }

    public void ClearMargins()
    {
      widgetMargins.Clear();
      PerformLayout();
    }

    public void ClearStackStyles()
    {
      widgetStackStyles.Clear();
      PerformLayout();
    }

    /// <summary>
    /// Adds or replaces the child's entry and re-lays out on every call, even when the value is
    /// unchanged.
    /// </summary>
    public void SetMargin(Widget widget, Margin value)
    {
      if (widget == null)
      {
        throw new ArgumentNullException("widget");
      }

      if (widgetMargins.ContainsKey(widget))
      {
        widgetMargins[widget] = value;
      }
      else
      {
        widgetMargins.Add(widget, value);
      }
      PerformLayout();
    }

    public void SetStackStyle(Widget widget, StackStyle value)
    {
      if (widget == null)
      {
        throw new ArgumentNullException("widget");
      }

      if (widgetStackStyles.ContainsKey(widget))
      {
        widgetStackStyles[widget] = value;
      }
      else
      {
        widgetStackStyles.Add(widget, value);
      }
      PerformLayout();
    }

    protected override void UpdateBoxesImpl(WidgetScreen screen)
    {
      screen.AttachBox(backgroundBox);
    }

    /// <summary>
    /// Arranges the children first, then, with AutoSize set, sizes the panel to the far corner of
    /// the visible children. Size is taken from X2/Y2 plus the right/bottom margins, measured from
    /// the panel's origin. For example, a child whose Bounds.X2 is 55 with a right margin of 5
    /// gives a width of 60. With no visible child, the size comes from Rectangle2I.Zero's corner.
    /// </summary>
    protected override void LayoutImpl()
    {
      UpdateLayout();
      if (autoSize)
      {
        var foundWidget = false;
        int minX = int.MaxValue;
        int minY = int.MaxValue;
        int maxX = int.MinValue;
        int maxY = int.MinValue;
        foreach (var widget in Children)
        {
          if (widget != null && widget.Visible)
          {
            foundWidget = true;
            Margin margin;
            widgetMargins.TryGetValue(widget, out margin);
            var widgetBounds = widget.Bounds;
            minX = Math.Min(minX, widgetBounds.X1 + margin.Left);
            minY = Math.Min(minY, widgetBounds.Y1 + margin.Top);
            maxX = Math.Max(maxX, widgetBounds.X2 + margin.Right);
            maxY = Math.Max(maxY, widgetBounds.Y2 + margin.Bottom);
          }
        }
        var stackBounds = foundWidget
        ? Rectangle2I.FromVertices(minX, minY, maxX, maxY)
        : Rectangle2I.Zero;
        Size = new Vector2I(stackBounds.X2, stackBounds.Y2);
      }
    }

    protected virtual void OnAutoSizeChanged(EventArgs e)
    {
      if (HasEventHandlers)
      {
        EventHandlers.Invoke(AutoSizeChangedEventKey, this, e);
      }
    }

    protected virtual void OnOrientationChanged(EventArgs e)
    {
      if (HasEventHandlers)
      {
        EventHandlers.Invoke(OrientationChangedEventKey, this, e);
      }
    }

    /// <summary>
    /// Works in two passes. The first sums the margins along the axis and the sizes of Fixed
    /// children, and counts the Flexible ones. The leftover space is split evenly with integer
    /// division, and any remainder stays unused. For a width of 300, one fixed child of 100,
    /// margins totalling 10 and two flexible children: (300-110)/2 = 95 each. With no leftover
    /// space, flexible children get 0.
    /// </summary>
    private void UpdateLayout()
    {
      var containerSize = BoundsField.Size;
      backgroundBox.Size = containerSize;

      int fixedSize = 0;
      int flexibleCount = 0;

      foreach (var widget in Children)
      {
        if (widget != null && widget.Visible)
        {
          Margin margin;
          if (widgetMargins.TryGetValue(widget, out margin))
          {
            switch (orientation)
            {
              case StackOrientation.Horizontal:
                fixedSize += margin.Left + margin.Right;
                break;
              case StackOrientation.Vertical:
                fixedSize += margin.Top + margin.Bottom;
                break;
            }
          }

          StackStyle stackStyle;
          if (widgetStackStyles.TryGetValue(widget, out stackStyle))
          {
            switch (stackStyle)
            {
              case StackStyle.Fixed:
                switch (orientation)
                {
                  case StackOrientation.Horizontal:
                    fixedSize += widget.Size.X;
                    break;
                  case StackOrientation.Vertical:
                    fixedSize += widget.Size.Y;
                    break;
                }
                break;
              case StackStyle.Flexible:
                flexibleCount++;
                break;
            }
          }
        }
      }

      int flexibleTotalSize = 0;
      switch (orientation)
      {
        case StackOrientation.Horizontal:
          flexibleTotalSize = containerSize.X - fixedSize;
          break;
        case StackOrientation.Vertical:
          flexibleTotalSize = containerSize.Y - fixedSize;
          break;
      }
      var flexibleWidgetSize = flexibleCount > 0 && flexibleTotalSize > 0
      ? flexibleTotalSize / flexibleCount
      : 0;

      // Second pass: places each styled child at the running stack position. The position advances
      // by widget.Size read after Bounds is assigned, so it uses whatever size the widget actually
      // took.
      int stackPosition = 0;
      foreach (var widget in Children)
      {
        if (widget != null && widget.Visible)
        {
          Margin margin;
          widgetMargins.TryGetValue(widget, out margin);

          StackStyle stackStyle;
          if (widgetStackStyles.TryGetValue(widget, out stackStyle))
          {
            switch (stackStyle)
            {
              case StackStyle.Fixed:
                switch (orientation)
                {
                  case StackOrientation.Horizontal:
                    stackPosition += margin.Left;
                    var fixedWidgetSizeH = widget.Size;
                    // A Fixed child keeps its own length along the axis. Across the axis it fills
                    // the panel minus its margins, except under AutoSize, where it keeps its own
                    // cross size so it can drive the panel's size.
                    widget.Bounds = new Rectangle2I(stackPosition, margin.Top, fixedWidgetSizeH.X, autoSize ? fixedWidgetSizeH.Y : containerSize.Y - (margin.Top + margin.Bottom));
                    stackPosition += widget.Size.X + margin.Right;
                    break;
                  case StackOrientation.Vertical:
                    stackPosition += margin.Top;
                    var fixedWidgetSizeV = widget.Size;
                    widget.Bounds = new Rectangle2I(margin.Left, stackPosition, autoSize ? fixedWidgetSizeV.X : containerSize.X - (margin.Left + margin.Right), fixedWidgetSizeV.Y);
                    stackPosition += widget.Size.Y + margin.Bottom;
                    break;
                }
                break;
              case StackStyle.Flexible:
                switch (orientation)
                {
                  case StackOrientation.Horizontal:
                    stackPosition += margin.Left;
                    // A Flexible child gets the shared length and always fills the cross axis
                    // minus its margins, even under AutoSize.
                    widget.Bounds = new Rectangle2I(stackPosition, margin.Top, flexibleWidgetSize, containerSize.Y - (margin.Top + margin.Bottom));
                    stackPosition += widget.Size.X + margin.Right;
                    break;
                  case StackOrientation.Vertical:
                    stackPosition += margin.Top;
                    widget.Bounds = new Rectangle2I(margin.Left, stackPosition, containerSize.X - (margin.Left + margin.Right), flexibleWidgetSize);
                    stackPosition += widget.Size.Y + margin.Bottom;
                    break;
                }
                break;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Base for one line of text. It stores 1-based logical and physical line numbers, a source
  /// string with a segment into it, a color and a font. Text is the segment's substring of the
  /// source, cached until the source or the segment is replaced.
  /// </summary>
  public abstract class TextBlockBoxBase : Box
  {
    private int lineNumber;
    private int physicalLineNumber;
    private string textSource;
    private TextSegment textSegment;
    private string text;
    private Rgba32Color textColor;
    private IFont font;

    protected TextBlockBoxBase(Widget owner)
    : base(owner)
    {
      ResetCore();
    }

    public int LineNumber
    {
      get { return lineNumber; }
      set
      {
        // Zero and negative line numbers throw, so both numbers stay at 1 or above.
        if (value <= 0)
        {
          throw new ArgumentOutOfRangeException("value");
        }

        if (value != lineNumber)
        {
          lineNumber = value;
          Invalidate();
        }
      }
    }

    public int PhysicalLineNumber
    {
      get { return physicalLineNumber; }
      set
      {
        if (value <= 0)
        {
          throw new ArgumentOutOfRangeException("value");
        }

        if (value != physicalLineNumber)
        {
          physicalLineNumber = value;
          Invalidate();
        }
      }
    }

    public string TextSource
    {
      // A null source reads as an empty string, which keeps the segment checks in Text off null.
      get { return textSource ?? string.Empty; }
      set
      {
        // String inequality compares contents, so assigning an equal string keeps the cached text
        // and does not invalidate.
        if (value != textSource)
        {
          textSource = value;
          text = null;
          Invalidate();
        }
      }
    }

    public TextSegment TextSegment
    {
      get { return textSegment; }
      set
      {
        if (value != textSegment)
        {
          textSegment = value;
          text = null;
          Invalidate();
        }
      }
    }

    public string Text
    {
      get
      {
        // The substring is taken only when the segment fits the source. When it does not, Text
        // reads as empty and nothing is cached, so the check runs again on the next read.
        if (text == null && textSegment.HasSubstring(TextSource))
        {
          text = textSegment.GetSubstring(TextSource);
        }

        return text ?? string.Empty;
      }
    }

    public Rgba32Color TextColor
    {
      get { return textColor; }
      set
      {
        if (value != textColor)
        {
          textColor = value;
          Invalidate();
        }
      }
    }

    public IFont Font
    {
      get { return font; }
      set
      {
        // The cast to object makes this a reference comparison, so a different font instance
        // counts as a change even if it would compare equal.
        if ((object)value != font)
        {
          font = value;
          Invalidate();
        }
      }
    }

    public override void Reset()
    {
      base.Reset();
      ResetCore();
    }

    /// <summary>
    /// Writes the fields directly instead of through the setters, so it raises no Invalidate and
    /// skips the range checks. The constructor and Reset share it.
    /// </summary>
    private void ResetCore()
    {
      lineNumber = 1;
      physicalLineNumber = 1;
      textSource = null;
      textSegment = default(TextSegment);
      textColor = Rgba32Colors.Black;
      font = null;
    }
  }

  public class TextBlockBox : TextBlockBoxBase
  {
    public TextBlockBox(Widget owner)
    : base(owner)
    {
    }

    /// <summary>
    /// Sets the text color, passes the box's Font to the canvas's text renderer when there is one,
    /// and draws Text at the box's screen location.
    /// </summary>
    public override void Draw(RenderingContext context)
    {
      var drawingContext = context as DefaultRenderingContext;
      if (drawingContext == null)
      {
        return;
      }

      var canvas = drawingContext.Canvas;
      if (canvas == null)
      {
        return;
      }

      canvas.SourceState.Color = TextColor;

      // Set the font
      var textRenderer = canvas.TextRenderer;
      if (textRenderer != null)
      {
        textRenderer.Font = Font;
      }

      canvas.DrawText(ScreenLocation, Text);
    }
  }
}
