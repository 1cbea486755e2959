/*
 * Gives each repository test its own database in a fresh temporary directory, opened in the
 * constructor and removed with the whole directory in Dispose. Tests make changes through Execute,
 * which appends each operation to the history so undo and redo can reach it. Reopen loads the same
 * file again, so a test can check what was actually stored.
 */
using System;
using System.IO;
using System.Linq;
using CysaTor.Applications.Moem.Core;
using CysaTor.Geometry;
using Xunit;

namespace CysaTor.Tests {
	public abstract class RepositoryTestBase : IDisposable {
		protected readonly string directory;
		protected Repository repository;

		protected RepositoryTestBase() {
			directory = Path.Combine(Path.GetTempPath(), "moem-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			repository = Open();
		}

		public void Dispose() {
			repository.Dispose();
			Directory.Delete(directory, true);
		}

		protected Repository Open() {
			var opened = new Repository { DatabaseFileName = Path.Combine(directory, "Main.sqlite3") };
			opened.Open();
			return opened;
		}

		protected void Reopen() {
			repository.Close();
			repository.Dispose();
			repository = Open();
		}

		protected void Execute(Func<RepositoryOperation> build) {
			repository.OperationTime = DateTime.Now;
			var operation = build();
			operation.Execute(repository);
			repository.OperationHistory.Append(operation);
		}

		protected Page Page() {
			return repository.CacheAll<Page>().Single();
		}

		protected EntryNode[] Nodes() {
			return repository.CacheAll<EntryNode>().OrderBy(node => node.LineIndex).ToArray();
		}

		protected string Body(EntryNode node) {
			return repository.FindSourceContent(node).Body;
		}

		protected Page NewPageWithNodes(params string[] bodies) {
			Execute(repository.BuildCreatePageOperation);
			var page = Page();
			for (int i = 0; i < bodies.Length; i++) {
				// Node i is placed at (i % 2, i * 2), so the second node, i = 1, lands at (1, 2).
				// The lambda runs inside Execute at once, so it reads i before the loop moves on.
				Execute(() => repository.BuildCreateEntryNodeOperation(page, new Vector2I(i % 2, i * 2), bodies[i]));
			}
			return page;
		}
	}
}
