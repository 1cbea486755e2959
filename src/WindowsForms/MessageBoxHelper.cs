/*
 * Shows a modal error box with one OK button; caption and message change places for
 * MessageBox.Show.
 */
using System.Windows.Forms;

namespace CysaTor.WindowsForms
{
	public static class MessageBoxHelper
	{
		public static void ShowErrorMessage(IWin32Window owner, string caption, string message)
		{
			MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
