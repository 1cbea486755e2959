using System.IO;
using CysaTor.Applications.Moem.Core;
using Xunit;

namespace CysaTor.Tests {
	public class LeveledTextTests {
		[Fact]
		public void SaveGivesBackTheLoadedNodes() {
			var document = new LeveledTextRepositoryDocument();
			document.Load(new StringReader("a\n\tb\n\n\t\tc\nb\n"));
			var output = new StringWriter();
			document.Save(output);
			Assert.Equal("a\n\tb\n\n\t\tc\nb\n", output.ToString().Replace("\r\n", "\n"));
		}
	}
}
