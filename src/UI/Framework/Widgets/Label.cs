namespace CysaTor.UI.Framework.Widgets {
    using System;
    using CysaTor.Geometry;
    using CysaTor.Media;
    using CysaTor.Media.Imaging.Text;
    using CysaTor.UI.Text;

    /// <summary>
    /// A widget that displays a single line of text.
    /// </summary>
    public class Label : Widget {
        /// <summary>
        /// Shared by the block builder below, so the Font property reads and writes the builder's
        /// font directly.
        /// </summary>
        TextChunkBuilder textChunkBuilder = new TextChunkBuilder();

        TextBlockBuilder textBlockBuilder;
        SolidColoredBox backgroundBox;
        TextBlockBoxBase textBlockBox;
        string text;
        HorizontalAlignment textAlignmentH;
        VerticalAlignment textAlignmentV;
        Margin padding;

        /// <summary>
        /// Initializes a new instance of the <see cref="Label" /> class.
        /// </summary>
        public Label() {
            // The builder creates TextBlockBox instances bound to this label and uses the shared
            // chunk builder.
            this.textBlockBuilder = new TextBlockBuilder {
                TextBlockActivator = () => new TextBlockBox(this),
                ChunkBuilder = this.textChunkBuilder,
            };
            // A clickable background lets clicks anywhere in the label reach it, not only on the
            // glyphs.
            this.backgroundBox = new SolidColoredBox(this) {
                Clickable = true,
            };
            this.textBlockBox = new TextBlockBox(this);
            this.textAlignmentH = HorizontalAlignment.Left;
            this.textAlignmentV = VerticalAlignment.Bottom;
        }

        /// <summary>
        /// Gets/sets the text to display in the label.
        /// </summary>
        /// <value>The text to display.</value>
        public string Text {
            get {
                // Null is stored as set but always read back as an empty string, and layout is
                // given that empty string.
                return this.text ?? string.Empty;
            }
            set {
                // Ordinal comparison, so a change in letter case alone still counts as a change
                // and triggers layout.
                if (!string.Equals(value, this.text, StringComparison.Ordinal)) {
                    this.text = value;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets/sets the horizontal alignment for the text in the label.
        /// </summary>
        /// <value>The horizontal alignment for the text. The default value is
        /// <see cref="HorizontalAlignment.Left" />.</value>
        public HorizontalAlignment TextAlignmentH {
            get {
                return this.textAlignmentH;
            }
            set {
                if (value != this.textAlignmentH) {
                    this.textAlignmentH = value;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets/sets the vertical alignment for the text in the label.
        /// </summary>
        /// <value>The vertical alignment for the text. The default value is
        /// <see cref="VerticalAlignment.Bottom" />.</value>
        public VerticalAlignment TextAlignmentV {
            get {
                return this.textAlignmentV;
            }
            set {
                if (value != this.textAlignmentV) {
                    this.textAlignmentV = value;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets/sets the font for the text in the label.
        /// </summary>
        public IFont Font {
            get {
                return this.textChunkBuilder.Font;
            }
            set {
                if (value != this.textChunkBuilder.Font) {
                    this.textChunkBuilder.Font = value;
                    // Besides new layout, the old screen area is repainted, since the size of the
                    // text can change with the font.
                    PerformLayout();
                    WidgetScreen scr = Root.Screen;
                    if (scr != null) {
                        scr.InvalidateVisual(this.ScreenBounds);
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets the inset margin of the text in the label.
        /// </summary>
        /// <value>The inset margin of the text in the label.</value>
        public Margin Padding {
            get {
                return this.padding;
            }
            set {
                if (value != this.padding) {
                    this.padding = value;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets/sets the background color of the label.
        /// </summary>
        /// <value>The background color of the label.</value>
        public Rgba32Color BackgroundColor {
            get {
                return this.backgroundBox.BackgroundColor;
            }
            set {
                // Colours need no new layout, so these setters pass straight through to the boxes.
                this.backgroundBox.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Gets/sets whether the label should draw a border.
        /// </summary>
        /// <value><see langword="true" /> if the label should draw a border; otherwise,
        /// <see langword="false" />.</value>
        public bool ShowsBorder {
            get {
                return this.backgroundBox.ShowsBorder;
            }
            set {
                // The border takes 1 pixel per side out of the text area, so toggling it needs new
                // layout.
                if (value != this.ShowsBorder) {
                    this.backgroundBox.ShowsBorder = value;
                    this.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets/sets the border color of the label.
        /// </summary>
        /// <value>The border color of the label.</value>
        public Rgba32Color BorderColor {
            get {
                return this.backgroundBox.BorderColor;
            }
            set {
                this.backgroundBox.BorderColor = value;
            }
        }

        /// <summary>
        /// Gets/sets the color of the text in the label.
        /// </summary>
        /// <value>The color of the text in the label.</value>
        public Rgba32Color TextColor {
            get {
                return this.textBlockBox.TextColor;
            }
            set {
                this.textBlockBox.TextColor = value;
            }
        }

        /// <summary>
        /// Updates the boxes that make up the widget once the widget is ready to be rendered.
        /// </summary>
        /// <param name="screen">The <see cref="WidgetScreen" /> to which the widget is
        /// attached.</param>
        protected override void UpdateBoxesImpl(WidgetScreen screen) {
            // The background is attached before the text box.
            screen.AttachBox(this.backgroundBox);
            screen.AttachBox(this.textBlockBox);
        }

        /// <summary>
        /// Performs the custom layout logic of a <see cref="Widget" />.
        /// </summary>
        protected override void LayoutImpl() {
            // Layout is in local coordinates, starting at the origin with the widget's own size.
            Rectangle2I b = new Rectangle2I(this.BoundsField.Size);
            this.backgroundBox.Bounds = b;

            // 1px offset if bordered
            int off1 = this.ShowsBorder ? 1 : 0;

            // The text area is shrunk by border and padding on each side, e.g. a 100 by 20 label
            // with a border and padding 4 on every side leaves 5..95 by 5..15.
            Rectangle2I rb2 = Rectangle2I.FromVertices(b.X1 + off1 + this.padding.Left, b.Y1 + off1 + this.padding.Top,
                b.X2 - (off1 + this.padding.Right), b.Y2 - (off1 + this.padding.Bottom));
            // The block must be rebuilt before its Size is used to place it.
            this.textBlockBuilder.UpdateBlock(this.textBlockBox, this.Text);
            this.textBlockBox.Location = rb2.Location + RectangleHelper.Layout(rb2.Size, this.textBlockBox.Size,
                this.textAlignmentH, this.textAlignmentV);
        }
    }
}
