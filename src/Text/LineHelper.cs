using System;
using System.Collections.Generic;
using System.Text;
using CysaTor.Text.LexicalAnalysis;

namespace CysaTor.Text {
    /// <summary>
    /// Represents a combinator and accelerator library.
    /// </summary>
    public static class LineHelper {
        /// <summary>
        /// Tests the specified character for the end of the line.
        /// </summary>
        /// <param name="value">The character.</param>
        /// <returns><c>true</c> if the <paramref name="value"/> is
        /// the end of the line; otherwise, <c>false</c>.</returns>
        public static bool IsEndOfLine(char value) {
            return IsLineFeed(value) || IsCarriageReturn(value);
        }

        /// <summary>
        /// Tests the specified character for a line feed.
        /// </summary>
        /// <param name="value">The character.</param>
        /// <returns><c>true</c> if the <paramref name="value"/> is
        /// a line feed; otherwise, <c>false</c>.</returns>
        public static bool IsLineFeed(char value) {
            return value == '\n';
        }

        /// <summary>
        /// Tests the specified character for a carriage return.
        /// </summary>
        /// <param name="value">The character.</param>
        /// <returns><c>true</c> if the <paramref name="value"/> is
        /// a carriage return; otherwise, <c>false</c>.</returns>
        public static bool IsCarriageReturn(char value) {
            return value == '\r';
        }

        /// <summary>
        /// Tests whether the current character is the start of a carriage return and
        /// a line feed.
        /// </summary>
        /// <param name="source">The source text.</param>
        /// <param name="index">The current location.</param>
        /// <returns><c>true</c> if the source text at the specified <paramref name="index"/>
        /// begins a carriage return and a line feed; otherwise, false.</returns>
        /// <exception cref="ArgumentNullException">source is a null reference.</exception>
        /// <exception cref="ArgumentException">source is an empty string.</exception>
        /// <exception cref="ArgumentOutOfRangeException">index is outside the range of valid indices.</exception>
        public static bool IsCarriageReturnAndLineFeed(string source, int index) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            if (source.Length == 0) {
                throw new ArgumentException("Value must be a non-empty string.", "source");
            }
            if (index < 0 || index >= source.Length) {
                throw new ArgumentOutOfRangeException("index");
            }
            // The length check keeps a CR in the last position from reading past the end; such a
            // CR returns false.
            return source[index] == '\r' && index + 1 < source.Length && source[index + 1] == '\n';
        }

        /// <summary>
        /// Gets the end of line value of the current character.
        /// </summary>
        /// <param name="value">The character.</param>
        /// <returns>The end of line value of the specified <paramref name="value"/>.</returns>
        public static EndOfLine GetEndOfLine(char value) {
            // A single character cannot show a CRLF pair, so a CR maps to CarriageReturn here;
            // only the string overload can report CarriageReturnAndLineFeed.
            if (IsLineFeed(value)) {
                return EndOfLine.LineFeed;
            }
            if (IsCarriageReturn(value)) {
                return EndOfLine.CarriageReturn;
            }
            return EndOfLine.Unknown;
        }

        /// <summary>
        /// Gets the end of line value at the specified index in source text.
        /// </summary>
        /// <param name="source">The source text.</param>
        /// <param name="index">The current location.</param>
        /// <exception cref="ArgumentNullException">source is a null reference.</exception>
        /// <exception cref="ArgumentException">source is an empty string.</exception>
        /// <exception cref="ArgumentOutOfRangeException">index is outside the range of valid indices.</exception>
        public static EndOfLine GetEndOfLine(string source, int index) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            if (source.Length == 0) {
                throw new ArgumentException("Value must be a non-empty string.", "source");
            }
            if (index < 0 || index >= source.Length) {
                throw new ArgumentOutOfRangeException("index");
            }
            char value = source[index];
            if (IsLineFeed(value)) {
                return EndOfLine.LineFeed;
            }
            if (IsCarriageReturn(value)) {
                // Only a CR looks one character ahead. An LF is reported alone even when a CR
                // precedes it, so callers scanning forward must step past the LF of a CRLF
                // themselves.
                if (IsCarriageReturnAndLineFeed(source, index)) {
                    return EndOfLine.CarriageReturnAndLineFeed;
                }
                return EndOfLine.CarriageReturn;
            }
            return EndOfLine.Unknown;
        }

        /// <summary>
        /// Gets the number of lines in the specified source text.
        /// </summary>
        /// <param name="source">The source text.</param>
        /// <returns>The number of lines.</returns>
        /// <exception cref="ArgumentNullException">source is a null reference.</exception>
        public static int GetLineCount(string source) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            int lineCount, endOfLineCodeLength;
            // An empty string counts as one line, and each lone CR, lone LF or CRLF adds one:
            // "a\r\nb\nc" gives 3, and "a\n" gives 2.
            GetLineCount(source, out lineCount, out endOfLineCodeLength);
            return lineCount;
        }

        /// <summary>
        /// Enumerates each line as a <see cref="TextSegment"/> structure in the given
        /// source text.
        /// </summary>
        /// <param name="source">The source text.</param>
        /// <returns>A collection of <see cref="TextSegment"/> structures indicating the
        /// ranges of each line in the given source text.</returns>
        /// <exception cref="ArgumentNullException">source is a null reference.</exception>
        public static IEnumerable<TextSegment> ReadLines(string source) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            int lineStartIndex = 0;
            // The loop runs one past the last character so that the final line, which has no
            // terminator, is still yielded.
            for (int index = 0; index <= source.Length; ++index) {
                if (index == source.Length || IsEndOfLine(source[index])) { // reached end or EOL
                    // Segments exclude the break characters. A trailing break yields a last empty
                    // segment, so "a\n" yields (0,1) and (2,0). An empty source yields one segment
                    // (0,0).
                    yield return new TextSegment(lineStartIndex, index - lineStartIndex); // can return empty string
                    if (index < source.Length && IsCarriageReturnAndLineFeed(source, index)) { // reached CR, LF?
                        // Step over the LF of a CRLF so the pair ends one line rather than two;
                        // "\n\r" still ends two lines.
                        ++index;
                    }
                    lineStartIndex = index + 1;
                }
            }
        }

        /// <summary>
        /// Converts the end of line characters.
        /// </summary>
        /// <param name="source">The source text.</param>
        /// <param name="newEndOfLine">The new end of line.</param>
        /// <returns>A string with the end of line characters converted to
        /// the specified <paramref name="newEndOfLine"/>.</returns>
        public static string ConvertEndOfLine(string source, EndOfLine newEndOfLine) {
            // Null comes back as null and empty as empty, and nothing is allocated.
            if (String.IsNullOrEmpty(source)) {
                return source;
            }

            // The computed length only sets the builder's initial capacity; the builder grows if
            // the text needs more.
            StringBuilder buffer = new StringBuilder(GetNewLength(source, newEndOfLine));
            WriteConvertEndOfLine(buffer, source, newEndOfLine);
            return buffer.ToString();
        }

        /// <summary>
        /// Converts the end of line characters using the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="source">The source text.</param>
        /// <param name="newEndOfLine">The new end of line.</param>
        /// <returns>A string with the end of line characters converted to
        /// the specified <paramref name="newEndOfLine"/>.</returns>
        /// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
        public static string ConvertEndOfLine(StringBuilder buffer, string source, EndOfLine newEndOfLine) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }

            // The buffer is cleared before the empty check, so it is left empty even when source
            // is returned unchanged.
            buffer.Length = 0;
            if (String.IsNullOrEmpty(source)) {
                return source;
            }

            WriteConvertEndOfLine(buffer, source, newEndOfLine);
            return buffer.ToString();
        }

        /// <summary>
        /// Converts the end of line characters using the specified buffer.
        /// </summary>
        /// <param name="output">The output.</param>
        /// <param name="source">The source text.</param>
        /// <param name="newEndOfLine">The new end of line.</param>
        /// <exception cref="ArgumentNullException">output is a null reference.</exception>
        public static void WriteConvertEndOfLine(StringBuilder output, string source,
            EndOfLine newEndOfLine) {
            if (output == null) {
                throw new ArgumentNullException("output");
            }

            if (String.IsNullOrEmpty(source)) {
                return;
            }

            int startIndex = 0;
            for (int index = 0; index <= source.Length; ++index) {
                bool CR = false;
                // At index == source.Length the test short-circuits before reading a character, so
                // CR stays false for the final flush.
                if (index != source.Length && !(CR = IsCarriageReturn(source[index])) && !IsLineFeed(source[index])) {
                    continue;
                }

                // Copy the text since the previous break, without the break itself.
                output.Append(source, startIndex, index - startIndex);
                // At the end of the source there is no break to replace, so a source without a
                // trailing break gets none added.
                if (index < source.Length) {
                    // Any other value, such as Unknown, appends nothing, so every break is dropped
                    // and the lines are joined.
                    switch (newEndOfLine) {
                        case EndOfLine.LineFeed:
                            output.Append('\n');
                            break;
                        case EndOfLine.CarriageReturn:
                            output.Append('\r');
                            break;
                        case EndOfLine.CarriageReturnAndLineFeed:
                            output.Append('\r');
                            output.Append('\n');
                            break;
                    }

                    // CR is true only when the current character is a CR, so this lookahead never
                    // runs on a lone LF.
                    if (CR && IsCarriageReturnAndLineFeed(source, index)) { // reached CR, LF?
                        ++index;
                    }

                    startIndex = index + 1;
                }
            }
        }

        /// <summary>
        /// Gets the line count and end of line code length.
        /// </summary>
        /// <param name="source">The source text.</param>
        /// <param name="lineCount">The line count.</param>
        /// <param name="endOfLineCodeLength">Length of the end of line code.</param>
        private static void GetLineCount(string source, out int lineCount, out int endOfLineCodeLength) {
            // Starts at one because text with no breaks is still one line. endOfLineCodeLength
            // counts break characters, two for each CRLF.
            lineCount = 1;
            endOfLineCodeLength = 0;
            for (int index = 0; index < source.Length; ++index) {
                char value = source[index];
                bool CR;
                if (!(CR = IsCarriageReturn(value)) && !IsLineFeed(value)) {
                    continue;
                }

                ++lineCount;
                ++endOfLineCodeLength;

                // CRLF counts as a single line feed.
                if (CR && IsCarriageReturnAndLineFeed(source, index)) {
                    ++index; // skip the LF
                    ++endOfLineCodeLength;
                }
            }
        }

        /// <summary>
        /// Gets the computed size of the new text.
        /// </summary>
        /// <param name="source">The source text.</param>
        /// <param name="newEndOfLine">The new end of line.</param>
        /// <returns>A computed size of the new text.</returns>
        private static int GetNewLength(string source, EndOfLine newEndOfLine) {
            int lineCount, endOfLineCodeLength;
            GetLineCount(source, out lineCount, out endOfLineCodeLength);

            // Each line ends in either a LF, CR or CRLF. Some EOL sequences are going to be
            // converted to CRLF, so they will take twice the size.

            int newEndOfLineCodeLength = (newEndOfLine == EndOfLine.CarriageReturnAndLineFeed ? 2 : 1) * lineCount;
            // For example, "a\r\nb" has length 4, lineCount 2 and endOfLineCodeLength 2, so
            // converting to LF gives 4 - 2 + 1 * 2 = 4.
            return source.Length - endOfLineCodeLength + newEndOfLineCodeLength;
        }
    }
}
