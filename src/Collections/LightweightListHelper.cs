using System;
using System.Collections.Generic;

namespace CysaTor.Collections
{
    public static class LightweightListHelper
    {
        #region Predicate

        /// <summary>
        /// Searches for an item that matches a predicate in specified list in the backword direction.
        /// </summary>
        /// <typeparam name="T">Specifies the type of item</typeparam>
        /// <param name="source">Specifies the list to search for <c>match</c>.</param>
        /// <param name="match">Specifies the predicate to llok up.</param>
        /// <returns>The first item that matches <c>match</c>.</returns>
        public static T FindLast<T>(IList<T> source, Predicate<T> match)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (match == null) throw new ArgumentNullException("match");

            // Scans from the end without enumerating the rest; when nothing matches it returns the
            // default value, not -1.
            for (int i = source.Count - 1; i >= 0; i--)
            {
                if (match(source[i]))
                {
                    return source[i];
                }
            }
            return default(T);
        }

        #endregion

        #region Query

        /// <summary>
        /// Traverses target items in the reverse order.
        /// </summary>
        /// <typeparam name="T">Specifies the type of item</typeparam>
        /// <param name="source">Specifies the target list.</param>
        /// <returns>The items, in reverse order.</returns>
        public static IEnumerable<T> Reverse<T>(IList<T> source)
        {
            if (source == null) throw new ArgumentNullException("source");

            // Reads by index on each step, so changes made to the list during enumeration show
            // through instead of throwing.
            for (int i = source.Count - 1; i >= 0; i--)
            {
                yield return source[i];
            }
        }

        #endregion

    }
}
