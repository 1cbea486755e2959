using System;
using System.IO;
using System.Linq;
using CysaTor.Applications.Moem.Core;
using CysaTor.Collections;
using CysaTor.Geometry;
using Xunit;

namespace CysaTor.Tests {
	public class DocumentTests : RepositoryTestBase {
		private XmlRepositoryDocument Export() {
			var document = new XmlRepositoryDocument { RepositoryEntry = repository.Property };
			document.Contents.CopyTo(repository.CacheAll<Content>());
			document.Entries.CopyTo(repository.CacheAll<Entry>());
			document.Nodes.CopyTo(repository.CacheAll<EntryNode>().Convert<EntryNode, INode>(node => node));
			document.Pages.CopyTo(repository.CacheAll<Page>());
			var output = new StringWriter();
			document.Save(output);
			var loaded = new XmlRepositoryDocument();
			loaded.Load(new StringReader(output.ToString()));
			return loaded;
		}

		[Fact]
		public void ExportedDocumentImportsIntoAnotherRepository() {
			var page = NewPageWithNodes("alpha", "beta");
			Execute(() => repository.BuildChangeNameOperation(page, "Plans"));
			var document = Export();

			repository.Close();
			repository.Dispose();
			File.Delete(Path.Combine(directory, "Main.sqlite3"));
			repository = Open();
			repository.OperationTime = DateTime.Now;
			var operation = new RepositoryOperation(repository);
			operation.Append(new ImportDocumentOperation(repository, document));
			operation.OldView = operation.NewView = repository.View.CreateCopy();
			operation.Execute(repository);
			Reopen();

			Assert.Equal("Plans", Page().Name);
			Assert.Equal(new[] { "alpha", "beta" }, Nodes().Select(Body));
			Assert.Equal(new[] { new Vector2I(0, 0), new Vector2I(1, 2) }, Nodes().Select(node => node.Location));
		}

		[Fact]
		public void UnknownOrMalformedXmlIsRefused() {
			var document = new XmlRepositoryDocument();
			var error = Assert.Throws<RepositoryDocumentException>(() => document.Load(new StringReader("<profile/>")));
			Assert.Equal("Unknown XML document.", error.Message);
			Assert.Throws<RepositoryDocumentException>(() => document.Load(new StringReader("<moem-document>")));
		}

		[Fact]
		public void CopyAsTextKeepsEachNodeOnItsLine() {
			NewPageWithNodes("alpha", "", "gamma");
			Assert.Equal("alpha\n\n\n\ngamma", NodeHelper.ConvertToText(repository, Nodes()).Replace("\r\n", "\n"));
		}

		[Fact]
		public void LeveledTextSaveGivesBackTheLoadedNodes() {
			var document = new LeveledTextRepositoryDocument();
			document.Load(new StringReader("a\n\tb\n\n\t\tc\nb\n"));
			Assert.Equal(4, document.Nodes.Count);
			Assert.Equal(3, document.Entries.Count);
			var output = new StringWriter();
			document.Save(output);
			Assert.Equal("a\n\tb\n\n\t\tc\nb\n", output.ToString().Replace("\r\n", "\n"));
		}
	}
}
