using System;
using CysaTor.Geometry;

namespace CysaTor.UI.Framework
{
    /// <summary>
    /// <see cref="WidgetScreen.Paint" />イベントにデータを提供するクラスです。
    /// </summary>
    public class PaintEventArgs : EventArgs
    {
        /// <summary>
        /// <see cref="PaintEventArgs" />クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="bounds">再描画対象の領域。</param>
        public PaintEventArgs(Rectangle2I bounds)
        {
            // Stored as given, with no check or adjustment.
            Bounds = bounds;
        }

        /// <summary>
        /// 再描画対象の領域を取得します。
        /// </summary>
        public Rectangle2I Bounds
        {
            get;
            private set;
        }
    }
}
