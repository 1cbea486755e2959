using System;

namespace CysaTor.Text {
    /// <summary>
    /// Represents a segment of source text.
    /// </summary>
    public struct TextSegment : IEquatable<TextSegment>
    {
        /// <summary>
        /// The start index.
        /// </summary>
        private int startIndex;

        /// <summary>
        /// The length.
        /// </summary>
        private int length;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextSegment"/> class.
        /// </summary>
        /// <param name="startIndex">Start index.</param>
        /// <param name="length">Length.</param>
        /// <exception cref="ArgumentOutOfRangeException">startIndex is negative.</exception>
        /// <exception cref="ArgumentOutOfRangeException">length is negative.</exception>
        public TextSegment(int startIndex, int length) {
            // Only negatives are rejected; nothing ties the segment to a source, so HasSubstring
            // checks the bounds against actual text. default(TextSegment) skips this constructor
            // and is (0, 0).
            if (startIndex < 0) {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            if (length < 0) {
                throw new ArgumentOutOfRangeException("length");
            }

            this.startIndex = startIndex;
            this.length = length;
        }

        /// <summary>
        /// Gets or sets the start index.
        /// </summary>
        /// <value>The start index.</value>
        /// <exception cref="ArgumentOutOfRangeException">value is negative.</exception>
        public int StartIndex {
            get { return startIndex; }
            set {
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("value");
                }
                startIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the end index.
        /// </summary>
        /// <value>The end index.</value>
        /// <exception cref="ArgumentOutOfRangeException">value is negative.</exception>
        /// <exception cref="ArgumentOutOfRangeException">value is less than start index.</exception>
        public int EndIndex {
            // EndIndex is inclusive, so start 3 with length 4 gives 6. An empty segment reports 0
            // whatever its start.
            get { return length > 0 ? startIndex + length - 1 : 0; }
            set {
                if (value < 0 || value < startIndex) {
                    throw new ArgumentOutOfRangeException("value");
                }

                // Both branches give value - startIndex + 1, so setting EndIndex always leaves a
                // length of at least 1: start 3 with EndIndex 5 gives length 3. An empty segment
                // cannot be made this way.
                var newLength = value - startIndex;
                length = newLength == 0 ? 1 : newLength + 1; // start index counts as +1
            }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>The length.</value>
        /// <exception cref="ArgumentOutOfRangeException">value is negative.</exception>
        public int Length {
            get { return length; }
            set {
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("value");
                }
                // Changing Length moves EndIndex while StartIndex stays put.
                length = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty {
            get { return length == 0; }
        }

        /// <summary>
        /// Determines whether one segment of source text is equal to another.
        /// </summary>
        /// <param name="lhs">The left-hand side.</param>
        /// <param name="rhs">The right-hand side.</param>
        /// <returns>
        /// <c>true</c> if left-hand side is equal to the right-hand side; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator == (TextSegment lhs, TextSegment rhs) {
            return lhs.startIndex == rhs.startIndex && lhs.length == rhs.length;
        }

        /// <summary>
        /// Determines whether one segment of source text is not equal to another.
        /// </summary>
        /// <param name="lhs">The left-hand side.</param>
        /// <param name="rhs">The right-hand side.</param>
        /// <returns>
        /// <c>true</c> if left-hand side is not equal to the right-hand side; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(TextSegment lhs, TextSegment rhs) {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to
        /// this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if specified <see cref="Object"/> is equal to this instance;
        /// otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) {
            return obj is TextSegment && (TextSegment)obj == this;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and
        /// data structures like a hash table.
        /// </returns>
        public override int GetHashCode() {
            // Equality and hashing both use only startIndex and length, so equal segments always
            // hash alike.
            return startIndex.GetHashCode() ^ length.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString() {
            // Prints the inclusive end, so start 2 with length 3 shows "[2, 4]", and any empty
            // segment shows its start followed by 0.
            return String.Format(null, "[{0}, {1}]", startIndex, EndIndex);
        }

        /// <summary>
        /// Determines whether the specified <see cref="TextSegment"/> is equal to
        /// this instance.
        /// </summary>
        /// <param name="other">The <see cref="TextSegment"/> to compare with this
        /// instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="TextSegment"/> is equal to
        /// this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(TextSegment other) {
            return other == this;
        }

        /// <summary>
        /// Determines whether the current index in the source text is inside
        /// this segment.
        /// </summary>
        /// <param name="index">An index in the source text.</param>
        /// <returns><c>true</c> if the current index is contained within
        /// this segment; otherwise, <c>false</c>.</returns>
        public bool Contains(int index) {
            // Because EndIndex is 0 for empty segments, an empty segment contains no index unless
            // it starts at 0, where it contains index 0.
            return startIndex <= index && index <= EndIndex;
        }

        /// <summary>
        /// Tests whether this segment is a valid substring of a string of the
        /// specified length.
        /// </summary>
        /// <param name="sourceLength">The length of the source text that is being tested.</param>
        /// <returns><c>true</c> if this segment is a valid substring of the given source;
        /// otherwise, <c>false.</c></returns>
        public bool HasSubstring(int sourceLength) {
            // Empty segments never count as valid substrings, so GetSubstring returns "" for them.
            return sourceLength > 0 && startIndex >= 0 && length > 0 &&
                startIndex + length <= sourceLength;
        }

        /// <summary>
        /// Tests whether this segment is a valid substring of the specified string.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns><c>true</c> if this segment is a valid substring of the given source;
        /// otherwise, <c>false.</c></returns>
        public bool HasSubstring(string source) {
            return source != null && HasSubstring(source.Length);
        }

        /// <summary>
        /// Gets this segment as a substring of the specified string.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>A substring of the given source; otherwise, the empty string if this
        /// segment is not a substring of the source.</returns>
        public string GetSubstring(string source) {
            // An out-of-range segment gives "" instead of letting Substring throw.
            if (HasSubstring(source)) {
                return source != null ? source.Substring(startIndex, length) : String.Empty;
            }
            return String.Empty;
        }
    }
}
