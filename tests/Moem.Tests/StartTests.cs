/*
 * Starts the program with a fresh data directory and checks the new repository's name and single
 * page. After Close, it finds the database, the settings file and a log entry written under that
 * directory.
 */
using System.IO;
using CysaTor.Applications.Moem.Core;
using Xunit;

namespace CysaTor.Tests {
	public class StartTests {
		[Fact]
		public void StartOpensTheRepositoryAndExitSavesTheSettings() {
			string dataDirectory;
			using (var session = new AppSession()) {
				dataDirectory = session.DataDirectory;
				var repository = session.Document.Repository;
				Assert.Equal("New Repository", repository.Property.Name);
				Assert.Single(repository.CacheAll<Page>());
				session.Close();
			}
			Assert.True(File.Exists(Path.Combine(dataDirectory, "Contents", "Main.sqlite3")));
			Assert.True(File.Exists(Path.Combine(dataDirectory, "Settings", "Main.xml")));
			Assert.Contains("Repository Opened", File.ReadAllText(Path.Combine(dataDirectory, "Log.txt")));
			Directory.Delete(dataDirectory, true);
		}
	}
}
