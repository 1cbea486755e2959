/*
 * Checks that CommandLineParser matches options regardless of case, gives an option the next
 * argument unless that is an option, an empty value otherwise, skips arguments before the first
 * option, and returns null for absent options.
 */
using CysaTor.Text;
using Xunit;

namespace CysaTor.Tests {
	public class CommandLineParserTests {
		[Fact]
		public void AnOptionTakesTheNextArgumentUnlessItIsAnOption() {
			var parser = CommandLineParser.Create(new[] { "stray", "-minimized", "-Profile", "my data", "-last" });
			Assert.True(parser.HasOption("minimized"));
			Assert.Equal("", parser.GetOptionValue("minimized"));
			Assert.Equal("my data", parser.GetOptionValue("profile"));
			Assert.Equal("", parser.GetOptionValue("last"));
			Assert.False(parser.HasOption("stray"));
			Assert.Null(parser.GetOptionValue("other"));
		}
	}
}
