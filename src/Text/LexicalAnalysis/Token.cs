/*
 * Holds one lexical token: a numeric kind, its start offset in the source text and its text, which
 * reads back as an empty string when unset.
 */
namespace CysaTor.Text.LexicalAnalysis {
	public class Token : ICloneable<Token> {
		private string body;

		public int Kind { get; set; }

		public int Position { get; set; }

		public string Body {
			get { return this.body ?? string.Empty; }
			set { this.body = value; }
		}

		public Token CreateCopy() {
			Token token = new Token() {
				Kind = this.Kind, Position = this.Position, Body = this.body
			};
			return token;
		}
	}
}
