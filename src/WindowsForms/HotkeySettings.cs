/*
 * Holds a hotkey's on flag, modifier keys and key. Load and Save each copy all three to or from a
 * profile under names built by GetKeyName.
 */
using System;
using System.Windows.Forms;

using CysaTor.IO.Profile;
using CysaTor.Text;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// A global hotkey and whether it is in use, under the keys Enabled, ModifierKeys and Key.
	/// </summary>
	public class HotkeySettings : CustomSettings
	{
		public bool Enabled
		{
			get;
			set;
		}

		/// <summary>
		/// Keys flags such as Control or Alt, kept apart from Key; nothing here checks that they
		/// form a valid hotkey.
		/// </summary>
		public Keys ModifierKeys
		{
			get;
			set;
		}

		public Keys Key
		{
			get;
			set;
		}

		public override void Load(IProfile profile)
		{
			if (profile == null)
			{
				throw new ArgumentNullException("profile");
			}

			Enabled = Serializer.DecodeBoolean(profile.GetValue(GetKeyName("Enabled")));
			ModifierKeys = Serializer.DecodeEnum<Keys>(profile.GetValue(GetKeyName("ModifierKeys")));
			Key = Serializer.DecodeEnum<Keys>(profile.GetValue(GetKeyName("Key")));
		}

		public override void Save(IProfile profile)
		{
			if (profile == null)
			{
				throw new ArgumentNullException("profile");
			}

			profile.SetValue(GetKeyName("Enabled"), Serializer.EncodeBoolean(Enabled));
			profile.SetValue(GetKeyName("ModifierKeys"), Serializer.EncodeEnum(ModifierKeys));
			profile.SetValue(GetKeyName("Key"), Serializer.EncodeEnum(Key));
		}
	}
}
