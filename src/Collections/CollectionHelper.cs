using System;
using System.Collections.Generic;

namespace CysaTor.Collections
{
    /// <summary>
    /// Exposes a static members to use when dealing in collections.
    /// </summary>
    public static class CollectionHelper
    {
        #region Predicate

        /// <summary>
        /// Determines that whether specified items are null or empty.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the items.</param>
        /// <returns><c>true</c> if <c>items</c> is null or empty; otherwise, <c>false</c>.</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            if (items == null) return true;
            // Only the first step of the enumeration is needed, so a lazy or endless sequence
            // still returns at once.
            foreach (T item in items)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines that whether specified items are null or empty.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the items.</param>
        /// <returns><c>true</c> if <c>items</c> is null or empty; otherwise, <c>false</c>.</returns>
        public static bool IsNullOrEmpty<T>(this ICollection<T> items)
        {
            // This overload is chosen for collections and reads Count instead of enumerating.
            return (items == null) || (items.Count == 0);
        }

        #endregion

        #region Query

        /// <summary>
        /// Gets the first element in this enumerable object.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the enumerable object to target.</param>
        /// <returns>The first element in <c>items</c>.</returns>
        public static T GetFirst<T>(this IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException("items");

            // Returns the default value, not an exception, on an empty sequence, so a null or zero
            // result cannot tell an empty sequence from a first element that is itself default.
            foreach (T item in items)
            {
                return item;
            }
            return default(T);
        }

        /// <summary>
        /// Gets the last element in this enumerable object.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the enumerable object to target.</param>
        /// <returns>The last element in <c>items</c>.</returns>
        public static T GetLast<T>(IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException("items");

            // Enumerates the whole sequence; an empty one yields the default value, which is
            // indistinguishable from a default last element.
            T last = default(T);
            foreach (T item in items)
            {
                last = item;
            }
            return last;
        }

        /// <summary>
        /// Counts the number of elements in this enumerable object by iterating.
        /// </summary>
        /// <remarks>Use this method if the object does not contain <c>Count</c> property like <c>System.Collections.Generic.ICollection&lt;T&gt;</c>.</remarks>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the items.</param>
        /// <returns>The number of elements in <c>items</c>.</returns>
        public static int Count<T>(IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException("items");

            int count = 0;
            foreach (T item in items)
            {
                ++count;
            }
            return count;
        }

        /// <summary>
        /// Gets a value indicating in which an element matching the specified predicate exists in
        /// the specified items.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the enumerable object to target.</param>
        /// <param name="match">Specifies a predicate.</param>
        /// <returns>
        /// <c>true</c> if an element matching the specified predicate exists in <c>items</c>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool MatchesAny<T>(this IEnumerable<T> items, Predicate<T> match)
        {
            if (items == null) throw new ArgumentNullException("items");
            if (match == null) throw new ArgumentNullException("match");

            foreach (T item in items)
            {
                if (match(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a value indicating in which a specified predicate applies to all elements in the
        /// specified items.
        /// </summary>
        /// <remarks>This method returns <c>false</c> if specified items contains no element.</remarks>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the enumerable object to target.</param>
        /// <param name="match">Specifies a predicate.</param>
        /// <returns>
        /// <c>true</c> if a specified predicate applies to all elements in <c>items</c>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool MatchesAll<T>(IEnumerable<T> items, Predicate<T> match)
        {
            if (items == null) throw new ArgumentNullException("items");
            if (match == null) throw new ArgumentNullException("match");

            bool matches = false;
            foreach (T item in items)
            {
                // The assignment records whether at least one item was tested, so an empty
                // sequence leaves matches false and the method returns false.
                if (!(matches = match(item)))
                {
                    return false;
                }
            }
            return matches;
        }

        /// <summary>
        /// Searches for an element matching the specified predicate in this enumerable object.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the enumerable object to target.</param>
        /// <param name="match">Specifies a predicate.</param>
        /// <returns>The first element that matches the conditions defined by <c>match</c>.</returns>
        public static T Find<T>(this IEnumerable<T> items, Predicate<T> match)
        {
            // FindAll is lazy, so enumeration stops at the first match; no match returns the
            // default value.
            return GetFirst(FindAll(items, match));
        }

        /// <summary>
        /// Searches for an element matching the specified predicate in this enumerable object.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the enumerable object to target.</param>
        /// <param name="match">Specifies a predicate.</param>
        /// <returns>The last element that matches the conditions defined by <c>match</c>.</returns>
        public static T FindLast<T>(IEnumerable<T> items, Predicate<T> match)
        {
            // The whole sequence is still enumerated to reach the last match.
            return GetLast(FindAll(items, match));
        }
        
        /// <summary>
        /// Gets a collection of all elements matching the specified predicate.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the enumerable object to target.</param>
        /// <param name="match">Specifies a predicate.</param>
        /// <returns>All elements in <c>items</c> that match the conditions defined by <c>match</c>.</returns>
        public static IEnumerable<T> FindAll<T>(this IEnumerable<T> items, Predicate<T> match)
        {
            // Because this is an iterator, these argument checks run only when enumeration starts,
            // not when the method is called.
            if (items == null) throw new ArgumentNullException("items");
            if (match == null) throw new ArgumentNullException("match");

            foreach (T item in items)
            {
                if (match(item))
                {
                    yield return item;
                }
            }
        }
        
        #endregion

        #region Operation

        /// <summary>
        /// Traverses target items in the reverse order.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the target items.</param>
        /// <returns>The items, in reverse order.</returns>
        public static IEnumerable<T> Reverse<T>(IEnumerable<T> items)
        {
            // The checks are deferred until enumeration; the whole source is then buffered before
            // the first item is returned.
            if (items == null) throw new ArgumentNullException("items");

            var stack = new Stack<T>();
            foreach (T item in items)
            {
                stack.Push(item);
            }
            while (stack.Count > 0)
            {
                yield return stack.Pop();
            }
        }

        /// <summary>
        /// Trims duplicate elements in specified collection, which are equal to other elements
        /// within the collection.
        /// </summary>
        /// <remarks>The specified comparison func must compare two specified elements for equality.</remarks>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="items">Specifies the items.</param>
        /// <param name="comparison">Specifies the comparison.</param>
        /// <returns>Items in which duplicite items are trimmed.</returns>
        public static IEnumerable<T> Distinct<T>(IEnumerable<T> items, Comparison<T> comparison)
        {
            if (items == null) throw new ArgumentNullException("items");
            if (comparison == null) throw new ArgumentNullException("comparison");

            // Copies into a new list so the caller's collection is not reordered.
            List<T> list = new List<T>(items);
            // The comparison must order items as well as detect equality, because only neighbours
            // after sorting are compared. The result comes back in sorted order, not source order,
            // and List.Sort is not stable, so which of the equal items survives is not fixed.
            list.Sort(comparison);
            // Walks backwards so that RemoveAt does not shift the index of items still to be
            // visited.
            for (int i = list.Count - 1; i > 0; i--)
            {
                if (comparison(list[i], list[i - 1]) == 0)
                {
                    // Possibly duplicated items.
                    // Remove siblings.
                    list.RemoveAt(i);
                }
            }
            return list;
        }

        /// <summary>
        /// Converts all elements in specified items, using specified converter.
        /// </summary>
        /// <typeparam name="TSource">Specifies the type of source elements.</typeparam>
        /// <typeparam name="TOutput">Specifies the type of converted elements.</typeparam>
        /// <param name="items">Specifies the items to convert.</param>
        /// <param name="converter">Specifies a converter.</param>
        /// <returns>Converted items.</returns>
        public static IEnumerable<TOutput> Convert<TSource, TOutput>(this IEnumerable<TSource> items, Converter<TSource, TOutput> converter)
        {
            // Both checks wait until enumeration starts, and the converter runs again on every
            // enumeration.
            if (items == null) throw new ArgumentNullException("items");
            if (converter == null) throw new ArgumentNullException("converter");

            foreach (TSource item in items)
            {
                yield return converter(item);
            }
        }

        /// <summary>
        /// Converts the specified item to a new collection.
        /// </summary>
        /// <typeparam name="T">Specifies the type of item.</typeparam>
        /// <param name="item">Specifies the item.</param>
        /// <returns>Converted items.</returns>
        public static IEnumerable<T> ToItems<T>(T item)
        {
            // Yields exactly one element, even when the item is null.
            yield return item;
        }

        /// <summary>
        /// Copies the specified elements to an array.
        /// </summary>
        /// <typeparam name="T">Specifies the type of item.</typeparam>
        /// <param name="items">Specifies the target enumerable object.</param>
        /// <returns>An array copied from <c>items</c>.</returns>
        public static T[] ToArray<T>(IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException("items");

            var array = new List<T>(items);
            return array.ToArray();
        }

        /// <summary>
        /// Copies the specified elements to a list.
        /// </summary>
        /// <typeparam name="T">Specifies the type of item.</typeparam>
        /// <param name="items">Specifies the target enumerable object.</param>
        /// <returns>A list copied from <c>items</c>.</returns>
        public static IList<T> ToList<T>(IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException("items");

            return new List<T>(items);
        }

        /// <summary>
        /// Generates a range of integers.
        /// </summary>
        /// <param name="start">Specifies the start value of range.</param>
        /// <param name="count">Specifies the number of integers.</param>
        /// <returns>An enumerable object as a range of integers.</returns>
        public static IEnumerable<int> ToRange(int start, int count)
        {
            // Negative starts are rejected even though they would be valid integers. A start plus
            // count past int.MaxValue overflows to negative values in an unchecked context.
            if (start < 0) throw new ArgumentOutOfRangeException("start");
            if (count < 0) throw new ArgumentOutOfRangeException("count");

            for (int i = 0; i < count; i++)
            {
                yield return start + i;
            }
        }

        /// <summary>
        /// Copies all of the elements in target collection to this collection.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="target">Specifies the target collection to copy to.</param>
        /// <param name="source">Specifies the collection to copy elements from.</param>
        public static void CopyTo<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (source == null) throw new ArgumentNullException("source");

            CopyToCore<T>(target, source);
        }

        /// <summary>
        /// Replaces all of the elements in target collection with the specified source collection.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="target">Specifies the target collection to replace.</param>
        /// <param name="source">Specifies the collection to replace <c>target</c> with.</param>
        public static void Reset<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (source == null) throw new ArgumentNullException("source");

            // The target is cleared before copying, so if it is also the source, the copy sees an
            // empty sequence.
            target.Clear();
            CopyToCore<T>(target, source);
        }

        static void CopyToCore<T>(ICollection<T> target, IEnumerable<T> source)
        {
            foreach (T item in source)
            {
                target.Add(item);
            }
        }
        #endregion
    }
}
