/*
 * Holds application-wide state: directory paths, the Settings object, the log file target, and
 * file-type definitions that are loaded on first use. The constructor sets every path to an empty
 * string, so the properties are never null before Load runs. Load takes the two directories passed
 * in and derives the content, resource and settings paths from them. It reads settings from an XML
 * profile when the settings file exists, and points the logger at a file in the data directory.
 * Save writes the settings back to the path Load computed, so Load must run first. The document
 * and text file-type properties read FileType.xml from the resource directory once and reuse the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using CysaTor.Applications.Moem.Core;
using CysaTor.Applications.Moem.UI.WindowsForms;
using CysaTor.Collections;
using CysaTor.IO;
using CysaTor.IO.Profile;
using CysaTor.IO.Profile.Ini;
using CysaTor.Media.Imaging;
using CysaTor.Media.Imaging.WindowsForms;
using CysaTor.Text;
using CysaTor.WindowsForms;

namespace CysaTor.Applications.Moem
{
    internal sealed class App : GuiAppInfo
    {
        public App()
        {
            DataDirectory = String.Empty;
            WorkingDirectory = String.Empty;
            ContentDirectory = String.Empty;
            ResourceDirectory = String.Empty;
            Settings = new Settings();
            DefaultDatabaseFileName = String.Empty;
            Logger = new Logger();
        }

        public string DataDirectory
        {
            get;
            private set;
        }

        public string WorkingDirectory
        {
            get;
            private set;
        }

        public string ContentDirectory
        {
            get;
            private set;
        }

        public string ResourceDirectory
        {
            get;
            private set;
        }

        /// <summary>
        /// True only when the settings file existed during Load; when false, Settings still holds
        /// the defaults from its own constructor.
        /// </summary>
        public bool HasSettings
        {
            get;
            private set;
        }

        public Settings Settings
        {
            get;
            private set;
        }

        public string DefaultDatabaseFileName
        {
            get;
            private set;
        }

        /// <summary>
        /// Matches the type whose Id is exactly "doc" (ordinal, so case-sensitive); the callers
        /// below treat a null result as no match.
        /// </summary>
        public FileType DocumentFileType
        {
            get
            {
                // Must come before the lookup, because fileTypes stays null until this call loads
                // it.
                OpenFileTypes();

                return CollectionHelper.Find(fileTypes, fileType => fileType.Id.Equals("doc", StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// Lists the document type first, then a wildcard entry; yields an empty string when no
        /// "doc" type is defined, for example when FileType.xml is missing.
        /// </summary>
        public string DocumentFileFilter
        {
            get
            {
                FileType fileType = DocumentFileType;
                if (fileType != null)
                {
                    List<FileType> fileTypes = new List<FileType>();
                    fileTypes.Add(fileType);
                    fileTypes.Add(FileType.CreateWildcard());
                    return FileType.MakeFilter(fileTypes);
                }

                return String.Empty;
            }
        }

        public string DocumentFileDefaultExt
        {
            get
            {
                FileType fileType = DocumentFileType;
                return (fileType != null) ? fileType.DefaultExt : String.Empty;
            }
        }

        /// <summary>
        /// Same lookup as DocumentFileType, but for the type whose Id is exactly "txt".
        /// </summary>
        public FileType TextFileType
        {
            get
            {
                OpenFileTypes();

                return CollectionHelper.Find(fileTypes, fileType => fileType.Id.Equals("txt", StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// Builds the text type plus a wildcard entry, or returns an empty string when no "txt"
        /// type exists.
        /// </summary>
        public string TextFileFilter
        {
            get
            {
                FileType fileType = TextFileType;
                if (fileType != null)
                {
                    List<FileType> fileTypes = new List<FileType>();
                    fileTypes.Add(fileType);
                    fileTypes.Add(FileType.CreateWildcard());
                    return FileType.MakeFilter(fileTypes);
                }

                return String.Empty;
            }
        }

        public string TextFileDefaultExt
        {
            get
            {
                FileType fileType = TextFileType;
                return (fileType != null) ? fileType.DefaultExt : String.Empty;
            }
        }

        public Logger Logger
        {
            get;
            private set;
        }

        /// <summary>
        /// Program sets this just before the message loop and clears it to null afterwards, so it
        /// is null outside the form's lifetime.
        /// </summary>
        public MainForm MainForm
        {
            get;
            set;
        }

        public Bitmap SearchTextBoxClearButtonImage
        {
            get;
            set;
        }

        /// <summary>
        /// Resolves fileTitle against ResourceDirectory, so it depends on Load; before Load,
        /// ResourceDirectory is empty and the path is just fileTitle. Returns null when the bitmap
        /// helper returns null.
        /// </summary>
        public IRasterImage LoadResourceImage(string fileTitle)
        {
            Bitmap bitmap = ImageHelper.LoadBitmapFromFile(Path.Combine(ResourceDirectory, fileTitle));
            return (bitmap != null) ? (IRasterImage)RasterImageHelper.Convert(bitmap) : null;
        }

        /// <summary>
        /// Both arguments are checked before any state changes. For dataDirectory D the results are
        /// D\Contents, D\Settings\Main.xml, D\Contents\Main.sqlite3 and D\Log.txt; resources come
        /// from workingDirectory\Resources.
        /// </summary>
        public void Load(string dataDirectory, string workingDirectory)
        {
            if (dataDirectory == null)
            {
                throw new ArgumentNullException("dataDirectory");
            }
            if (workingDirectory == null)
            {
                throw new ArgumentNullException("workingDirectory");
            }

            DataDirectory = dataDirectory;
            WorkingDirectory = workingDirectory;
            ContentDirectory = Path.Combine(DataDirectory, "Contents");
            ResourceDirectory = Path.Combine(WorkingDirectory, "Resources");
            settingsDirectory = Path.Combine(DataDirectory, "Settings");
            settingsFileName = Path.Combine(settingsDirectory, "Main.xml");

            HasSettings = LoadSettings(settingsFileName, Settings);
            DefaultDatabaseFileName = Path.Combine(ContentDirectory, "Main.sqlite3");
            // The logger writes nothing until this path is set.
            Logger.FileName = Path.Combine(DataDirectory, "Log.txt");
        }

        /// <summary>
        /// Before Load, settingsFileName is null, and SaveSettings then does nothing.
        /// </summary>
        public void Save()
        {
            SaveSettings(settingsFileName, Settings);
        }

        /// <summary>
        /// Returns whether the file existed, not whether it parsed; an empty or null path returns
        /// false without touching the file system. Read errors are not caught here.
        /// </summary>
        private static bool LoadSettings(string path, Settings settings)
        {
            if (!String.IsNullOrEmpty(path))
            {
                bool exists = File.Exists(path);
                if (exists)
                {
                    FileIOHelper.ReadText(path, (sourceReader) =>
                    {
                        LoadSettingsCore(sourceReader, settings);
                    });
                }

                return exists;
            }

            return false;
        }

        /// <summary>
        /// The whole profile is parsed first; Settings then pulls its values from it.
        /// </summary>
        private static void LoadSettingsCore(TextReader sourceReader, Settings settings)
        {
            XmlProfile profile = new XmlProfile();
            profile.Read(sourceReader);
            settings.Load(profile);
        }

        private static void SaveSettings(string path, Settings settings)
        {
            if (!String.IsNullOrEmpty(path))
            {
                FileIOHelper.WriteText(path, (outputWriter) =>
                {
                    SaveSettingsCore(outputWriter, settings);
                });
            }
        }

        /// <summary>
        /// A fresh profile is filled from Settings and written in one pass, so only keys that
        /// Settings writes end up in the file.
        /// </summary>
        private static void SaveSettingsCore(TextWriter outputWriter, Settings settings)
        {
            XmlProfile profile = new XmlProfile();
            settings.Save(profile);
            profile.Write(outputWriter);
        }

        /// <summary>
        /// A missing file or empty path yields an empty list rather than null, so the Find calls
        /// above always have a collection to search.
        /// </summary>
        private static ICollection<FileType> LoadFileTypes(string path)
        {
            if (!String.IsNullOrEmpty(path) && File.Exists(path))
            {
                FileTypeReader reader = new FileTypeReader();
                FileIOHelper.ReadText(path, (sourceReader) =>
                {
                    reader.Load(sourceReader);
                });
                return reader.FileTypes;
            }

            return new List<FileType>();
        }

        /// <summary>
        /// Loads only once. The cached list, even an empty one from a missing file, is never
        /// reloaded, including after a later Load changes ResourceDirectory.
        /// </summary>
        private void OpenFileTypes()
        {
            if (fileTypes == null)
            {
                fileTypes = LoadFileTypes(Path.Combine(ResourceDirectory, "FileType.xml"));
            }
        }

        private string settingsDirectory;
        private string settingsFileName;
        /// <summary>
        /// Null until the first file-type property is read.
        /// </summary>
        private ICollection<FileType> fileTypes;
    }
}
