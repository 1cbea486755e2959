/*
 * Splits the characters of a TextReader into lines, reading them in chunks of BufferLength into a
 * scratch array and treating \n, \r and \r\n as line ends, including a \r\n pair split across two
 * chunks. Each line is returned without its line end and, if NormalizeText is set, in NFKC form.
 * CurrentTextLength adds up line lengths plus line-end lengths, and linePositions keeps the start
 * offset of every line in that counted text. GetLineIndex and GetLinePosition map between those
 * offsets and line numbers, and replacing BaseTextReader resets all of this state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CysaTor.Text.LexicalAnalysis {
	public class TextSource {
		/// <summary>
		/// Chunk most recently read from the reader; temporaryBufferLength is the count Read
		/// returned, and a value of zero or less makes the next ReadNextLine pass read a new chunk.
		/// </summary>
		private char[] temporaryBuffer;
		private int temporaryBufferLength;
		private int temporaryBufferOffset;
		/// <summary>
		/// Holds a line-end character only when it was the final character of a chunk, so a \n at
		/// index 0 of the next chunk can be taken as the second half of a \r\n.
		/// </summary>
		private char temporaryBufferLastEolCharacter;

		private char[] currentLineBuffer;
		/// <summary>
		/// -1 means no line is pending; 0 or more is the number of characters gathered so far for
		/// the current line, which may span several chunks.
		/// </summary>
		private int currentLineBufferLength;

		private TextReader baseTextReader;
		private int bufferLength;

		/// <summary>
		/// Start offset of each line in the counted text; entry 0 is added with the first chunk and
		/// one more after each line returned at a line end.
		/// </summary>
		private List<int> linePositions;

		public TextSource(TextReader baseTextReader) {
			if (baseTextReader == null) {
				throw new ArgumentNullException("baseTextReader");
			}
			this.baseTextReader = baseTextReader;
			this.bufferLength = 512;
			this.linePositions = new List<int>();
		}

		public TextReader BaseTextReader {
			get { return this.baseTextReader; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				if (value != this.baseTextReader) {
					this.baseTextReader = value;
					this.Clear();
				}
			}
		}

		public int BufferLength {
			get { return this.bufferLength; }
			set {
				if (value <= 0) {
					throw new ArgumentOutOfRangeException("value");
				}
				this.bufferLength = value;
			}
		}

		public bool NormalizeText { get; set; }

		public int CurrentTextLength { get; set; }

		public int CurrentLineCount { get { return this.linePositions.Count; } }

		/// <summary>
		/// Returns the next line, or at end of input the text pending after the last line end; once
		/// nothing is pending it returns null. For "ab\r\ncd" the first call finds \r at 2, takes a
		/// two-character line end, returns "ab" and records line start 4; the second call gathers
		/// "cd" without a line end, reaches end of input and returns "cd", leaving
		/// CurrentTextLength at 6.
		/// </summary>
		public string ReadNextLine() {
			while (true) {
				if (this.temporaryBufferLength <= 0) {
					this.ReloadTemporaryBuffer();
				}
				if (this.temporaryBufferLength <= 0) {
					break;
				}
				if (this.linePositions.Count == 0) {
					this.linePositions.Add(0);
				}
				int eolIndex = -1;
				for (int i = this.temporaryBufferOffset; i < this.temporaryBufferLength; ++i) {
					if (this.temporaryBuffer[i] == '\n' || this.temporaryBuffer[i] == '\r') {
						eolIndex = i;
						break;
					}
				}
				if (eolIndex >= 0) {
					// True only for a \n opening a fresh chunk right after a chunk that ended in
					// \r: that \n finishes a \r\n already counted, so it adds no line and only
					// moves the last recorded line start forward by one.
					bool continuesLast = (eolIndex == 0
						&& this.temporaryBufferLastEolCharacter == '\r'
						&& this.temporaryBuffer[eolIndex] == '\n');
					if (continuesLast) {
						this.temporaryBufferLastEolCharacter = (char) 0;
					} else {
						this.UpdateCurrentLine(eolIndex - this.temporaryBufferOffset);
					}
					// A \r directly followed by \n in the same chunk counts as one two-character
					// line end.
					int eolLength = 1;
					if (eolIndex + 1 < this.temporaryBufferLength
							&& this.temporaryBuffer[eolIndex] == '\r'
							&& this.temporaryBuffer[eolIndex + 1] == '\n') {
						++eolLength;
					}
					this.temporaryBufferOffset = eolIndex + eolLength;
					this.CurrentTextLength += eolLength;
					if (continuesLast) {
						this.linePositions[this.linePositions.Count - 1] = this.CurrentTextLength;
						continue;
					}
					string line = this.OutputCurrentLine();
					this.linePositions.Add(this.CurrentTextLength);
					this.temporaryBufferLastEolCharacter = (eolIndex == this.temporaryBufferLength - 1 ?
						this.temporaryBuffer[eolIndex] : (char) 0);
					return line;
				}
				// No line end in the rest of the chunk: append it to the pending line and mark the
				// chunk as used up so the next pass reads another one.
				this.UpdateCurrentLine(this.temporaryBufferLength - this.temporaryBufferOffset);
				this.temporaryBufferLength = -1;
				this.temporaryBufferOffset = 0;
			}

			// 入力末尾にEOLが無い場合と、空のファイルを扱う場合に、最後の行のバッファがこのままでは捨てられるため、ここで処理する。
			string tail = this.OutputCurrentLine();
			return tail;
		}

		/// <summary>
		/// Walks the line starts from the last one backwards and returns the first index whose
		/// start is at or before position, or -1 when position is outside 0 to CurrentTextLength;
		/// with starts [0, 4], position 5 gives 1 and position 3 gives 0.
		/// </summary>
		public int GetLineIndex(int position) {
			if (0 <= position && position < this.CurrentTextLength) {
				for (int i = this.linePositions.Count - 1; i >= 0; --i) {
					if (this.linePositions[i] <= position) {
						return i;
					}
				}
			}
			return -1;
		}

		public int GetLinePosition(int lineIndex) {
			if (0 <= lineIndex && lineIndex < this.linePositions.Count) {
				return this.linePositions[lineIndex];
			}
			return -1;
		}

		private void Clear() {
			this.temporaryBuffer = null;
			this.temporaryBufferLength = -1;
			this.temporaryBufferOffset = 0;
			this.temporaryBufferLastEolCharacter = (char) 0;
			this.currentLineBuffer = null;
			this.currentLineBufferLength = -1;
			this.CurrentTextLength = 0;
			this.linePositions.Clear();
		}

		private void ReloadTemporaryBuffer() {
			// The array is reallocated only when BufferLength has changed since the previous read.
			if (this.temporaryBuffer == null || this.temporaryBuffer.Length != this.bufferLength) {
				this.temporaryBuffer = new char[this.bufferLength];
			}
			this.temporaryBufferLength = this.baseTextReader.Read(this.temporaryBuffer, 0, this.temporaryBuffer.Length);
		}

		/// <summary>
		/// Appends length characters from the chunk, starting at temporaryBufferOffset, to the
		/// pending line, growing the line array when needed; oldCapacity is the pending length plus
		/// length and becomes the new pending length. BlockCopy counts bytes, hence the
		/// sizeof(char) factors.
		/// </summary>
		private void UpdateCurrentLine(int length) {
			int oldCapacity = (this.currentLineBufferLength >= 0) ?
				this.currentLineBufferLength + length : length;
			if (this.currentLineBuffer == null) {
				this.currentLineBuffer = new char[length];
			} else if (this.currentLineBuffer.Length < oldCapacity) {
				Array.Resize(ref this.currentLineBuffer, oldCapacity);
			}

			int offset = (this.currentLineBufferLength >= 0) ? this.currentLineBufferLength : 0;
			System.Buffer.BlockCopy(this.temporaryBuffer, this.temporaryBufferOffset * sizeof(char),
				this.currentLineBuffer, offset * sizeof(char), length * sizeof(char));
			this.currentLineBufferLength = oldCapacity;
		}

		/// <summary>
		/// Turns the pending characters into a string, or returns null when none are pending, and
		/// adds the string's length to CurrentTextLength; NFKC can change the length, so with
		/// NormalizeText all offsets count normalized text.
		/// </summary>
		private string OutputCurrentLine() {
			string line = null;
			if (this.currentLineBufferLength >= 0) {
				line = (this.currentLineBufferLength > 0 ?
					new string(this.currentLineBuffer, 0, this.currentLineBufferLength) : string.Empty);
				if (this.NormalizeText && !line.IsNormalized(NormalizationForm.FormKC)) {
					line = line.Normalize(NormalizationForm.FormKC);
				}
				this.CurrentTextLength += line.Length;
				this.currentLineBufferLength = -1;
			}
			return line;
		}
	}
}
