/*
 * A named section that keeps its entries in insertion order. Entry names are unique under ordinal
 * comparison, and AddEntry rejects a second entry with the same name by throwing
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;

namespace CysaTor.IO.Profile.Ini {
	public class IniProfileSection {
		private List<IniProfileSectionEntry> entries;

		public IniProfileSection(string name) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			if (name.Length == 0) {
				throw new ArgumentException("Value must be a non-empty string.", "name");
			}
			Name = name;
			entries = new List<IniProfileSectionEntry>();
		}

		public string Name {
			get;
			private set;
		}


		public IniProfileSectionEntry FindEntry(string entryName) {
			if (entryName == null) {
				throw new ArgumentNullException("entryName");
			}
			return entries.Find(delegate(IniProfileSectionEntry entry) {
				return entry != null && String.Equals(entry.Name, entryName, StringComparison.Ordinal);
			});
		}

		/// <summary>
		/// This public GetEnumerator lets foreach walk the entries, as IniProfile.Write does, even
		/// though no enumerable interface is declared.
		/// </summary>
		public IEnumerator<IniProfileSectionEntry> GetEnumerator() {
			return entries.GetEnumerator();
		}

		public void AddEntry(IniProfileSectionEntry entry) {
			if (entry == null) {
				throw new ArgumentNullException("entry");
			}
			if (FindEntry(entry.Name) != null) {
				throw new InvalidOperationException("Already exists.");
			}
			entries.Add(entry);
		}

		/// <summary>
		/// Removes the matching entry if there is one; an unknown name does nothing.
		/// </summary>
		public void Remove(string entryName) {
			if (entryName == null) {
				throw new ArgumentNullException("entryName");
			}
			int index = entries.FindIndex(delegate(IniProfileSectionEntry entry) {
				return entry != null && String.Equals(entry.Name, entryName, StringComparison.Ordinal);
			});
			if (index >= 0) {
				entries.RemoveAt(index);
			}
		}
	}
}
