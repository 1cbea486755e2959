/*
 * Encodes 64-bit integers as runs of 7-bit groups, with the most significant group first and 0x80
 * set on every byte except the last. Write and Read each handle one value at an offset and return
 * the number of bytes used, and the list versions of Encode and Decode add those counts to move
 * through the buffer. A negative value carries the sign bit, so it always takes ten bytes.
 */
using System;
using System.Collections.Generic;

using CysaTor.Collections;

namespace CysaTor.IO.Encodings {
	public static class VarIntEncoding {
		/// <summary>
		/// Each mask clears the low 7·n bits, so a zero result means the value fits in n groups.
		/// For example, 300 fails the -128 test but passes the -16384 test, giving 2.
		/// </summary>
		public static int GetLength(long value) {
			if ((value & -128L) == 0) {
				return 1;
			}
			if ((value & -16384L) == 0) {
				return 2;
			}
			if ((value & -2097152L) == 0) {
				return 3;
			}
			if ((value & -268435456L) == 0) {
				return 4;
			}
			if ((value & -34359738368L) == 0) {
				return 5;
			}
			if ((value & -4398046511104L) == 0) {
				return 6;
			}
			if ((value & -562949953421312L) == 0) {
				return 7;
			}
			if ((value & -72057594037927936L) == 0) {
				return 8;
			}
			if ((value & long.MinValue) == 0) {
				return 9;
			}
			return 10;
		}

		/// <summary>
		/// Fills the bytes from the last one backwards. For 300 it puts 300 &amp; 0x7F = 44 at
		/// offset+1, then shifts to 2 and writes 2 | 0x80 = 0x82 at offset, so the bytes are 0x82
		/// 0x2C and 2 is returned. The whole encoding must fit before the buffer end, or the method
		/// throws before writing anything.
		/// </summary>
		public static int Write(byte[] buffer, int offset, long value) {
			if (buffer == null) {
				throw new ArgumentNullException("buffer");
			}
			if (buffer.Length == 0) {
				throw new ArgumentException("The buffer muse be a non-empty array.", "buffer");
			}
			int EncodedLength = GetLength(value);
			if (offset < 0 || offset + EncodedLength > buffer.Length) {
				throw new ArgumentOutOfRangeException("offset");
			}
			buffer[offset + EncodedLength - 1] = (byte)(value & 0x7FL);
			for (int i = 1; i < EncodedLength; i++) {
				value >>= 7;
				buffer[offset + EncodedLength - i - 1] = (byte)((value & 0x7FL) | 0x80L);
			}
			return EncodedLength;
		}

		/// <summary>
		/// Builds the value by OR-ing in the low 7 bits and shifting left while the continuation
		/// bit is set, and stops after the first byte without it. The bytes 0x82 0x2C give 2, then
		/// 256, then 256 | 44 = 300, and the method returns 2, the number of bytes consumed.
		/// </summary>
		public static int Read(byte[] buffer, int offset, out long value) {
			if (buffer == null) {
				throw new ArgumentNullException("buffer");
			}
			value = 0L;
			// An empty buffer read at offset 0 reports 0 bytes consumed instead of throwing.
			if (buffer.Length == 0 && offset == 0) {
				return 0;
			}
			if (offset < 0 || offset >= buffer.Length) {
				throw new ArgumentOutOfRangeException("offset");
			}
			// At most ten bytes are examined, which is the longest encoding GetLength produces,
			// and never any byte past the buffer end.
			int length = Math.Min(buffer.Length - offset, 10);
			int i = 0;
			while (i < length) {
				byte number = buffer[offset + i];
				i++;
				if ((number & 0x80) == 0) {
					value |= number;
					break;
				}
				value |= (uint)(number & 0x7F);
				value <<= 7;
			}
			return i;
		}

		public static byte[] Encode(IList<int> source) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			// Five bytes hold any non-negative int, because 5 * 7 = 35 bits. A negative int widens
			// to a long with the sign set and takes 10 bytes, so ten bytes per value are reserved.
			byte[] buffer = new byte[source.Count * 10];
			if (buffer.IsNullOrEmpty()) {
				return buffer;
			}
			int outputLength = 0;
			int encodedLength = 0;
			foreach (int value in source) {
				encodedLength = VarIntEncoding.Write(buffer, outputLength, value);
				outputLength += encodedLength;
			}
			Array.Resize(ref buffer, outputLength);
			return buffer;
		}

		public static byte[] Encode(IList<long> source) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			byte[] buffer = new byte[source.Count * 10];
			if (buffer.IsNullOrEmpty()) {
				return buffer;
			}
			int outputLength = 0;
			int encodedLength = 0;
			foreach (long value in source) {
				encodedLength = VarIntEncoding.Write(buffer, outputLength, value);
				outputLength += encodedLength;
			}
			Array.Resize(ref buffer, outputLength);
			return buffer;
		}

		public static void Decode(IList<int> output, byte[] source) {
			if (output == null) {
				throw new ArgumentNullException("output");
			}
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			// Replaces whatever output held. consumed starts at 1 only so the loop is entered; the
			// loop ends at the end of source or when Read consumes nothing.
			output.Clear();
			int offset = 0;
			int consumed = 1;
			long value = 0L;
			while (consumed > 0 && offset < source.Length) {
				consumed = VarIntEncoding.Read(source, offset, out value);
				offset += consumed;
				output.Add((int)value);
			}
		}

		public static void Decode(IList<long> output, byte[] source) {
			if (output == null) {
				throw new ArgumentNullException("output");
			}
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			output.Clear();
			int offset = 0;
			int consumed = 1;
			long value = 0L;
			while (consumed > 0 && offset < source.Length) {
				consumed = VarIntEncoding.Read(source, offset, out value);
				offset += consumed;
				output.Add(value);
			}
		}
	}
}
