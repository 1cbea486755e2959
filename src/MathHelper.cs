using System;

namespace CysaTor {
    /// <summary>
    /// Contains computational methods beyond those defined in the 
    /// <see cref="Math"/> class.
    /// </summary>
    public static class MathHelper {
        /// <summary>
        /// Clamps a value to a specified range.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>
        /// <param name="min"/> if <paramref name="value"/> is less than 
        /// <paramref name="min"/>; <param name="max"/> if 
        /// <paramref name="value"/> is greater than <paramref name="max"/>;
        /// otherwise, <paramref name="value"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than <paramref name="min"/>.
        /// </exception>
        public static int Clamp(int value, int min, int max) {
            // min equal to max is allowed and returns that value.
            if (max < min) {
                throw new ArgumentOutOfRangeException("max");
            }
            // Clamp(15, 0, 10) gives 10 and Clamp(-3, 0, 10) gives 0.
            return Math.Max(min, Math.Min(value, max));
        }

        /// <summary>
        /// Clamps a value to a specified range.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>
        /// <param name="min"/> if <paramref name="value"/> is less than 
        /// <paramref name="min"/>; <param name="max"/> if 
        /// <paramref name="value"/> is greater than <paramref name="max"/>;
        /// otherwise, <paramref name="value"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than <paramref name="min"/>.
        /// </exception>
        public static float Clamp(float value, float min, float max) {
            if (max < min) {
                throw new ArgumentOutOfRangeException("max");
            }
            // Math.Min and Math.Max return NaN for a NaN argument, so a NaN value comes back as
            // NaN.
            return Math.Max(min, Math.Min(value, max));
        }

        /// <summary>
        /// Clamps a value to a specified range.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>
        /// <param name="min"/> if <paramref name="value"/> is less than 
        /// <paramref name="min"/>; <param name="max"/> if 
        /// <paramref name="value"/> is greater than <paramref name="max"/>;
        /// otherwise, <paramref name="value"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than <paramref name="min"/>.
        /// </exception>
        public static double Clamp(double value, double min, double max) {
            if (max < min) {
                throw new ArgumentOutOfRangeException("max");
            }
            return Math.Max(min, Math.Min(value, max));
        }

        /// <summary>
        /// Wraps a value around to a 0 value when it is greater than the 
        /// specified value.
        /// </summary>
        /// <param name="value">The value to wrap.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>
        /// 0 if <paramref name="value"/> is less than 0; otherwise,
        /// 0 + <paramref name="value"/> modulo (<paramref name="max"/> + 1).
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than <paramref name="min"/>.
        /// </exception>
        /// <example>
        /// This example demonstrates how to normalize a value between bounds.
        /// <code language="CS">
        /// for (int i = 0; i &lt; SomeMaximumCount * 2; i++) {
        ///     // Normalize i between 0 and SomeMaximumCount - 1
        ///     int j = MathHelper.WrapAround(i, SomeMaximumCount - 1);
        /// }
        /// </code>
        /// </example>
        public static int WrapAround(int value, int max) {
            // Results fall in [min, max): WrapAround(10, 10) gives 0 and WrapAround(12, 10) gives
            // 2.
            return WrapAround(value, 0, max);
        }

        /// <summary>
        /// Wraps a value around to a minimum value when it is greater than the 
        /// specified maximum value.
        /// </summary>
        /// <param name="value">The value to wrap.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>
        /// <paramref name="min"/> if <paramref name="value"/> is less than 
        /// <paramref name="min"/>; otherwise, 
        /// <paramref name="min"/> + <paramref name="value"/> modulo 
        /// (<paramref name="max"/> + 1).
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than or equal to 
        /// <paramref name="min"/>.
        /// </exception>
        /// <example>
        /// This example demonstrates how to enumerate a bounded set.
        /// <code language="CS">
        /// for (int i = 0; i &lt; SomeMaximumCount + 2; i++) {
        ///     // Normalize i between 0 and SomeMaximumCount
        ///     int j = MathHelper.WrapAround(i, SomeMaximumCount);
        /// }
        /// </code>
        /// </example>
        public static int WrapAround(int value, int min, int max) {
            // An empty range is rejected, because max - min is used as the divisor below.
            if (max <= min) {
                throw new ArgumentOutOfRangeException("max");
            }
            
            if (value < min) {
                // Values below min are counted back from max: (-3, 0, 10) gives 3, so the result
                // is 7. An exact multiple such as -10 gives 0 and returns min.
                int lowValue = (min - value) % (max - min);
                if (lowValue <= 0) {
                    return min;
                }
                
                return max - lowValue;
            }
            else if (value >= max) {
                // Values at or above max wrap from min: (23, 0, 10) gives 3, and (10, 5, 10) gives
                // 5.
                return ((value - min) % (max - min)) + min;
            }

            return value;
        }
        
        /// <summary>
        /// Wraps a value around to a 0 value when it is greater than the 
        /// specified value.
        /// </summary>
        /// <param name="value">The value to wrap.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>
        /// 0 if <paramref name="value"/> is less than 0; otherwise,
        /// 0 + <paramref name="value"/> modulo (<paramref name="max"/> + 1).
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than <paramref name="min"/>.
        /// </exception>
        public static float WrapAround(float value, float max) {
            return WrapAround(value, 0.0f, max);
        }

        /// <summary>
        /// Wraps a value around to a minimum value when it is greater than the 
        /// specified maximum value.
        /// </summary>
        /// <param name="value">The value to wrap.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>
        /// <paramref name="min"/> if <paramref name="value"/> is less than 
        /// <paramref name="min"/>; otherwise, 
        /// <paramref name="min"/> + <paramref name="value"/> modulo 
        /// (<paramref name="max"/> + 1).
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than or equal to 
        /// <paramref name="min"/>.
        /// </exception>
        public static float WrapAround(float value, float min, float max) {
            if (max <= min) {
                throw new ArgumentOutOfRangeException("max");
            }
            
            if (value < min) {
                float lowValue = (min - value) % (max - min);
                // The negated test also catches NaN. Negative infinity makes the remainder NaN,
                // and that case returns min.
                if (!(lowValue > 0)) {
                    return min;
                }
                
                return max - lowValue;
            }
            else if (value >= max) {
                // Floating-point % keeps the sign of the dividend, which is not negative here, so
                // the result stays within [min, max).
                return ((value - min) % (max - min)) + min;
            }

            return value;
        }
        
        /// <summary>
        /// Wraps a value around to a 0 value when it is greater than the 
        /// specified value.
        /// </summary>
        /// <param name="value">The value to wrap.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>
        /// 0 if <paramref name="value"/> is less than 0; otherwise,
        /// 0 + <paramref name="value"/> modulo (<paramref name="max"/> + 1).
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than <paramref name="min"/>.
        /// </exception>
        public static double WrapAround(double value, double max) {
            return WrapAround(value, 0.0, max);
        }

        /// <summary>
        /// Wraps a value around to a minimum value when it is greater than the 
        /// specified maximum value.
        /// </summary>
        /// <param name="value">The value to wrap.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>
        /// <paramref name="min"/> if <paramref name="value"/> is less than 
        /// <paramref name="min"/>; otherwise, 
        /// <paramref name="min"/> + <paramref name="value"/> modulo 
        /// (<paramref name="max"/> + 1).
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than or equal to 
        /// <paramref name="min"/>.
        /// </exception>
        public static double WrapAround(double value, double min, double max) {
            if (max <= min) {
                throw new ArgumentOutOfRangeException("max");
            }
            
            if (value < min) {
                double lowValue = (min - value) % (max - min);
                if (!(lowValue > 0)) {
                    return min;
                }
                
                return max - lowValue;
            }
            else if (value >= max) {
                return ((value - min) % (max - min)) + min;
            }

            return value;
        }

        /// <summary>
        /// Gets the least common multiple of two integer values.
        /// </summary>
        /// <param name="value1">The first integer value.</param>
        /// <param name="value2">The second integer value.</param>
        /// <returns>The least common multiple of the two values.</returns>
        /// <remarks>
        /// This method does not test for overflow conditions.
        /// </remarks>
        public static int GetLeastCommonMultiple(int value1, int value2) {
            // Zero is handled first. GCD(0, 0) is 0, and dividing by it would throw.
            if (value1 == 0 || value2 == 0) {
                return 0;
            }
            // LCM(4, 6) is 24 / 2, which is 12.
            return (value1 * value2) / GetGreatestCommonDivisor(value1, value2);
        }

        /// <summary>
        /// Gets the greatest common divisor of two integer values.
        /// </summary>
        /// <param name="value1">The first integer value.</param>
        /// <param name="value2">The second integer value.</param>
        /// <returns>
        /// The greatest common divisor of <paramref name="value1"/> and
        /// <paramref name="value2"/>.
        /// </returns>
        /// <remarks>
        /// Because integer division by zero trigges an exception, the defined 
        /// algorithm for computing a least common denominator is not used here
        /// with a specific check for zero values.
        /// </remarks>
        public static int GetGreatestCommonDivisor(int value1, int value2) {
            // Handle zero values manually; the code will cause division by zero
            // exceptions otherwise.
            if (value1 == 0) {
                // GCD(0, n) is n. These returns also keep the loop below from taking a remainder
                // by zero.
                return value2;
            }
            if (value2 == 0) {
                return value1;
            }

            // Carry out Euclid's GCD algorithm.
            int remainder = 0;
            // Euclid's algorithm on (48, 18) gives remainders 12, 6 and 0, so the result is 6. C#
            // % keeps the dividend's sign, so (4, -6) returns -2.
            while ((remainder = (value1 % value2)) != 0) {
                value1 = value2;
                value2 = remainder;
            }
            
            return value2;
        }
        
        /// <summary>
        /// Gets the number of bits to skip to obtain x-length data aligned
        /// within an alignment boundary.
        /// </summary>
        /// <param name="width">
        /// The length of data (in bytes or bits).
        /// </param>
        /// <param name="alignment">
        /// The byte or bit alignment to evaluate.
        /// </param>
        /// <returns>
        /// The number to multiply the alignment value by to get the stride.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="width"/> is less than or equal to <c>0</c>.
        /// -or- <paramref name="alignment"/> is less than or equal to <c>0</c>.
        /// </exception>
        /// <example>
        /// This example demonstrates how to allocate a stride-bound array of
        /// bytes that is aligned to 32-bit chunks.
        /// <code language="CS">
        /// const int BytesPerChunk = sizeof(int);  // presumed to equal 4
        /// const int WidthOfData = 18;
        /// 
        /// // Discard the first two calculations here; shown for demonstration.
        /// int oneByte    = MathHelper.GetStride(WidthOfData, 1);  // evaluates to 18
        /// int twoBytes   = MathHelper.GetStride(WidthOfData, 2);  // evaluates to 9
        /// int fourBytes  = MathHelper.GetStride(WidthOfData, 4);  // evaluates to 5
        /// 
        /// var bytes = new byte[fourBytes * BytesPerChunk];
        /// </code>
        /// </example>
        public static int GetStride(int width, int alignment) {
            if (width <= 0) {
                throw new ArgumentOutOfRangeException("width");
            }
            if (alignment <= 0) {
                throw new ArgumentOutOfRangeException("alignment");
            }
            // Counts alignment-sized chunks, rounding up: 18 with alignment 4 gives 5. An exact
            // multiple adds no extra chunk, so 16 gives 4.
            return width / alignment + (width % alignment == 0 ? 0 : 1);
        }
    }
}
