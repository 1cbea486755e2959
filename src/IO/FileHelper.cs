/*
 * Saves files by moving a fully written temporary file into place and keeping the previous file as
 * a backup. Both names are made by adding an extra extension after the existing one.
 */
using System;
using System.IO;

namespace CysaTor.IO {
	public static class FileHelper {
		public static string GetTempFileName(string fileName) {
			if (fileName == null) {
				throw new ArgumentNullException("fileName");
			}
			if (fileName.Length == 0) {
				throw new ArgumentException("Value must be a non-empty string.", "fileName");
			}
			return AppendExtension(fileName, ".$$$");
		}

		public static bool Save(string path, string tempPath) {
			if (path == null) {
				throw new ArgumentNullException("path");
			}
			if (path.Length == 0) {
				throw new ArgumentException("Value must be a non-empty string.", "path");
			}
			if (tempPath == null) {
				throw new ArgumentNullException("tempPath");
			}
			if (tempPath.Length == 0) {
				throw new ArgumentException("Value must be a non-empty string.", "tempPath");
			}
			if (File.Exists(tempPath) == false) {
				return false;
			}
			// Because the old extension is kept, "data.ini" gets the backup "data.ini.bak" and the
			// temp name "data.ini.$$$". Any older backup is deleted first so the rename has a free
			// target.
			string backupPath = AppendExtension(path, ".bak");
			if (File.Exists(path)) {
				File.Delete(backupPath);
				File.Move(path, backupPath);
			}
			// The temp file is moved in only if nothing occupies path at this point. A false
			// result means only that no temp file existed.
			if (File.Exists(path) == false && Directory.Exists(path) == false) {
				File.Move(tempPath, path);
			}
			return true;
		}

		public static bool IsValidFileName(string source) {
			if (String.IsNullOrEmpty(source)) {
				return false;
			}
			return source.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		public static string AppendExtension(string path, string extension) {
			return Path.ChangeExtension(path, Path.GetExtension(path) + extension);
		}
	}
}
