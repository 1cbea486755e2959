namespace CysaTor.UI.Framework.Widgets {
    using System;
    using CysaTor.Geometry;
    using CysaTor.Media;
    using CysaTor.Media.Imaging;

    /// <summary>
    /// Paints the face of a button-like widget.
    /// </summary>
    public class ButtonFaceBox : Box {
        bool pressed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonFaceBox" /> class.
        /// </summary>
        /// <param name="owner">The owning <see cref="Widget" />.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="owner" /> is <see langword="null" />.
        /// </exception>
        public ButtonFaceBox(Widget owner)
            : base(owner) {
            if (owner == null) {
                throw new ArgumentNullException("owner");
            }
            // Focus changes switch the frame colour in Draw, so the face must repaint on both
            // GotFocus and LostFocus.
            owner.GotFocus += (sender, e) => this.Invalidate();
            owner.LostFocus += (sender, e) => this.Invalidate();
            this.ClickableField = true;
        }

        /// <summary>
        /// Gets or sets a value that specifies whether the button face should be drawn as if
        /// pressed.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the button face should be painted in pressed state; otherwise,
        /// <see langword="false" />. The default value is <see langword="false" />.
        /// </value>
        public bool Pressed {
            get {
                return this.pressed;
            }
            set {
                // Only a real change repaints, so setting the same value repeatedly costs nothing.
                if (value != this.pressed) {
                    this.pressed = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Paints the content of the <see cref="Box" /> to a rendering context.
        /// </summary>
        /// <param name="context">A <see cref="RenderingContext" />.</param>
        public override void Draw(RenderingContext context) {
            DefaultRenderingContext drc = context as DefaultRenderingContext;
            if (drc == null) {
                // Only a DefaultRenderingContext with a canvas can be painted; any other context
                // draws nothing.
                return;
            }
            Canvas cv = drc.Canvas;
            if (cv == null) {
                return;
            }

            Rectangle2I sb = ScreenBounds;
            // The face is inset 2 pixels per side, so it is 4 narrower and shorter than the
            // bounds; the upper half is h1y = uy / 2, e.g. bounds 40 high give uy = 36 and h1y =
            // 18.
            int wx = sb.SizeX - 4, uy = sb.SizeY - 4, h1y = uy / 2;

            if (MouseHovered) {
                // Hovering shifts every colour channel up by 0.05 through the output colour
                // transform, leaving alpha unchanged.
                cv.OutputState.ColorTransform = Matrix5F.CreateTranslation(0.05f, 0.05f, 0.05f, 0.0f);
            }
            cv.SourceState.Color = drc.ColorTheme.Control;
            cv.FillRectangle(new Rectangle2I(sb.X1 + 2, sb.Y1 + 2, wx, h1y));
            cv.SourceState.Color = drc.ColorTheme.ControlShadow;
            cv.FillRectangle(Rectangle2I.FromVertices(sb.X1 + 2, sb.Y1 + 2 + h1y, sb.X2 - 2, sb.Y2 - 2));

            if (this.pressed) {
                // The pressed overlay is the selection colour at alpha 128, painted over both
                // halves of the face.
                cv.SourceState.Color = Rgba32Color.FromRgba(drc.ColorTheme.Selection, 128);
                cv.FillRectangle(Rectangle2I.FromVertices(sb.X1 + 1, sb.Y1 + 1, sb.X2 - 1, sb.Y2 - 1));
            }

            cv.SourceState.Color = this.Owner.Focused ? drc.ColorTheme.SelectionFrame : drc.ColorTheme.ControlHighlight;
            cv.DrawRectangle(Rectangle2I.FromVertices(sb.X1 + 1, sb.Y1 + 1, sb.X2 - 1, sb.Y2 - 1));
            cv.SourceState.Color = drc.ColorTheme.Frame;

            // The outer frame lines run 2 pixels short of the full size so the four corner pixels
            // are left unpainted.
            int w1 = sb.SizeX - 2, h1 = sb.SizeY - 2;
            cv.DrawHLine(new Vector2I(sb.X1 + 1, sb.Y1), w1);
            cv.DrawVLine(new Vector2I(sb.X1, sb.Y1 + 1), h1);
            cv.DrawHLine(new Vector2I(sb.X1 + 1, sb.Y2 - 1), w1);
            cv.DrawVLine(new Vector2I(sb.X2 - 1, sb.Y1 + 1), h1);
        }
    }
}
