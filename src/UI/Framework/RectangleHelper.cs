/*
 * Works out the top-left offset that places content of a given size inside a layout area,
 * following the horizontal and vertical alignment.
 */
using CysaTor.Geometry;

namespace CysaTor.UI.Framework
{
    /// <summary>
    /// <see cref="Rectangle2I" />クラスに追加の操作を提供するクラスです。
    /// </summary>
    public static class RectangleHelper
    {
        /// <summary>
        /// 指定されたソースサイズをレイアウトサイズ内に収めた場合の左上位置を求めます。
        /// </summary>
        /// <param name="layoutSize">レイアウトサイズ。</param>
        /// <param name="sourceSize">ソースサイズ。</param>
        /// <param name="horizontalAlignment">横位置の整列方法。</param>
        /// <param name="verticalAlignment">縦位置の整列方法。</param>
        /// <returns>左上位置。</returns>
        public static Vector2I Layout(
            Vector2I layoutSize,
            Vector2I sourceSize,
            HorizontalAlignment horizontalAlignment,
            VerticalAlignment verticalAlignment)
        {
            Vector2I result = Vector2I.Zero;
            // The spare space can be zero or negative when the content is as large as the area or
            // larger. In that case the offset on that axis stays 0, so oversized content is pinned
            // to the top-left rather than centered. For example, a layout of 100x40 with content
            // of 30x10 gives spare space of (70, 30).
            Vector2I space = layoutSize - sourceSize;
            if (space.X > 0)
            {
                switch (horizontalAlignment)
                {
                    case HorizontalAlignment.Center:
                        // Centering uses integer division, so an odd leftover pixel ends up on the
                        // right. For example, spare space of 7 gives an offset of 3. Left
                        // alignment, and any value not listed here, leaves the offset at 0.
                        result.X = space.X / 2;
                        break;
                    case HorizontalAlignment.Right:
                        // Right alignment pushes the content to the far edge. With spare space of
                        // 70 the offset is 70.
                        result.X = space.X;
                        break;
                }
            }
            if (space.Y > 0)
            {
                switch (verticalAlignment)
                {
                    case VerticalAlignment.Middle:
                        result.Y = space.Y / 2;
                        break;
                    case VerticalAlignment.Bottom:
                        result.Y = space.Y;
                        break;
                }
            }

            return result;
        }
    }
}
