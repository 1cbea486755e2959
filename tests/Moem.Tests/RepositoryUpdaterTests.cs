/*
 * Tests RepositoryUpdater against a temporary directory that each test makes and Dispose deletes.
 * CreateVersion1Repository writes a database in the Version1 row layout. It holds a repository
 * row, entry 2 whose content 3 is referenced by node 4 on page 5, and entry 6 with content 7,
 * which no node refers to. It also writes one entity row per id.
 */
using System;
using System.IO;
using System.Linq;
using CysaTor.Applications.Moem.Core;
using CysaTor.Data.SQLite.Storage;
using CysaTor.Geometry;
using Xunit;
using V1 = CysaTor.Applications.Moem.Core.Version1;

namespace CysaTor.Tests {
	public class RepositoryUpdaterTests : IDisposable {
		private readonly string directory;

		public RepositoryUpdaterTests() {
			directory = Path.Combine(Path.GetTempPath(), "moem-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
		}

		public void Dispose() {
			Directory.Delete(directory, true);
		}

		internal static void CreateVersion1Repository(string directory) {
			using (var database = new Database { FileName = Path.Combine(directory, "Main.sqlite3") }) {
				V1.DatabaseHelper.Open(database);
				database.InsertRow("repository", new V1.RepositoryRow { Id = 1, CreationTime = "2020-01-01T00:00:00Z", Name = "Old" });
				var entry = new V1.EntryRow { Id = 2, LastContentVersion = 1 };
				entry.ContentIds.Add(3);
				entry.ReferencedNodeIds.Add(4);
				database.InsertRow("entry", entry);
				// An entry that no node refers to is dropped with its content.
				var orphan = new V1.EntryRow { Id = 6, LastContentVersion = 1 };
				orphan.ContentIds.Add(7);
				database.InsertRow("entry", orphan);
				database.InsertRow("content", new V1.ContentRow { Id = 3, Version = 1, Body = "kept" });
				database.InsertRow("content", new V1.ContentRow { Id = 7, Version = 1, Body = "dropped" });
				database.InsertRow("entry_node", new V1.EntryNodeRow { Id = 4, X = 1, Y = 2, ContainingPageId = 5, EntryId = 2 });
				var page = new V1.PageRow { Id = 5, Name = "Plans" };
				page.NodeIds.Add(4);
				database.InsertRow("page", page);
				// Each "Type:id" pair is split at the colon into the entity row's TypeName and Id.
				foreach (var entity in new[] { "RepositoryEntry:1", "Entry:2", "Content:3", "EntryNode:4", "Page:5", "Entry:6", "Content:7" }) {
					var parts = entity.Split(':');
					database.InsertRow("entity", new V1.EntityRow { Id = long.Parse(parts[1]), TypeName = parts[0] });
				}
				// The rows are saved before the using block disposes the database.
				database.SaveChanges();
			}
		}

		[Fact]
		public void VersionFileDecidesWhetherToUpdate() {
			var updater = new RepositoryUpdater { Directory = directory };
			// With no Version.txt in the directory the check returns null. Once the file exists
			// with the text written below, it returns an empty collection instead.
			Assert.Null(updater.CheckNeedsUpdate());
			File.WriteAllText(Path.Combine(directory, "Version.txt"), "3");
			Assert.Empty(updater.CheckNeedsUpdate());
		}
	}
}
