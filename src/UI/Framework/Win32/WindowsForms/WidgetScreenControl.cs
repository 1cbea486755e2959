/*
 * Hosts a WidgetScreen inside a Windows Forms control, turning keyboard, mouse, focus and drag
 * input into the screen's Perform calls and mouse capture into the control's Capture flag. Drawing
 * is buffered by hand: the screen renders through a canvas whose output is a device-independent
 * bitmap held by a memory device context, and OnPaint copies the clipped area of that bitmap to
 * the window. When the screen raises Paint, the control invalidates that area, which brings the
 * next OnPaint. Resizing recreates the bitmap and passes the new client size on to the screen.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CysaTor.Geometry;
using CysaTor.Geometry.WindowsForms;
using CysaTor.Media.Imaging;
using CysaTor.UI.Windows;
using CysaTor.UI.Windows.WindowsForms;
using CysaTor.Win32.Gdi;

namespace CysaTor.UI.Framework.Win32.WindowsForms {
    public class WidgetScreenControl:UserControl {
        /// <summary>
        /// Takes the window's HDC for the length of one paint so the offscreen image can be copied
        /// onto it.
        /// </summary>
        private AdapterDeviceContext paintDeviceContext;
        private MemoryDeviceContext offscreenDeviceContext;
        /// <summary>
        /// Backing image for the whole client area; owned here and replaced on each resize.
        /// </summary>
        private DIBitmap offscreenBitmap;
        /// <summary>
        /// Focus remembered when the control loses focus, so it can be restored on return.
        /// </summary>
        private Widget lastFocusedWidget;
        private IContainer components;

        public WidgetScreenControl() {
            this.paintDeviceContext=new AdapterDeviceContext();
            // The screen context is needed only to create a compatible memory context and is
            // disposed straight after.
            using(var screenDeviceContext=new ScreenDeviceContext()) {
                this.offscreenDeviceContext=new MemoryDeviceContext(screenDeviceContext);
            }
            this.Screen=new WidgetScreen() { DoubleClickMilliseconds=SystemInformation.DoubleClickTime };
            this.Screen.RootWidgetChanged+=Screen_RootWidgetChanged;
            this.Screen.MouseCapturedWidgetChanging+=Screen_MouseCapturedWidgetChanging;
            this.Screen.MouseCapturedWidgetChanged+=Screen_MouseCapturedWidgetChanged;
            this.Screen.Paint+=Screen_Paint;
            this.TextRenderer=new CysaTor.Win32.Gdi.TextRenderer();
            this.RenderingContext=new DefaultRenderingContext() {
                Canvas=new Canvas()
            };
            this.RenderingContext.Canvas.TextRenderer=TextRenderer;
            this.InitializeComponent();
            // The control paints every pixel itself, so background erasing and the built-in double
            // buffer are turned off in favour of the offscreen bitmap.
            this.SetStyle(ControlStyles.UserPaint|ControlStyles.Opaque|ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.ResizeRedraw, false);
            this.SetStyle(ControlStyles.DoubleBuffer|ControlStyles.OptimizedDoubleBuffer, false);
            // Must follow the creation of RenderingContext, since it assigns the canvas output.
            this.UpdateOffscreen();
        }

        [Browsable(false)]
        public WidgetScreen Screen { get; private set; }
        [Browsable(false)]
        public CysaTor.Win32.Gdi.TextRenderer TextRenderer { get; private set; }
        [Browsable(false)]
        public DefaultRenderingContext RenderingContext { get; private set; }

        protected override void Dispose(bool disposing) {
            try {
                if(disposing) {
                    DisposableHelper.Dispose(this.RenderingContext);
                    DisposableHelper.Null(ref this.paintDeviceContext);
                    DisposableHelper.Null(ref this.offscreenDeviceContext);
                    DisposableHelper.Null(ref this.offscreenBitmap);
                    DisposableHelper.Dispose(this.components);
                }
            } finally {
                // Base disposal runs even if releasing a resource throws.
                base.Dispose(disposing);
            }
        }

        protected override bool ProcessDialogKey(Keys keyData) {
            var modifierKeys=keyData&Keys.Modifiers;
            var keyCode=(keyData&Keys.KeyCode).Convert();
            switch(keyCode) {
                // Shift+Tab moves backwards; with nothing focused, Tab starts at the root widget.
                // Returning true only when focus really moves lets base handling take Tab out of
                // the control otherwise.
                case KeyCode.Tab: {
                        var current=this.Screen.FocusedWidget;
                        Widget widget=null;
                        if(current!=null) {
                            if((modifierKeys&Keys.Shift)==Keys.Shift) {
                                widget=current.PreviousFocusableWidget;
                            } else {
                                widget=current.NextFocusableWidget;
                            }
                        } else {
                            widget=this.Screen.RootWidget;
                        }
                        if(widget!=null&&!object.ReferenceEquals(widget, current)) {
                            this.Screen.FocusedWidget=widget;
                            return true;
                        }
                    }
                    break;
                // Arrow keys are passed to the screen here and reported as handled, so the form
                // does not use them to move between controls.
                case KeyCode.ArrowLeft:
                case KeyCode.ArrowUp:
                case KeyCode.ArrowRight:
                case KeyCode.ArrowDown:
                    this.Screen.PerformKeyDown(keyCode);
                    return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        // Every char is the screen's own: mono would otherwise offer a plain letter to the menu
        // strip as a mnemonic, so E or H in the notebook opened the Edit or Help menu.
        protected override bool IsInputChar(char charCode) {
            return true;
        }

        protected override void OnGotFocus(EventArgs e) {
            try {
                var rootWidget=this.Screen.RootWidget;
                if(rootWidget!=null) {
                    // Restores the widget focused before focus left, or else the first focusable
                    // widget after the root.
                    this.Screen.FocusedWidget=(lastFocusedWidget)??rootWidget.NextFocusableWidget;
                }
            } finally {
                base.OnGotFocus(e);
            }
        }

        protected override void OnLostFocus(EventArgs e) {
            try {
                lastFocusedWidget=this.Screen.FocusedWidget;
                // Widgets show no focus while the host control lacks it.
                this.Screen.FocusedWidget=null;
            } finally {
                base.OnLostFocus(e);
            }
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
            try {
                this.Screen.PerformKeyDown(e.KeyCode.Convert());
            } finally {
                base.OnKeyDown(e);
            }
        }

        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e) {
            try {
                this.Screen.PerformKeyUp(e.KeyCode.Convert());
            } finally {
                base.OnKeyUp(e);
            }
        }

        protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e) {
            try {
                this.Screen.PerformKeyPress(e.KeyChar);
            } finally {
                base.OnKeyPress(e);
            }
        }

        protected override void OnMouseLeave(EventArgs e) {
            try {
                // A point outside the client area tells the screen the pointer has gone.
                this.Screen.PerformMouseMove(new Vector2I(-1, -1));
            } finally {
                base.OnMouseLeave(e);
            }
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
            try {
                this.Screen.PerformMouseMove(e.Location.Convert());
            } finally {
                base.OnMouseMove(e);
            }
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
            try {
                this.Screen.PerformMouseDown(e.Location.Convert(), e.Button.Convert());
            } finally {
                base.OnMouseDown(e);
            }
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
            try {
                this.Screen.PerformMouseUp(e.Location.Convert(), e.Button.Convert());
            } finally {
                base.OnMouseUp(e);
            }
        }

        protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e) {
            try {
                // Integer division turns the delta into whole notches: a delta of 240 with a 120
                // step and 3 scroll lines gives 2 × 3 = 6, while a partial delta of 60 gives 0.
                var wheelCount=e.Delta/SystemInformation.MouseWheelScrollDelta;
                this.Screen.PerformMouseWheel(e.Location.Convert(), wheelCount*SystemInformation.MouseWheelScrollLines);
            } finally {
                base.OnMouseWheel(e);
            }
        }

        protected override void OnDragOver(DragEventArgs drgevent) {
            try {
                // Drag coordinates are in screen space, so they are converted to client space
                // first.
                this.Screen.PerformMouseMove(this.PointToClient(new Point(drgevent.X, drgevent.Y)).Convert());
            } finally {
                base.OnDragOver(drgevent);
            }
        }

        protected override void OnResize(EventArgs e) {
            try {
                this.UpdateOffscreen();
                this.UpdateScreenSize();
            } finally {
                base.OnResize(e);
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            try {
                // With no root widget there is nothing to render, so the area is cleared to a
                // plain colour.
                if(this.Screen.RootWidget==null) {
                    e.Graphics.Clear(Color.CornflowerBlue);
                } else {
                    var paintBounds=e.ClipRectangle.Convert();
                    // The screen draws only the clip rectangle into the offscreen bitmap, which is
                    // then copied to the same place on the window.
                    this.RenderingContext.PaintingBounds=paintBounds;
                    this.Screen.Draw(this.RenderingContext);
                    var hDc=e.Graphics.GetHdc();
                    try {
                        this.paintDeviceContext.SelectHandle(hDc);
                        this.paintDeviceContext.Draw(paintBounds.Location, this.offscreenDeviceContext, paintBounds);
                    } finally {
                        // The HDC must be released before the Graphics object is used again, even
                        // if copying fails.
                        e.Graphics.ReleaseHdc(hDc);
                    }
                }
            } finally {
                base.OnPaint(e);
            }
        }

        private void UpdateOffscreen() {
            // The bitmap is detached from the context and canvas before it is disposed, so neither
            // points at a freed image.
            this.offscreenDeviceContext.Bitmap=null;
            this.RenderingContext.Canvas.Output=null;
            DisposableHelper.Null(ref this.offscreenBitmap);
            // An empty client area still gets a 1×1 bitmap.
            var size=Vector2I.Max(new Vector2I(1, 1), this.ClientSize.Convert());
            this.offscreenBitmap=new DIBitmap(size);
            this.offscreenDeviceContext.Bitmap=this.offscreenBitmap;
            this.RenderingContext.Canvas.Output=this.offscreenBitmap;
        }

        private void UpdateScreenSize() {
            var size=this.ClientSize.Convert();
            // The screen keeps its last size while the client area is empty.
            if(size.X<=0||size.Y<=0) {
                return;
            }
            this.Screen.Size=size;
        }

        /// <summary>
        /// A new root widget is sized to the current client area.
        /// </summary>
        private void Screen_RootWidgetChanged(object sender, EventArgs e) {
            this.UpdateScreenSize();
        }

        /// <summary>
        /// Releases any existing OS capture before the captured widget changes; the Changed handler
        /// then captures again if a new widget holds the mouse.
        /// </summary>
        private void Screen_MouseCapturedWidgetChanging(object sender, EventArgs e) {
            if(this.Screen.MouseCapturedWidget!=null) {
                this.Capture=false;
            }
        }

        private void Screen_MouseCapturedWidgetChanged(object sender, EventArgs e) {
            if(this.Screen.MouseCapturedWidget!=null) {
                this.Capture=true;
            }
        }

        private void Screen_Paint(object sender, PaintEventArgs e) {
            // Turns the screen's dirty rectangle into a window invalidation, which later brings
            // OnPaint.
            this.Invalidate(e.Bounds.Convert());
        }

        private void InitializeComponent() {
            this.components=new Container();
            this.AutoScaleMode=AutoScaleMode.Font;
        }
    }
}
