using System;
using System.Collections.Generic;
using System.Linq;
using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.UI.Windows;

namespace CysaTor.UI.Framework
{
    /// <summary>
    /// Represents a screen that hosts a tree of widgets, dispatches input
    /// to their boxes and requests repainting of changed regions.
    /// </summary>
    public class WidgetScreen
    {
        #region Private

        /// <summary>
        /// Snapshot of a visual box from the previous update, compared with the next update to
        /// decide which screen areas to repaint.
        /// </summary>
        class VisualBoxEntry
        {
            public Rectangle2I ClippedBoundsOnScreen { get; set; }
            public int InvalidateCount { get; set; }
        }

        private LockableAction updateAction = null;
        private LockableAction paintAction = null;
        private LockCounter boxUpdating = new LockCounter();
        private Queue<Box> visualBoxQueue = new Queue<Box>();
        private Box[] visualBoxList = null;
        private Stack<Box> windowBoxStack = new Stack<Box>();
        private Box[] windowBoxList = null;
        private Dictionary<Box, Rectangle2I> boxClippedBounds =
            new Dictionary<Box, Rectangle2I>();
        private Dictionary<Box, VisualBoxEntry> oldVisualBoxEntries =
            new Dictionary<Box, VisualBoxEntry>();
        private BoundsList paintingBoundsList = new BoundsList();
        private Box lastMouseMoveBox = null;
        private Widget lastMouseMoveWidget = null;
        private Box lastMouseDownBox = null;
        private Widget lastMouseDownWidget = null;
        private MouseButton lastMouseDownButton = MouseButton.Primary;
        private int lastMouseDownTickCount;
        private int lastMouseUpTickCount;
        private MouseButtons currentMouseClickButtons = MouseButtons.None;
        private int currentMouseClickCount = 0;
        
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetScreen"/>
        /// class.
        /// </summary>
        public WidgetScreen()
        {
            updateAction = new LockableAction(UpdateCore);
            paintAction = new LockableAction(PerformPaint);
        }



        #region Events

        private Vector2I size;

        /// <summary>
        /// Occurs after <see cref="Size"/> changes.
        /// </summary>
        public event EventHandler SizeChanged;



        private Widget rootWidget = null;

        /// <summary>
        /// Occurs after <see cref="RootWidget"/> changes.
        /// </summary>
        public event EventHandler RootWidgetChanged;

        /// <summary>
        /// Occurs before <see cref="FocusedWidget"/> changes.
        /// </summary>
        public event EventHandler FocusedWidgetChanging;

        /// <summary>
        /// Occurs after <see cref="FocusedWidget"/> changes.
        /// </summary>
        public event EventHandler FocusedWidgetChanged;



        private Widget focusedWidget = null;

        /// <summary>
        /// Occurs before <see cref="MouseHoveredBox"/> changes.
        /// </summary>
        public event EventHandler MouseHoveredBoxChanging;

        /// <summary>
        /// Occurs after <see cref="MouseHoveredBox"/> changes.
        /// </summary>
        public event EventHandler MouseHoveredBoxChanged;

        /// <summary>
        /// Occurs before <see cref="MouseHoveredWidget"/> changes.
        /// </summary>
        public event EventHandler MouseHoveredWidgetChanging;

        /// <summary>
        /// Occurs after <see cref="MouseHoveredWidget"/> changes.
        /// </summary>
        public event EventHandler MouseHoveredWidgetChanged;



        private Box mouseHoveredBox = null;
        private Widget mouseHoveredWidget = null;

        /// <summary>
        /// Occurs before <see cref="MouseCapturedBox"/> changes.
        /// </summary>
        public event EventHandler MouseCapturedBoxChanging;

        /// <summary>
        /// Occurs after <see cref="MouseCapturedBox"/> changes.
        /// </summary>
        public event EventHandler MouseCapturedBoxChanged;

        /// <summary>
        /// Occurs before <see cref="MouseCapturedWidget"/> changes.
        /// </summary>
        public event EventHandler MouseCapturedWidgetChanging;

        /// <summary>
        /// Occurs after <see cref="MouseCapturedWidget"/> changes.
        /// </summary>
        public event EventHandler MouseCapturedWidgetChanged;



        private Box mouseCapturedBox = null;
        private Widget mouseCapturedWidget = null;

        /// <summary>
        /// Occurs when this screen needs repainting.
        /// </summary>
        public event EventHandler<PaintEventArgs> Paint;

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the size of this screen.
        /// </summary>
        public Vector2I Size
        {
            get { return size; }
            set
            {
                if (value != size)
                {
                    size = value;
                    OnSizeChanged(EventArgs.Empty);
                    UpdateRootWidgetBounds();
                }
            }
        }

        /// <summary>
        /// Gets/sets the owner of the boxes of this screen.
        /// </summary>
        public Widget RootWidget
        {
            get { return rootWidget; }
            set
            {
                if (value != rootWidget)
                {
                    // Only a widget that is its own root can be attached, so the screen always
                    // holds the top of a tree.
                    if (value != null && value.Root != value)
                    {
                        throw new ArgumentException(
                            "Value must be a root element.", "value");
                    }
                    var oldWidget = rootWidget;
                    var newWidget = rootWidget = value;
                    if (oldWidget != null)
                    {
                        oldWidget.Screen = null;
                    }
                    if (newWidget != null)
                    {
                        newWidget.Screen = this;
                    }
                    OnRootWidgetChanged(EventArgs.Empty);
                    UpdateRootWidgetBounds();
                }
            }
        }

        /// <summary>
        /// Gets/sets the widget this screen sends inputs to.
        /// </summary>
        public Widget FocusedWidget
        {
            get { return focusedWidget; }
            set
            {
                // Setting a widget that cannot take focus is ignored, not rejected, and the
                // current focus stays unchanged.
                if (value != null && !value.Focusable)
                {
                    return;
                }
                if (value != focusedWidget)
                {
                    SuspendUpdate();
                    try
                    {
                        OnFocusedWidgetChanging(EventArgs.Empty);
                        focusedWidget = value;
                        OnFocusedWidgetChanged(EventArgs.Empty);
                    }
                    finally
                    {
                        ResumeUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the visual box the mouse is hovering over.
        /// </summary>
        public Box MouseHoveredBox
        {
            get { return mouseHoveredBox; }
            private set
            {
                if (value != mouseHoveredBox)
                {
                    SuspendUpdate();
                    try
                    {
                        OnMouseHoveredBoxChanging(EventArgs.Empty);
                        mouseHoveredBox = value;
                        OnMouseHoveredBoxChanged(EventArgs.Empty);
                    }
                    finally
                    {
                        ResumeUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the widget the mouse is hovering over.
        /// </summary>
        public Widget MouseHoveredWidget
        {
            get { return mouseHoveredWidget; }
            private set
            {
                if (value != mouseHoveredWidget)
                {
                    SuspendUpdate();
                    try
                    {
                        OnMouseHoveredWidgetChanging(EventArgs.Empty);
                        mouseHoveredWidget = value;
                        OnMouseHoveredWidgetChanged(EventArgs.Empty);
                    }
                    finally
                    {
                        ResumeUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets the visual box which has the mouse captured.
        /// </summary>
        public Box MouseCapturedBox
        {
            get { return mouseCapturedBox; }
            set
            {
                if (value != mouseCapturedBox)
                {
                    SuspendUpdate();
                    try
                    {
                        OnMouseCapturedBoxChanging(EventArgs.Empty);
                        mouseCapturedBox = value;
                        OnMouseCapturedBoxChanged(EventArgs.Empty);
                        // The captured widget always follows the captured box's owner, which is
                        // why its setter is private.
                        MouseCapturedWidget = (value != null)
                            ? value.Owner : null;
                    }
                    finally
                    {
                        ResumeUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets the widget which has the mouse captured.
        /// </summary>
        public Widget MouseCapturedWidget
        {
            get { return mouseCapturedWidget; }
            private set
            {
                if (value != mouseCapturedWidget)
                {
                    SuspendUpdate();
                    try
                    {
                        OnMouseCapturedWidgetChanging(EventArgs.Empty);
                        mouseCapturedWidget = value;
                        OnMouseCapturedWidgetChanged(EventArgs.Empty);
                    }
                    finally
                    {
                        ResumeUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Must be zero or more. Zero means any measurable gap between presses ends a multi-click.
        /// </summary>
        private int doubleClickMilliseconds = 250;

        /// <summary>
        /// Gets/sets the maximum time in milliseconds that must elapse to
        /// consider a click not a double-click.
        /// </summary>
        public int DoubleClickMilliseconds
        {
            get { return doubleClickMilliseconds; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                doubleClickMilliseconds = value;
            }
        }
        #endregion

        /// <summary>
        /// Suspends widget box updates.
        /// </summary>
        public void SuspendUpdate()
        {
            updateAction.Suspend();
            paintAction.Suspend();
        }

        /// <summary>
        /// Resumes widget box updates.
        /// </summary>
        public void ResumeUpdate()
        {
            paintAction.Resume();
            updateAction.Resume();
        }

        /// <summary>
        /// Forces any pending updates to be performed.
        /// </summary>
        public void Update()
        {
            updateAction.Execute();
            paintAction.Execute();
        }

        /// <summary>
        /// Attempts to find a visible and clickable visual box that
        /// contains a screen coordinate.
        /// </summary>
        /// <param name="point">The screen coordinate.</param>
        /// <returns>The found visual box or null.</returns>
        public Box FindBox(Vector2I point)
        {
            return FindBox(point, WidgetAttributes.All);
        }

        /// <summary>
        /// Attempts to find a visible visual box that contains a screen
        /// coordinate and a specified attribute.
        /// </summary>
        /// <param name="point">The screen coordinate.</param>
        /// <param name="attributes">The search attributes.</param>
        /// <returns>The found visual box or null.</returns>
        public Box FindBox(Vector2I point, WidgetAttributes attributes)
        {
            if (windowBoxList != null)
            {
                foreach (Box box in windowBoxList)
                {
                    Widget owner = box.Owner;
                    // Every box in windowBoxList was added to boxClippedBounds during the same
                    // update, so this lookup does not fail.
                    var bounds = boxClippedBounds[box];
                    // A pop count above zero only means the owner has at least one of the
                    // requested attributes, not all of them.
                    if (bounds.ContainsRef(ref point) &&
                        owner != null &&
                        BitHelper.GetPopCount((int)owner.Attributes &
                        (int)attributes) > 0)
                    {
                        return box;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Registers a noninteractive visual box with this screen.
        /// </summary>
        /// <param name="box">The visual box.</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="box"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///   Cannot call this method directly.
        /// </exception>
        public void AttachBox(Box box)
        {
            AssertCanUpdateBoxList();
            if (box == null)
            {
                throw new ArgumentNullException("box");
            }
            AttachBoxCore(box);
        }

        /// <summary>
        /// Registers noninteractive visual boxes with this screen.
        /// </summary>
        /// <param name="boxes">The list of visual boxes.</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="boxes"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///   Cannot call this method directly.
        /// </exception>
        public void AttachBoxes(IEnumerable<Box> boxes)
        {
            AssertCanUpdateBoxList();
            if (boxes == null)
            {
                throw new ArgumentNullException("boxes");
            }
            // Null entries are skipped silently instead of throwing.
            foreach (Box box in boxes.FindAll(box => box != null))
            {
                AttachBoxCore(box);
            }
        }

        /// <summary>
        /// Forces this screen to repaint the entire region.
        /// </summary>
        public void Invalidate()
        {
            updateAction.Execute();
            InvalidateVisual(new Rectangle2I(size));
        }

        /// <summary>
        /// Forces this screen to repaint the specified region.
        /// </summary>
        /// <param name="bounds">The bounds to repaint.</param>
        public void Invalidate(Rectangle2I bounds)
        {
            updateAction.Execute();
            InvalidateVisual(bounds);
        }

        /// <summary>
        /// Signals that a bounding region is visually invalidated.
        /// </summary>
        /// <param name="bounds">The invalidated bounds.</param>
        public void InvalidateVisual(Rectangle2I bounds)
        {
            // Invalidated areas are clipped to the screen, so anything fully off-screen is dropped
            // before a repaint is requested.
            bounds.Intersect(new Rectangle2I(size));
            if (bounds.IsEmpty)
            {
                return;
            }
            paintingBoundsList.Combine(bounds);
            paintAction.Execute();
        }

        /// <summary>
        /// Renders this widget screen.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="context"/> is null.
        /// </exception>
        public void Draw(RenderingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (visualBoxList != null)
            {
                var paintingBounds = context.PaintingBounds;
                foreach (Box box in visualBoxList)
                {
                    // The clip is the box's clipped bounds from the last update, so a box cannot
                    // draw outside its own area.
                    var bounds = boxClippedBounds[box];
                    if (bounds.IntersectsRef(ref paintingBounds))
                    {
                        context.ClippingBounds = bounds;
                        context.EnterDraw();
                        try
                        {
                            box.Draw(context);
                        }
                        finally
                        {
                            context.ExitDraw();
                        }
                    }
                }
            }
        }

        #region Event propagation

        /// <summary>
        /// Performs a key down event.
        /// </summary>
        /// <param name="keyCode">The key code.</param>
        public void PerformKeyDown(KeyCode keyCode)
        {
            if (rootWidget == null)
            {
                return;
            }
            SuspendUpdate();
            try
            {
                // The key is dropped if the focused widget is no longer in the current root's
                // tree, for example after the root changed.
                if (focusedWidget != null &&
                    rootWidget.Contains(focusedWidget))
                {
                    focusedWidget.PerformKeyDown(keyCode);
                }
            }
            finally
            {
                ResumeUpdate();
            }
        }

        /// <summary>
        /// Performs a key up event.
        /// </summary>
        /// <param name="keyCode">The key code.</param>
        public void PerformKeyUp(KeyCode keyCode)
        {
            if (rootWidget == null)
            {
                return;
            }
            SuspendUpdate();
            try
            {
                if (focusedWidget != null &&
                    rootWidget.Contains(focusedWidget))
                {
                    focusedWidget.PerformKeyUp(keyCode);
                }
            }
            finally
            {
                ResumeUpdate();
            }
        }

        /// <summary>
        /// Performs a key input event.
        /// </summary>
        /// <param name="keyChar">The typed character.</param>
        public void PerformKeyPress(char keyChar)
        {
            if (rootWidget == null)
            {
                return;
            }
            SuspendUpdate();
            try
            {
                if (focusedWidget != null &&
                    rootWidget.Contains(focusedWidget))
                {
                    focusedWidget.PerformKeyPress(keyChar);
                }
            }
            finally
            {
                ResumeUpdate();
            }
        }

        /// <summary>
        /// Performs a mouse move event.
        /// </summary>
        /// <param name="point">The mouse position in screen coordinates.</param>
        public void PerformMouseMove(Vector2I point)
        {
            if (rootWidget == null)
            {
                return;
            }
            // While the mouse is captured, the captured box and widget receive every move, even
            // when the pointer is outside them.
            Box targetBox = mouseCapturedBox ?? FindBox(point);
            Widget targetWidget = mouseCapturedWidget ??
                ((targetBox != null) ? targetBox.Owner : null);
            SuspendUpdate();
            try
            {
                // Leave is raised on the old targets before enter is raised on the new ones. Boxes
                // and widgets are compared separately, but both sides are notified whenever either
                // one changes.
                if (targetBox != lastMouseMoveBox ||
                    targetWidget != lastMouseMoveWidget)
                {
                    if (lastMouseMoveBox != null)
                    {
                        lastMouseMoveBox.PerformMouseLeave();
                    }
                    if (lastMouseMoveWidget != null)
                    {
                        lastMouseMoveWidget.PerformMouseLeave();
                    }
                    lastMouseMoveBox = targetBox;
                    lastMouseMoveWidget = targetWidget;
                    if (lastMouseMoveBox != null)
                    {
                        lastMouseMoveBox.PerformMouseEnter();
                    }
                    if (lastMouseMoveWidget != null)
                    {
                        lastMouseMoveWidget.PerformMouseEnter();
                    }
                }

                MouseHoveredBox = targetBox;
                MouseHoveredWidget = targetWidget;

                if (targetBox != null && targetWidget != null)
                {
                    // Widgets get points relative to their own screen location, and boxes get
                    // points relative to their location inside the widget.
                    var relativePoint = point - targetWidget.ScreenLocation;

                    targetBox.PerformMouseMove(relativePoint - targetBox.Location);
                    targetWidget.PerformMouseMove(targetBox, relativePoint);
                }
            }
            finally
            {
                ResumeUpdate();
            }
        }

        /// <summary>
        /// Performs a mouse down event.
        /// </summary>
        /// <param name="point">The mouse position in screen coordinates.</param>
        /// <param name="button">The pressed button.</param>
        public void PerformMouseDown(Vector2I point, MouseButton button)
        {
            if (rootWidget == null)
            {
                return;
            }
            Box targetBox = FindBox(point);
            Widget targetWidget = (targetBox != null)
                ? targetBox.Owner : null;
            if (targetWidget == null)
            {
                return;
            }
            SuspendUpdate();
            try
            {
                var relativePoint = point - targetWidget.ScreenLocation;

                targetBox.PerformMouseDown(
                    relativePoint - targetBox.Location, button);
                targetWidget.PerformMouseDown(targetBox, relativePoint, button);

                // Focus follows the topmost focusable box under the pointer. Clicking anywhere
                // that is not focusable sets focus to null, because the setter accepts null.
                var focusableBox = FindBox(point, WidgetAttributes.Focusable);
                FocusedWidget =
                    (focusableBox != null) ? focusableBox.Owner : null;

                // The click count restarts when the box, widget or button differs from the
                // previous press, so a multi-click only counts repeated presses on the same target
                // with the same button.
                if (targetBox != lastMouseDownBox)
                {
                    currentMouseClickCount = 0;
                }
                lastMouseDownBox = targetBox;

                if (targetWidget != lastMouseDownWidget)
                {
                    currentMouseClickCount = 0;
                }
                lastMouseDownWidget = targetWidget;

                if (button != lastMouseDownButton)
                {
                    currentMouseClickCount = 0;
                }
                lastMouseDownButton = button;

                int time = Environment.TickCount;

                // The gap is measured from the last release to this press. A gap longer than
                // DoubleClickMilliseconds starts a new click sequence.
                if (currentMouseClickCount > 0 &&
                    time - lastMouseUpTickCount > doubleClickMilliseconds)
                {
                    currentMouseClickCount = 0;
                }
                lastMouseDownTickCount = time;
                currentMouseClickButtons = MouseButtonHelper
                    .AttachButton(currentMouseClickButtons, button);
            }
            finally
            {
                ResumeUpdate();
            }
        }

        /// <summary>
        /// Performs a mouse up event.
        /// </summary>
        /// <param name="point">The mouse position in screen coordinates.</param>
        /// <param name="button">The released button.</param>
        public void PerformMouseUp(Vector2I point, MouseButton button)
        {
            if (rootWidget == null)
            {
                return;
            }
            Box targetBox = FindBox(point);
            Widget targetWidget = (targetBox != null)
                ? targetBox.Owner : null;

            //  Always send the event to the original mouse down target.
            Box sendBox = lastMouseDownBox ?? targetBox;
            Widget sendWidget = lastMouseDownWidget ?? targetWidget;
            if (sendBox == null || sendWidget == null)
            {
                return;
            }
            SuspendUpdate();
            try
            {
                var relativePoint = point - sendWidget.ScreenLocation;

                sendBox.PerformMouseUp(
                    relativePoint - sendBox.Location, button);
                sendWidget.PerformMouseUp(sendBox, relativePoint, button);

                if (button != lastMouseDownButton)
                {
                    currentMouseClickCount = 0;
                }
                int time = Environment.TickCount;

                // A press held longer than DoubleClickMilliseconds resets the count, so a slow
                // press and release does not continue a multi-click.
                if (time - lastMouseDownTickCount > doubleClickMilliseconds)
                {
                    currentMouseClickCount = 0;
                }
                lastMouseUpTickCount = time;

                // A click is raised only if the release lands on the same box as the press and
                // this button was recorded as pressed. The count then gives 1 for a single click,
                // 2 for a double click, and so on.
                if (targetBox != null &&
                    targetBox == lastMouseDownBox &&
                    MouseButtonHelper.Contains(
                        currentMouseClickButtons, button))
                {
                    ++currentMouseClickCount;
                    sendBox.PerformMouseClick(relativePoint - sendBox.Location,
                        button, currentMouseClickCount);
                    sendWidget.PerformMouseClick(sendBox, relativePoint,
                        button, currentMouseClickCount);
                }
                currentMouseClickButtons = MouseButtonHelper
                    .DetachButton(currentMouseClickButtons, button);
            }
            finally
            {
                ResumeUpdate();
            }
        }

        /// <summary>
        /// Performs a mouse wheel event.
        /// </summary>
        /// <param name="point">The mouse position in screen coordinates.</param>
        /// <param name="notches">
        ///   The the number of notches rotated in the wheel.
        /// </param>
        public void PerformMouseWheel(Vector2I point, int notches)
        {
            if (rootWidget == null)
            {
                return;
            }
            Box targetBox = FindBox(point);
            Widget targetWidget = (targetBox != null) ? targetBox.Owner : null;
            if (targetWidget == null)
            {
                return;
            }
            SuspendUpdate();
            try
            {
                var relativePoint = point - targetWidget.ScreenLocation;

                targetBox.PerformMouseWheel(
                    relativePoint - targetBox.Location, notches);
                targetWidget.PerformMouseWheel(targetBox, relativePoint, notches);
            }
            finally
            {
                ResumeUpdate();
            }
        }
        #endregion

        #region Event invokers

        /// <summary>
        /// Raises the <see cref="SizeChanged"/> event.
        /// </summary>
        protected virtual void OnSizeChanged(EventArgs e)
        {
            if (SizeChanged != null)
            {
                SizeChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="RootWidgetChanged"/> event.
        /// </summary>
        protected virtual void OnRootWidgetChanged(EventArgs e)
        {
            if (RootWidgetChanged != null)
            {
                RootWidgetChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="FocusedWidgetChanging"/> event.
        /// </summary>
        protected virtual void OnFocusedWidgetChanging(EventArgs e)
        {
            if (FocusedWidgetChanging != null)
            {
                FocusedWidgetChanging(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="FocusedWidgetChanged"/> event.
        /// </summary>
        protected virtual void OnFocusedWidgetChanged(EventArgs e)
        {
            if (FocusedWidgetChanged != null)
            {
                FocusedWidgetChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseHoveredBoxChanging"/> event.
        /// </summary>
        protected virtual void OnMouseHoveredBoxChanging(EventArgs e)
        {
            if (MouseHoveredBoxChanging != null)
            {
                MouseHoveredBoxChanging(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseHoveredBoxChanged"/> event.
        /// </summary>
        protected virtual void OnMouseHoveredBoxChanged(EventArgs e)
        {
            if (MouseHoveredBoxChanged != null)
            {
                MouseHoveredBoxChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseHoveredWidgetChanging"/> event.
        /// </summary>
        protected virtual void OnMouseHoveredWidgetChanging(EventArgs e)
        {
            if (MouseHoveredWidgetChanging != null)
            {
                MouseHoveredWidgetChanging(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseHoveredWidgetChanged"/> event.
        /// </summary>
        protected virtual void OnMouseHoveredWidgetChanged(EventArgs e)
        {
            if (MouseHoveredWidgetChanged != null)
            {
                MouseHoveredWidgetChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseCapturedBoxChanging"/> event.
        /// </summary>
        protected virtual void OnMouseCapturedBoxChanging(EventArgs e)
        {
            if (MouseCapturedBoxChanging != null)
            {
                MouseCapturedBoxChanging(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseCapturedBoxChanged"/> event.
        /// </summary>
        protected virtual void OnMouseCapturedBoxChanged(EventArgs e)
        {
            if (MouseCapturedBoxChanged != null)
            {
                MouseCapturedBoxChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseCapturedWidgetChanging"/> event.
        /// </summary>
        protected virtual void OnMouseCapturedWidgetChanging(EventArgs e)
        {
            if (MouseCapturedWidgetChanging != null)
            {
                MouseCapturedWidgetChanging(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseCapturedWidgetChanged"/> event.
        /// </summary>
        protected virtual void OnMouseCapturedWidgetChanged(EventArgs e)
        {
            if (MouseCapturedWidgetChanged != null)
            {
                MouseCapturedWidgetChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="Paint"/> event.
        /// </summary>
        protected virtual void OnPaint(PaintEventArgs e)
        {
            if (Paint != null)
            {
                Paint(this, e);
            }
        }
        #endregion

        private void AssertCanUpdateBoxList()
        {
            if (!boxUpdating.IsLocked)
            {
                throw new InvalidOperationException(
                    "Cannot update the box list.");
            }
        }

        private void AttachBoxCore(Box box)
        {
            Rectangle2I clippedBounds = box.ScreenClippedBounds;
            if (!clippedBounds.IsEmpty &&
                !boxClippedBounds.ContainsKey(box))
            {
                boxClippedBounds.Add(box, clippedBounds);
                visualBoxQueue.Enqueue(box);
                if (box.Clickable)
                {
                    windowBoxStack.Push(box);
                }
            }
        }

        private void UpdateRootWidgetBounds()
        {
            if (rootWidget != null)
            {
                SuspendUpdate();
                try
                {
                    // Setting the root bounds can trigger a layout, so the box update runs
                    // afterwards to pick up the new layout.
                    rootWidget.Bounds = new Rectangle2I(size);
                    updateAction.Execute();
                }
                finally
                {
                    ResumeUpdate();
                }
            }
        }

        /// <summary>
        /// Rebuilds the box lists from the widget tree, then invalidates only the areas whose boxes
        /// were removed, added, moved, resized or repainted since the previous snapshot.
        /// </summary>
        private void UpdateCore()
        {
            visualBoxList = null;
            windowBoxList = null;
            visualBoxQueue.Clear();
            windowBoxStack.Clear();
            boxClippedBounds.Clear();

            if (rootWidget != null)
            {
                // AttachBox and AttachBoxes throw unless this lock is held, so boxes can only be
                // registered from inside UpdateBoxes.
                boxUpdating.Lock();
                try
                {
                    rootWidget.UpdateBoxes(this);
                }
                finally
                {
                    boxUpdating.Unlock();
                }
            }
            // The queue keeps attach order, so boxes attached later are drawn later and end up on
            // top.
            visualBoxList = visualBoxQueue.ToArray();
            // A stack's ToArray returns the most recently pushed box first, so FindBox tests the
            // topmost clickable box before those drawn beneath it.
            windowBoxList = windowBoxStack.ToArray();

            // Painting is held back while the diff runs, so the invalidated areas are merged into
            // the bounds list and Paint is raised once per merged area when the lock is resumed.
            paintAction.Suspend();

            try
            {
                // Box removal
                foreach (var entry in oldVisualBoxEntries)
                {
                    // A box that is in the old snapshot but missing from the new list has
                    // disappeared, so the area it used to cover must be repainted.
                    if (Array.IndexOf(visualBoxList, entry.Key) < 0)
                    {
                        InvalidateVisual(entry.Value.ClippedBoundsOnScreen);
                    }
                }

                // Box addition and modification
                foreach (Box box in visualBoxList)
                {
                    Rectangle2I bounds = boxClippedBounds[box];
                    if (oldVisualBoxEntries.ContainsKey(box))
                    {
                        VisualBoxEntry oldEntry;
                        oldVisualBoxEntries.TryGetValue(box, out oldEntry);
                        Rectangle2I oldBounds = oldEntry.ClippedBoundsOnScreen;
                        // When a box moves, both its old and new areas are stale. For example, a
                        // box moving from (0,0,10,10) to (5,0,10,10) invalidates both rectangles.
                        if (bounds != oldBounds)
                        {
                            InvalidateVisual(oldBounds);
                            InvalidateVisual(bounds);
                        }
                        else if (box.InvalidateCount !=
                            oldEntry.InvalidateCount)
                        {
                            InvalidateVisual(bounds);
                        }
                    }
                    else
                    {
                        InvalidateVisual(bounds);
                    }
                }
            }
            finally
            {
                paintAction.Resume();
            }

            // The snapshot is rebuilt after the diff, so the next update compares against this
            // state.
            oldVisualBoxEntries.Clear();
            if (visualBoxList != null)
            {
                foreach (Box box in visualBoxList)
                {
                    var entry = new VisualBoxEntry()
                    {
                        ClippedBoundsOnScreen = boxClippedBounds[box],
                        InvalidateCount = box.InvalidateCount
                    };
                    oldVisualBoxEntries.Add(box, entry);
                }
            }
        }

        private void PerformPaint()
        {
            // Paint is raised once for each merged area, and the list is emptied afterwards, so
            // the same area is not painted twice.
            for (int i = 0; i < paintingBoundsList.Count; ++i)
            {
                OnPaint(new PaintEventArgs(paintingBoundsList.RawArray[i]));
            }
            paintingBoundsList.Clear();
        }
    }
}
