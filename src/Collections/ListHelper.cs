using System;
using System.Collections.Generic;

namespace CysaTor.Collections
{
    /// <summary>
    /// Exposes a static member to use when dealing in lists.
    /// </summary>
    public static class ListHelper
    {
        #region Query

        #region Index

        /// <summary>
        /// Generates a sequence of integral numbers within a specified range.
        /// </summary>
        /// <param name="startIndex">Specifies the first index in the returned array.</param>
        /// <param name="count">Specifies the number of indexes to return.</param>
        /// <returns>An array of the integral numbers of list</returns>
        public static int[] GetIndexes(int startIndex, int count)
        {
            if (startIndex < 0) throw new ArgumentOutOfRangeException("startIndex");
            if (count < 0) throw new ArgumentOutOfRangeException("count");

            // With count 0 this returns an empty array; startIndex only has to be non-negative and
            // is not checked against any list.
            var indexes = new int[count];
            for (int i = 0; i < indexes.Length; i++)
            {
                indexes[i] = startIndex + i;
            }
            return indexes;
        }

        /// <summary>
        /// Gets an array of the integers which represent the indexes of specified items.
        /// </summary>
        /// <typeparam name="T">Specifies the type of list.</typeparam>
        /// <param name="source">Specifies the source list.</param>
        /// <returns>An array of the integral numbers of specified list.</returns>
        public static int[] GetIndexes<T>(IList<T> source)
        {
            if (source == null) throw new ArgumentNullException("source");

            return GetIndexes(0, source.Count);
        }

        /// <summary>
        /// Generates a sequence of integral numbers within a specified range in reverse.
        /// </summary>
        /// <param name="startIndex">Specifies the first index in the returned array.</param>
        /// <param name="count">Specifies the number of indexes to return.</param>
        /// <returns>An array of the integral numbers of list in reverse.</returns>
        public static int[] GetIndexesLast(int startIndex, int count)
        {
            if (startIndex < 0) throw new ArgumentOutOfRangeException("startIndex");
            if (count < 0) throw new ArgumentOutOfRangeException("count");

            var indexes = new int[count];
            // The values come out descending, the reverse of GetIndexes, because each slot i receives
            // startIndex + (count - 1 - i).
            for (int i = indexes.Length - 1; i >= 0; i--)
            {
                indexes[i] = startIndex + (indexes.Length - 1 - i);
            }
            return indexes;
        }

        /// <summary>
        /// Gets an array of the integers which represent the indexes of specified items.
        /// </summary>
        /// <typeparam name="T">Specifies the type of list.</typeparam>
        /// <param name="source">Specifies the source list.</param>
        /// <returns>An array of the integral numbers of specified list in reverse.</returns>
        public static int[] GetIndexesLast<T>(IList<T> source)
        {
            if (source == null) throw new ArgumentNullException("source");

            return GetIndexesLast(0, source.Count);
        }

        /// <summary>
        /// Searches for an item that matches a predicate, and returns the zero-based index of the first occurrence.
        /// </summary>
        /// <typeparam name="T">Specifies the type of item in in <c>source</c>.</typeparam>
        /// <param name="source">Specifies the target list to search.</param>
        /// <param name="match">Specifies the predicate.</param>
        /// <returns>The zero-based index of the first occurrence of an item that matches <c>match</c></returns>
        public static int FindIndex<T>(IList<T> source, Predicate<T> match)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (match == null) throw new ArgumentNullException("match");

            // Count is read once, so the loop assumes the predicate does not add or remove items.
            for (int count = source.Count, i = 0; i < count; i++)
            {
                if (match(source[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Searches for items which match a predicate.
        /// </summary>
        /// <typeparam name="T">Specifies the type of items.</typeparam>
        /// <param name="source">Specifies the target list to search.</param>
        /// <param name="match">Specifies a predicate.</param>
        /// <returns>The array of indexes In which <c>source</c> items are matched.</returns>
        public static int[] FindAllIndexes<T>(IList<T> source, Predicate<T> match)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (match == null) throw new ArgumentNullException("match");

            var indexes = new List<int>();
            for (int count = source.Count, i = 0; i < count; i++)
            {
                if (match(source[i]))
                {
                    indexes.Add(i);
                }
            }
            // Returns an empty array, never null, when nothing matches.
            return indexes.ToArray();
        }

        /// <summary>
        /// Searches for an item that matches a predicate, and returns the zero-based index of the first occurrence in the backword direction.
        /// </summary>
        /// <typeparam name="T">Specifies the type of item in in <c>source</c>.</typeparam>
        /// <param name="source">Specifies the target list to search.</param>
        /// <param name="match">Specifies the predicate.</param>
        /// <returns>The zero-based index of the first occurrence of an item that matches <c>match</c></returns>
        public static int FindIndexLast<T>(IList<T> source, Predicate<T> match)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (match == null) throw new ArgumentNullException("match");

            for (int i = source.Count - 1; i >= 0; i--)
            {
                if (match(source[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        public static IEnumerable<T> GetElements<T>(IList<T> source, int startIndex)
        {
            if (source == null) throw new ArgumentNullException("source");
            // An empty list always throws because no start index is valid, and so does a start
            // equal to Count. The check runs only when enumeration starts.
            if ((startIndex < 0) || (startIndex >= source.Count)) throw new ArgumentOutOfRangeException("startIndex");

            // Count is read again on each step, so items appended during enumeration are also
            // returned.
            for (int i = startIndex; i < source.Count; i++)
            {
                yield return source[i];
            }
        }

        public static IEnumerable<T> GetElements<T>(IList<T> source, int startIndex, int count)
        {
            if (source == null) throw new ArgumentNullException("source");
            if ((startIndex < 0) || (startIndex >= source.Count)) throw new ArgumentOutOfRangeException("startIndex");
            // Count must be at least 1 and the range must fit; for a 5-item list, start 3 allows a
            // count of 1 or 2.
            if ((count <= 0) || ((startIndex + count) > source.Count)) throw new ArgumentOutOfRangeException("count");

            for (int i = 0; i < count; i++)
            {
                yield return source[startIndex + i];
            }
        }

        /// <summary>
        /// Gets a value indicating whether both of the specified lists contain the same values.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="list1">Specifies the first list.</param>
        /// <param name="list2">Specifies the second list.</param>
        /// <returns>Returns <c>true</c> if all the values are the same; otherwise, <c>false</c>.</returns>
        public static bool AreEquivalent<T>(IList<T> list1, IList<T> list2)
            where T : struct, IEquatable<T>
        {
            // Two nulls, or the same instance, count as equivalent.
            if (object.ReferenceEquals(list1, list2))
            {
                return true;
            }
            if (list1 == null)
            {
                return false;
            }
            if (list2 == null)
            {
                return false;
            }
            if (list1.Count != list2.Count)
            {
                return false;
            }
            for (int count = list1.Count, i = 0; i < count; i++)
            {
                if (!list1[i].Equals(list2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether both of the specified lists contain the same values.
        /// </summary>
        /// <typeparam name="T">Specifies the type of elements.</typeparam>
        /// <param name="list1">Specifies the first list.</param>
        /// <param name="list2">Specifies the second list.</param>
        /// <returns>Returns <c>true</c> if all the values are the same; otherwise, <c>false</c>.</returns>
        public static bool AreEquivalentNullable<T>(IList<T> list1, IList<T> list2)
            where T : class, IEquatable<T>
        {
            if (object.ReferenceEquals(list1, list2))
            {
                return true;
            }
            if (list1 == null)
            {
                return false;
            }
            if (list2 == null)
            {
                return false;
            }
            if (list1.Count != list2.Count)
            {
                return false;
            }
            for (int count = list1.Count, i = 0; i < count; i++)
            {
                T value1 = list1[i];
                T value2 = list2[i];
                // Positions where both items are null match; a null on only one side fails before
                // Equals is called on it.
                if ((value1 != null) || (value2 != null))
                {
                    if ((value1 == null && value2 != null) ||
                        (value1 != null && value2 == null) ||
                        (!value1.Equals(value2)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Operation

        /// <summary>
        /// Removes all items in this list that match the predicate.
        /// </summary>
        /// <typeparam name="T">Specifies the type of values of the target collection.</typeparam>
        /// <param name="target">Specifies the target to remove items.</param>
        /// <param name="match">Specifies a predicate.</param>
        public static void Trim<T>(IList<T> target, Predicate<T> match)
        {
            Trim<T>(null, target, match);
        }

        /// <summary>
        /// Removes all items in this list that match the predicate.
        /// </summary>
        /// <typeparam name="T">Specifies the type of values of the target collection.</typeparam>
        /// <param name="output">Receives the removed items, if not <c>null</c>.</param>
        /// <param name="target">Specifies the target to remove items.</param>
        /// <param name="match">Specifies a predicate.</param>
        public static void Trim<T>(IList<T> output, IList<T> target, Predicate<T> match)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (match == null) throw new ArgumentNullException("match");

            // Goes backwards so that removal keeps the indexes of earlier items valid; output
            // therefore receives the removed items in reverse order.
            for (int i = target.Count - 1; i >= 0; i--)
            {
                T item = target[i];
                if (match(item))
                {
                    if (output != null)
                    {
                        output.Add(item);
                    }
                    target.RemoveAt(i);
                }
            }
        }

        #endregion
    }
}
