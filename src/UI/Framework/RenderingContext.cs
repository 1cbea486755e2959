/*
 * Provides the rendering environment: a clipping rectangle and a painting rectangle, plus a
 * drawing section opened by EnterDraw and closed by ExitDraw. Neither rectangle can be changed
 * while a section is open, and nested sections are rejected. After disposal, setters and the
 * section methods throw. DefaultRenderingContext draws onto a Canvas: opening a section saves the
 * canvas state and applies the overlap of the two rectangles as the canvas clip, and closing it
 * restores the saved state.
 */
using System;
using CysaTor.Geometry;
using CysaTor.Media.Imaging;

namespace CysaTor.UI.Framework
{
    /// <summary>
    /// 描画に関する環境を提供するクラスです。
    /// </summary>
    public class RenderingContext : IDisposable
    {
        /// <summary>
        /// ローカル座標での描画クリッピング領域を保持する変数です。
        /// </summary>
        protected Rectangle2I ClippingBoundsField;
        /// <summary>
        /// 画像のローカル座標での最終的な描画領域を保持する変数です。
        /// </summary>
        protected Rectangle2I PaintingBoundsField;

        /// <summary>
        /// Drawing is read from this counter's locked state. EnterDraw refuses to lock it again
        /// while it is already locked.
        /// </summary>
        private LockCounter drawingLockCounter;

        private bool disposed;

        /// <summary>
        /// <see cref="RenderingContext" />クラスの新しいインスタンスを初期化します。
        /// </summary>
        protected RenderingContext()
        {
            drawingLockCounter = new LockCounter();
        }

        /// <summary>
        /// 描画セクションかどうかを示す値を取得します。
        /// </summary>
        public bool Drawing
        {
            get
            {
                return drawingLockCounter.IsLocked;
            }
        }
        /// <summary>
        /// <see cref="RenderingContext" />に現在設定されている描画クリッピング領域を設定または取得します。
        /// </summary>
        public Rectangle2I ClippingBounds
        {
            get
            {
                return ClippingBoundsField;
            }
            set
            {
                // Every setter checks disposal first and then the drawing section, so settings
                // stay fixed for the whole of an open section.
                AssertNotDisposed();
                if (Drawing)
                    throw new InvalidOperationException("Cannot set the property in a drawing section.");

                ClippingBoundsField = value;
            }
        }
        /// <summary>
        /// 画像のローカル座標での最終的な描画領域を設定または取得します。
        /// </summary>
        public Rectangle2I PaintingBounds
        {
            get
            {
                return PaintingBoundsField;
            }
            set
            {
                AssertNotDisposed();
                if (Drawing)
                    throw new InvalidOperationException("Cannot set the property in a drawing section.");

                PaintingBoundsField = value;
            }
        }

        /// <summary>
        /// ボックスの描画セクションに入ります。
        /// </summary>
        public void EnterDraw()
        {
            AssertNotDisposed();
            // A second EnterDraw call without ExitDraw throws rather than nesting.
            if (Drawing)
                throw new InvalidOperationException("Already drawing.");

            // The counter is locked before the hook runs, so Drawing already reads true inside
            // EnterDrawImpl.
            drawingLockCounter.Lock();

            EnterDrawImpl();
        }
        /// <summary>
        /// ボックスの描画セクションを抜けます。
        /// </summary>
        public void ExitDraw()
        {
            AssertNotDisposed();
            // Calling ExitDraw when no section is open does nothing. Inside a section the hook
            // runs before the unlock, so Drawing is still true inside ExitDrawImpl.
            if (Drawing)
            {
                ExitDrawImpl();

                drawingLockCounter.Unlock();
            }
        }

        protected virtual void EnterDrawImpl()
        {
        }
        protected virtual void ExitDrawImpl()
        {
        }

        /// <summary>
        /// <see cref="RenderingContext" />によって使われているすべてのリソースを解放します。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// <see cref="RenderingContext" />によって使われているすべてのリソースを解放します。
        /// </summary>
        /// <param name="disposing">明示的に解放している場合は<see langword="true" />、それ以外の場合は<see langword="false" />。</param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose only sets the flag, and calling it twice is harmless. Getters keep working
            // afterwards; only the setters and EnterDraw and ExitDraw check the flag.
            disposed = true;
        }

        /// <summary>
        /// このインスタンスが破棄されていなければ、<see cref="ObjectDisposedException" />をスローします。
        /// </summary>
        /// <exception cref="ObjectDisposedException">このインスタンスは破棄されています。</exception>
        protected void AssertNotDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(null);
        }
    }

    /// <summary>
    /// 既定の単一画像に描画を行う<see cref="RenderingContext" />クラスです。
    /// </summary>
    public class DefaultRenderingContext : RenderingContext
    {
        private Canvas canvas;

        /// <summary>
        /// <see cref="DefaultRenderingContext" />クラスのインスタンスを初期化します。
        /// </summary>
        public DefaultRenderingContext()
        {
            // Each context gets its own theme. The property has a private setter, but the theme's
            // individual colors can still be changed through it.
            this.ColorTheme = new ColorTheme();
        }

        /// <summary>
        /// 描画を行うキャンバスを設定または取得します。
        /// </summary>
        public Canvas Canvas
        {
            get
            {
                return canvas;
            }
            set
            {
                AssertNotDisposed();
                if (Drawing)
                    throw new InvalidOperationException("Cannot set the property in a drawing section.");

                canvas = value;
            }
        }
        /// <summary>
        /// 描画に用いる色のテーマを取得します。
        /// </summary>
        public ColorTheme ColorTheme
        {
            get;
            private set;
        }

        protected override void EnterDrawImpl()
        {
            // With no canvas set, a section still opens and closes, but nothing is applied to a
            // canvas.
            if (canvas != null)
            {
                // This save is matched by the restore in ExitDrawImpl. That undoes the clip and
                // blend quality set below, so one box's settings do not carry over into later
                // drawing.
                canvas.SaveState();

                // The clip applied to the canvas is the overlap of ClippingBounds and
                // PaintingBounds.
                Rectangle2I clippingBounds = ClippingBoundsField;
                clippingBounds.IntersectRef(ref PaintingBoundsField);
                canvas.OutputState.ClippingBounds = clippingBounds;
                // Fast, low-quality blending is set for the whole section and is undone when the
                // canvas state is restored.
                canvas.OutputState.Blend.Quality = CysaTor.Media.Imaging.BlendQuality.FastLow;
            }
        }
        protected override void ExitDrawImpl()
        {
            if (canvas != null)
            {
                canvas.RestoreState();
            }
        }
    }
}
