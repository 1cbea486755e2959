/*
 * Describes a kind of file by its id, names, categories and extensions such as ".txt". Static
 * helpers search lists of these and build a pipe-separated filter string of caption and pattern
 * pairs. An extension counts as valid only if it has a leading dot and at least one more
 * character. Invalid ones stay in Extensions but are ignored by DefaultExt, HasExtension,
 * CreateAllTypes and the filter writer. Ids are compared ordinally, while categories and
 * extensions are compared without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

using CysaTor.Collections;

namespace CysaTor.IO {
	public class FileType {
		private string id;
		private string name;
		private string shortName;

		public FileType() {
			Categories = new Collection<string>();
			Extensions = new Collection<string>();
		}

		public string Id {
			get { return id ?? String.Empty; }
			set { id = value; }
		}

		public string Name {
			get { return name ?? String.Empty; }
			set { name = value; }
		}

		public string ShortName {
			get { return shortName ?? String.Empty; }
			set { shortName = value; }
		}

		/// <summary>
		/// When both names are set they are joined, so ShortName "TXT" and Name "Text file" give
		/// "TXT - Text file". Otherwise the caption is whichever name is set, or an empty string.
		/// </summary>
		public string Caption {
			get {
				if (String.IsNullOrEmpty(shortName)) {
					return Name;
				}
				if (String.IsNullOrEmpty(name)) {
					return ShortName;
				}
				return shortName + " - " + name;
			}
		}

		public Collection<string> Categories {
			get;
			private set;
		}

		public Collection<string> Extensions {
			get;
			private set;
		}

		/// <summary>
		/// Only the first extension is used, and its dot is removed: ".txt" gives "txt". If the
		/// first entry is invalid the result is an empty string, even when later entries are valid.
		/// </summary>
		public string DefaultExt {
			get {
				if (Extensions.Count > 0) {
					string ext = Extensions[0];
					if (IsValidExtension(ext)) {
						return ext.Substring(1);
					}
				}
				return String.Empty;
			}
		}


		/// <summary>
		/// The ".*" extension becomes the pattern "*.*" in a filter.
		/// </summary>
		public static FileType CreateWildcard() {
			FileType wildcardFileType = new FileType();
			wildcardFileType.Name = "(*.*)";
			wildcardFileType.Extensions.Add(".*");
			return wildcardFileType;
		}

		/// <summary>
		/// Null entries are skipped, and duplicate extensions from different types are all kept.
		/// </summary>
		public static FileType CreateAllTypes(IEnumerable<FileType> fileTypes) {
			if (fileTypes == null) {
				throw new ArgumentNullException("fileTypes");
			}
			FileType allTypes = new FileType();
			allTypes.Name = "All types";
			foreach (FileType fileType in fileTypes) {
				if (fileType == null) {
					continue;
				}
				foreach (string extension in fileType.Extensions) {
					if (IsValidExtension(extension)) {
						allTypes.Extensions.Add(extension);
					}
				}
			}
			return allTypes;
		}

		public static FileType Find(IEnumerable<FileType> fileTypes, string id) {
			if (fileTypes == null) {
				throw new ArgumentNullException("fileTypes");
			}
			// A null or empty id matches nothing, so no search runs.
			if (String.IsNullOrEmpty(id)) {
				return null;
			}
			return fileTypes.Find(delegate(FileType fileType) {
				return fileType != null && String.Equals(fileType.Id, id, StringComparison.Ordinal);
			});
		}

		public static IEnumerable<FileType> SelectByCategory(IEnumerable<FileType> fileTypes, string category) {
			if (fileTypes == null) {
				throw new ArgumentNullException("fileTypes");
			}
			return fileTypes.FindAll(delegate(FileType fileType) {
				return fileType != null && fileType.HasCategory(category);
			});
		}

		public static IEnumerable<FileType> SelectByExtension(IEnumerable<FileType> fileTypes, string extension) {
			if (fileTypes == null) {
				throw new ArgumentNullException("fileTypes");
			}
			return fileTypes.FindAll(delegate(FileType fileType) {
				return fileType != null && fileType.HasExtension(extension);
			});
		}

		public static string MakeFilter(IEnumerable<FileType> fileTypes) {
			StringBuilder buffer = new StringBuilder();
			WriteFilter(buffer, fileTypes);
			return buffer.ToString();
		}

		/// <summary>
		/// Each type appends its caption, '|', its patterns and '|', and the final '|' is then
		/// removed. For captions "Text" (".txt", ".log") and "Any" (".*") this appends
		/// "Text|*.txt;*.log|Any|*.*". A null entry appends only a '|'. Text that was already in
		/// output before the call is left untouched.
		/// </summary>
		public static void WriteFilter(StringBuilder output, IEnumerable<FileType> fileTypes) {
			if (output == null) {
				throw new ArgumentNullException("output");
			}
			if (fileTypes == null) {
				throw new ArgumentNullException("fileTypes");
			}
			int initLength = output.Length;
			foreach (FileType fileType in fileTypes) {
				if (fileType != null) {
					output.Append(fileType.Caption);
					output.Append('|');
					WriteFilter(output, fileType);
				}
				output.Append('|');
			}
			if (output.Length > initLength) {
				output.Length--;
			}
		}

		/// <summary>
		/// For a null or empty category, the answer comes from Categories.IsNullOrEmpty rather than
		/// from a comparison.
		/// </summary>
		public bool HasCategory(string category) {
			if (String.IsNullOrEmpty(category)) {
				return Categories.IsNullOrEmpty();
			}
			return Categories.MatchesAny(delegate(string item) {
				return AreSameCategories(item, category);
			});
		}

		/// <summary>
		/// The argument must carry the leading dot itself, so "txt" never matches ".txt".
		/// </summary>
		public bool HasExtension(string extension) {
			if (String.IsNullOrEmpty(extension) || IsValidExtension(extension) == false) {
				return false;
			}
			return Extensions.MatchesAny(delegate(string item) {
				return AreSameExtensions(item, extension);
			});
		}


		private static bool IsValidExtension(string value) {
			return value != null && value.Length > 1 && value[0] == '.';
		}

		private static bool AreSameCategories(string category1, string category2) {
			return String.Equals(category1, category2, StringComparison.OrdinalIgnoreCase);
		}

		private static bool AreSameExtensions(string extension1, string extension2) {
			return String.Equals(extension1, extension2, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The last ';' is trimmed only when at least one pattern was appended.
		/// </summary>
		private static void WriteFilter(StringBuilder output, FileType fileType) {
			int initLength = output.Length;
			foreach (string extension in fileType.Extensions) {
				if (IsValidExtension(extension)) {
					output.Append('*');
					output.Append(extension);
					output.Append(';');
				}
			}
			if (output.Length > initLength) {
				output.Length--;
			}
		}
	}
}
