/*
 * Tracks a rubber-band selection between a start point and the current point, rebuilding
 * SelectionBounds through GeometryHelper.CreateBounds on each update while Selecting is true.
 */
using CysaTor.Geometry;

namespace CysaTor.UI {
	public class RectangleBoundsSelector {
		/// <summary>選択領域を持つかを表す値を取得する。</summary>
		public bool HasSelection { get { return this.Selecting ? !this.SelectionBounds.IsEmpty : false; } }

		public Rectangle2I SelectionBounds { get; private set; }

		public bool Selecting { get; private set; }

		public Vector2I StartPoint { get; private set; }

		public Vector2I EndPoint { get; private set; }
		
		public void StartSelection(Vector2I point) {
			this.Selecting = true;
			this.StartPoint = point;
			this.UpdateSelection(point);
		}

		/// <summary>選択を終了する。</summary>
		/// <returns>選択された領域。</returns>
		public Rectangle2I EndSelection(Vector2I point) {
			// Updating before clearing Selecting matters, because UpdateSelection ignores points
			// once selecting has ended; afterwards HasSelection is false while SelectionBounds
			// keeps the final rectangle.
			this.UpdateSelection(point);
			this.Selecting = false;
			return this.SelectionBounds;
		}
		

		public void UpdateSelection(Vector2I point) {
			if (this.Selecting) {
				this.EndPoint = point;
				this.SelectionBounds = GeometryHelper.CreateBounds(this.StartPoint, this.EndPoint);
			}
		}
	}
}
