// Stands in for the Azuki editor control (Sgry.Azuki): only what Moem's callers use.
using System;

namespace Sgry.Azuki
{
    /// <summary>
    /// The editor as seen by a key binding's action.
    /// </summary>
    public interface IUserInterface
    {
        Document Document { get; }

        /// <summary>
        /// Gets the selected range; both are the caret position when nothing is selected.
        /// </summary>
        void GetSelection(out int begin, out int end);
    }

    /// <summary>
    /// Action run by a bound key instead of the key's default handling.
    /// </summary>
    public delegate void ActionProc(IUserInterface ui);

    public delegate void ContentChangedEventHandler(object sender, ContentChangedEventArgs e);

    public class ContentChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Marks the editor draws. The TextBox underneath shows none of them.
    /// </summary>
    [Flags]
    public enum DrawingOption
    {
        DrawsFullWidthSpace = 0x01,
        DrawsTab = 0x02,
        DrawsEol = 0x04,
        HighlightCurrentLine = 0x08,
        ShowsLineNumber = 0x10,
    }

    public enum ViewType
    {
        /// <summary>
        /// Lines wrap at the view width.
        /// </summary>
        WrappedProportional = 0,
    }
}
