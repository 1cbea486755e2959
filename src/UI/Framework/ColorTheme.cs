/*
 * Holds a mutable set of named colors used for drawing, filled with defaults by the constructor.
 * GetColor maps some ColorType values to these colors and returns transparent for the rest.
 */
using CysaTor.Media;

namespace CysaTor.UI.Framework
{
    /// <summary>
    /// 描画に用いられる既定の色を保持するクラスです。
    /// </summary>
    public class ColorTheme
    {
        /// <summary>
        /// <see cref="ColorTheme" />クラスのインスタンスを初期化します。
        /// </summary>
        public ColorTheme()
        {
            Black = Rgba32Color.FromRgb(16, 16, 16);
            White = Rgba32Colors.White;
            Control = Rgba32Color.FromRgb(220, 220, 220);
            // The highlight and shadow colors are worked out once from Control's starting value.
            // Setting Control later does not update them, so a caller that changes Control must
            // set these two as well.
            ControlHighlight = RgbaHelper.Offset(Control, 32);
            ControlShadow = RgbaHelper.Offset(Control, -16);
            Frame = Rgba32Color.FromRgb(128, 128, 128);
            FrameLight = Rgba32Color.FromRgb(180, 180, 180);
            Workspace = Rgba32Color.FromRgb(90, 90, 90);

            // The hover and selection fills use a lower alpha than their frames. This makes the
            // fill more see-through than the outline drawn around it.
            Hover = Rgba32Color.FromRgba(Rgba32Colors.Orange, 96);
            HoverFrame = Rgba32Color.FromRgba(Rgba32Colors.Orange, 200);
            Selection = Rgba32Color.FromRgba(Rgba32Colors.CornflowerBlue, 96);
            SelectionFrame = Rgba32Color.FromRgba(Rgba32Colors.CornflowerBlue, 200);
        }

        /// <summary>
        /// 黒色を設定または取得します。
        /// </summary>
        public Rgba32Color Black
        {
            get;
            set;
        }
        /// <summary>
        /// 白色を設定または取得します。
        /// </summary>
        public Rgba32Color White
        {
            get;
            set;
        }
        /// <summary>
        /// コントロールカラーを設定または取得します。
        /// </summary>
        public Rgba32Color Control
        {
            get;
            set;
        }
        /// <summary>
        /// コントロールハイライトカラーを設定または取得します。
        /// </summary>
        public Rgba32Color ControlHighlight
        {
            get;
            set;
        }
        /// <summary>
        /// コントロールシャドウカラーを設定または取得します。
        /// </summary>
        public Rgba32Color ControlShadow
        {
            get;
            set;
        }
        /// <summary>
        /// フレームカラーを設定または取得します。
        /// </summary>
        public Rgba32Color Frame
        {
            get;
            set;
        }
        /// <summary>
        /// 明るいフレームカラーを設定または取得します。
        /// </summary>
        public Rgba32Color FrameLight
        {
            get;
            set;
        }
        /// <summary>
        /// ワークスペースカラーを設定または取得します。
        /// </summary>
        public Rgba32Color Workspace
        {
            get;
            set;
        }
        /// <summary>
        /// ホバー色を設定または取得します。
        /// </summary>
        public Rgba32Color Hover
        {
            get;
            set;
        }
        /// <summary>
        /// ホバーフレーム色を設定または取得します。
        /// </summary>
        public Rgba32Color HoverFrame
        {
            get;
            set;
        }
        /// <summary>
        /// 選択色を設定または取得します。
        /// </summary>
        public Rgba32Color Selection
        {
            get;
            set;
        }
        /// <summary>
        /// 選択フレーム色を設定または取得します。
        /// </summary>
        public Rgba32Color SelectionFrame
        {
            get;
            set;
        }

        /// <summary>
        /// 指定された種類の色を取得します。
        /// </summary>
        /// <param name="type">色の種類。</param>
        /// <returns>色。</returns>
        public Rgba32Color GetColor(ColorType type)
        {
            // Only five ColorType values map to a theme color, and Window maps to White. Any other
            // value, including values not defined in the enum, returns Rgba32Colors.Transparent
            // rather than throwing.
            switch (type)
            {
                case ColorType.Control:
                    return Control;
                case ColorType.Frame:
                    return Frame;
                case ColorType.FrameLight:
                    return FrameLight;
                case ColorType.Workspace:
                    return Workspace;
                case ColorType.Window:
                    return White;
                default:
                    return Rgba32Colors.Transparent;
            }
        }
    }
}
