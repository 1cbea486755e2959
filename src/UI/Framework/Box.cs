/*
 * Keeps a rectangular area that belongs to a Widget. It holds the area's local bounds, an optional
 * clipping rectangle and a clickable flag, and raises change events and mouse events for it. Each
 * setter does the same steps in order: it returns early if the value is unchanged, then stores the
 * value, calls a protected *Impl hook, raises the public event and asks for a repaint. Event
 * handlers sit in an EventHandlerManager that is only created when someone first subscribes. The
 * Perform* methods are the way in for mouse input: each runs its hook before raising its event.
 * Screen-coordinate results come from adding the owner's screen location to the local bounds.
 */
using System;
using CysaTor.Geometry;
using CysaTor.UI.Windows;

namespace CysaTor.UI.Framework
{
    /// <summary>
    /// 四角形の領域を表現するクラスです。
    /// </summary>
    public abstract class Box
    {
        /// <summary>
        /// ローカル座標での描画領域を表す変数です。
        /// </summary>
        protected Rectangle2I BoundsField;

        /// <summary>
        /// ローカル座標での描画クリッピング領域を表す変数です。
        /// </summary>
        protected Rectangle2I ClippingBoundsField;

        /// <summary>
        /// このボックスがマウスのクリック対象となるかどうかを表す変数です。
        /// </summary>
        protected bool ClickableField;

        /// <summary>
        /// Each event has its own key object, shared by all instances, and the handler list is
        /// looked up by this key. A box therefore needs just one manager field rather than one
        /// delegate field per event.
        /// </summary>
        private static readonly object LocationChangedEventKey = new object();
        private static readonly object SizeChangedEventKey = new object();
        private static readonly object ClippingBoundsChangedEventKey = new object();
        private static readonly object ClickableChangedEventKey = new object();
        private static readonly object MouseEnterEventKey = new object();
        private static readonly object MouseLeaveEventKey = new object();
        private static readonly object MouseMoveEventKey = new object();
        private static readonly object MouseDownEventKey = new object();
        private static readonly object MouseUpEventKey = new object();
        private static readonly object MouseClickEventKey = new object();
        private static readonly object MouseWheelEventKey = new object();

        /// <summary>
        /// Stays null until an add accessor or the EventHandlers getter creates it.
        /// HasEventHandlers tests this field directly, so raising an event on a box with no
        /// subscribers allocates nothing.
        /// </summary>
        private EventHandlerManager eventHandlers;
        /// <summary>
        /// Backing field for MouseHovered. PerformMouseEnter sets it to true and PerformMouseLeave
        /// sets it to false.
        /// </summary>
        private bool mouseHovered;

        /// <summary>
        /// ボックス上の描画を行います。
        /// </summary>
        /// <param name="context">レンダリングコンテキスト。</param>
        public abstract void Draw(RenderingContext context);

        #region EventHandling

        /// <summary>
        /// <see cref="Box" />のローカル座標で保持されている位置が変更されたときに発生します。
        /// </summary>
        public event EventHandler LocationChanged
        {
            // Going through the EventHandlers getter rather than the field creates the manager on
            // the first subscription; every add and remove accessor below does the same. Removing
            // a handler from a box that never had one therefore also creates the manager.
            add
            {
                EventHandlers.AttachHandler(LocationChangedEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(LocationChangedEventKey, value);
            }
        }
        /// <summary>
        /// <see cref="Box" />のローカル座標で保持されているサイズが変更されたときに発生します。
        /// </summary>
        public event EventHandler SizeChanged
        {
            add
            {
                EventHandlers.AttachHandler(SizeChangedEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(SizeChangedEventKey, value);
            }
        }
        /// <summary>
        /// <see cref="Box" />のローカル座標で保持されている描画クリッピング領域が変更されたときに発生します。
        /// </summary>
        public event EventHandler ClippingBoundsChanged
        {
            add
            {
                EventHandlers.AttachHandler(ClippingBoundsChangedEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(ClippingBoundsChangedEventKey, value);
            }
        }
        /// <summary>
        /// <see cref="Box" />のクリック対象となるかどうかを表すプロパティが変更されたときに発生します。
        /// </summary>
        public event EventHandler ClickableChanged
        {
            add
            {
                EventHandlers.AttachHandler(ClickableChangedEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(ClickableChangedEventKey, value);
            }
        }

        /// <summary>
        /// マウスのポインタがコントロール内に入ったときに発生します。
        /// </summary>
        public event EventHandler MouseEnter
        {
            add
            {
                EventHandlers.AttachHandler(MouseEnterEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(MouseEnterEventKey, value);
            }
        }
        /// <summary>
        /// マウスのポインタがコントロール内から出たときに発生します。
        /// </summary>
        public event EventHandler MouseLeave
        {
            add
            {
                EventHandlers.AttachHandler(MouseLeaveEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(MouseLeaveEventKey, value);
            }
        }
        /// <summary>
        /// マウスのポインタがコントロール内で移動したときに発生します。
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseMove
        {
            add
            {
                EventHandlers.AttachHandler(MouseMoveEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(MouseMoveEventKey, value);
            }
        }
        /// <summary>
        /// マウスのポインタがコントロール内にあるときに、マウスのボタンが押されたときに発生します。
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseDown
        {
            add
            {
                EventHandlers.AttachHandler(MouseDownEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(MouseDownEventKey, value);
            }
        }
        /// <summary>
        /// マウスのポインタがコントロール内にあるときに、マウスのボタンが離されたときに発生します。
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseUp
        {
            add
            {
                EventHandlers.AttachHandler(MouseUpEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(MouseUpEventKey, value);
            }
        }
        /// <summary>
        /// コントロールをクリックしたときに発生します。
        /// </summary>
        public event EventHandler<MouseClickEventArgs> MouseClick
        {
            add
            {
                EventHandlers.AttachHandler(MouseClickEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(MouseClickEventKey, value);
            }
        }
        /// <summary>
        /// コントロールがフォーカスを持っているときに、マウスホイールが動かされると発生します。
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseWheel
        {
            add
            {
                EventHandlers.AttachHandler(MouseWheelEventKey, value);
            }
            remove
            {
                EventHandlers.DetachHandler(MouseWheelEventKey, value);
            }
        }
        #endregion

        /// <summary>
        /// <see cref="Box" />クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="owner">所有ウィジェット。</param>
        /// <exception cref="ArgumentNullException"><paramref name="owner" />が<see langword="null" />です。</exception>
        protected Box(Widget owner)
        {
            // Owner must never be null, because ScreenLocation, ScreenBounds, ScreenClippedBounds
            // and Invalidate all dereference it without a check.
            if (owner == null)
                throw new ArgumentNullException("owner");

            Owner = owner;
        }

        /// <summary>
        /// 所有ウィジェットを取得します。
        /// </summary>
        public Widget Owner
        {
            get;
            private set;
        }
        /// <summary>
        /// 位置を設定または取得します。
        /// </summary>
        public Vector2I Location
        {
            get
            {
                return BoundsField.Location;
            }
            set
            {
                // Setting the current value again does nothing at all: no hook call, no
                // LocationChanged event and no repaint request.
                if (value != BoundsField.Location)
                {
                    BoundsField.Location = value;
                    // The subclass hook runs before the public event, so an override can update
                    // its own derived state before any subscriber looks at the box.
                    LocationChangedImpl();

                    OnLocationChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// サイズを設定または取得します。
        /// </summary>
        public Vector2I Size
        {
            get
            {
                return BoundsField.Size;
            }
            set
            {
                if (value != BoundsField.Size)
                {
                    BoundsField.Size = value;
                    SizeChangedImpl();

                    OnSizeChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// 領域を取得または設定します。
        /// </summary>
        public Rectangle2I Bounds
        {
            get
            {
                return BoundsField;
            }
            set
            {
                // The new rectangle is applied through the Location and Size setters, so each part
                // raises its own event only if that part changed. If both parts differ,
                // LocationChanged fires before SizeChanged and Invalidate is called twice.
                if (value != BoundsField)
                {
                    Location = value.Location;
                    Size = value.Size;
                }
            }
        }
        /// <summary>
        /// 描画クリッピング領域を取得または設定します。
        /// </summary>
        public Rectangle2I ClippingBounds
        {
            get
            {
                return ClippingBoundsField;
            }
            set
            {
                if (value != ClippingBoundsField)
                {
                    ClippingBoundsField = value;
                    ClippingBoundsChangedImpl();

                    OnClippingBoundsChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// 描画クリッピング領域を考慮した実際の領域を取得します。
        /// </summary>
        public Rectangle2I ClippedBounds
        {
            get
            {
                // An empty clipping rectangle means "no clipping", and the full bounds are
                // returned. Otherwise the result is the overlap of the two rectangles. For
                // example, bounds spanning x 0 to 100 with clipping spanning x 20 to 50 give a
                // result spanning x 20 to 50.
                if (ClippingBoundsField.IsEmpty)
                    return BoundsField;
                else
                    return Rectangle2I.CreateIntersection(BoundsField, ClippingBoundsField);
            }
        }
        /// <summary>
        /// スクリーン座標での位置を取得します。
        /// </summary>
        public Vector2I ScreenLocation
        {
            get
            {
                // The local position is moved by the owner's screen position. For example, an
                // owner at (100, 40) and a box at (5, 5) give (105, 45).
                return Owner.ScreenLocation + BoundsField.Location;
            }
        }
        /// <summary>
        /// スクリーン座標での領域を取得します。
        /// </summary>
        public Rectangle2I ScreenBounds
        {
            get
            {
                // The size stays as it is; only the location is moved by the owner's screen
                // location.
                Rectangle2I bounds = BoundsField;
                bounds.Location += Owner.ScreenLocation;
                return bounds;
            }
        }
        /// <summary>
        /// スクリーン座標での描画クリッピング領域を考慮した実際の領域を取得します。
        /// </summary>
        public Rectangle2I ScreenClippedBounds
        {
            get
            {
                // The locally clipped bounds are moved into screen space and then cut to the
                // owner's own clipped screen area. The result therefore never extends past the
                // part of the owner that is visible.
                Rectangle2I bounds = ClippedBounds;
                bounds.Location += Owner.ScreenLocation;
                bounds.Intersect(Owner.ScreenClippedBounds);
                return bounds;
            }
        }
        /// <summary>
        /// クリック対象となるかどうかを設定または取得します。
        /// </summary>
        public bool Clickable
        {
            get
            {
                return ClickableField;
            }
            set
            {
                if (value != ClickableField)
                {
                    ClickableField = value;
                    ClickableChangedImpl();

                    OnClickableChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// 再描画を要求した回数を取得します。
        /// </summary>
        public int InvalidateCount
        {
            // Goes up by one on every Invalidate call, including the calls made by property
            // setters and hover changes. It also counts calls made while no screen is attached.
            get;
            private set;
        }
        /// <summary>
        /// マウスポインタがボックス上に来ているかどうかを設定または取得します。
        /// </summary>
        public bool MouseHovered
        {
            get
            {
                return mouseHovered;
            }
            set
            {
                // Changing the hover state only asks for a repaint. The MouseEnter and MouseLeave
                // events are raised by the Perform methods, not by this setter.
                if (value != mouseHovered)
                {
                    mouseHovered = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// <see cref="EventHandlers" />が正当な参照であるかどうかを示す値を取得します。
        /// </summary>
        protected bool HasEventHandlers
        {
            get
            {
                return eventHandlers != null;
            }
        }
        /// <summary>
        /// イベントハンドラを保持する<see cref="EventHandlerManager" />を取得します。
        /// </summary>
        protected EventHandlerManager EventHandlers
        {
            get
            {
                // The manager is created on first access, so subclasses that read this property
                // will also create it. Code that only wants to check whether handlers exist should
                // test HasEventHandlers instead.
                if (eventHandlers == null)
                    eventHandlers = new EventHandlerManager();

                return eventHandlers;
            }
        }

        /// <summary>
        /// ボックスの状態をリセットします。
        /// </summary>
        public virtual void Reset()
        {
            // These go through the public setters, so each value that actually changes raises its
            // change event and calls Invalidate.
            Bounds = Rectangle2I.Zero;
            ClippingBounds = Rectangle2I.Zero;
            Clickable = false;

            // The counter is cleared before the hover change and the final Invalidate. After Reset
            // it is 1 if the box was not hovered and 2 if it was.
            InvalidateCount = 0;
            MouseHovered = false;

            Invalidate();
        }
        /// <summary>
        /// スクリーン座標で領域全体の再描画を要求します。
        /// </summary>
        public void Invalidate()
        {
            // An empty rectangle is used as the signal to repaint the whole screen rather than a
            // region.
            Invalidate(Rectangle2I.Zero);
        }
        /// <summary>
        /// スクリーン座標で指定された領域の再描画を要求します。
        /// </summary>
        /// <param name="bounds">再描画する領域。</param>
        public void Invalidate(Rectangle2I bounds)
        {
            // The count is taken before the screen check, so it goes up even when no screen is
            // reachable.
            InvalidateCount++;

            // The screen is reached through the owner's root. When that is null, nothing is
            // repainted and only the counter changes.
            WidgetScreen viewport = Owner.Root.Screen;
            if (viewport != null)
            {
                // An empty region repaints the whole screen. A non-empty region is moved by the
                // owner's screen location before it is passed on, so it is read as relative to the
                // owner. For example, a region at (2, 3) with the owner at (100, 40) repaints at
                // (102, 43).
                if (bounds.IsEmpty)
                {
                    viewport.Invalidate();
                }
                else
                {
                    bounds.Location += Owner.ScreenLocation;
                    viewport.InvalidateVisual(bounds);
                }
            }
        }

        /// <summary>
        /// The hover state is set first, which may trigger a repaint, then the hook runs, then the
        /// event is raised. The enter and leave events are always raised through their On* method,
        /// which skips work when there is no manager.
        /// </summary>
        public void PerformMouseEnter()
        {
            MouseHovered = true;
            MouseEnterImpl();

            OnMouseEnter(EventArgs.Empty);
        }
        public void PerformMouseLeave()
        {
            MouseHovered = false;
            MouseLeaveImpl();

            OnMouseLeave(EventArgs.Empty);
        }
        /// <summary>
        /// The subclass hook always runs. The argument object is only built when a handler is
        /// registered for this event.
        /// </summary>
        public void PerformMouseMove(Vector2I point)
        {
            MouseMoveImpl(point);

            // HasEventHandlers is tested first because reading EventHandlers on its own would
            // create the manager just to find it empty. The same check guards every Perform method
            // below.
            if (HasEventHandlers && EventHandlers.HasHandler(MouseMoveEventKey))
                OnMouseMove(new MouseEventArgs(point));
        }
        public void PerformMouseDown(Vector2I point, MouseButton button)
        {
            MouseDownImpl(point, button);

            if (HasEventHandlers && EventHandlers.HasHandler(MouseDownEventKey))
                OnMouseDown(new MouseEventArgs(point, button));
        }
        public void PerformMouseUp(Vector2I point, MouseButton button)
        {
            MouseUpImpl(point, button);

            if (HasEventHandlers && EventHandlers.HasHandler(MouseUpEventKey))
                OnMouseUp(new MouseEventArgs(point, button));
        }
        public void PerformMouseClick(Vector2I point, MouseButton button, int clickCount)
        {
            MouseClickImpl(point, button, clickCount);

            if (HasEventHandlers && EventHandlers.HasHandler(MouseClickEventKey))
                OnMouseClick(new MouseClickEventArgs(point, button, clickCount));
        }
        public void PerformMouseWheel(Vector2I point, int notches)
        {
            MouseWheelImpl(point, notches);

            if (HasEventHandlers && EventHandlers.HasHandler(MouseWheelEventKey))
                OnMouseWheel(new MouseEventArgs(point, notches));
        }

        /// <summary>
        /// The *Impl hooks are empty by default. Subclasses override them to react to a change or
        /// mouse input before the public event is raised.
        /// </summary>
        protected virtual void LocationChangedImpl()
        {
        }
        protected virtual void SizeChangedImpl()
        {
        }
        protected virtual void ClippingBoundsChangedImpl()
        {
        }
        protected virtual void ClickableChangedImpl()
        {
        }
        protected virtual void MouseEnterImpl()
        {
        }
        protected virtual void MouseLeaveImpl()
        {
        }
        protected virtual void MouseMoveImpl(Vector2I point)
        {
        }
        protected virtual void MouseDownImpl(Vector2I point, MouseButton button)
        {
        }
        protected virtual void MouseUpImpl(Vector2I point, MouseButton button)
        {
        }
        protected virtual void MouseClickImpl(Vector2I point, MouseButton button, int clickCount)
        {
        }
        protected virtual void MouseWheelImpl(Vector2I point, int notches)
        {
        }

        /// <summary>
        /// Each On* method raises its event only when the manager exists. An override that does not
        /// call the base method stops that event from reaching its subscribers.
        /// </summary>
        protected virtual void OnLocationChanged(EventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(LocationChangedEventKey, this, e);
        }
        protected virtual void OnSizeChanged(EventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(SizeChangedEventKey, this, e);
        }
        protected virtual void OnClippingBoundsChanged(EventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(ClippingBoundsChangedEventKey, this, e);
        }
        protected virtual void OnClickableChanged(EventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(ClickableChangedEventKey, this, e);
        }
        protected virtual void OnMouseEnter(EventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(MouseEnterEventKey, this, e);
        }
        protected virtual void OnMouseLeave(EventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(MouseLeaveEventKey, this, e);
        }
        protected virtual void OnMouseMove(MouseEventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(MouseMoveEventKey, this, e);
        }
        protected virtual void OnMouseDown(MouseEventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(MouseDownEventKey, this, e);
        }
        protected virtual void OnMouseUp(MouseEventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(MouseUpEventKey, this, e);
        }
        protected virtual void OnMouseClick(MouseClickEventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(MouseClickEventKey, this, e);
        }
        protected virtual void OnMouseWheel(MouseEventArgs e)
        {
            if (HasEventHandlers)
                EventHandlers.Invoke(MouseWheelEventKey, this, e);
        }
    }
}
