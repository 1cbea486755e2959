/*
 * Holds a blend mode and a blend quality, both starting at Normal. Setting either property to a
 * different value raises its Changing event while the old value is still stored, then its Changed
 * event after the update; assigning the current value raises neither event.
 */
using System;

namespace CysaTor.Media.Imaging {
	public class BlendState {
		private BlendMode mode;
		private BlendQuality quality;

		public BlendState() {
			this.Reset();
		}

		public event EventHandler ModeChanging;
		public event EventHandler ModeChanged;
		public event EventHandler QualityChanging;
		public event EventHandler QualityChanged;

		public BlendMode Mode {
			get { return this.mode; }
			set {
				if (value != this.mode) {
					this.OnModeChanging(EventArgs.Empty);
					this.mode = value;
					this.OnModeChanged(EventArgs.Empty);
				}
			}
		}

		public BlendQuality Quality {
			get { return this.quality; }
			set {
				if (value != this.quality) {
					this.OnQualityChanging(EventArgs.Empty);
					this.quality = value;
					this.OnQualityChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Assigns the fields directly rather than through the properties, so neither the
		/// constructor nor a later call raises any change events.
		/// </summary>
		public void Reset() {
			this.mode = BlendMode.Normal;
			this.quality = BlendQuality.Normal;
		}

		protected virtual void OnModeChanging(EventArgs e) {
			if (this.ModeChanging != null) {
				this.ModeChanging(this, e);
			}
		}

		protected virtual void OnModeChanged(EventArgs e) {
			if (this.ModeChanged != null) {
				this.ModeChanged(this, e);
			}
		}

		protected virtual void OnQualityChanging(EventArgs e) {
			if (this.QualityChanging != null) {
				this.QualityChanging(this, e);
			}
		}

		protected virtual void OnQualityChanged(EventArgs e) {
			if (this.QualityChanged != null) {
				this.QualityChanged(this, e);
			}
		}
	}
}
