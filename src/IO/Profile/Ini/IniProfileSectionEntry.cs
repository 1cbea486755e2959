/*
 * One name and value pair in an INI section. The name is set at construction and must be
 * non-empty, and a null value reads back as an empty string.
 */
using System;

namespace CysaTor.IO.Profile.Ini {
	public class IniProfileSectionEntry {
		private string value;

		public IniProfileSectionEntry(string name) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			if (name.Length == 0) {
				throw new ArgumentException("Value must be a non-empty string.", "name");
			}
			Name = name;
		}

		public string Name {
			get;
			private set;
		}

		public string Value {
			get { return value ?? String.Empty; }
			set { this.value = value; }
		}
	}
}
