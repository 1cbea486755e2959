/*
 * Widget is a node in a tree of UI elements. It keeps its bounds relative to its parent and caches
 * an absolute screen location: parent's screen location, plus parent's inner offset, plus its own
 * location. Attribute flags hold the enabled, visible and focusable state, and the effective
 * Enabled value also depends on a flag pushed down from the parent. Layout requests go through a
 * suspendable action into a guarded loop that repeats while new requests arrive. Changes to the
 * children collection hook child change events, push down enabled state, and trigger layout and
 * screen invalidation. Only the root widget is bound to a WidgetScreen, and it relays the screen's
 * focus changes to the affected widgets.
 */
using System;
using System.Collections.Generic;

using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.UI.Windows;

namespace CysaTor.UI.Framework {
	public class Widget : TreeNodeBase<Widget> {
		#region Constructors
		/// <summary>
		/// A new widget starts enabled and visible but not focusable. It counts as externally
		/// enabled until a parent pushes its own state down on insertion.
		/// </summary>
		public Widget() {
			this.layoutAction = new LockableAction(new ActionInvoker(this.PerformLayoutCore));
			this.layoutMethodCallLockCounter = new LockCounter();

			// These subscriptions keep child event hooks, enabled propagation and layout in step
			// with every change made to Children.
			this.Children.CollectionChanging += this.Children_CollectionChanging;
			this.Children.CollectionChanged += this.Children_CollectionChanged;

			this.AttributesField = WidgetAttributes.Enabled | WidgetAttributes.Visible;
			this.externalEnabled = true;
		}
		#endregion

		#region Fields
		/// <summary>
		/// Location is relative to the parent's content origin, which is the parent's screen
		/// location plus its inner offset. Size is shared with the screen bounds.
		/// </summary>
		protected Rectangle2I BoundsField;
		protected WidgetAttributes AttributesField;

		private EventHandlerManager eventHandlers;
		private LockableAction layoutAction;
		private LockCounter layoutMethodCallLockCounter;
		/// <summary>
		/// Counts layout requests made while a layout pass is running, so the running loop knows to
		/// make another pass.
		/// </summary>
		private int layoutMethodCallCount;
		private WidgetScreen screen;
		/// <summary>
		/// Shifts the screen position of every descendant without moving this widget itself.
		/// </summary>
		private Vector2I innerOffset;
		/// <summary>
		/// Cached absolute position, valid only after UpdateScreenLocation has run for this widget
		/// or an ancestor.
		/// </summary>
		private Vector2I screenLocation;
		/// <summary>
		/// Holds the effective enabled state of the parent chain. It is written only by the
		/// parent's UpdateChildExternalEnabled.
		/// </summary>
		private bool externalEnabled;
		#endregion

		#region Events
		/// <summary>
		/// Each event is stored in the handler manager under its own key object, compared by
		/// identity. The keys are static and shared by all widgets, while each widget has its own
		/// manager.
		/// </summary>
		private static readonly object ScreenChangedEventKey = new object();
		private static readonly object LocationChangedEventKey = new object();
		private static readonly object SizeChangedEventKey = new object();
		private static readonly object EnabledChangedEventKey = new object();
		private static readonly object VisibleChangedEventKey = new object();
		private static readonly object FocusableChangedEventKey = new object();
		private static readonly object GotFocusEventKey = new object();
		private static readonly object LostFocusEventKey = new object();

		private static readonly object KeyDownEventKey = new object();
		private static readonly object KeyUpEventKey = new object();
		private static readonly object KeyPressEventKey = new object();

		private static readonly object MouseEnterEventKey = new object();
		private static readonly object MouseLeaveEventKey = new object();
		private static readonly object MouseMoveEventKey = new object();
		private static readonly object MouseDownEventKey = new object();
		private static readonly object MouseUpEventKey = new object();
		private static readonly object MouseClickEventKey = new object();
		private static readonly object MouseWheelEventKey = new object();

		/// <summary>
		/// Adding or removing a handler on any event creates the handler manager on first use.
		/// </summary>
		public event EventHandler ScreenChanged {
			add {
				this.EventHandlers.AttachHandler(Widget.ScreenChangedEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.ScreenChangedEventKey, value);
			}
		}

		public event EventHandler LocationChanged {
			add {
				this.EventHandlers.AttachHandler(Widget.LocationChangedEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.LocationChangedEventKey, value);
			}
		}

		public event EventHandler SizeChanged {
			add {
				this.EventHandlers.AttachHandler(Widget.SizeChangedEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.SizeChangedEventKey, value);
			}
		}

		public event EventHandler EnabledChanged {
			add {
				this.EventHandlers.AttachHandler(Widget.EnabledChangedEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.EnabledChangedEventKey, value);
			}
		}

		public event EventHandler VisibleChanged {
			add {
				this.EventHandlers.AttachHandler(Widget.VisibleChangedEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.VisibleChangedEventKey, value);
			}
		}

		public event EventHandler FocusableChanged {
			add {
				this.EventHandlers.AttachHandler(Widget.FocusableChangedEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.FocusableChangedEventKey, value);
			}
		}

		public event EventHandler GotFocus {
			add {
				this.EventHandlers.AttachHandler(Widget.GotFocusEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.GotFocusEventKey, value);
			}
		}

		public event EventHandler LostFocus {
			add {
				this.EventHandlers.AttachHandler(Widget.LostFocusEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.LostFocusEventKey, value);
			}
		}

		public event EventHandler<KeyEventArgs> KeyDown {
			add {
				this.EventHandlers.AttachHandler(Widget.KeyDownEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.KeyDownEventKey, value);
			}
		}

		public event EventHandler<KeyEventArgs> KeyUp {
			add {
				this.EventHandlers.AttachHandler(Widget.KeyUpEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.KeyUpEventKey, value);
			}
		}

		public event EventHandler<KeyPressEventArgs> KeyPress {
			add {
				this.EventHandlers.AttachHandler(Widget.KeyPressEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.KeyPressEventKey, value);
			}
		}

		public event EventHandler MouseEnter {
			add {
				this.EventHandlers.AttachHandler(Widget.MouseEnterEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.MouseEnterEventKey, value);
			}
		}

		public event EventHandler MouseLeave {
			add {
				this.EventHandlers.AttachHandler(Widget.MouseLeaveEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.MouseLeaveEventKey, value);
			}
		}

		public event EventHandler<MouseEventArgs> MouseMove {
			add {
				this.EventHandlers.AttachHandler(Widget.MouseMoveEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.MouseMoveEventKey, value);
			}
		}

		public event EventHandler<MouseEventArgs> MouseDown {
			add {
				this.EventHandlers.AttachHandler(Widget.MouseDownEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.MouseDownEventKey, value);
			}
		}

		public event EventHandler<MouseEventArgs> MouseUp {
			add {
				this.EventHandlers.AttachHandler(Widget.MouseUpEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.MouseUpEventKey, value);
			}
		}

		public event EventHandler<MouseClickEventArgs> MouseClick {
			add {
				this.EventHandlers.AttachHandler(Widget.MouseClickEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.MouseClickEventKey, value);
			}
		}

		public event EventHandler<MouseEventArgs> MouseWheel {
			add {
				this.EventHandlers.AttachHandler(Widget.MouseWheelEventKey, value);
			}
			remove {
				this.EventHandlers.DetachHandler(Widget.MouseWheelEventKey, value);
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// The setter accepts a screen only if that screen already names this widget as its
		/// RootWidget. Clearing is accepted only once the current screen no longer has a root
		/// widget. Any other change throws, while setting the current value is a no-op.
		/// </summary>
		public WidgetScreen Screen {
			get {
				return this.screen;
			}
			set {
				if( value != this.screen ) {
					// The && operators bind tighter than ||, so the test reads (clear, and the old
					// screen has no root) or (set, and the new screen's root is this widget).
					if( value == null && this.screen != null && this.screen.RootWidget == null || value != null && value.RootWidget == this ) {
						if( this.screen != null ) {
							// Handlers are moved from the old screen to the new one, so at most
							// one screen feeds focus events to this widget.
							this.screen.FocusedWidgetChanging -= this.Screen_FocusedWidgetChanging;
							this.screen.FocusedWidgetChanged -= this.Screen_FocusedWidgetChanged;
						}

						this.screen = value;
						this.OnScreenChanged(EventArgs.Empty);

						if( this.screen != null ) {
							this.screen.FocusedWidgetChanging += this.Screen_FocusedWidgetChanging;
							this.screen.FocusedWidgetChanged += this.Screen_FocusedWidgetChanged;
						}
					}
					else {
						throw new ArgumentException("Cannot set the screen.", "value");
					}
				}
			}
		}

		public Vector2I Location {
			get {
				return this.BoundsField.Location;
			}
			// Moving a widget refreshes the cached screen location of its whole subtree but does
			// not lay out this widget's own children. The parent still re-lays out through
			// Child_LocationChanged.
			set {
				if( value != this.BoundsField.Location ) {
					this.BoundsField.Location = value;
					this.LocationChangedImpl();
					this.OnLocationChanged(EventArgs.Empty);
					this.UpdateScreenLocation();
				}
			}
		}

		public Vector2I Size {
			get {
				return this.BoundsField.Size;
			}
			set {
				// The old size is compared after assignment, so layout and the change event run
				// only when the stored size really differs. The Impl hook runs before the event,
				// and layout runs last.
				Vector2I oldSize = this.BoundsField.Size;

				this.BoundsField.Size = value;
				if( this.BoundsField.Size != oldSize ) {
					this.SizeChangedImpl();
					this.OnSizeChanged(EventArgs.Empty);
					this.PerformLayout();
				}
			}
		}

		public Rectangle2I Bounds {
			get {
				return this.BoundsField;
			}
			// Location is applied before Size, so a full change raises LocationChanged before
			// SizeChanged. Each fires only if its own part differs.
			set {
				if( value != this.BoundsField ) {
					this.Location = value.Location;
					this.Size = value.Size;
				}
			}
		}

		public Vector2I InnerOffset {
			get {
				return this.innerOffset;
			}
			// Scrolling the content moves every descendant's screen location and then re-lays out
			// the children.
			set {
				if( value != this.innerOffset ) {
					this.innerOffset = value;
					this.UpdateScreenLocation();
					this.PerformLayout();
				}
			}
		}

		public Vector2I ScreenLocation {
			get {
				return this.screenLocation;
			}
		}

		public Rectangle2I ScreenBounds {
			get {
				return new Rectangle2I(this.screenLocation, this.BoundsField.Size);
			}
		}

		/// <summary>
		/// For example, a widget at screen (10,10) of size 50x50 whose parent covers (0,0) to
		/// (40,40) is clipped to (10,10) to (40,40). That result is then intersected with the
		/// screen rectangle, which starts at the origin.
		/// </summary>
		public Rectangle2I ScreenClippedBounds {
			get {
				Rectangle2I bounds;
				Widget.GetScreenClippedBounds(this, out bounds);

				// Add screen bounds as an additional clipping region.
				WidgetScreen screen = this.Root.screen;
				if( screen != null ) {
					Rectangle2I screenBounds = new Rectangle2I(screen.Size);
					bounds.IntersectRef(ref screenBounds);
				}

				return bounds;
			}
		}

		public WidgetAttributes Attributes {
			get {
				return this.AttributesField;
			}
		}

		/// <summary>
		/// Effective state is the widget's own flag and the parent chain's state combined. For
		/// example, a child with its own flag set under a disabled parent reports false, and
		/// reports true again once the parent is re-enabled.
		/// </summary>
		public bool Enabled {
			get {
				return this.HasAttribute(WidgetAttributes.Enabled) && this.externalEnabled;
			}
			set {
				// The state is read both before and after the flag change, so the event fires only
				// when the effective value changes. Setting the flag on a widget whose parent is
				// disabled therefore raises nothing.
				bool oldEnabled = this.Enabled;
				this.SetAttribute(WidgetAttributes.Enabled, value);
				bool newEnabled = this.Enabled;

				if( newEnabled != oldEnabled ) {
					this.EnabledChangedImpl();
					this.OnEnabledChanged(EventArgs.Empty);
				}

				// Propagation runs even when this widget's effective state did not change, so
				// children always end up matching it.
				this.UpdateChildExternalEnabled(newEnabled);
			}
		}

		public bool Visible {
			get {
				return this.HasAttribute(WidgetAttributes.Visible);
			}
			set {
				// Hiding or showing a widget invalidates the root's screen, if any, so a redraw
				// covers the area it leaves or takes.
				if( value != this.Visible ) {
					this.SetAttribute(WidgetAttributes.Visible, value);
					this.VisibleChangedImpl();
					this.OnVisibleChanged(EventArgs.Empty);

					WidgetScreen screen = this.Root.screen;
					if( screen != null ) {
						screen.Invalidate();
					}
				}
			}
		}

		public bool Focusable {
			get {
				return this.HasAttribute(WidgetAttributes.Focusable);
			}
			set {
				if( value != this.Focusable ) {
					this.SetAttribute(WidgetAttributes.Focusable, value);
					this.FocusableChangedImpl();
					this.OnFocusableChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Set only by the root's screen focus handlers, just before the GotFocus and LostFocus
		/// hooks run.
		/// </summary>
		public bool Focused {
			get;
			private set;
		}

		/// <summary>
		/// Candidates come from the root's FocusableChildren in traversal order. For example, with
		/// list [A,B,C], B gives A, while A gives C. A widget that is not in the list (index -1)
		/// also gives the last entry.
		/// </summary>
		public Widget PreviousFocusableWidget {
			get {
				List<Widget> widgets = new List<Widget>(this.Root.FocusableChildren);
				if( widgets.IsNullOrEmpty() ) {
					return null;
				}

				int index = widgets.IndexOf(this);
				if( 0 < index && index < widgets.Count ) {
					return widgets[index - 1];
				}
				else {
					return widgets[widgets.Count - 1];
				}
			}
		}

		/// <summary>
		/// With list [A,B,C], B gives C and C wraps to A. A widget that is not in the list also
		/// gives the first entry, because -1 fails the lower bound.
		/// </summary>
		public Widget NextFocusableWidget {
			get {
				List<Widget> widgets = new List<Widget>(this.Root.FocusableChildren);
				if( widgets.IsNullOrEmpty() ) {
					return null;
				}

				int index = widgets.IndexOf(this);
				if( 0 <= index && index < widgets.Count - 1 ) {
					return widgets[index + 1];
				}
				else {
					return widgets[0];
				}
			}
		}
		#endregion

		#region Inherited members
		protected override Widget This {
			get {
				return this;
			}
		}
		#endregion

		#region Protected properties
		protected bool HasEventHandlers {
			get {
				return this.eventHandlers != null;
			}
		}

		/// <summary>
		/// Created lazily, so widgets with no subscribers carry no handler store. Internal checks
		/// use HasEventHandlers so they do not force creation.
		/// </summary>
		protected EventHandlerManager EventHandlers {
			get {
				if( this.eventHandlers == null ) {
					this.eventHandlers = new EventHandlerManager();
				}

				return this.eventHandlers;
			}
		}

		/// <summary>
		/// Includes this widget first, followed by its descendants. Each is filtered on its own
		/// Visible and Focusable flags only, so a visible child of a hidden parent still qualifies.
		/// </summary>
		protected IEnumerable<Widget> FocusableChildren {
			get {
				List<Widget> widgets = new List<Widget>();
				widgets.Add(this);
				widgets.AddRange(this.TraverseDescendants());

				return widgets.FindAll(item => {
					return item.Visible && item.Focusable;
				});
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// A hidden widget skips its whole subtree. Otherwise its own hook runs before any child's,
		/// so children see the parent's updated state.
		/// </summary>
		public void UpdateBoxes(WidgetScreen screen) {
			if( screen == null ) {
				throw new ArgumentNullException("screen");
			}

			if( this.Visible ) {
				this.UpdateBoxesImpl(screen);

				foreach( Widget child in this.Children ) {
					if( child != null ) {
						child.UpdateBoxes(screen);
					}
				}
			}
		}

		public void SuspendLayout() {
			this.layoutAction.Suspend();
		}

		public void ResumeLayout() {
			this.layoutAction.Resume();
		}

		/// <summary>
		/// Runs PerformLayoutCore through the lockable action, so calls made while layout is
		/// suspended are governed by that action rather than run directly.
		/// </summary>
		public void PerformLayout() {
			this.layoutAction.Execute();
		}

		/// <summary>
		/// Each Perform method runs the overridable Impl hook first and raises the event
		/// afterwards. Event arguments are created only when a handler is registered for that key.
		/// </summary>
		public void PerformKeyDown(KeyCode keyCode) {
			this.KeyDownImpl(keyCode);
			if( this.HasEventHandlers && this.EventHandlers.HasHandler(Widget.KeyDownEventKey) ) {
				this.OnKeyDown(new KeyEventArgs(keyCode));
			}
		}

		public void PerformKeyUp(KeyCode keyCode) {
			this.KeyUpImpl(keyCode);
			if( this.HasEventHandlers && this.EventHandlers.HasHandler(Widget.KeyUpEventKey) ) {
				this.OnKeyUp(new KeyEventArgs(keyCode));
			}
		}

		public void PerformKeyPress(char keyChar) {
			this.KeyPressImpl(keyChar);
			if( this.HasEventHandlers && this.EventHandlers.HasHandler(Widget.KeyPressEventKey) ) {
				this.OnKeyPress(new KeyPressEventArgs(keyChar));
			}
		}

		/// <summary>
		/// Enter and leave carry no arguments, so the event method is called directly and checks
		/// for handlers itself.
		/// </summary>
		public void PerformMouseEnter() {
			this.MouseEnterImpl();
			this.OnMouseEnter(EventArgs.Empty);
		}

		public void PerformMouseLeave() {
			this.MouseLeaveImpl();
			this.OnMouseLeave(EventArgs.Empty);
		}

		public void PerformMouseMove(Box target, Vector2I point) {
			this.MouseMoveImpl(target, point);
			if( this.HasEventHandlers && this.EventHandlers.HasHandler(Widget.MouseMoveEventKey) ) {
				this.OnMouseMove(new MouseEventArgs(point));
			}
		}

		public void PerformMouseDown(Box target, Vector2I point, MouseButton button) {
			this.MouseDownImpl(target, point, button);
			if( this.HasEventHandlers && this.EventHandlers.HasHandler(Widget.MouseDownEventKey) ) {
				this.OnMouseDown(new MouseEventArgs(point, button));
			}
		}

		public void PerformMouseUp(Box target, Vector2I point, MouseButton button) {
			this.MouseUpImpl(target, point, button);
			if( this.HasEventHandlers && this.EventHandlers.HasHandler(Widget.MouseUpEventKey) ) {
				this.OnMouseUp(new MouseEventArgs(point, button));
			}
		}

		public void PerformMouseClick(Box target, Vector2I point, MouseButton button, int clickCount) {
			this.MouseClickImpl(target, point, button, clickCount);
			if( this.HasEventHandlers && this.EventHandlers.HasHandler(Widget.MouseClickEventKey) ) {
				this.OnMouseClick(new MouseClickEventArgs(point, button, clickCount));
			}
		}

		public void PerformMouseWheel(Box target, Vector2I point, int notches) {
			this.MouseWheelImpl(target, point, notches);
			if( this.HasEventHandlers && this.EventHandlers.HasHandler(Widget.MouseWheelEventKey) ) {
				this.OnMouseWheel(new MouseEventArgs(point, notches));
			}
		}
		#endregion

		#region Inherited methods
		/// <summary>
		/// Reparenting changes the origin this widget is measured from, so the subtree's screen
		/// locations are recomputed.
		/// </summary>
		protected override void ParentChangedImpl() {
			this.UpdateScreenLocation();
		}
		#endregion

		#region Protected methods
		protected virtual void UpdateBoxesImpl(WidgetScreen screen) {
		}

		protected virtual void LayoutImpl() {
		}

		protected virtual void LocationChangedImpl() {
		}

		protected virtual void SizeChangedImpl() {
		}

		protected virtual void EnabledChangedImpl() {
		}

		protected virtual void VisibleChangedImpl() {
		}

		protected virtual void FocusableChangedImpl() {
		}

		protected virtual void GotFocusImpl() {
		}

		protected virtual void LostFocusImpl() {
		}

		protected virtual void KeyDownImpl(KeyCode keyCode) {
		}

		protected virtual void KeyUpImpl(KeyCode keyCode) {
		}

		protected virtual void KeyPressImpl(char keyChar) {
		}

		protected virtual void MouseEnterImpl() {
		}

		protected virtual void MouseLeaveImpl() {
		}

		protected virtual void MouseMoveImpl(Box target, Vector2I point) {
		}

		protected virtual void MouseDownImpl(Box target, Vector2I point, MouseButton button) {
		}

		protected virtual void MouseUpImpl(Box target, Vector2I point, MouseButton button) {
		}

		protected virtual void MouseClickImpl(Box target, Vector2I point, MouseButton button, int clickCount) {
		}

		protected virtual void MouseWheelImpl(Box target, Vector2I point, int notches) {
		}

		protected virtual void OnScreenChanged(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.ScreenChangedEventKey, this, e);
			}
		}

		protected virtual void OnLocationChanged(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.LocationChangedEventKey, this, e);
			}
		}

		protected virtual void OnSizeChanged(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.SizeChangedEventKey, this, e);
			}
		}

		protected virtual void OnEnabledChanged(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.EnabledChangedEventKey, this, e);
			}
		}

		protected virtual void OnVisibleChanged(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.VisibleChangedEventKey, this, e);
			}
		}

		protected virtual void OnFocusableChanged(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.FocusableChangedEventKey, this, e);
			}
		}

		protected virtual void OnGotFocus(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.GotFocusEventKey, this, e);
			}
		}

		protected virtual void OnLostFocus(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.LostFocusEventKey, this, e);
			}
		}

		protected virtual void OnKeyDown(KeyEventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.KeyDownEventKey, this, e);
			}
		}

		protected virtual void OnKeyUp(KeyEventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.KeyUpEventKey, this, e);
			}
		}

		protected virtual void OnKeyPress(KeyPressEventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.KeyPressEventKey, this, e);
			}
		}

		protected virtual void OnMouseEnter(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.MouseEnterEventKey, this, e);
			}
		}

		protected virtual void OnMouseLeave(EventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.MouseLeaveEventKey, this, e);
			}
		}

		protected virtual void OnMouseMove(MouseEventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.MouseMoveEventKey, this, e);
			}
		}

		protected virtual void OnMouseDown(MouseEventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.MouseDownEventKey, this, e);
			}
		}

		protected virtual void OnMouseUp(MouseEventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.MouseUpEventKey, this, e);
			}
		}

		protected virtual void OnMouseClick(MouseClickEventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.MouseClickEventKey, this, e);
			}
		}

		protected virtual void OnMouseWheel(MouseEventArgs e) {
			if( this.HasEventHandlers ) {
				this.EventHandlers.Invoke(Widget.MouseWheelEventKey, this, e);
			}
		}

		/// <summary>
		/// Every bit of the given attribute must be set, so a combined mask reports true only if
		/// all of its flags are present.
		/// </summary>
		protected bool HasAttribute(WidgetAttributes attribute) {
			return (this.AttributesField & attribute) == attribute;
		}

		/// <summary>
		/// Only the given bits are changed, and other flags keep their values.
		/// </summary>
		protected void SetAttribute(WidgetAttributes attribute, bool flag) {
			if( flag ) {
				this.AttributesField |= attribute;
			}
			else {
				this.AttributesField &= ~attribute;
			}
		}
		#endregion

		#region Static methods
		/// <summary>
		/// Walks up through every ancestor and narrows the result by each ancestor's screen bounds.
		/// It stops early once the result is empty, since further intersections cannot enlarge it.
		/// </summary>
		private static void GetScreenClippedBounds(Widget widget, out Rectangle2I result) {
			result = widget.ScreenBounds;
			for( Widget parent = widget.Parent ; parent != null ; parent = parent.Parent ) {
				Rectangle2I parentBounds = parent.ScreenBounds;
				result.IntersectRef(ref parentBounds);
				if( result.IsEmpty ) {
					break;
				}
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Any move, resize or visibility change of a child makes this parent re-run its layout.
		/// </summary>
		private void AttachEventHandlers(Widget child) {
			child.LocationChanged += this.Child_LocationChanged;
			child.SizeChanged += this.Child_SizeChanged;
			child.VisibleChanged += this.Child_VisibleChanged;
		}

		private void DetachEventHandlers(Widget child) {
			child.LocationChanged -= this.Child_LocationChanged;
			child.SizeChanged -= this.Child_SizeChanged;
			child.VisibleChanged -= this.Child_VisibleChanged;
		}

		private void UpdateScreenLocation() {
			// The root has no parent, so it is measured from the origin.
			this.UpdateScreenLocation((this.Parent != null ? this.Parent.screenLocation + this.Parent.innerOffset : Vector2I.Zero));
		}

		/// <summary>
		/// For example, a parent at screen (100,50) with inner offset (-10,0) places a child at
		/// location (5,5) at screen (95,55). The same sum is passed down the whole subtree.
		/// </summary>
		private void UpdateScreenLocation(Vector2I offset) {
			this.screenLocation = offset + this.BoundsField.Location;

			foreach( Widget child in this.Children ) {
				if( child != null ) {
					child.UpdateScreenLocation(this.screenLocation + this.innerOffset);
				}
			}
		}

		/// <summary>
		/// Each child's external flag is set from this widget's effective state, and its events
		/// fire only if the child's own effective value changes. The child then recurses with its
		/// own effective state, so a disabled widget disables its whole subtree.
		/// </summary>
		private void UpdateChildExternalEnabled(bool value) {
			bool oldChildEnabled;

			foreach( Widget child in this.Children ) {
				if( child != null ) {
					oldChildEnabled = child.Enabled;

					child.externalEnabled = value;

					if( child.Enabled != oldChildEnabled ) {
						child.EnabledChangedImpl();
						child.OnEnabledChanged(EventArgs.Empty);
					}

					child.UpdateChildExternalEnabled(child.Enabled);
				}
			}
		}

		private void PerformLayoutCore() {
			// The count is incremented before the lock check. A request made during a running pass
			// is therefore recorded, and the outer loop sees it.
			++this.layoutMethodCallCount;

			// A nested request, for example from LayoutImpl resizing a child and reaching
			// Child_SizeChanged, returns here with the count at 1. The running loop then makes one
			// more pass instead of recursing.
			if( this.layoutMethodCallLockCounter.IsLocked ) {
				return;
			}

			this.layoutMethodCallLockCounter.Lock();
			try {
				while( this.layoutMethodCallCount > 0 ) {
					// Resetting the count before the pass means only requests made during this
					// pass cause another iteration.
					this.layoutMethodCallCount = 0;

					WidgetScreen screen = this.Root.screen;
					if( screen != null ) {
						// Screen updates are suspended for each pass and resumed in the finally
						// block, so an exception in LayoutImpl still leaves the screen resumed.
						screen.SuspendUpdate();
					}

					try {
						this.LayoutImpl();
					}
					finally {
						if( screen != null ) {
							screen.ResumeUpdate();
						}
					}
				}
			}
			finally {
				// Unlocking in the finally block lets a later request start a new loop even after
				// a failed pass.
				this.layoutMethodCallLockCounter.Unlock();
			}
		}
		#endregion

		#region Event handlers
		private void Children_CollectionChanging(object sender, CysaTor.Collections.ObservableCollectionChangeEventArgs<Widget> e) {
			switch( e.Action ) {
				case ObservableCollectionChangeAction.Insert:
				case ObservableCollectionChangeAction.Replace:
					// A widget bound to a screen is a root and cannot be inserted or placed as a
					// child. The exception stops the change before it happens.
					if( e.NewItem != null && e.NewItem.screen != null ) {
						throw new InvalidOperationException("Cannot set the item.");
					}
					break;
			}

			switch( e.Action ) {
				case ObservableCollectionChangeAction.Clear:
					// Handlers are detached here, before the change, because after a Clear the
					// removed children can no longer be enumerated.
					foreach( Widget child in this.Children ) {
						if( child != null ) {
							this.DetachEventHandlers(child);
						}
					}
					break;
				case ObservableCollectionChangeAction.Replace:
				case ObservableCollectionChangeAction.Remove:
					if( e.OldItem != null ) {
						this.DetachEventHandlers(e.OldItem);
					}
					break;
			}
		}

		private void Children_CollectionChanged(object sender, CysaTor.Collections.ObservableCollectionChangeEventArgs<Widget> e) {
			switch( e.Action ) {
				case ObservableCollectionChangeAction.Insert:
				case ObservableCollectionChangeAction.Replace:
					// Attaching after the change pairs with detaching before it, so each current
					// child is hooked once.
					if( e.NewItem != null ) {
						this.AttachEventHandlers(e.NewItem);
					}
					break;
			}

			// After any change the enabled state is pushed into all children, including newly
			// inserted ones. Layout and a screen redraw follow.
			this.UpdateChildExternalEnabled(this.Enabled);
			this.PerformLayout();

			WidgetScreen screen = this.Root.screen;
			if( screen != null ) {
				screen.Invalidate();
			}
		}

		/// <summary>
		/// Only the root receives this event, since only the root holds a screen. It clears focus
		/// on the outgoing focused widget before the screen switches, and runs that widget's hook
		/// and event.
		/// </summary>
		private void Screen_FocusedWidgetChanging(object sender, EventArgs e) {
			WidgetScreen screen = sender as WidgetScreen;
			if( screen.FocusedWidget != null ) {
				screen.FocusedWidget.Focused = false;
				screen.FocusedWidget.LostFocusImpl();
				screen.FocusedWidget.OnLostFocus(EventArgs.Empty);
			}
		}

		private void Screen_FocusedWidgetChanged(object sender, EventArgs e) {
			WidgetScreen screen = sender as WidgetScreen;
			// After the switch, the new focused widget is marked focused before its hook and event
			// run, so handlers already see Focused as true.
			if( screen.FocusedWidget != null ) {
				screen.FocusedWidget.Focused = true;
				screen.FocusedWidget.GotFocusImpl();
				screen.FocusedWidget.OnGotFocus(EventArgs.Empty);
			}
		}

		private void Child_LocationChanged(object sender, EventArgs e) {
			this.PerformLayout();
		}

		private void Child_SizeChanged(object sender, EventArgs e) {
			this.PerformLayout();
		}

		private void Child_VisibleChanged(object sender, EventArgs e) {
			this.PerformLayout();
		}
		#endregion
	}
}
