using System;

namespace CysaTor {
    /// <summary>
    /// Contains methods that operate on <see cref="DateTime"/> structures.
    /// </summary>
    public static class DateTimeHelper {
        /// <summary>
        /// Determines whether two date/time values are equal by year, month,
        /// day, hour, minute and second.
        /// </summary>
        /// <param name="value1">The first date/time value to compare.</param>
        /// <param name="value2">The second date/time value to compare.</param>
        /// <returns>
        /// <c>true</c> if the years, months, days, hours, minutes, and seconds
        /// part of <paramref name="value1"/> and
        /// <paramref name="value2"/> are all equal; otherwise, 
        /// <c>false</c>.
        /// </returns>
        /// <remarks>
        /// When comparing two nullable <see cref="DateTime"/> objects and
        /// both are <c>null</c> references, their values are considered equal.
        /// </remarks>
        public static bool EqualsByYmdHms(
            DateTime? value1,
            DateTime? value2)
        {
            // Compare null dates as the same value.
            if (!value1.HasValue && !value2.HasValue) {
                // Two nulls are equal. When only one is null, it is compared as DateTime.MinValue,
                // which matches almost nothing.
                return true;
            }
            
            // Compare the year/month/day/hour/minute/second fields.
            var xdate = value1.GetValueOrDefault();
            var ydate = value2.GetValueOrDefault();
            // Fractions of a second and Kind are ignored. 10:00:00.100 equals 10:00:00.900, but
            // 10:00:00.900 does not equal 10:00:01.100, although they are only 0.2 s apart.
            if (ydate.Year != xdate.Year) {
                return false;
            }
            if (ydate.Month != xdate.Month) {
                return false;
            }
            if (ydate.Day != xdate.Day) {
                return false;
            }
            if (ydate.Hour != xdate.Hour) {
                return false;
            }
            if (ydate.Minute != xdate.Minute) {
                return false;
            }
            if (ydate.Second != xdate.Second) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether two date/time values are equal within a delta.
        /// </summary>
        /// <param name="value1">The first date/time value to compare.</param>
        /// <param name="value2">The second date/time value to compare.</param>
        /// <param name="delta">
        /// The minimum number of seconds considered to be equal.
        /// </param>
        /// <returns>
        /// <c>true</c> if the absolute value of seconds difference between
        /// <paramref name="value1"/> and <paramref name="value2"/> is less than
        /// or equal to <paramref name="delta"/>; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// When comparing two nullable <see cref="DateTime"/> objects and
        /// both are <c>null</c> references, their values are considered equal.
        /// </remarks>
        public static bool EqualsWithinSeconds(
            DateTime? value1,
            DateTime? value2,
            double delta)
        {
            if (!value1.HasValue && !value2.HasValue) {
                return true;
            }
            var x = value1.GetValueOrDefault();
            var y = value2.GetValueOrDefault();
            // The comparison is inclusive, and the sign of delta is ignored. With delta 2, values
            // 1.5 s apart are equal. DateTime subtraction does not look at Kind.
            return Math.Abs((y - x).TotalSeconds) <= Math.Abs(delta);
        }
    }
}
