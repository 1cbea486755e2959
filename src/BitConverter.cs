using System;

namespace CysaTor {
    /// <summary>
    /// Converts between primitive types and byte arrays.
    /// </summary>
    public static class BitConverter {
        /// <summary>
        /// Gets the native <see cref="ByteOrder"/>.
        /// </summary>
        public static ByteOrder NativeByteOrder {
            get {
                // The System prefix is required because this class's own name hides the framework
                // BitConverter.
                if (System.BitConverter.IsLittleEndian) {
                    return ByteOrder.LittleEndian;
                }
                return ByteOrder.BigEndian;
            }
        }
        
        /// <summary>
        /// Converts arbitrary-length data to a value.
        /// </summary>
        /// <param name="buffer">The array to convert data from.</param>
        /// <param name="index">The start index of data.</param>
        /// <param name="dataLength">The length of the data, in bytes.</param>
        /// <param name="order">The byte order of data.</param>
        /// <returns>A value.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="dataLength"/> is greater than 4.
        /// -or-
        /// <paramref name="index"/> or 
        /// <paramref name="index"/> + <paramref name="dataLength"/> is 
        /// out of range.
        /// </exception>
        public static int Read(byte[] buffer, int index, int dataLength, ByteOrder order) {
            // Arbitrary-length reads accept only 1 to 4 bytes, the width of an int.
            AssertDataLengthIsInRange(dataLength, 4);
            // This checks three things: the buffer is non-null, the buffer is non-empty, and the
            // whole span from index to index + dataLength fits.
            AssertIndexIsInRange(buffer, index, dataLength);
            
            switch (order) {
                case ByteOrder.BigEndian:
                    // Read the value as big endian.
                    switch (dataLength) {
                        // The 2-byte path sign-extends through short. Bytes FF FF give -1, while
                        // the 3-byte loop below gives FF FF FF as 16777215, with no sign
                        // extension.
                        case 2: return ReadInt16BE(buffer, index);
                        case 4: return ReadInt32BE(buffer, index);
                        default: {
                            int result_1 = 0;
                            for (int i = 0; i < dataLength; i++) {
                                // Byte i is shifted left by (dataLength - i - 1) * 8. For 3 bytes
                                // that is 16, 8 and 0, so bytes 01 02 03 give 0x010203, which is
                                // 66051.
                                result_1 |= buffer[index + i] << (dataLength - (i + 1)) * 8;
                            }
                            return result_1;
                        }
                    }
                    
                case ByteOrder.LittleEndian:
                    // Read the value as little endian.
                    switch (dataLength) {
                        case 2: return ReadInt16LE(buffer, index);
                        case 4: return ReadInt32LE(buffer, index);
                        default: {
                            int result_2 = 0;
                            for (int i = 0; i < dataLength; i++) {
                                // Byte i is shifted left by i * 8, so bytes 01 02 03 give
                                // 0x030201, which is 197121.
                                result_2 |= buffer[index + i] << i * 8;
                            }
                            return result_2;
                        }
                    }
                    
                // An undefined ByteOrder value returns 0 without an exception. The arguments have
                // already been validated.
                default:
                    // Return zero for an unknown byte order.
                    return 0;
            }
        }

        /// <summary>
        /// Converts 16 bits of data to an 16-bit signed value.
        /// </summary>
        /// <param name="buffer">The array to convert data from.</param>
        /// <param name="index">The start index of data.</param>
        /// <param name="order">The byte order of data.</param>
        /// <returns>A 16-bit signed value.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="index"/> or 
        /// <paramref name="index"/> + 2 is out of range.
        /// </exception>
        public static short ReadInt16(byte[] buffer, int index, ByteOrder order) {
            AssertIndexIsInRange(buffer, index, 2);
            
            switch (order) {
                case ByteOrder.BigEndian:
                    return ReadInt16BE(buffer, index);
                    
                case ByteOrder.LittleEndian:
                    return ReadInt16LE(buffer, index);

                // An undefined byte order yields 0 rather than throwing.
                default:
                    // Return zero for an unknown byte order.
                    return 0;
            }
        }
        
        /// <summary>
        /// Converts 32 bits of data to an 32-bit signed value.
        /// </summary>
        /// <param name="buffer">The array to convert data from.</param>
        /// <param name="index">The start index of data.</param>
        /// <param name="order">The byte order of data.</param>
        /// <returns>A 32-bit signed value.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="index"/> or 
        /// <paramref name="index"/> + 4 is out of range.
        /// </exception>
        public static int ReadInt32(byte[] buffer, int index, ByteOrder order) {
            AssertIndexIsInRange(buffer, index, 4);
            
            switch (order) {
                case ByteOrder.BigEndian:
                    return ReadInt32BE(buffer, index);
                    
                case ByteOrder.LittleEndian:
                    return ReadInt32LE(buffer, index);

                default:
                    // Return zero for an unknown byte order.
                    return 0;
            }
        }
        
        /// <summary>
        /// Converts 64 bits of data to an 64-bit signed value.
        /// </summary>
        /// <param name="buffer">The array to convert data from.</param>
        /// <param name="index">The start index of data.</param>
        /// <param name="order">The byte order of data.</param>
        /// <returns>A 64-bit signed value.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="index"/> or 
        /// <paramref name="index"/> + 8 is out of range.
        /// </exception>
        public static long ReadInt64(byte[] buffer, int index, ByteOrder order) {
            AssertIndexIsInRange(buffer, index, 8);
            
            switch (order) {
                case ByteOrder.BigEndian:
                    return ReadInt64BE(buffer, index);
                    
                case ByteOrder.LittleEndian:
                    return ReadInt64LE(buffer, index);

                default:
                    // Return zero for an unknown byte order.
                    return 0;
            }
        }
        
        /// <summary>
        /// Writes a value as arbitrary-length data to an array.
        /// </summary>
        /// <param name="buffer">The array to convert data to.</param>
        /// <param name="index">The start index of data.</param>
        /// <param name="value">The value.</param>
        /// <param name="dataLength">The length of the data, in bytes.</param>
        /// <param name="order">The byte order of data.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="dataLength"/> is greater than 4.
        /// -or-
        /// <paramref name="index"/> or 
        /// <paramref name="index"/> + <paramref name="dataLength"/>
        /// is out of range.
        /// </exception>
        public static void Write(byte[] buffer, int index, int value, int dataLength, ByteOrder order) {
            AssertDataLengthIsInRange(dataLength, 4);
            AssertIndexIsInRange(buffer, index, dataLength);
            
            switch (order) {
                case ByteOrder.BigEndian:
                    switch (dataLength) {
                        // The cast keeps only the low 16 bits. Value 0x12345 written big endian as
                        // 2 bytes gives 23 45.
                        case 2: WriteInt16BE(buffer, index, (short)value); break;
                        case 4: WriteInt32BE(buffer, index, value); break;
                        default: {
                            for (int i = 0; i < dataLength; i++) {
                                // Only the low dataLength bytes are written and higher bits are
                                // dropped. 0x01020304 written big endian as 3 bytes gives 02 03
                                // 04.
                                buffer[index + i] = (byte)(value >> (dataLength - (i + 1)) * 8);
                            }
                            break;
                        }
                    }
                    break;
                    
                case ByteOrder.LittleEndian:
                    switch (dataLength) {
                        case 2: WriteInt16LE(buffer, index, (short)value); break;
                        case 4: WriteInt32LE(buffer, index, value); break;
                        default: {
                            for (int i = 0; i < dataLength; i++) {
                                // Same truncation as the big-endian loop: 0x01020304 as 3 bytes
                                // gives 04 03 02.
                                buffer[index + i] = (byte)(value >> i * 8);
                            }
                            break;
                        }
                    }
                    break;

                // An undefined byte order leaves the buffer unchanged and raises no error.
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Writes a 16-bit signed value to an array.
        /// </summary>
        /// <param name="buffer">The array to convert data to.</param>
        /// <param name="index">The start index of data.</param>
        /// <param name="value">The value.</param>
        /// <param name="order">The byte order of data.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="index"/> or 
        /// <paramref name="index"/> + 2 is out of range.
        /// </exception>
        public static void Write(byte[] buffer, int index, short value, ByteOrder order) {
            AssertIndexIsInRange(buffer, index, 2);
            
            switch (order) {
                case ByteOrder.BigEndian:
                    WriteInt16BE(buffer, index, value);
                    break;
                    
                case ByteOrder.LittleEndian:
                    WriteInt16LE(buffer, index, value);
                    break;

                default:
                    break;
            }
        }
        
        /// <summary>
        /// Writes a 32-bit signed value to an array.
        /// </summary>
        /// <param name="buffer">The array to convert data to.</param>
        /// <param name="index">The start index of data.</param>
        /// <param name="value">The value.</param>
        /// <param name="order">The byte order of data.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="index"/> or 
        /// <paramref name="index"/> + 4 is out of range.
        /// </exception>
        public static void Write(byte[] buffer, int index, int value, ByteOrder order) {
            AssertIndexIsInRange(buffer, index, 4);
            
            switch (order) {
                case ByteOrder.BigEndian:
                    WriteInt32BE(buffer, index, value);
                    break;
                    
                case ByteOrder.LittleEndian:
                    WriteInt32LE(buffer, index, value);
                    break;

                default:
                    break;
            }
        }
        
        /// <summary>
        /// Writes a 64-bit signed value to an array.
        /// </summary>
        /// <param name="buffer">The array to convert data to.</param>
        /// <param name="index">The start index of data.</param>
        /// <param name="value">The value.</param>
        /// <param name="order">The byte order of data.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="index"/> or 
        /// <paramref name="index"/> + 8 is out of range.
        /// </exception>
        public static void Write(byte[] buffer, int index, long value, ByteOrder order) {
            AssertIndexIsInRange(buffer, index, 8);
            
            switch (order) {
                case ByteOrder.BigEndian:
                    WriteInt64BE(buffer, index, value);
                    break;
                    
                case ByteOrder.LittleEndian:
                    WriteInt64LE(buffer, index, value);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Gets an array of bytes representing a value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="dataLength">The length of data, in bytes.</param>
        /// <param name="order">The byte order of data.</param>
        /// <returns>The array of bytes.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="dataLength"/> is less than <c>1</c> or
        /// greater than <c>4</c>.
        /// </exception>
        public static byte[] GetBytes(int value, int dataLength, ByteOrder order) {
            // The length is checked before allocating. Otherwise a zero length would be reported
            // as an empty-buffer error, and a negative one would fail in the array allocation.
            AssertDataLengthIsInRange(dataLength, 4);
            
            byte[] buffer = new byte[dataLength];
            Write(buffer, 0, value, dataLength, order);
            return buffer;
        }
        
        /// <summary>
        /// Gets an array of bytes representing a value.
        /// </summary>
        /// <param name="value">The 16-bit signed value to convert.</param>
        /// <param name="order">The byte order of data.</param>
        /// <returns>The array of bytes.</returns>
        public static byte[] GetBytes(short value, ByteOrder order) {
            // With an undefined byte order, the returned array stays all zeros.
            byte[] buffer = new byte[2];
            Write(buffer, 0, value, order);
            return buffer;
        }
        
        /// <summary>
        /// Gets an array of bytes representing a value.
        /// </summary>
        /// <param name="value">The 32-bit signed value to convert.</param>
        /// <param name="order">The byte order of data.</param>
        /// <returns>The array of bytes.</returns>
        public static byte[] GetBytes(int value, ByteOrder order) {
            byte[] buffer = new byte[4];
            Write(buffer, 0, value, order);
            return buffer;
        }
        
        /// <summary>
        /// Gets an array of bytes representing a value.
        /// </summary>
        /// <param name="value">The 64-bit signed value to convert.</param>
        /// <param name="order">The byte order of data.</param>
        /// <returns>The array of bytes.</returns>
        public static byte[] GetBytes(long value, ByteOrder order) {
            byte[] buffer = new byte[8];
            Write(buffer, 0, value, order);
            return buffer;
        }

        private static void AssertDataLengthIsInRange(int dataLength, int maxDataLength) {
            // Zero and negative lengths are rejected, as well as lengths above the maximum.
            if (dataLength <= 0 || dataLength > maxDataLength) {
                throw new ArgumentOutOfRangeException("dataLength");
            }
        }

        private static void AssertIndexIsInRange(byte[] buffer, int index, int dataLength) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }
            // An empty buffer gets its own exception type, ahead of the index check.
            if (buffer.Length == 0) {
                throw new ArgumentException(
                    "buffer must be a non-zero-length array.",
                    "buffer");
            }
            // The end bound is exclusive: index + dataLength may equal buffer.Length.
            if (index < 0 || index + dataLength > buffer.Length) {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        private static short ReadInt16BE(byte[] buffer, int index) {
            // The bytes are promoted to int before shifting. The short cast keeps the low 16 bits,
            // so a high byte of 0x80 or more gives a negative value: FF FE gives -2.
            return (short)(buffer[index] << 8 | buffer[index + 1]);
        }
        
        private static short ReadInt16LE(byte[] buffer, int index) {
            return (short)(buffer[index + 1] << 8 | buffer[index]);
        }
        
        private static int ReadInt32BE(byte[] buffer, int index) {
            // A first byte of 0x80 or more sets the sign bit directly: 80 00 00 00 gives
            // int.MinValue.
            return buffer[index] << 24 |
                buffer[index + 1] << 16 |
                buffer[index + 2] << 8 |
                buffer[index + 3];
        }
        
        private static int ReadInt32LE(byte[] buffer, int index) {
            return buffer[index + 3] << 24 |
                buffer[index + 2] << 16 |
                buffer[index + 1] << 8 |
                buffer[index];
        }
        
        private static long ReadInt64BE(byte[] buffer, int index) {
            // Each half is cast to uint before widening. Otherwise a low half such as 0x80000000
            // would sign-extend to 0xFFFFFFFF80000000 and the OR would fill the high half with
            // ones.
            uint int32_1 = (uint)ReadInt32BE(buffer, index);
            uint int32_2 = (uint)ReadInt32BE(buffer, index + 4);
            return (long)int32_1 << 32 | int32_2;
        }
        
        private static long ReadInt64LE(byte[] buffer, int index) {
            // In little-endian order the high half is the second group of four bytes.
            uint int32_1 = (uint)ReadInt32LE(buffer, index + 4);
            uint int32_2 = (uint)ReadInt32LE(buffer, index);
            return (long)int32_1 << 32 | int32_2;
        }

        private static void WriteInt16BE(byte[] buffer, int index, short value) {
            // Shifting a short promotes it to int with an arithmetic shift. The byte cast keeps
            // the low 8 bits, so -2 is written as FF FE.
            buffer[index]     = (byte)(value >> 8);
            buffer[index + 1] = (byte)(value);
        }

        private static void WriteInt16LE(byte[] buffer, int index, short value) {
            buffer[index]     = (byte)(value);
            buffer[index + 1] = (byte)(value >> 8);
        }

        private static void WriteInt32BE(byte[] buffer, int index, int value) {
            buffer[index]     = (byte)(value >> 24);
            buffer[index + 1] = (byte)(value >> 16);
            buffer[index + 2] = (byte)(value >> 8);
            buffer[index + 3] = (byte)(value);
        }
        
        private static void WriteInt32LE(byte[] buffer, int index, int value) {
            buffer[index]     = (byte)(value);
            buffer[index + 1] = (byte)(value >> 8);
            buffer[index + 2] = (byte)(value >> 16);
            buffer[index + 3] = (byte)(value >> 24);
        }

        private static void WriteInt64BE(byte[] buffer, int index, long value) {
            // The byte cast keeps the low 8 bits of each shifted value, so negative values store
            // their two's complement pattern.
            buffer[index]     = (byte)(value >> 56);
            buffer[index + 1] = (byte)(value >> 48);
            buffer[index + 2] = (byte)(value >> 40);
            buffer[index + 3] = (byte)(value >> 32);
            buffer[index + 4] = (byte)(value >> 24);
            buffer[index + 5] = (byte)(value >> 16);
            buffer[index + 6] = (byte)(value >> 8);
            buffer[index + 7] = (byte)(value);
        }
        
        private static void WriteInt64LE(byte[] buffer, int index, long value) {
            buffer[index]     = (byte)(value);
            buffer[index + 1] = (byte)(value >> 8);
            buffer[index + 2] = (byte)(value >> 16);
            buffer[index + 3] = (byte)(value >> 24);
            buffer[index + 4] = (byte)(value >> 32);
            buffer[index + 5] = (byte)(value >> 40);
            buffer[index + 6] = (byte)(value >> 48);
            buffer[index + 7] = (byte)(value >> 56);
        }
    }
}
