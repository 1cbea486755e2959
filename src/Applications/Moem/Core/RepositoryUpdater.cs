using System.Collections.Generic;
using System.IO;
using CysaTor.Collections;
using CysaTor.Data.SQLite.Storage;
using CysaTor.Text;

namespace CysaTor.Applications.Moem.Core
{
	/// <summary>Checks and updates a repository from one version to the next, when need be.</summary>
	public class RepositoryUpdater
	{
		/// <summary>Gets or sets the repository directory.</summary>
		public string Directory
		{
			get
			{
				// A null directory reads as an empty string.
				return this.directory ?? string.Empty;
			}
			set
			{
				this.directory = value;
			}
		}

		/// <summary>Gets the last version supported.</summary>
		public int LastVersion
		{
			get
			{
				return 2;
			}
		}

		/// <summary>Checks to see if the repository needs updating.</summary>
		/// <returns>A list of version converters to go through, or null if no update is needed.</returns>
		public IList<IRepositoryConverter> CheckNeedsUpdate()
		{
			// The private field is passed, not the property, so the directory may still be null
			// here.
			int version = QueryCurrentRepositoryVersion(this.directory);
			// Version 0 means there is nothing to convert. A list with no converters means the
			// version is known, but no chain of converters starts from it.
			if (version == 0 || version == this.LastVersion)
			{
				return null;
			}
			List<IRepositoryConverter> converters = new List<IRepositoryConverter>();
			List<IRepositoryConverter> allConverters = new List<IRepositoryConverter>
			{
				new RepositoryConverter1(),
			};
			IRepositoryConverter converter = null;
			// Each step moves on from the new version of the last converter. A converter whose new
			// version is not above its old version would make this loop run forever.
			while ((converter = FindNextConverter(allConverters, version)) != null)
			{
				converters.Add(converter);
				version = converter.NewVersion;
			}
			return converters;
		}

		private static int QueryCurrentRepositoryVersion(string directory)
		{
			// First check if there's a version file.  If so, it's an XML based repository, and the version is all that's in it.
			string versionFileName = Path.Combine(directory, "Version.txt");
			if (File.Exists(versionFileName))
			{
				// Version.txt holds nothing but the version number, and it wins over an SQLite
				// database in the same folder.
				return Serializer.DecodeInt32(File.ReadAllText(versionFileName));
			}
			// Next, check if there's an SQLite3 database, and if there is, fetch the version from it.
			string databaseFileName = Path.Combine(directory, "Main.sqlite3");
			if (File.Exists(databaseFileName))
			{
				using (Database database = new Database())
				{
					database.FileName = databaseFileName;
					
					database.Open();
					return database.UserVersion;
				}
			}
			// Finally, if there's no version-related information, it's version 0 (i.e. a new or empty repository)
			else
			{
				return 0;
			}
		}

		private static IRepositoryConverter FindNextConverter(List<IRepositoryConverter> converters, int currentVersion)
		{
			List<IRepositoryConverter> matchingConverters = new List<IRepositoryConverter>(CollectionHelper.FindAll(converters, delegate (IRepositoryConverter converter) { return converter.OldVersion == currentVersion; }));
			if (matchingConverters.Count > 0)
			{
				// Find the one with the greatest NewVersion (if more than one)
				matchingConverters.Sort(RepositoryConverterHelper.CompareByNewVersion);
				return matchingConverters[matchingConverters.Count - 1];
			}
			else
			{
				return null;
			}
		}

		private string directory;
	}
}
