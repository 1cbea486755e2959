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

		private void CreateVersion1Repository() {
			using (var database = new Database { FileName = Path.Combine(directory, "Main.sqlite3") }) {
				V1.DatabaseHelper.Open(database);
				database.InsertRow("repository", new V1.RepositoryRow { Id = 1, Name = "Old" });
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
				foreach (var entity in new[] { "RepositoryEntry:1", "Entry:2", "Content:3", "EntryNode:4", "Page:5", "Entry:6", "Content:7" }) {
					var parts = entity.Split(':');
					database.InsertRow("entity", new V1.EntityRow { Id = long.Parse(parts[1]), TypeName = parts[0] });
				}
				database.SaveChanges();
			}
		}

		[Fact]
		public void Version1RepositoryIsConvertedAndOpens() {
			CreateVersion1Repository();
			var updater = new RepositoryUpdater { Directory = directory };
			var converters = updater.CheckNeedsUpdate();
			Assert.IsType<RepositoryConverter1>(Assert.Single(converters));
			converters[0].Execute(directory);

			Assert.True(File.Exists(Path.Combine(directory, "Main.sqlite3.bak")));
			Assert.Null(updater.CheckNeedsUpdate());
			using (var repository = new Repository { DatabaseFileName = Path.Combine(directory, "Main.sqlite3") }) {
				repository.Open();
				Assert.Equal("Old", repository.Property.Name);
				var page = repository.CacheAll<Page>().Single();
				Assert.Equal("Plans", page.Name);
				var node = repository.CacheAll<EntryNode>().Single();
				Assert.Equal(new Vector2I(1, 2), node.Location);
				Assert.Equal("kept", repository.FindSourceContent(node).Body);
				Assert.Single(repository.CacheAll<Content>());
			}
		}

		[Fact]
		public void VersionFileDecidesWhetherToUpdate() {
			var updater = new RepositoryUpdater { Directory = directory };
			Assert.Null(updater.CheckNeedsUpdate());
			File.WriteAllText(Path.Combine(directory, "Version.txt"), "3");
			Assert.Empty(updater.CheckNeedsUpdate());
		}
	}
}
