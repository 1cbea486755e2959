/*
 * Holds an INI file in memory as an ordered list of sections, each holding ordered name and value
 * entries, and converts it to and from text. Read parses the input line by line and tracks the
 * current section, and Write produces the same layout. Section and entry names are looked up
 * ordinally and case-sensitively. SetValue creates any missing section and entry when writing a
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace CysaTor.IO.Profile.Ini {
	public class IniProfile {
		private List<IniProfileSection> sections;

		public IniProfile() {
			sections = new List<IniProfileSection>();
		}


		public bool HasSection(string sectionName) {
			return FindSection(sectionName) != null;
		}

		public bool HasSectionEntry(string sectionName, string entryName) {
			IniProfileSection section = FindSection(sectionName);
			return section != null && section.FindEntry(entryName) != null;
		}

		public IniProfileSection FindSection(string sectionName) {
			if (sectionName == null) {
				throw new ArgumentNullException("sectionName");
			}
			return sections.Find(delegate(IniProfileSection section) {
				return section != null && String.Equals(section.Name, sectionName, StringComparison.Ordinal);
			});
		}

		public void AddSection(IniProfileSection section) {
			if (section == null) {
				throw new ArgumentNullException("section");
			}
			if (HasSection(section.Name)) {
				throw new InvalidOperationException("Already exists.");
			}
			sections.Add(section);
		}

		public void RemoveSection(string sectionName) {
			if (sectionName == null) {
				throw new ArgumentNullException("sectionName");
			}
			int index = sections.FindIndex(delegate(IniProfileSection section) {
				return section != null && String.Equals(section.Name, sectionName, StringComparison.Ordinal);
			});
			if (index >= 0) {
				sections.RemoveAt(index);
			}
		}

		/// <summary>
		/// A missing section, a missing entry and an empty value all give an empty string.
		/// HasSectionEntry can tell these cases apart.
		/// </summary>
		public string GetValue(string sectionName, string entryName) {
			IniProfileSection section = FindSection(sectionName);
			if (section != null) {
				IniProfileSectionEntry entry = section.FindEntry(entryName);
				if (entry != null) {
					return entry.Value;
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// New sections are added at the end of the list, and an existing value is overwritten.
		/// </summary>
		public void SetValue(string sectionName, string entryName, string value) {
			IniProfileSection section = FindSection(sectionName);
			if (section == null) {
				section = new IniProfileSection(sectionName);
				sections.Add(section);
			}
			IniProfileSectionEntry entry = section.FindEntry(entryName);
			if (entry == null) {
				entry = new IniProfileSectionEntry(entryName);
				section.AddEntry(entry);
			}
			entry.Value = value;
		}

		public void Read(TextReader sourceReader) {
			if (sourceReader == null) {
				throw new ArgumentNullException("sourceReader");
			}
			// Lines before the first section header, and lines that match neither pattern, are
			// ignored.
			sections.Clear();
			IniProfileSection currSection = null;
			string line = null;
			while ((line = sourceReader.ReadLine()) != null) {
				if (String.IsNullOrEmpty(line)) {
					continue;
				}
				IniProfileSection profileSection = ReadSection(line);
				if (profileSection != null) {
					// A repeated header drops the earlier section together with its entries and
					// starts a new one at the end of the list, so only the last occurrence
					// survives.
					if (HasSection(profileSection.Name)) {
						RemoveSection(profileSection.Name);
					}
					sections.Add(profileSection);
					currSection = profileSection;
				}
				else if (currSection != null) {
					IniProfileSectionEntry profileSectionEntry = ReadSectionEntry(line);
					if (profileSectionEntry != null) {
						// A name repeated within one section makes AddEntry throw
						// InvalidOperationException. That ends the read, and the sections parsed
						// so far are kept.
						currSection.AddEntry(profileSectionEntry);
					}
				}
			}
		}

		/// <summary>
		/// Writes "[name]", then one "name=value" line per entry, then a blank line after each
		/// section.
		/// </summary>
		public void Write(TextWriter outputWriter) {
			if (outputWriter == null) {
				throw new ArgumentNullException("outputWriter");
			}
			foreach (IniProfileSection section in sections) {
				if (section == null) {
					continue;
				}
				outputWriter.Write('[');
				outputWriter.Write(section.Name);
				outputWriter.Write(']');
				outputWriter.WriteLine();
				foreach (IniProfileSectionEntry entry in section) {
					if (entry != null) {
						outputWriter.Write(entry.Name);
						outputWriter.Write('=');
						outputWriter.Write(entry.Value);
						outputWriter.WriteLine();
					}
				}
				outputWriter.WriteLine();
			}
		}


		private static IniProfileSection ReadSection(string source) {
			Match match = sectionRegex.Match(source);
			if (match.Success) {
				string name = match.Groups["name"].Value;
				if (String.IsNullOrEmpty(name) == false) {
					return new IniProfileSection(name);
				}
			}
			return null;
		}

		private static IniProfileSectionEntry ReadSectionEntry(string source) {
			Match match = sectionEntryRegex.Match(source);
			if (match.Success) {
				string name = match.Groups["name"].Value;
				if (String.IsNullOrEmpty(name) == false) {
					return new IniProfileSectionEntry(name) {
						Value = match.Groups["value"].Value
					};
				}
			}
			return null;
		}

		#region Constants and Data
		/// <summary>
		/// A header must fill the whole line, with no surrounding spaces and no brackets in the
		/// name. An entry name may contain letters, digits, '_', '-' and '.'. Spaces on both sides
		/// of '=' are dropped, and the value needs at least one character, so "Width = 640" gives
		/// "640" while "Width=" is skipped.
		/// </summary>
		private static readonly Regex sectionRegex = new Regex(@"^\[(?<name>[^\[\]]+)\]$", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture);
		private static readonly Regex sectionEntryRegex = new Regex(@"^(?<name>[A-Za-z0-9_\-\.]+)\s*=\s*(?<value>.+)$", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture);
		#endregion
	}
}
