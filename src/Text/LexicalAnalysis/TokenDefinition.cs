/*
 * Describes one token kind as a set of character ranges, together with the kind number and the
 * output style the tokenizer acts on; a definition with no ranges accepts every character.
 * GetRanges and AppendRanges build range sets from loose characters by merging runs of consecutive
 * values.
 */
using System;
using System.Collections.Generic;
using CysaTor.Collections;

namespace CysaTor.Text.LexicalAnalysis {
	public class TokenDefinition {
		private CharacterRange[] ranges;

		public TokenDefinition() {
			this.OutputStyle = TokenOutputStyle.Term;
		}

		public TokenDefinition(CharacterRange[] ranges) {
			if (ranges == null) {
				throw new ArgumentNullException("ranges");
			}
			// Cloned so that later changes to the caller's array do not alter this definition.
			this.ranges = (CharacterRange[]) ranges.Clone();
			this.OutputStyle = TokenOutputStyle.Term;
		}

		public int Kind { get; set; }

		public TokenOutputStyle OutputStyle { get; set; }

		public static CharacterRange[] GetRanges(params char[] characters) {
			return GetRanges((IEnumerable<char>) characters);
		}

		public static CharacterRange[] GetRanges(IEnumerable<char> characters) {
			if (characters == null) {
				throw new ArgumentNullException("characters");
			}
			var results = new List<CharacterRange>();
			AppendRanges(results, characters);
			return results.ToArray();
		}

		public static void AppendRanges(ICollection<CharacterRange> container, IEnumerable<char> characters) {
			if (container == null) {
				throw new ArgumentNullException("container");
			}
			if (characters == null) {
				throw new ArgumentNullException("characters");
			}
			var characterList = new List<char>(characters);
			if (characterList.IsNullOrEmpty()) {
				return;
			}
			// Closes a range whenever a character is not the previous one plus one, and once more
			// at i == Count to flush the last run; c, a, b, x gives a–c and x–x, while a duplicate
			// such as a, a breaks the run and gives two a–a ranges.
			characterList.Sort();
			int firstIndex = 0;
			for (int i = 0; i <= characterList.Count; ++i) {
				if (i == characterList.Count || i > 0 && characterList[i] != characterList[i - 1] + 1) {
					container.Add(new CharacterRange(characterList[firstIndex], characterList[i - 1]));
					firstIndex = i;
				}
			}
		}

		/// <summary>
		/// Matches when there are no ranges, otherwise when any range reports a match at index.
		/// </summary>
		public bool Contains(string source, int index) {
			return this.ranges.IsNullOrEmpty()
				|| this.ranges.MatchesAny(range => range.Contains(source, index));
		}
	}
}
