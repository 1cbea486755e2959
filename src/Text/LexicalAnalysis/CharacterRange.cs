namespace CysaTor.Text.LexicalAnalysis {
	/// <summary>
	/// An inclusive range of code points, so First and Last are both matched.
	/// </summary>
	public struct CharacterRange {
		private int first;
		private int last;

		public CharacterRange(int first, int last) {
			this.first = first;
			this.last = last;
		}

		public bool Contains(string source, int index) {
			int value = source[index];
			return value >= this.first && value <= this.last;
		}
	}
}
