using System.Windows.Forms;

namespace CysaTor.WindowsForms
{
	public static class ClipboardHelper
	{
		/// <summary>
		/// The text stays on the clipboard after the program exits.
		/// </summary>
		public static void SetText(string text)
		{
			Clipboard.SetDataObject(text, true);
		}

		/// <summary>
		/// Returns an empty string when the clipboard holds no text.
		/// </summary>
		public static string GetText()
		{
			return Clipboard.GetText();
		}
	}
}
