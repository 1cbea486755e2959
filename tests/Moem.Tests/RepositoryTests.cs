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
		public void NodesMoveDuplicateAndDelete() {
			var page = NewPageWithNodes("alpha", "beta", "gamma");
			var nodes = Nodes();
			Execute(() => repository.BuildChangeLocationOperation(page, new[] {
				new NodeMoveEventItem(nodes[2], nodes[2].Location, new Vector2I(3, 9))
			}));
			Assert.Equal(new Vector2I(3, 9), Nodes()[2].Location);

			// Gaps of 1 between the nodes are widened to the minimum of 2 and the last one (5)
			// narrowed to the maximum of 3; the first node keeps its line.
			Execute(() => repository.BuildEditBlankLinesOperation(page, 2, 3));
			Assert.Equal(new[] { 0, 3, 7 }, Nodes().Select(node => node.LineIndex));

			Execute(() => repository.BuildDuplicateNodesOperation(page, new Vector2I(0, 20), new INode[] { Nodes()[0] }));
			var copies = Nodes().Where(node => Body(node) == "alpha").ToArray();
			Assert.Equal(2, copies.Length);
			Assert.Equal(copies[0].EntryId, copies[1].EntryId);

			Execute(() => repository.BuildDeleteNodesOperation(page, Nodes().Take(2).Cast<INode>()));
			Assert.Equal(new[] { "gamma", "alpha" }, Nodes().Select(Body));
			repository.OperationHistory.Undo(repository);
			Assert.Equal(4, Nodes().Length);
		}

		[Fact]
		public void SearchFindsNodesWithEveryTerm() {
			NewPageWithNodes("Buy milk", "buy bread and MILK", "sell milk");
			var filter = new SearchTextFilter { SearchText = "buy milk" };
			var found = repository.SearchEntryNodes(repository.CacheAll<Page>(), filter);
			Assert.Equal(new[] { "Buy milk", "buy bread and MILK" }, found.Select(Body).OrderBy(body => body, StringComparer.Ordinal));

			filter.CaseSensitive = true;
			Assert.Empty(repository.SearchEntryNodes(repository.CacheAll<Page>(), filter));
			filter.SearchText = string.Empty;
			Assert.False(filter.IsReady);
		}
	}
}
