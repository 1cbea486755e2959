using System;

namespace CysaTor {
    /// <summary>
    /// Supports bitwise operations.
    /// </summary>
    /// <remarks>
    /// The <see cref="BitHelper"/> class provides a shortcut to operations not 
    /// provided by C# bit operators.
    /// </remarks>
    public static class BitHelper {
        /// <summary>
        /// Gets the minimum number of bits required to represent an integer
        /// 32-bit unsigned value.
        /// </summary>
        /// <param name="value">The value to evaluate.</param>
        /// <returns>
        /// The minimum number of bits required to represent 
        /// <paramref name="value"/>.
        /// </returns>
        public static int GetBitLength(int value) {
            // Zero is special-cased to need one bit, because the loop below finds no set bit for
            // it.
            if (value == 0) {
                return 1;
            }
            
            // Shifts left until the highest set bit reaches the sign position, where i is its bit
            // count. Value 5 (binary 101) returns 3, and any negative value returns 32, so the
            // input acts as unsigned.
            for (int i = 32; i > 0; i--, value <<= 1) {
                if (value < 0) {
                    return i;
                }
            }
                        
            return 0;
        }
        
        /// <summary>
        /// Gets the minimum number of bits required to represent an integer
        /// 64-bit unsigned value.
        /// </summary>
        /// <param name="value">The value to evaluate.</param>
        /// <returns>
        /// The minimum number of bits required to represent 
        /// <paramref name="value"/>.
        /// </returns>
        public static int GetBitLength(long value) {
            if (value == 0L) {
                return 1;
            }
            
            // The same scan over 64 bits: -1L returns 64 and 1L returns 1.
            for (int i = 64; i > 0L; i--, value <<= 1) {
                if (value < 0L) {
                    return i;
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Gets the minimum number of bytes required to represent the 
        /// specified <paramref name="bitLength"/>.
        /// </summary>
        /// <param name="bitLength">The bit length to evaluate.</param>
        /// <returns>
        /// The minimum number of bytes required to represent 
        /// <paramref name="bitLength"/>.
        /// </returns>
        public static int GetByteCount(int bitLength) {
            // Zero and negative bit lengths are rejected.
            if (bitLength <= 0) {
                throw new ArgumentOutOfRangeException("bitLength");
            }
            // Rounds up to whole bytes: 8 bits give 1 byte and 9 bits give 2.
            return (int)Math.Ceiling(bitLength / 8.0);
        }

        /// <summary>
        /// Counts the number of enabled bits in the specified 32-bit integer
        /// value.
        /// </summary>
        /// <param name="bits">
        /// The bits to sum (<c>0</c> is lowest, <c>31</c> is highest).
        /// </param>
        /// <returns>The number of bits enabled in <paramref name="bits"/>.
        /// </returns>
        public static int GetPopCount(int bits) {
            // Parallel bit count: neighbouring counts are summed in 2-, 4-, 8-, 16- and then
            // 32-bit fields. The masks drop bits copied in by the arithmetic shift, so a negative
            // value is counted by its bit pattern: -1 gives 32 and 0xF0 gives 4.
            bits = (bits & 0x55555555) + ((bits >> 1) & 0x55555555);
            bits = (bits & 0x33333333) + ((bits >> 2) & 0x33333333);
            bits = (bits & 0x0f0f0f0f) + ((bits >> 4) & 0x0f0f0f0f);
            bits = (bits & 0x00ff00ff) + ((bits >> 8) & 0x00ff00ff);
            bits = (bits & 0x0000ffff) + ((bits >> 16) & 0x0000ffff);
            return bits;
        }
        
        /// <summary>
        /// Determines whether the specified value is a power of two.
        /// </summary>
        /// <param name="value">The value whose power to evaluate.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="value"/> is a power of two; 
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPowerOfTwo(int value) {
            // This guard is needed beyond the bit test. int.MinValue - 1 wraps to int.MaxValue,
            // and their AND is 0, which would report true.
            if (value <= 0) {
                return false;
            }
            // A power of two has one set bit, which value - 1 clears. 8 & 7 is 0, while 6 & 5 is
            // 4.
            return (value & (value - 1)) == 0;
        }
        
        /// <summary>
        /// Calculates the next highest power of two for the specified value.
        /// </summary>
        /// <param name="value">The value whose power to calculate.</param>
        /// <returns>
        /// The next highest power of two, or 
        /// <paramref name="value"/>, if it is already a power of two.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="value"/> is less than <c>1<c></c>.
        /// </exception>
        /// <remarks>
        /// The formulation used in this method supports values of 2^31 
        /// (int.MaxValue + 1).  Passing any value higher than that will result
        /// in undefined behavior.
        /// </remarks>
        public static int GetNextHighestPowerOfTwo(int value) {
            if (value <= 0) {
                throw new ArgumentOutOfRangeException("value");
            }
            
            // Because of the decrement, 8 maps to 8 instead of 16. 5 becomes 4, then 7 after the
            // smear, then 8.
            value--;  // Decrement; will result in no change if value was a power
                      // of two to begin with.
                       
            for (int i = 1, x = 16; i <= x; i <<= 1) {
                // Shifts of 1, 2, 4, 8 and 16 copy the highest set bit into every lower bit.
                value |= value >> i;
            }
            
            value++;  // Adjust value back into proper power.
            
            return value;
        }
   }
}
