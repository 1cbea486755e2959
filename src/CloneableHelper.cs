using System;
using System.Collections.Generic;

namespace CysaTor {
    /// <summary>
    /// Provides members for cloning data.
    /// </summary>
    public static class CloneableHelper {
        /// <summary>
        /// Lazily creates copies of each element in a sequence.
        /// </summary>
        /// <typeparam name="T">
        /// The type of element <see cref="ICloneable&lt;T&gt;"/> to copy.
        /// </typeparam>
        /// <param name="items">The items to copy.</param>
        /// <returns>Copies of the specified items.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="items"/> is a null reference.
        /// </exception>
        public static IEnumerable<T> CreateCopies<T>(IEnumerable<T> items) 
            where T : class, ICloneable<T>
        {
            // Because this is an iterator, the null check runs at the first MoveNext, not when
            // CreateCopies is called.
            if (items == null) {
                throw new ArgumentNullException("items");
            }
            
            foreach (T item in items) {
                // Null elements pass through as null. Each enumeration calls CreateCopy again and
                // yields new copies.
                yield return (item == null ? null : item.CreateCopy());
            }
        }
    }
}
