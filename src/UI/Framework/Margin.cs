using System;
using System.Globalization;

namespace CysaTor.UI.Framework
{
    /// <summary>
    /// 上下左右の余白を保持する構造体です。
    /// </summary>
    public struct Margin : IEquatable<Margin>
    {
        private int left;
        private int top;
        private int right;
        private int bottom;

        /// <summary>
        /// <see cref="Margin" />構造体のインスタンスを初期化します。
        /// </summary>
        /// <param name="value">上下左右の余白の値。</param>
        public Margin(int value)
        {
            this.left = value;
            this.top = value;
            this.right = value;
            this.bottom = value;
        }
        /// <summary>
        /// <see cref="Margin" />構造体のインスタンスを初期化します。
        /// </summary>
        /// <param name="left">左の余白の値。</param>
        /// <param name="top">上の余白の値。</param>
        /// <param name="right">右の余白の値。</param>
        /// <param name="bottom">下の余白の値。</param>
        public Margin(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>
        /// 左の余白を設定または取得します。
        /// </summary>
        public int Left
        {
            get
            {
                return left;
            }
            set
            {
                left = value;
            }
        }
        /// <summary>
        /// 上の余白を設定または取得します。
        /// </summary>
        public int Top
        {
            get
            {
                return top;
            }
            set
            {
                top = value;
            }
        }
        /// <summary>
        /// 右の余白を設定または取得します。
        /// </summary>
        public int Right
        {
            get
            {
                return right;
            }
            set
            {
                right = value;
            }
        }
        /// <summary>
        /// 下の余白を設定または取得します。
        /// </summary>
        public int Bottom
        {
            get
            {
                return bottom;
            }
            set
            {
                bottom = value;
            }
        }

        /// <summary>
        /// 指定された2つの<see cref="Margin" />が等しいかどうかを判断します。
        /// </summary>
        /// <param name="lhs">比較する<see cref="Margin" />。</param>
        /// <param name="rhs">比較する<see cref="Margin" />。</param>
        /// <returns><paramref name="lhs" />と<paramref name="rhs" />のメンバがすべて等しければ<see langword="true" />、それ以外の場合は<see langword="false" />。</returns>
        public static bool operator ==(Margin lhs, Margin rhs)
        {
            return EqualsRef(ref lhs, ref rhs);
        }
        /// <summary>
        /// 指定された2つの<see cref="Margin" />が等しくないかどうかを判断します。
        /// </summary>
        /// <param name="lhs">比較する<see cref="Margin" />。</param>
        /// <param name="rhs">比較する<see cref="Margin" />。</param>
        /// <returns><paramref name="lhs" />と<paramref name="rhs" />の少なくとも1つのメンバが等しくなければ<see langword="true" />、それ以外の場合は<see langword="false" />。</returns>
        public static bool operator !=(Margin lhs, Margin rhs)
        {
            return !EqualsRef(ref lhs, ref rhs);
        }

        /// <summary>
        /// <see cref="Margin" />構造体が等しいかどうかを判断します。
        /// </summary>
        /// <param name="obj">現在の<see cref="Margin" />と比較する<see cref="Object" />。</param>
        /// <returns>等しければ<see langword="true" />、それ以外の場合は<see langword="false" />。</returns>
        public override bool Equals(object obj)
        {
            // Boxed values of other types, and null, compare as unequal.
            return obj is Margin && (Margin)obj == this;
        }
        /// <summary>
        /// <see cref="Margin" />構造体のハッシュ コードを返します。
        /// </summary>
        /// <returns><see cref="Margin" />構造体のハッシュ コード。</returns>
        public override int GetHashCode()
        {
            // Built from the sum, so margins with the same total collide, such as (1,2,3,4) and
            // (4,3,2,1); equal margins always hash alike. The sum can overflow and wrap in an
            // unchecked context, and a wrapped result can be negative.
            return (left + top + right + bottom) % Int32.MaxValue;
        }
        /// <summary>
        /// 現在の<see cref="Margin" />構造体のテキスト表現を返します。
        /// </summary>
        /// <returns>現在の<see cref="Margin" />構造体を表す<see cref="String" />。</returns>
        public override string ToString()
        {
            // Formats in the current culture, so the text can differ between machines and is meant
            // for display, not parsing.
            return String.Format(CultureInfo.CurrentCulture, "{{{0}, {1}, {2}, {3}}}", left, top, right, bottom);
        }

        /// <summary>
        /// このインスタンスと別の<see cref="Margin" />構造体が等しいかどうかを判断します。
        /// </summary>
        /// <param name="other">このインスタンスと比較する<see cref="Margin" />構造体。</param>
        /// <returns>等しければ<see langword="true" />、それ以外の場合は<see langword="false" />。</returns>
        public bool Equals(Margin other)
        {
            return other == this;
        }

        /// <summary>
        /// Takes its arguments by reference to avoid copying the four fields again once inside the
        /// operators.
        /// </summary>
        private static bool EqualsRef(ref Margin lhs, ref Margin rhs)
        {
            return
                lhs.left == rhs.left &&
                lhs.top == rhs.top &&
                lhs.right == rhs.right &&
                lhs.bottom == rhs.bottom;
        }
    }
}
