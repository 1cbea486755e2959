using System;
using System.Drawing;
using System.Windows.Forms;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// Information about a Windows Forms application, with the icon of its executable for its
	/// windows and its tray icon.
	/// </summary>
	public class GuiAppInfo : AppInfo, IDisposable
	{
		private Icon icon;
		private Icon smallIcon;

		/// <summary>
		/// The icon is the one associated with the entry assembly's file, or the system's
		/// application icon when there is none.
		/// </summary>
		public GuiAppInfo()
		{
			if (Assembly != null)
			{
				icon = Icon.ExtractAssociatedIcon(Assembly.Location);
			}
			if (icon == null)
			{
				icon = (Icon)SystemIcons.Application.Clone();
			}
			smallIcon = new Icon(icon, SystemInformation.SmallIconSize);
			if (smallIcon.Size != SystemInformation.SmallIconSize)
			{
				// An icon without an image of that size (ExtractAssociatedIcon gives a single one) is
				// scaled down.
				smallIcon.Dispose();
				using (Bitmap large = icon.ToBitmap())
				using (Bitmap small = new Bitmap(large, SystemInformation.SmallIconSize))
				{
					smallIcon = Icon.FromHandle(small.GetHicon());
				}
			}
		}

		/// <summary>
		/// Gets the application icon in the small icon size. Never null.
		/// </summary>
		public Icon SmallIcon
		{
			get { return smallIcon; }
		}

		public void InstallWindowIcon(Form form)
		{
			if (form == null)
			{
				throw new ArgumentNullException("form");
			}

			form.Icon = icon;
		}

		public void Dispose()
		{
			DisposableHelper.Dispose(smallIcon);
			DisposableHelper.Dispose(icon);
		}
	}
}
