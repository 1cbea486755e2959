/*
 * Checks how TextChunkBuilder.ReadChunks splits text into word, whitespace and tab chunks, each
 * with a left edge, a width and row indexes, wrapping at a given width. WidthOf measures text with
 * int.MaxValue as the width, so nothing wraps and the widths simply add up. The tests use it to
 * pick their wrap widths.
 */
using System;
using System.Linq;
using CysaTor.UI.Text;
using CysaTor.Win32.Gdi;
using Xunit;

namespace CysaTor.Tests {
	public class TextChunkBuilderTests : IDisposable {
		private readonly Font font = new Font("DejaVu Sans", 12f);
		private readonly TextChunkBuilder builder = new TextChunkBuilder();

		public TextChunkBuilderTests() {
			this.builder.Font = this.font;
		}

		public void Dispose() {
			this.font.Dispose();
		}

		private int WidthOf(string text) {
			return this.builder.ReadChunks(text, int.MaxValue).Sum(chunk => chunk.Width);
		}

		[Fact]
		public void SplitsWordsSpacesAndTabsSideBySide() {
			var source = "ab  c\tde";
			var chunks = this.builder.ReadChunks(source, int.MaxValue).ToList();

			Assert.Equal(new[] { "ab", "  ", "c", "\t", "de" }, chunks.Select(chunk => chunk.Body.GetSubstring(source)));
			Assert.Equal(
				new[] { TextChunkType.Word, TextChunkType.Whitespace, TextChunkType.Word, TextChunkType.Tab, TextChunkType.Word },
				chunks.Select(chunk => chunk.ChunkType).ToArray());
			for (var i = 1; i < chunks.Count; i++) {
				Assert.Equal(chunks[i - 1].Left + chunks[i - 1].Width, chunks[i].Left);
			}
			// The tab reaches the next stop, four space widths apart.
			Assert.Equal(0, chunks[4].Left % (this.WidthOf(" ") * 4));
			Assert.All(chunks, chunk => Assert.Equal(0, chunk.PhysicalLineIndex));
		}

		[Fact]
		public void WrapsWordsAndCountsRowsOverTheWholeText() {
			var source = "aa bb cc\n\ndd";
			var chunks = this.builder.ReadChunks(source, this.WidthOf("aa bb")).ToList();

			// Line breaks get no chunk of their own, and the empty line between them yields one
			// empty chunk.
			Assert.Equal(new[] { "aa", " ", "bb", " ", "cc", "", "dd" }, chunks.Select(chunk => chunk.Body.GetSubstring(source)));
			// "cc" no longer fits after "aa bb " and moves to row 1, the empty line is row 2 and
			// "dd" is row 3. LineIndex counts source lines instead: 0, 1, 2.
			Assert.Equal(new[] { 0, 0, 0, 0, 1, 2, 3 }, chunks.Select(chunk => chunk.PhysicalLineIndex));
			Assert.Equal(new[] { 0, 0, 0, 0, 0, 1, 2 }, chunks.Select(chunk => chunk.LineIndex));
			Assert.Equal(0, chunks[4].Left);
		}

		[Fact]
		public void BreaksAWordWiderThanTheWidth() {
			var source = "x abcdefgh";
			var width = this.WidthOf("abc");
			var words = this.builder.ReadChunks(source, width).Where(chunk => chunk.ChunkType == TextChunkType.Word).ToList();

			// Whitespace is filtered out, so the word pieces join to the source text without its
			// space.
			Assert.Equal("xabcdefgh", string.Concat(words.Select(chunk => chunk.Body.GetSubstring(source))));
			Assert.Equal(0, words[1].Left);
			Assert.True(words[1].PhysicalLineIndex > 0);
			Assert.All(words, chunk => Assert.True(chunk.Width <= width));
			// Each word piece gets its own row in turn: "x" is alone on row 0, then come the
			// pieces of "abcdefgh", each no wider than "abc".
			Assert.Equal(Enumerable.Range(0, words.Count), words.Select(chunk => chunk.PhysicalLineIndex));
		}
	}
}
