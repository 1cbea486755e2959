/*
 * Checks the repository through RepositoryTestBase: nodes that are created, undone and redone,
 * edits that outlive a reopen, and searching by terms.
 */
using System;
using System.IO;
using System.Linq;
using CysaTor.Applications.Moem.Core;
using CysaTor.Geometry;
using CysaTor.Text;
using Xunit;

namespace CysaTor.Tests {
	public class RepositoryTests : RepositoryTestBase {
		[Fact]
		public void NodesUndoRedoAndSurviveReopen() {
			var page = NewPageWithNodes("alpha", "beta");
			Assert.Equal(new[] { "alpha", "beta" }, Nodes().Select(Body));

			repository.OperationHistory.Undo(repository);
			Assert.Equal(new[] { "alpha" }, Nodes().Select(Body));
			repository.OperationHistory.Redo(repository);
			Assert.Equal(new[] { "alpha", "beta" }, Nodes().Select(Body));

			// beta was created with i = 1, so its stored location is (1, 2), which the check after
			// Reopen expects.
			var beta = Nodes()[1];
			Execute(() => repository.BuildChangeEntryBodyOperation(page, beta, 2, "gamma"));
			Execute(() => repository.BuildChangeStyleOperation(page, new[] { Nodes()[0] }, EntryNodeStyle.Title));
			Reopen();

			var nodes = Nodes();
			Assert.Equal(new[] { "alpha", "gamma" }, nodes.Select(Body));
			Assert.Equal(new Vector2I(1, 2), nodes[1].Location);
			Assert.True(nodes[0].IsTitle);
		}

		[Fact]
		public void SearchFindsNodesWithEveryTerm() {
			NewPageWithNodes("Buy milk", "buy bread and MILK", "sell milk");
			var filter = new SearchTextFilter { SearchText = "buy milk" };
			var found = repository.SearchEntryNodes(repository.CacheAll<Page>(), filter);
			// The default search ignores case and needs every term, so "sell milk" lacks "buy" and
			// drops out.
			Assert.Equal(new[] { "Buy milk", "buy bread and MILK" }, found.Select(Body).OrderBy(body => body, StringComparer.Ordinal));

			filter.CaseSensitive = true;
			// Case-sensitive, "Buy milk" lacks "buy" and the other body has "MILK" rather than
			// "milk", so nothing matches.
			Assert.Empty(repository.SearchEntryNodes(repository.CacheAll<Page>(), filter));
			filter.SearchText = string.Empty;
			Assert.False(filter.IsReady);
		}
	}
}
