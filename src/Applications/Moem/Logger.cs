/*
 * Appends timestamped lines to a UTF-8 text file and writes nothing while FileName is unset or
 * empty. New deletes the existing file, so the next AppendLine starts a fresh log. AppendLine
 * creates the file's directory when it has one, then appends the line in a single call on each
 * use.
 */
using System;
using System.IO;
using System.Text;

using CysaTor.Text;

namespace CysaTor.Applications.Moem
{
    public class Logger
    {
        /// <summary>
        /// Returns an empty string instead of null, while New and AppendLine test the raw field.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName ?? String.Empty;
            }
            set
            {
                fileName = value;
            }
        }

        public void New()
        {
            if (!String.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        public void AppendLine(string text)
        {
            if (!String.IsNullOrEmpty(fileName))
            {
                string directoryPath = Path.GetDirectoryName(fileName);
                if (!String.IsNullOrEmpty(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                DateTime now = DateTime.Now;
                StringBuilder textBuilder = new StringBuilder();
                // The local time uses the pattern yyyy/MM/dd HH:mm:ss and is followed by a space,
                // the text and a line break.
                textBuilder.Append(Serializer.EncodeDateTime(now, "yyyy/MM/dd HH:mm:ss"));
                textBuilder.Append(' ');
                textBuilder.Append(text);
                textBuilder.AppendLine();

                File.AppendAllText(fileName, textBuilder.ToString(), Encoding.UTF8);
            }
        }

        private string fileName;
    }
}
