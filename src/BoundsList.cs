/*
 * Keeps a set of integer rectangles in a growable array, where removed entries become holes
 * instead of shifting the rest. Append stores a rectangle unless an existing entry contains it,
 * and clears the entries it contains. Combine merges the rectangle with every entry it intersects
 * until nothing more merges. Both finish through Add, which reuses a hole before growing the
 * array, and enumeration skips the holes.
 */
using System;
using System. Collections;
using System. Collections. Generic;

namespace CysaTor. Geometry
{
    public class BoundsList: IEnumerable<Rectangle2I>
    {
        public BoundsList ()
        {
            list = new Rectangle2I[InitialCapacity];
        }

        public int Count
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the live backing array, including holes and stale slots past Count. Add may
        /// replace the array when it grows, so a reference held from here can go out of date.
        /// </summary>
        public Rectangle2I[] RawArray
        {
            get {
                return list;
            }
        }

        public IEnumerator<Rectangle2I> GetEnumerator ()
        {
            for (int i = 0; i < Count; ++i) {
                if (! list[i]. IsEmpty) {
                    yield return list[i];
                }
            }
        }

        /// <summary>
        /// Only resets Count; the old rectangles stay in the array until later adds overwrite them.
        /// </summary>
        public void Clear ()
        {
            Count = 0;
        }

        public void Append (Rectangle2I bounds)
        {
            if (bounds. IsEmpty)
                return;

            bool added = true;

            for (int i = 0; i < Count; ++i) {
                if (! list[i]. IsEmpty) {
                    if (list[i]. ContainsRef (ref bounds)) {
                        added = false;
                        break;
                    }

                    // An entry inside the new bounds is cleared to Rectangle2I.Zero, leaving a
                    // hole that enumeration skips and Add refills.
                    if (bounds. ContainsRef (ref list[i])) {
                        list[i] = Rectangle2I.Zero;
                    }
                }
            }

            if (added) {
                Add (ref bounds);
            }
        }

        public void Combine (Rectangle2I bounds)
        {
            if (bounds. IsEmpty)
                return;

            bool added = true;
            bool doRepeat = true;

            // Each merge enlarges bounds, which may now intersect entries the scan has already
            // passed, so the scan restarts. For example, entries 0..10 and 20..30 with bounds
            // 8..22 merge into 0..22, then into 0..30, and the result is added once.
            while (doRepeat) {
                doRepeat = false;

                for (int i = 0; i < Count; ++i) {
                    if (! list[i]. IsEmpty) {
                        if (list[i]. ContainsRef (ref bounds)) {
                            added = false;
                            break;
                        }

                        if (list[i]. IntersectsRef (ref bounds)) {
                            bounds. UnionRef (ref list[i]);
                            list[i] = Rectangle2I.Zero;
                            doRepeat = true;
                            break;
                        }
                    }
                }
            }

            if (added) {
                Add (ref bounds);
            }
        }

        IEnumerator IEnumerable.GetEnumerator ()
        {
            return GetEnumerator ();
        }

        void Add (ref Rectangle2I bounds)
        {
            bool added = false;

            for (int i = 0; i < Count; ++i) {
                if (list[i]. IsEmpty) {
                    list[i] = bounds;
                    added = true;
                    break;
                }
            }

            // Holes below Count are filled first. Otherwise a full array grows by 16: with Count
            // 16 and no holes it grows to 32, and the rectangle is stored at index 16.
            if ((! added) && (Count >= list.Length)) {
                Array.Resize (ref list, Count + InitialCapacity);
            }

            if (! added) {
                list[Count] = bounds;
                Count++;
            }
        }

        Rectangle2I[] list;

        const int InitialCapacity = 16;
    }
}
