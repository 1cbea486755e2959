namespace CysaTor.UI.Framework.Widgets {
    using CysaTor.Geometry;
    using CysaTor.Media;
    using CysaTor.Media.Imaging;

    /// <summary>
    /// Paints an image as a widget.
    /// </summary>
    public class ImageBox : Box {
        IRasterImage image;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageBox" /> class.
        /// </summary>
        /// <param name="owner">The owning <see cref="Widget" />.</param>
        public ImageBox(Widget owner)
            : base(owner) {
        }

        /// <summary>
        /// Gets or sets the <see cref="IRasterImage" /> to display.
        /// </summary>
        /// <value>The image to display. The default value is a null reference.</value>
        public IRasterImage Image {
            get {
                return this.image;
            }
            set {
                if (value != this.image) {
                    this.image = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Paints the content of the <see cref="Box" /> to a rendering context.
        /// </summary>
        /// <param name="context">A <see cref="RenderingContext" />.</param>
        public override void Draw(RenderingContext context) {
            // Only a DefaultRenderingContext with a canvas can be painted; any other context draws
            // nothing.
            DefaultRenderingContext drc = context as DefaultRenderingContext;
            if (drc == null) {
                return;
            }
            Canvas cv = drc.Canvas;
            if (cv == null) {
                return;
            }
            Rectangle2I sb = this.ScreenBounds;
            // With no image set, the whole area is filled red rather than left empty.
            if (this.image == null) {
                cv.SourceState.Color = Rgba32Colors.Red;
                cv.FillRectangle(sb);
            }
            else {
                // The source rectangle matches the widget size, so the image is drawn at its own
                // scale and cropped to the bounds, not stretched.
                cv.DrawImage(sb.Location, this.image, new Rectangle2I(sb.Size));
            }
        }
    }
}
