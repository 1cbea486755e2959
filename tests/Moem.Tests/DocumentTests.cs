/*
 * Checks repository documents: malformed XML is refused with RepositoryDocumentException, nodes
 * copied as text, and a leveled-text document that saves back exactly the text it loaded.
 */
using System.IO;
using CysaTor.Applications.Moem.Core;
using Xunit;

namespace CysaTor.Tests {
	public class DocumentTests : RepositoryTestBase {
		[Fact]
		public void MalformedXmlIsRefused() {
			var document = new XmlRepositoryDocument();
			Assert.Throws<RepositoryDocumentException>(() => document.Load(new StringReader("<moem-document>")));
		}

		[Fact]
		public void CopyAsTextKeepsEachNodeOnItsLine() {
			NewPageWithNodes("alpha", "", "gamma");
			// CR LF is turned into LF so the expected text does not depend on the platform's line
			// ending.
			Assert.Equal("alpha\n\n\n\ngamma", NodeHelper.ConvertToText(repository, Nodes()).Replace("\r\n", "\n"));
		}

		[Fact]
		public void LeveledTextSaveGivesBackTheLoadedNodes() {
			var document = new LeveledTextRepositoryDocument();
			// Five lines, one of them empty, are expected to load as four nodes and three entries,
			// and to save back unchanged, tabs and empty line included.
			document.Load(new StringReader("a\n\tb\n\n\t\tc\nb\n"));
			Assert.Equal(4, document.Nodes.Count);
			Assert.Equal(3, document.Entries.Count);
			var output = new StringWriter();
			document.Save(output);
			Assert.Equal("a\n\tb\n\n\t\tc\nb\n", output.ToString().Replace("\r\n", "\n"));
		}
	}
}
