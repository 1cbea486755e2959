using System;
using System.Collections.Generic;

namespace CysaTor {
    /// <summary>
    /// Provides methods that help comparisons.
    /// </summary>
    public static class ComparisonHelper {
        /// <summary>
        /// Compares two reference types.
        /// </summary>
        /// <typeparam name="T">The type of <paramref name="item1"/> and
        /// <paramref name="item2"/>.</typeparam>
        /// <param name="item1">The first item.</param>
        /// <param name="item2">The second item.</param>
        /// <param name="result">
        /// When this method returns, contains a value indicating whether
        /// <paramref name="item1"/> and <paramref name="item2"/> are equal.
        /// </param>
        /// <returns>
        /// <c>true</c> if the comparison is determined to be equal by
        /// reference only; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// This method returns false if neither item is a null reference and
        /// both items are different references.
        /// </remarks>
        public static bool CompareObjectReference<T>(T item1, T item2, out int result) where T : class {
            // Are the items equal by reference?
            if (ReferenceEquals(item1, item2)) {
                // Both arguments being the same reference, or both being null, counts as a
                // definite equality.
                result = 0;
                return true;
            }
            
            // Is item1 a null reference?
            if (item1 == null) {
                // A null argument sorts before any non-null one.
                result = -1;
                return true;
            }
            
            // Is item2 a null reference?
            if (item2 == null) {
                result = +1;
                return true;
            }
            
            // Cannot make determination.
            result = 0;
            // A false return means both are distinct non-null objects. The 0 in result is
            // meaningless and the caller must compare further.
            return false;
        }

        /// <summary>
        /// Combines multiple <see cref="Comparison&lt;T&gt;"/> delegates into a
        /// single delegate.
        /// </summary>
        /// <typeparam name="T">
        /// The type of objects to compare with the returned 
        /// <see cref="Comparison&lt;T&gt;"/>.
        /// </typeparam>
        /// <param name="comparisons">
        /// The comparisons to evaluate in order.
        /// </param>
        /// <returns>
        /// An object comparison that evaluates the specified comparisons in
        /// order when invoked.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="comparisons"/> is a null reference.
        /// </exception>
        public static Comparison<T> Combine<T>(params Comparison<T>[] comparisons) {
            // The cast selects the IEnumerable overload. Without it this call would bind back to
            // itself and recurse forever.
            return Combine((IEnumerable<Comparison<T>>)comparisons);
        }

        /// <summary>
        /// Combines multiple <see cref="Comparison&lt;T&gt;"/> delegates into a
        /// single delegate.
        /// </summary>
        /// <typeparam name="T">
        /// The type of objects to compare with the returned 
        /// <see cref="Comparison&lt;T&gt;"/>.
        /// </typeparam>
        /// <param name="comparisons">
        /// The comparisons to evaluate in order.
        /// </param>
        /// <returns>
        /// An object comparison that evaluates the specified comparisons in
        /// order when invoked.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="comparisons"/> is a null reference.
        /// </exception>
        /// <example>
        /// The following code sample demonstrates one way to compare two
        /// <c>Person</c> objects by their <c>EmailAddress</c>, then
        /// <c>FirstName</c> properties if the previous comparison returned a
        /// zero value.
        /// <code language="CS">
        /// var compareName  = (x, y) =&gt; x.FirstName.CompareTo(y.FirstName);
        /// var compareEmail = (x, y) =&gt; x.EmailAddress.CompareTo(y.EmailAddress);
        /// var comparePeople = ComparisonHelper.Combine(compareEmail, compareName);
        /// </code>
        /// </example>
        public static Comparison<T> Combine<T>(IEnumerable<Comparison<T>> comparisons) {
            // The returned delegate keeps the sequence itself, not a snapshot. The sequence is
            // enumerated on every comparison, and later changes to it affect the result.
            if (comparisons == null) {
                throw new ArgumentNullException("comparisons");
            }

            // An empty sequence produces a comparison that always returns 0.
            return (x, y) => Compare(x, y, comparisons);
        }
        
        /// <summary>
        /// Reverses the evaluation of a comparison delegate for sorting in
        /// descending order.
        /// </summary>
        /// <typeparam name="T">The type of objects to compare.</typeparam>
        /// <param name="comparison">
        /// The comparison to evaluate in reverse.
        /// </param>
        /// <returns>
        /// A comparison that evaluates its comparison delegate in reverse.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="comparison"/> is a null reference.
        /// </exception>
        public static Comparison<T> Reverse<T>(Comparison<T> comparison) {
            if (comparison == null) {
                throw new ArgumentNullException("comparison");
            }

            // Only the sign is flipped, so ties stay 0.
            return (x, y) => -comparison(x, y);
        }
        
        /// <summary>
        /// Returns the first non-zero result; later comparisons are not invoked. With email then
        /// name, names are compared only for equal emails.
        /// </summary>
        private static int Compare<T>(T x, T y, IEnumerable<Comparison<T>> comparisons) {
            int result = 0;
            
            foreach (var comparison in comparisons) {
                result = comparison(x, y);
                if (result != 0) {
                    return result;
                }
            }
            
            return result;
        }
    }
}
