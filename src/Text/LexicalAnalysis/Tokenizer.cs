/*
 * Turns the lines of a TextSource into tokens, one per Read call. Each character, with a surrogate
 * pair taken as one step of two code units, goes to the first appended TokenDefinition that
 * contains it, or to a built-in None definition for control characters when
 * IgnoreControlCharacters is set. Consecutive characters of the same Term definition grow one
 * token, while with any other style a token ends after its first character; a different
 * definition, an unmatched character or the end of a line also ends it. None definitions consume
 * characters without producing tokens, and every Read rewrites one shared Token, so callers keep a
 * token with CreateCopy.
 */
using System;
using System.Collections.Generic;
using CysaTor.Collections;

namespace CysaTor.Text.LexicalAnalysis {
	/// <summary>IgnoreControlCharacters が True であると、制御文字を読み飛ばしてしまい、制御文字用のトークン規則では制御文字を参照しない。</summary>
	public class Tokenizer {
		private List<TokenDefinition> definitions;
		private TokenDefinition controlCharacters;

		private TokenDefinition currentDefinition;
		private int currentLineIndex;
		private string currentLine;
		private int currentLineCharacterPosition;
		private Token currentToken;
		private int currentTokenKind;
		private int currentTokenPosition;
		private int currentTokenPositionOnLine;
		private int currentTokenBodyLength;

		private TextSource source;

		public Tokenizer() {
			this.definitions = new List<TokenDefinition>();
			// These ranges leave out \t, \n and \r; \n and \r never occur here because TextSource
			// strips line ends.
			this.controlCharacters = new TokenDefinition(new CharacterRange[] {
				new CharacterRange(0, '\b'), new CharacterRange('\x0b', '\x0c'),
				new CharacterRange('\x0e', '\x1f'), new CharacterRange('\x7f', '\x9f')
			}) { OutputStyle = TokenOutputStyle.None };
			this.currentToken = new Token();

			this.IgnoreControlCharacters = true;
		}

		public TextSource Source {
			get { return this.source; }
			set {
				if (value != this.source) {
					this.source = value;
					this.Reset();
				}
			}
		}

		public bool IgnoreControlCharacters { get; set; }

		public Token CurrentToken { get; private set; }

		public void ClearDefinitions() {
			this.definitions.Clear();
		}

		public void AppendDefinition(TokenDefinition definition) {
			if (definition == null) {
				throw new ArgumentNullException("definition");
			}
			this.definitions.Add(definition);
		}

		public void Reset() {
			this.currentLineIndex = -1;
			this.currentLine = null;
			this.currentLineCharacterPosition = 0;
			this.ResetCurrentToken();
		}

		/// <summary>
		/// Returns true with CurrentToken set when a token is found, false when there is no source
		/// or no lines remain. A token that ends in mid-line leaves the character that ended it
		/// unconsumed, so the next call examines it again. With digit and letter Term definitions
		/// and the line "ab 12", the first call returns "ab" and stops at the space; the next skips
		/// the unmatched space, grows "12" and ends it at the end of the line.
		/// </summary>
		public bool Read() {
			// Clears the previous token's state and sets CurrentToken to null, so the loop below
			// runs.
			this.ResetCurrentToken();
			while (this.CurrentToken == null && this.source != null) {
				if (this.currentLine == null) {
					this.currentLine = this.source.ReadNextLine();
					if (this.currentLine == null) {
						break;
					}
					++this.currentLineIndex;
				}
				while (this.currentLine != null && this.currentLineCharacterPosition < this.currentLine.Length) {
					int characterLength = char.IsHighSurrogate(this.currentLine, this.currentLineCharacterPosition) ? 2 : 1;

					// 現在のトークンが指定された条件に合致していて、引き続きトークンを構成する場合を処理する。
					if (this.currentDefinition != null) {
						TokenDefinition matchedDefinition = this.FindDefinition();
						if (matchedDefinition == this.currentDefinition && matchedDefinition.OutputStyle == TokenOutputStyle.Term) {
							this.currentTokenBodyLength += characterLength;
						} else {
							// A None token is dropped here; any other is published, which ends the
							// pass at the check below.
							if (this.currentDefinition.OutputStyle != TokenOutputStyle.None) {
								this.UpdateCurrentToken();
							}
							this.currentDefinition = null;
						}
					}

					// トークンを既に取り出している場合は、そこまでの動作で御役御免とする。
					if (this.CurrentToken != null) {
						return true;
					}

					// 現在のトークンが始まっていない場合は、トークンを開始する。
					if (this.currentDefinition == null) {
						this.currentDefinition = this.FindDefinition();
						// 既定のトークン条件に合致していなければ、1文字に相当するトークンを起動しない。
						if (this.currentDefinition != null
								&& this.currentDefinition.OutputStyle != TokenOutputStyle.None) {
							this.currentTokenKind = this.currentDefinition.Kind;
							// Absolute offset: the line's start in the source's counted text plus
							// the offset within the line.
							this.currentTokenPosition = this.source.GetLinePosition(this.currentLineIndex)
								+ this.currentLineCharacterPosition;
							this.currentTokenPositionOnLine = this.currentLineCharacterPosition;
							this.currentTokenBodyLength += characterLength;
						}
					}

					this.currentLineCharacterPosition += characterLength;
				}

				// Publishes a token still open at the end of the line; this must come before
				// currentLine is cleared, because the body is cut out of that line.
				this.UpdateCurrentToken();
				this.currentLine = null;
				this.currentLineCharacterPosition = 0;
			}
			return this.CurrentToken != null;
		}

		/// <summary>
		/// Appended definitions are tried in order and the first match wins; List.Find returns null
		/// when none match.
		/// </summary>
		private TokenDefinition FindDefinition() {
			if (this.IgnoreControlCharacters && this.controlCharacters.Contains(this.currentLine, this.currentLineCharacterPosition)) {
				return this.controlCharacters;
			}
			return this.definitions.Find(definition => definition.Contains(this.currentLine, this.currentLineCharacterPosition));
		}

		private void ResetCurrentToken() {
			this.currentDefinition = null;
			this.currentTokenKind = 0;
			this.currentTokenPosition = 0;
			this.currentTokenPositionOnLine = 0;
			this.currentTokenBodyLength = 0;
			this.UpdateCurrentToken();
		}

		/// <summary>
		/// Copies the scratch fields into the shared token; CurrentToken is that token only when
		/// the body length is positive, otherwise null.
		/// </summary>
		private void UpdateCurrentToken() {
			this.currentToken.Kind = this.currentTokenKind;
			this.currentToken.Position = this.currentTokenPosition;
			if (this.currentLine != null && this.currentTokenBodyLength > 0) {
				this.currentToken.Body = this.currentLine.Substring(this.currentTokenPositionOnLine,
					this.currentTokenBodyLength);
			} else {
				this.currentToken.Body = null;
			}
			this.CurrentToken = this.currentTokenBodyLength > 0 ? this.currentToken : null;
		}
	}
}
