using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CysaTor.Text {
    /// <summary>
    /// Encodes and decodes values to and from strings.
    /// </summary>
    public static class Serializer {
        #region Fields

        /// <summary>
        /// The ISO 8601 date time formats.
        /// </summary>
        private static readonly string[] iso8601DateTimeFormats = new string[] {
                "yyyy-MM-ddTHH:mm:ss.FFFZ",
                "yyyy-MM-ddTHH:mm:ss.FFFzzz",
                "yyyy-MM-ddTHH:mm:ss.FFF",
            };
        #endregion

        #region Properties
        /// <summary>
        /// Gets the ISO8601 date time format.
        /// </summary>
        /// <value>The ISO8601 date time format.</value>
        public static string Iso8601DateTimeFormat {
            // The zzz specifier writes a signed hours-and-minutes offset, such as +02:00, from the
            // local time zone for values that are not Utc.
            get { return "yyyy-MM-ddTHH:mm:sszzz"; }
        }

        /// <summary>
        /// Gets the ISO8601 date time format UTC.
        /// </summary>
        /// <value>The ISO8601 date time format UTC.</value>
        public static string Iso8601DateTimeFormatUtc {
            // Z is not a format specifier, so it is copied into the output as a literal.
            // EncodeDateTimeUtc converts to UTC first so that the suffix matches the value.
            get { return "yyyy-MM-ddTHH:mm:ssZ"; }
        }

        /// <summary>
        /// Gets the ISO 8601 date time formats.
        /// </summary>
        /// <value>The ISO 8601 date time formats.</value>
        public static IEnumerable<string> Iso8601DateTimeFormats {
            // These are the formats DecodeDateTime and DecodeDateTimeNullable try when none are
            // given; a match with any one of them succeeds.
            get { return iso8601DateTimeFormats; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        public static string EncodeBoolean(bool value) {
            // Normal uses Boolean.ToString, which yields "True" or "False"; DecodeBoolean reads
            // either form back.
            return EncodeBoolean(value, SerializerBooleanFormat.Normal);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        public static string EncodeBoolean(bool value, SerializerBooleanFormat format) {
            switch (format) {
            case SerializerBooleanFormat.Xml:
                // XML Schema booleans are lower case, so the Xml format writes "true" or "false".
                return value ? Boolean.TrueString.ToLowerInvariant() : Boolean.FalseString.ToLowerInvariant();
            default:
                return value.ToString();
            }
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        public static string EncodeByte(byte value) {
            // Normal maps to a null format string, which gives plain decimal such as "10"; the
            // hexadecimal formats give "0A" or "0a".
            return EncodeByte(value, SerializerByteFormat.Normal);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        public static string EncodeByte(byte value, SerializerByteFormat format) {
            return value.ToString(GetStringFormat(format), NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static string EncodeBytes(IEnumerable<byte> value) {
            if (value == null) {
                throw new ArgumentNullException("value");
            }
            // Defaults to upper-case two-digit hex with no separator, so {1, 255} gives "01FF".
            return EncodeBytes(value, SerializerByteArrayFormat.Hexadecimal);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static string EncodeBytes(IEnumerable<byte> value, SerializerByteArrayFormat format) {
            if (value == null) {
                throw new ArgumentNullException("value");
            }
            return EncodeBytes(new StringBuilder(), value, format);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="buffer">The string buffer.</param>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static string EncodeBytes(StringBuilder buffer, IEnumerable<byte> value,
            SerializerByteArrayFormat format) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }
            if (value == null) {
                throw new ArgumentNullException("value");
            }
            // Clear first because WriteBytes appends to whatever the buffer already holds.
            buffer.Length = 0;
            WriteBytes(buffer, value, format);
            return buffer.ToString();
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        public static string EncodeInt16(short value) {
            // A null format means the general format; the invariant provider keeps the sign and
            // digits independent of the current culture.
            return EncodeInt16(value, null);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        public static string EncodeInt16(short value, string format) {
            return value.ToString(format, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        public static string EncodeInt32(int value) {
            return EncodeInt32(value, null);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        public static string EncodeInt32(int value, string format) {
            return value.ToString(format, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        public static string EncodeInt64(long value) {
            return EncodeInt64(value, null);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        public static string EncodeInt64(long value, string format) {
            return value.ToString(format, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        public static string EncodeSingle(float value) {
            return EncodeSingle(value, null);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        public static string EncodeSingle(float value, string format) {
            // The invariant provider always writes a period as the decimal separator, so the text
            // reads back with DecodeSingle under any culture.
            return value.ToString(format, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        public static string EncodeDouble(double value) {
            return EncodeDouble(value, null);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        public static string EncodeDouble(double value, string format) {
            return value.ToString(format, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        public static string EncodeDateTime(DateTime value, string format) {
            // The invariant calendar and separators apply, so the text does not vary with the
            // user's culture.
            return value.ToString(format, DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A string representing the specified <paramref name="value"/> using the given <paramref name="format"/>.
        /// </returns>
        public static string EncodeDateTime(DateTime? value, string format) {
            // A null value becomes the empty string, which the Nullable decoders turn back into
            // null.
            return value != null ? EncodeDateTime(value.Value, format) : String.Empty;
        }

        /// <summary>
        /// Encodes the UTC date time.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        /// <seealso cref="DateTime.ToUniversalTime"/>
        public static string EncodeDateTimeUtc(DateTime value) {
            // ToUniversalTime treats Local and Unspecified values alike as local time; only values
            // already marked Utc pass through unchanged.
            var utcValue = value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
            return EncodeDateTime(utcValue, Iso8601DateTimeFormatUtc);
        }

        /// <summary>
        /// Encodes the UTC date time.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        /// <seealso cref="DateTime.ToUniversalTime"/>
        public static string EncodeDateTimeUtc(DateTime? value) {
            return value != null ? EncodeDateTimeUtc(value.Value) : String.Empty;
        }

        /// <summary>
        /// Encodes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representing the specified <paramref name="value"/>.</returns>
        public static string EncodeEnum(Enum value) {
            if (value == null) {
                throw new ArgumentNullException("value");
            }
            // A flags combination yields a comma-separated list of names, and a value with no name
            // yields its number; DecodeEnum parses both forms back.
            return value.ToString();
        }

        /// <summary>
        /// Encodes the specified values.
        /// </summary>
        /// <param name="output">The output.</param>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <exception cref="ArgumentNullException">output is a null reference.</exception>
        /// <exception cref="ArgumentNullException">value is a null reference.</exception>
        public static void WriteBytes(StringBuilder output, IEnumerable<byte> value, SerializerByteArrayFormat format) {
            if (output == null) {
                throw new ArgumentNullException("output");
            }
            if (value == null) {
                throw new ArgumentNullException("value");
            }

            string stringFormat = GetStringFormat(format);
            // Every byte becomes exactly two characters ("X2" or "x2"), so the width is fixed and
            // DecodeBytes can read the text in pairs.
            var spacing = IsSpacing(format);
            foreach (var item in value) {
                output.Append(item.ToString(stringFormat, NumberFormatInfo.InvariantInfo));
                if (spacing) {
                    output.Append(' ');
                }
            }
            // Each byte is followed by a space, so the last one is trimmed: {1, 255} with
            // HexadecimalSpacing gives "01 FF".
            if (spacing && output.Length > 0) {
                output.Length -= 1; // remove last spacing
            }
        }

        /// <summary>
        /// Decodes the boolean.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Boolean"/> decoded from string <paramref name="source"/>.</returns>
        public static bool DecodeBoolean(string source) {
            bool result;
            // A failure and a parsed false both return false; use DecodeBooleanNullable to tell
            // them apart.
            return DecodeBooleanCore(source, out result) ? result : false;
        }

        /// <summary>
        /// Decodes the boolean.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Boolean"/> decoded from string <paramref name="source"/> if successful; otherwise null.</returns>
        public static bool? DecodeBooleanNullable(string source) {
            bool result;
            return DecodeBooleanCore(source, out result) ? result : (bool?)null;
        }

        /// <summary>
        /// Decodes the byte.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Byte"/> decoded from string <paramref name="source"/>.</returns>
        public static byte DecodeByte(string source) {
            byte result;
            // An unparsable source returns 0, the same as the text "0"; DecodeByteNullable returns
            // null instead.
            return DecodeByteCore(source, out result) ? result : (byte)0;
        }

        /// <summary>
        /// Decodes the byte.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Byte"/> decoded from string <paramref name="source"/> if successful; otherwise null.</returns>
        public static byte? DecodeByteNullable(string source) {
            byte result;
            return DecodeByteCore(source, out result) ? result : (byte?)null;
        }

        /// <summary>
        /// Decodes the hexadecimal byte.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Byte"/> decoded from hexadecimal string <paramref name="source"/>.</returns>
        public static byte DecodeHexadecimalByte(string source) {
            byte result;
            // Accepts hex digits in either case without a "0x" prefix: "ff" and "FF" both give
            // 255, while "0x0F" and "100" fail.
            return DecodeHexadecimalByteCore(source, out result) ? result : (byte)0;
        }

        /// <summary>
        /// Decodes the hexadecimal byte.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Byte"/> decoded from hexadecimal string <paramref name="source"/>.</returns>
        public static byte? DecodeHexadecimalByteNullable(string source) {
            byte result;
            return DecodeHexadecimalByteCore(source, out result) ? result : (byte?)null;
        }

        /// <summary>
        /// Decodes the bytes.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An array of type <see cref="Byte"/> decoded from string <paramref name="source"/>.</returns>
        public static byte[] DecodeBytes(string source) {
            // Null and empty both give an empty array, never null.
            if (String.IsNullOrEmpty(source)) {
                return new byte[0];
            }

            // Assume we're dealing with hexadecimal numbers
            var results = new List<byte>(source.Length / 2);

            var buffer = new StringBuilder(2);
            // Characters are read two at a time; a lone last character is ignored, so "0A1" gives
            // one byte.
            for (int index = 0; index + 1 < source.Length; ) {
                buffer.Length = 0;
                buffer.Append(source[index + 0]);
                buffer.Append(source[index + 1]);
                byte result;
                // A pair that is not hex still yields a 0 byte rather than failing, so the output
                // keeps one entry per pair: "0AZZ" gives {10, 0}.
                if (DecodeHexadecimalByteCore(buffer.ToString(), out result)) {
                    results.Add(result);
                } else {
                    results.Add(0);
                }
                // Whitespace is skipped only between pairs, so "0AFF" and "0A FF" both give {10,
                // 255}, while a space inside a pair makes that pair invalid.
                index += 2;

                // Skip past any spacing
                while (index < source.Length && Char.IsWhiteSpace(source, index)) {
                    ++index;
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Decodes the int16.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Int16"/> decoded from string <paramref name="source"/>.</returns>
        public static short DecodeInt16(string source) {
            short result;
            // The non-nullable decoders map failure to 0; only the Nullable variants reveal a
            // failure.
            return DecodeInt16Core(source, out result) ? result : (short)0;
        }

        /// <summary>
        /// Decodes the int16.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Int16"/> decoded from string <paramref name="source"/> if successful; otherwise null.</returns>
        public static short? DecodeInt16Nullable(string source) {
            short result;
            return DecodeInt16Core(source, out result) ? result : (short?)null;
        }

        /// <summary>
        /// Decodes the int32.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Int32"/> decoded from string <paramref name="source"/>.</returns>
        public static int DecodeInt32(string source) {
            int result;
            return DecodeInt32Core(source, out result) ? result : 0;
        }

        /// <summary>
        /// Decodes the int32.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Int32"/> decoded from string <paramref name="source"/> if successful; otherwise null.</returns>
        public static int? DecodeInt32Nullable(string source) {
            int result;
            return DecodeInt32Core(source, out result) ? result : (int?)null;
        }

        /// <summary>
        /// Decodes the int64.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Int64"/> decoded from string <paramref name="source"/>.</returns>
        public static long DecodeInt64(string source) {
            long result;
            return DecodeInt64Core(source, out result) ? result : 0L;
        }

        /// <summary>
        /// Decodes the int64.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Int64"/> decoded from string <paramref name="source"/> if successful; otherwise null.</returns>
        public static long? DecodeInt64Nullable(string source) {
            long result;
            return DecodeInt64Core(source, out result) ? result : (long?)null;
        }

        /// <summary>
        /// Decodes the single.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Single"/> decoded from string <paramref name="source"/>.</returns>
        public static float DecodeSingle(string source) {
            float result;
            return DecodeSingleCore(source, out result) ? result : 0F;
        }

        /// <summary>
        /// Decodes the single.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Single"/> decoded from string <paramref name="source"/> if successful; otherwise null.</returns>
        public static float? DecodeSingleNullable(string source) {
            float result;
            return DecodeSingleCore(source, out result) ? result : (float?)null;
        }

        /// <summary>
        /// Decodes the double.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Double"/> decoded from string <paramref name="source"/>.</returns>
        public static double DecodeDouble(string source) {
            double result;
            return DecodeDoubleCore(source, out result) ? result : 0.0;
        }

        /// <summary>
        /// Decodes the double.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Double"/> decoded from string <paramref name="source"/> if successful; otherwise null.</returns>
        public static double? DecodeDoubleNullable(string source) {
            double result;
            return DecodeDoubleCore(source, out result) ? result : (double?)null;
        }

        /// <summary>
        /// Decodes the date time.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>
        /// An instance of type <see cref="DateTime"/> decoded from string
        /// <paramref name="source"/>.
        /// </returns>
        public static DateTime DecodeDateTime(string source) {
            // The default formats accept a trailing Z, an offset such as +02:00, or no zone at
            // all. The FFF part writes up to three fractional digits and drops trailing zeros.
            return DecodeDateTime(source, iso8601DateTimeFormats);
        }

        /// <summary>
        /// Decodes the date time.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="formats">The formats.</param>
        /// <returns>
        /// An instance of type <see cref="DateTime"/> decoded from string
        /// <paramref name="source"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">formats is a null reference.</exception>
        public static DateTime DecodeDateTime(string source, string[] formats) {
            if (formats == null) {
                throw new ArgumentNullException("formats");
            }

            DateTime result;
            // A failed parse returns new DateTime(), that is DateTime.MinValue, which cannot be
            // told apart from a real minimum date.
            return DecodeDateTimeCore(source, formats, out result) ? result : new DateTime();
        }

        /// <summary>
        /// Decodes the date time.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>
        /// An instance of type <see cref="DateTime"/> decoded from string
        /// <paramref name="source"/> if successful; otherwise null.
        /// </returns>
        public static DateTime? DecodeDateTimeNullable(string source) {
            return DecodeDateTimeNullable(source, iso8601DateTimeFormats);
        }

        /// <summary>
        /// Decodes the date time.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="formats">The formats.</param>
        /// <returns>
        /// An instance of type <see cref="DateTime"/> decoded from string
        /// <paramref name="source"/> if successful; otherwise null.
        /// </returns>
        /// <exception cref="ArgumentNullException">formats is a null reference.</exception>
        public static DateTime? DecodeDateTimeNullable(string source, string[] formats) {
            if (formats == null) {
                throw new ArgumentNullException("formats");
            }

            DateTime result;
            return DecodeDateTimeCore(source, formats, out result) ? result : (DateTime?)null;
        }

        /// <summary>
        /// Decodes the enum.
        /// </summary>
        /// <typeparam name="T">Type of enum.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Enum"/> decoded from string <paramref name="source"/>.</returns>
        public static T DecodeEnum<T>(string source) where T : struct {
            T result;
            // Failure returns the enum's zero value, even when no member has that value.
            return DecodeEnumCore(source, out result) ? result : new T();
        }

        /// <summary>
        /// Decodes the enum.
        /// </summary>
        /// <typeparam name="T">Type of enum.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>An instance of type <see cref="Enum"/> decoded from string <paramref name="source"/> if successful; otherwise null.</returns>
        public static T? DecodeEnumNullable<T>(string source) where T : struct {
            T result;
            return DecodeEnumCore(source, out result) ? result : (T?)null;
        }

        /// <summary>
        /// Gets the string format of the current <see cref="SerializerByteFormat"/>.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The string format of the specified <paramref name="format"/>.</returns>
        private static string GetStringFormat(SerializerByteFormat format) {
            switch (format) {
                case SerializerByteFormat.Hexadecimal:
                    // "X2" always gives two upper-case digits, so 10 becomes "0A".
                    return "X2";
                case SerializerByteFormat.HexadecimalSmall:
                    return "x2";
                default:
                    // A null format gives decimal without padding, so Normal output is one to
                    // three digits wide.
                    return null; // Normal
            }
        }

        /// <summary>
        /// Gets the string format of the current <see cref="SerializerByteArrayFormat"/>.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The string format of the specified <paramref name="format"/>.</returns>
        private static string GetStringFormat(SerializerByteArrayFormat format) {
            switch (format) {
                case SerializerByteArrayFormat.HexadecimalSmall:
                case SerializerByteArrayFormat.HexadecimalSmallSpacing:
                    return "x2";
                default:
                    // Every other value, including Hexadecimal and HexadecimalSpacing, maps to
                    // upper case; byte arrays have no decimal format.
                    return "X2";
            }
        }

        /// <summary>
        /// Determines whether the specified format indicates a spacing.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>
        /// <c>true</c> if the specified <paramref name="format"/> indicates a spacing;
        /// otherwise, <c>false</c>.
        /// </returns>
        private static bool IsSpacing(SerializerByteArrayFormat format) {
            switch (format) {
                case SerializerByteArrayFormat.HexadecimalSpacing:
                case SerializerByteArrayFormat.HexadecimalSmallSpacing:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Decodes the boolean.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeBooleanCore(string source, out bool result) {
            // Boolean.TryParse ignores case and surrounding whitespace, so "TRUE" and " false "
            // already succeed here.
            if (Boolean.TryParse(source, out result)) {
                return true;
            }

            // The switch adds "1" and "0". A null source also lands in default and fails.
            switch (source) {
                case "true":
                case "1":
                    result = true;
                    return true;
                case "false":
                case "0":
                    result = false;
                    return true;
                default:
                    result = false;
                    return false;
            }
        }

        /// <summary>
        /// Decodes the byte.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeByteCore(string source, out byte result) {
            // Integer allows surrounding whitespace and a leading sign, with decimal digits only:
            // " 42 " gives 42, while "256" and "-1" fail.
            return Byte.TryParse(source, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out result);
        }

        /// <summary>
        /// Decodes the hexadecimal byte.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeHexadecimalByteCore(string source, out byte result) {
            // AllowHexSpecifier permits no whitespace or sign, so " FF" fails.
            return Byte.TryParse(source, NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out result);
        }

        /// <summary>
        /// Decodes the int16.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeInt16Core(string source, out short result) {
            // Number also accepts thousands separators, a trailing sign and a decimal point with a
            // zero fraction: "1,000" gives 1000 and "5.0" gives 5, but "5.5" fails.
            return Int16.TryParse(source, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out result);
        }

        /// <summary>
        /// Decodes the int32.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeInt32Core(string source, out int result) {
            return Int32.TryParse(source, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out result);
        }

        /// <summary>
        /// Decodes the int64.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeInt64Core(string source, out long result) {
            return Int64.TryParse(source, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out result);
        }

        /// <summary>
        /// Decodes the single.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeSingleCore(string source, out float result) {
            // These flags are Float plus AllowThousands. "1,234.5" and "-1e3" parse, hex and
            // currency symbols do not, and the decimal separator is always a period.
            return Single.TryParse(source, NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out result);
        }

        /// <summary>
        /// Decodes the double.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeDoubleCore(string source, out double result) {
            return Double.TryParse(source, NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out result);
        }

        /// <summary>
        /// Decodes the date time.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="formats">The formats.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeDateTimeCore(string source, string[] formats, out DateTime result) {
            // The whole input must match one of the formats. With DateTimeStyles.None, an input
            // that carries an offset is returned converted to local time.
            return DateTime.TryParseExact(source, formats, DateTimeFormatInfo.InvariantInfo,
                DateTimeStyles.None, out result);
        }

        /// <summary>
        /// Decodes the enum.
        /// </summary>
        /// <typeparam name="T">Type of enum.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="result">The boolean result.</param>
        /// <returns>true if succeeded; false otherwise.</returns>
        private static bool DecodeEnumCore<T>(string source, out T result) where T : struct {
            // Null and empty are rejected before Enum.Parse, which would throw on them.
            if (!String.IsNullOrEmpty(source)) {
                try {
                    // Enum.Parse also accepts numeric strings and comma-separated names, so "3"
                    // succeeds even when no member has the value 3.
                    result = (T)Enum.Parse(typeof(T), source, true /* ignore case */);
                    return true;
                } catch (ArgumentException) {
                } catch (InvalidCastException) {
                } catch (OverflowException) {
                }
            }
            // An undefined name, or a T that is not an enum, raises ArgumentException from
            // Enum.Parse and ends here with the zero value.
            result = new T();
            return false;
        }
        #endregion
    }
}
