using System;
using CysaTor.Geometry;
using CysaTor.Media.Imaging.Text;
using CysaTor.UI.Text;
using CysaTor.UI.Windows;

namespace CysaTor.UI.Framework.Widgets
{
    /// <summary>
    /// Represents a clickable button.
    /// </summary>
    public class Button : Widget
    {
        #region Private

        static readonly object ClickEventKey = new object();
        private TextChunkBuilder textChunkBuilder;
        private TextBlockBuilder textBlockBuilder;
        private ButtonFaceBox faceBox;
        private TextBlockBoxBase textBlockBox;
        private string text;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class.
        /// </summary>
        public Button()
        {
            // Buttons can take focus, so a mouse press on a button moves keyboard focus to it,
            // which lets Space activate it.
            SetAttribute(WidgetAttributes.Focusable, true);

            textChunkBuilder = new TextChunkBuilder();
            textBlockBuilder = new TextBlockBuilder()
            {
                TextBlockActivator = () => new TextBlockBox(this),
                ChunkBuilder = textChunkBuilder
            };
            faceBox = new ButtonFaceBox(this);
            textBlockBox = new TextBlockBox(this);
        }

        /// <summary>
        /// Occurs when the button is clicked.
        /// </summary>
        public event EventHandler Click
        {
            add { EventHandlers.AttachHandler(ClickEventKey, value); }
            remove { EventHandlers.DetachHandler(ClickEventKey, value); }
        }

        /// <summary>
        /// Gets/sets the label of this button.
        /// </summary>
        public string Text
        {
            // Returns an empty string when the text is null, but layout uses the raw field, which
            // can be null.
            get { return text ?? string.Empty; }
            set
            {
                // Compares ordinally so that a different but culture-equal label still triggers a
                // new layout.
                if (!string.Equals(value, text, StringComparison.Ordinal))
                {
                    text = value;
                    PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets/sets the font for the text.
        /// </summary>
        public IFont Font
        {
            get { return textChunkBuilder.Font; }
            set
            {
                if (value != textChunkBuilder.Font)
                {
                    textChunkBuilder.Font = value;
                    PerformLayout();
                    // Changing the font can change the text size without moving the button, so its
                    // whole area is repainted explicitly.
                    var screen = Root.Screen;
                    if (screen != null)
                    {
                        screen.InvalidateVisual(ScreenBounds);
                    }
                }
            }
        }

        /// <summary>
        /// Performs updates for an associated screen.
        /// </summary>
        /// <param name="screen">The associated screen.</param>
        protected override void UpdateBoxesImpl(WidgetScreen screen)
        {
            // The face box is attached first so it is drawn underneath the text. It is also the
            // box that hit-testing finds, since only clickable boxes join the stack.
            screen.AttachBox(faceBox);
            screen.AttachBox(textBlockBox);
        }

        /// <summary>
        /// Performs size and position layout for this widget.
        /// </summary>
        protected override void LayoutImpl()
        {
            var screenRect = new Rectangle2I(BoundsField.Size);
            faceBox.Bounds = screenRect;
            textBlockBuilder.UpdateBlock(textBlockBox, text);
            // Centres the text block inside the button. For example, a 100×30 button with 40×10
            // text places the text at (30,10).
            textBlockBox.Location = RectangleHelper.Layout(screenRect.Size,
                textBlockBox.Size,
                HorizontalAlignment.Center, VerticalAlignment.Middle);
        }

        /// <summary>
        /// Performs a key down event propagation.
        /// </summary>
        /// <param name="keyCode">The key code.</param>
        protected override void KeyDownImpl(KeyCode keyCode)
        {
            if (Enabled &&
                keyCode == KeyCode.Space)
            {
                faceBox.Pressed = true;
            }
        }

        /// <summary>
        /// Performs a key up event propagation.
        /// </summary>
        /// <param name="keyCode">The key code.</param>
        protected override void KeyUpImpl(KeyCode keyCode)
        {
            // Click fires only if Space was pressed while the button was enabled. A stray key
            // release does not click it.
            if (faceBox.Pressed &&
                keyCode == KeyCode.Space)
            {
                faceBox.Pressed = false;
                OnClick(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Performs a mouse down event propagation.
        /// </summary>
        /// <param name="target">The exact target of the event.</param>
        /// <param name="point">The mouse position.</param>
        /// <param name="button">The pressed button.</param>
        protected override void MouseDownImpl(Box target, Vector2I point, MouseButton button)
        {
            if (Enabled &&
                target == faceBox && button == MouseButton.Primary)
            {
                faceBox.Pressed = true;
            }
        }

        /// <summary>
        /// Performs a mouse up event propagation.
        /// </summary>
        /// <param name="target">The exact target of the event.</param>
        /// <param name="point">The mouse position.</param>
        /// <param name="button">The released button.</param>
        protected override void MouseUpImpl(Box target, Vector2I point, MouseButton button)
        {
            // The pressed state is cleared even when the button is disabled, so it cannot get
            // stuck down.
            if (target == faceBox && button == MouseButton.Primary)
            {
                faceBox.Pressed = false;
            }
        }

        /// <summary>
        /// Performs a mouse click event propagation.
        /// </summary>
        /// <param name="target">The exact target of the event.</param>
        /// <param name="point">The mouse position.</param>
        /// <param name="button">The clicked button.</param>
        /// <param name="clickCount">The click count.</param>
        protected override void MouseClickImpl(Box target, Vector2I point, MouseButton button, int clickCount)
        {
            // Only the first click of a sequence raises Click. The second press of a double-click
            // is ignored.
            if (Enabled &&
                target == faceBox && button == MouseButton.Primary &&
                clickCount == 1)
            {
                OnClick(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the <see cref="Click"/> event.
        /// </summary>
        protected virtual void OnClick(EventArgs e)
        {
            if (HasEventHandlers)
            {
                EventHandlers.Invoke(ClickEventKey, this, e);
            }
        }
    }
}
