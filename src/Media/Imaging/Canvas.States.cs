using System;
using CysaTor.Geometry;

namespace CysaTor.Media.Imaging {
	/// <summary>
	/// Holds how a Canvas writes to its output. Each Changing event is raised before an actual
	/// change, while the old value can still be read, as BlendState does.
	/// </summary>
	public class CanvasOutputState {
		private Rectangle2I clippingBounds;
		private Matrix5F colorTransform;
		private LineStyle lineStyle;

		public CanvasOutputState() {
			this.Blend = new BlendState();
			this.colorTransform = Matrix5F.Identity;
			this.lineStyle = LineStyle.Solid;
		}

		public event EventHandler ClippingBoundsChanging;
		public event EventHandler ColorTransformChanging;
		public event EventHandler LineStyleChanging;

		public BlendState Blend { get; private set; }

		/// <summary>
		/// An empty rectangle means no clipping.
		/// </summary>
		public Rectangle2I ClippingBounds {
			get { return this.clippingBounds; }
			set {
				if (value != this.clippingBounds) {
					this.OnClippingBoundsChanging(EventArgs.Empty);
					this.clippingBounds = value;
				}
			}
		}

		public Matrix5F ColorTransform {
			get { return this.colorTransform; }
			set {
				if (!value.Equals(this.colorTransform)) {
					this.OnColorTransformChanging(EventArgs.Empty);
					this.colorTransform = value;
				}
			}
		}

		public LineStyle LineStyle {
			get { return this.lineStyle; }
			set {
				if (value != this.lineStyle) {
					this.OnLineStyleChanging(EventArgs.Empty);
					this.lineStyle = value;
				}
			}
		}

		protected virtual void OnClippingBoundsChanging(EventArgs e) {
			if (this.ClippingBoundsChanging != null) {
				this.ClippingBoundsChanging(this, e);
			}
		}

		protected virtual void OnColorTransformChanging(EventArgs e) {
			if (this.ColorTransformChanging != null) {
				this.ColorTransformChanging(this, e);
			}
		}

		protected virtual void OnLineStyleChanging(EventArgs e) {
			if (this.LineStyleChanging != null) {
				this.LineStyleChanging(this, e);
			}
		}
	}

	/// <summary>
	/// Holds what a Canvas draws with: the colour of fills, lines and text, and the palette used
	/// for indexed images. Changing events are raised as in CanvasOutputState.
	/// </summary>
	public class CanvasSourceState {
		private Rgba32Color color;
		private byte[] alphas;

		public CanvasSourceState() {
			this.Indexed = new CanvasIndexedSourceState();
			this.color = Rgba32Colors.Black;
		}

		public event EventHandler ColorChanging;
		public event EventHandler AlphasChanging;

		public CanvasIndexedSourceState Indexed { get; private set; }

		public Rgba32Color Color {
			get { return this.color; }
			set {
				if (value != this.color) {
					this.OnColorChanging(EventArgs.Empty);
					this.color = value;
				}
			}
		}

		/// <summary>
		/// Compared by reference, so changing the items of the array raises no event.
		/// </summary>
		public byte[] Alphas {
			get { return this.alphas; }
			set {
				if (value != this.alphas) {
					this.OnAlphasChanging(EventArgs.Empty);
					this.alphas = value;
				}
			}
		}

		protected virtual void OnColorChanging(EventArgs e) {
			if (this.ColorChanging != null) {
				this.ColorChanging(this, e);
			}
		}

		protected virtual void OnAlphasChanging(EventArgs e) {
			if (this.AlphasChanging != null) {
				this.AlphasChanging(this, e);
			}
		}
	}

	/// <summary>
	/// The palette of an indexed source image. A pixel equal to BackgroundColorIndex is left
	/// undrawn when TransparentBackground is set.
	/// </summary>
	public class CanvasIndexedSourceState {
		private Rgba32Color[] colors;
		private byte colorIndex;
		private byte backgroundColorIndex;
		private bool transparentBackground;

		public event EventHandler ColorsChanging;
		public event EventHandler ColorIndexChanging;
		public event EventHandler BackgroundColorIndexChanging;
		public event EventHandler TransparentBackgroundChanging;

		/// <summary>
		/// Compared by reference, like CanvasSourceState.Alphas.
		/// </summary>
		public Rgba32Color[] Colors {
			get { return this.colors; }
			set {
				if (value != this.colors) {
					this.OnColorsChanging(EventArgs.Empty);
					this.colors = value;
				}
			}
		}

		public byte ColorIndex {
			get { return this.colorIndex; }
			set {
				if (value != this.colorIndex) {
					this.OnColorIndexChanging(EventArgs.Empty);
					this.colorIndex = value;
				}
			}
		}

		public byte BackgroundColorIndex {
			get { return this.backgroundColorIndex; }
			set {
				if (value != this.backgroundColorIndex) {
					this.OnBackgroundColorIndexChanging(EventArgs.Empty);
					this.backgroundColorIndex = value;
				}
			}
		}

		public bool TransparentBackground {
			get { return this.transparentBackground; }
			set {
				if (value != this.transparentBackground) {
					this.OnTransparentBackgroundChanging(EventArgs.Empty);
					this.transparentBackground = value;
				}
			}
		}

		protected virtual void OnColorsChanging(EventArgs e) {
			if (this.ColorsChanging != null) {
				this.ColorsChanging(this, e);
			}
		}

		protected virtual void OnColorIndexChanging(EventArgs e) {
			if (this.ColorIndexChanging != null) {
				this.ColorIndexChanging(this, e);
			}
		}

		protected virtual void OnBackgroundColorIndexChanging(EventArgs e) {
			if (this.BackgroundColorIndexChanging != null) {
				this.BackgroundColorIndexChanging(this, e);
			}
		}

		protected virtual void OnTransparentBackgroundChanging(EventArgs e) {
			if (this.TransparentBackgroundChanging != null) {
				this.TransparentBackgroundChanging(this, e);
			}
		}
	}
}
