/*
 * Tracks a drag that moves a block with the cursor: Capture records where the cursor and the block
 * were, and GetLocation shifts the block by the cursor's movement since then.
 */
using CysaTor.Geometry;

namespace CysaTor.UI {
	public class Floater {
		/// <summary>ドラッグによる移動が現在行われているかを表す値を取得する。</summary>
		public bool IsCaptured { get; private set; }

		/// <summary>ドラッグしている最中のドラッグ開始時点でのカーソルの位置。</summary>
		public Vector2I CapturedPoint { get; private set; }

		/// <summary>ドラッグしている最中の直前におけるブロックの位置。</summary>
		public Vector2I LastLocation { get; private set; }

		/// <summary>ドラッグへの反応を開始する。現在位置を記録する。</summary>
		public void Capture(Vector2I point, Vector2I location) {
			this.IsCaptured = true;
			this.CapturedPoint = point;
			this.LastLocation = location;
		}

		/// <summary>ドラッグへの反応を終了する。</summary>
		public void ReleaseCapture() {
			this.IsCaptured = false;
		}

		/// <summary>指定したカーソル位置に対するブロックの座標を取得する。</summary>
		public Vector2I GetLocation(Vector2I point) {
			// LastLocation is set only by Capture, so the movement is always measured from the
			// capture point.
			return this.LastLocation + point - this.CapturedPoint;
		}
	}
}
