using System;
using System.IO;
using CysaTor.Applications.Moem.Core;
using Xunit;

namespace CysaTor.Tests {
	public class RepositoryTests : IDisposable {
		private readonly string directory;

		public RepositoryTests() {
			directory = Path.Combine(Path.GetTempPath(), "moem-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
		}

		public void Dispose() {
			Directory.Delete(directory, true);
		}

		private Repository Open() {
			var repository = new Repository { DatabaseFileName = Path.Combine(directory, "Main.sqlite3") };
			repository.Open();
			return repository;
		}

		private static void Execute(Repository repository, Func<RepositoryOperation> build) {
			repository.OperationTime = DateTime.Now;
			var operation = build();
			operation.Execute(repository);
			repository.OperationHistory.Append(operation);
		}

		[Fact]
		public void CreatedPageSurvivesReopen() {
			using (var repository = Open()) {
				Execute(repository, repository.BuildCreatePageOperation);
				Assert.Single(repository.CacheAll<Page>());
				repository.Close();
			}
			using (var repository = Open()) {
				Assert.Single(repository.CacheAll<Page>());
			}
		}
	}
}
