using System;
using System.IO;
using System.Linq;
using CysaTor.Applications.Moem.Core;
using CysaTor.Collections;
using CysaTor.Geometry;
using Xunit;

namespace CysaTor.Tests {
	public class DocumentTests : RepositoryTestBase {
		[Fact]
		public void CopiedNodesPasteAtTheGivenLocation() {
			var page = NewPageWithNodes("alpha", "beta");
			string xml = NodeHelper.ConvertToXml(repository, Nodes());
			var document = new XmlRepositoryDocument();
			document.Load(new StringReader(xml));
			Execute(() => repository.BuildImportNodesOperation(page, new Vector2I(2, 10), document));

			var pasted = Nodes().Skip(2).ToArray();
			Assert.Equal(new[] { "alpha", "beta" }, pasted.Select(Body));
			Assert.Equal(new[] { new Vector2I(2, 10), new Vector2I(3, 12) }, pasted.Select(node => node.Location));
		}

		[Fact]
		public void MalformedXmlIsRefused() {
			var document = new XmlRepositoryDocument();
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
