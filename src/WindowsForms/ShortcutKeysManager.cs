using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// Turns the shortcut keys of menu items off and on again, for instance while an editor needs
	/// the same keys. Each item's keys are taken when it is appended.
	/// </summary>
	public class ShortcutKeysManager
	{
		private List<KeyValuePair<ToolStripMenuItem, Keys>> items = new List<KeyValuePair<ToolStripMenuItem, Keys>>();

		public void Append(ToolStripMenuItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			items.Add(new KeyValuePair<ToolStripMenuItem, Keys>(item, item.ShortcutKeys));
		}

		public void ToggleShortcutKeys(bool enabled)
		{
			foreach (KeyValuePair<ToolStripMenuItem, Keys> item in items)
			{
				item.Key.ShortcutKeys = enabled ? item.Value : Keys.None;
			}
		}
	}
}
