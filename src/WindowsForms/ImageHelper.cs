using System;
using System.Drawing;
using System.IO;

namespace CysaTor.WindowsForms
{
	public static class ImageHelper
	{
		/// <summary>
		/// Loads a copy of the image in the file, which leaves the file unlocked. Returns null
		/// when the file is missing, unreadable or not an image.
		/// </summary>
		public static Bitmap LoadBitmapFromFile(string path)
		{
			try
			{
				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					using (Image image = Image.FromStream(stream))
					{
						return new Bitmap(image);
					}
				}
			}
			catch (IOException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
