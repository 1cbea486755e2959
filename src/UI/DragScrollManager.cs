/*
 * Turns mouse movement during a drag into a scroll position, so the content follows the cursor.
 */
using CysaTor.Geometry;

namespace CysaTor.UI {
	public class DragScrollManager {

		/// <summary>ドラッグによるスクロールが現在行われているかを表す値を取得する。</summary>
		public bool IsCaptured { get; private set; }

		/// <summary>ドラッグしている最中のアンカーポイント（内容）上の位置を取得する。</summary>
		public Vector2I CapturedAnchorPoint { get; private set; }

		/// <summary>ドラッグしている最中のマウスの位置を取得する。</summary>
		public Vector2I CapturedMousePosition { get; private set; }

		/// <summary>ドラッグによるスクロールを開始する。現在位置を記録する。</summary>
		/// <param name="scrollPosition">スクロールの原点にあたるポイントの、内容部での位置。</param>
		/// <param name="mousePosition">ドラッグスクロールを開始した時点でのマウス位置。</param>
		public void Capture(Vector2I scrollPosition, Vector2I mousePosition) {
			this.IsCaptured = true;
			// Stores the content point under the cursor; GetScrollPosition then gives the starting
			// scroll position minus the mouse movement since Capture, so moving the mouse right by
			// 10 lowers the horizontal scroll by 10.
			this.CapturedAnchorPoint = scrollPosition + mousePosition;
			this.CapturedMousePosition = mousePosition;
		}

		/// <summary>ドラッグによるスクロールを終了する。</summary>
		public void ReleaseCapture() {
			this.IsCaptured = false;
		}

		public Vector2I GetScrollPosition(Vector2I mousePosition) {
			// IsCaptured is not checked, so after ReleaseCapture this still uses the last captured
			// anchor.
			return this.CapturedAnchorPoint - mousePosition;
		}
	}
}
