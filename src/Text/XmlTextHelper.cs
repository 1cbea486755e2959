using System;
using System.Text.RegularExpressions;

namespace CysaTor.Text {
    /// <summary>
    /// Provides support methods for analyzing and converting XML text.
    /// </summary>
    public static class XmlTextHelper
    {
        /// <summary>
        /// Regular expression of illegal XML characters.
        /// </summary>
        private static readonly Regex illegalXmlCharsRegex = new Regex(
            "[^\\u0009" + "\\u000A" + "\\u000D" + "\\u0020-\\uD7FF" + "\\uE000-\\uFFFD" +
                "\\uD800-\\uDFFF]|[\\uD800-\\uDBFF](?![\\uDC00-\\uDFFF])|(?<![\\uD800-\\uDBFF])[\\uDC00-\\uDFFF]",
                RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Replaces the illegal XML chars with the replacement string.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="replacement">The replacement.</param>
        /// <returns>A string with the illegal XML characters in <paramref name="source"/>
        /// replaced with the specified <paramref name="replacement"/>.</returns>
        public static string ReplaceIllegalXmlChars(string source, string replacement) {
            // Each character outside the allowed class, such as a control character other than
            // tab, LF or CR, is replaced by the whole replacement string. A null source throws
            // ArgumentNullException.
            return illegalXmlCharsRegex.Replace(source, replacement);
        }
    }
}
