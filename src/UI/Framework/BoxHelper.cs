/*
 * Finds the width and height needed, measured from the origin, to cover every box in the sequence,
 * by taking the largest right edge and the largest bottom edge.
 */
using System;
using System.Collections.Generic;
using CysaTor.Geometry;

namespace CysaTor.UI.Framework
{
    /// <summary>
    /// <see cref="Box" />クラスのヘルパーメソッドを提供するクラスです。
    /// </summary>
    public static class BoxHelper
    {
        /// <summary>
        /// 指定されたボックスがもつ左上位置・サイズから最大の左上位置・サイズを求めます。
        /// </summary>
        /// <param name="boxes">ボックスの<see cref="IEnumerable{T}" />。</param>
        /// <returns>X、Yそれぞれが表す左上位置・サイズの最大値。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="boxes" />が<see langword="null" />です。</exception>
        public static Vector2I MeasureSize<T>(IEnumerable<T> boxes)
            where T : Box
        {
            if (boxes == null)
                throw new ArgumentNullException("boxes");

            // Both maxima start at 0, so an empty sequence gives (0, 0) and edges that lie to the
            // left of or above the origin never lower the result.
            int maxWidth = 0, maxHeight = 0;

            foreach (Box item in boxes)
            {
                // Null entries in the sequence are skipped rather than causing an error.
                if (item != null)
                {
                    Rectangle2I bounds = item.Bounds;
                    maxWidth = Math.Max(bounds.X2, maxWidth);
                    maxHeight = Math.Max(bounds.Y2, maxHeight);
                }
            }

            return new Vector2I(maxWidth, maxHeight);
        }
    }
}
