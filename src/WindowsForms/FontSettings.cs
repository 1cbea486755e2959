using System;
using System.Drawing;

using CysaTor.IO.Profile;
using CysaTor.Text;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// A font kept as its name and its size in points, under the keys Name and Size.
	/// </summary>
	public class FontSettings : CustomSettings
	{
		public FontSettings()
		{
			font = SystemFonts.DefaultFont;
		}

		public event EventHandler FontChanged;

		/// <summary>
		/// Never null: the default is the system's default font.
		/// </summary>
		public Font Font
		{
			get
			{
				return font;
			}
			set
			{
				font = value;
				OnFontChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// A profile without a font name keeps the current font.
		/// </summary>
		public override void Load(IProfile profile)
		{
			if (profile == null)
			{
				throw new ArgumentNullException("profile");
			}

			string name = profile.GetValue(GetKeyName("Name"));
			float size = Serializer.DecodeSingle(profile.GetValue(GetKeyName("Size")));
			if (!String.IsNullOrEmpty(name) && size > 0)
			{
				Font = new Font(name, size);
			}
		}

		public override void Save(IProfile profile)
		{
			if (profile == null)
			{
				throw new ArgumentNullException("profile");
			}

			profile.SetValue(GetKeyName("Name"), Font.Name);
			profile.SetValue(GetKeyName("Size"), Serializer.EncodeSingle(Font.SizeInPoints));
		}

		protected virtual void OnFontChanged(EventArgs e)
		{
			EventHandler handler = FontChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private Font font;
	}
}
