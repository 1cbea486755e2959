/*
 * Base class for settings that load and save themselves through an IProfile, with keys optionally
 * prefixed by Caption.
 */
using System;

namespace CysaTor.IO.Profile {
	public abstract class CustomSettings : IProfileSerializer {
		private string caption;

		public abstract void Load(IProfile profile);
		public abstract void Save(IProfile profile);

		public string Caption {
			get { return caption ?? String.Empty; }
			set { caption = value; }
		}

		/// <summary>
		/// With Caption "Editor", the name "Font" becomes "Editor.Font". An empty caption leaves
		/// the name unchanged.
		/// </summary>
		protected string GetKeyName(string name) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			if (name.Length == 0) {
				throw new ArgumentException("Value must be a non-empty string.", "name");
			}
			if (String.IsNullOrEmpty(caption)) {
				return name;
			}
			return Caption + '.' + name;
		}
	}
}
