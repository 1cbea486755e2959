/*
 * Runs caller callbacks against files for reading and writing. Write runs its callback on a
 * temporary file beside the target, then passes it to FileHelper.Save, which moves it into place
 * and keeps a backup. WriteText puts a UTF-8 writer on top of that stream.
 */
using System;
using System.IO;
using System.Text;

namespace CysaTor.IO {
	public static class FileIOHelper {
		public static void ReadText(string path, Action<TextReader> action) {
			if (path == null) {
				throw new ArgumentNullException("path");
			}
			if (action == null) {
				throw new ArgumentNullException("action");
			}
			using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
				// A byte order mark in the file overrides Encoding.Default.
				using (StreamReader streamReader = new StreamReader(fileStream, Encoding.Default, true)) {
					action(streamReader);
				}
			}
		}

		public static void Write(string path, Action<Stream> action) {
			if (path == null) {
				throw new ArgumentNullException("path");
			}
			if (action == null) {
				throw new ArgumentNullException("action");
			}
			string directoryPath = Path.GetDirectoryName(path);
			if (String.IsNullOrEmpty(directoryPath) == false) {
				Directory.CreateDirectory(directoryPath);
			}
			string tempPath = FileHelper.GetTempFileName(path);
			using (FileStream fileStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write)) {
				action(fileStream);
			}
			FileHelper.Save(path, tempPath);
		}

		public static void WriteText(string path, Action<TextWriter> action) {
			if (path == null) {
				throw new ArgumentNullException("path");
			}
			if (action == null) {
				throw new ArgumentNullException("action");
			}
			Write(path, delegate(Stream outputStream) {
				using (StreamWriter streamWriter = new StreamWriter(outputStream, Encoding.UTF8)) {
					action(streamWriter);
				}
			});
		}
	}
}
