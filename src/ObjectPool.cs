using System;
using System.Collections.Generic;

namespace CysaTor {
    /// <summary>
    /// Represents a pool of cached objects.
    /// </summary>
    /// <typeparam name="T">The type of item.</typeparam>
    /// <example>
    /// This example shows how to defer allocation until a specific method is
    /// called.
    /// <code language="CS">
    /// ObjectPool&lt;ExpensiveToInstantiate&gt; pool;
    /// 
    /// void InitObjectPool() {
    ///     pool = new ObjectPool&lt;ExpensiveToInstantiate&gt;();
    /// }
    /// 
    /// // Expand the collection size to accommodate 50 (initial) elements.
    /// void AllocateCollection() {
    ///     pool.Allocate(50, delegate() {
    ///         return new ExpensiveToInstantiate();
    ///     });
    /// }
    /// </code>
    /// </example>
    public class ObjectPool<T> : IEnumerable<T> where T : class {
        /// <summary>
        /// Activates a new instance of a cached object type.
        /// </summary>
        public delegate T Activator();
        
        /// <summary>
        /// Holds every instance ever created. Only the first Count items are in use, and the rest
        /// are kept for reuse.
        /// </summary>
        private List<T> pool;
        
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="ObjectPool&lt;T&gt;"/> class.
        /// </summary>
        public ObjectPool() {
            pool = new List<T>();
        }
        
        /// <summary>
        /// Gets the currently allocated items in the pool.
        /// </summary>
        public int Count { get; private set; }
        
        /// <summary>
        /// Gets the last item in the pool.
        /// </summary>
        /// <value>
        /// The last item in the pool; or <c>null</c> if 
        /// <see cref="ObjectPool&lt;T&gt;.Count"/> is <c>0</c>.
        /// </value>
        public T LastItem {
            get {
                if (Count > 0) {
                    // This is the most recently allocated slot, which GetNextItem returns.
                    return pool[Count - 1];
                }
                return null;
            }
        }
        
        /// <summary>
        /// Gets or sets the value at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <value>
        /// <see cref="ObjectPool&lt;T&gt;.Count"/> is less than or equal to
        /// <paramref name="index"/>.
        /// </value>
        public T this[int index] {
            get {
                // Bounds are checked against Count, not against the list, so cached but unused
                // items cannot be reached.
                AssertIndexIsInRange(index);
                return pool[index];
            }
            set {
                AssertIndexIsInRange(index);
                // This replaces the cached instance, and the new one is reused after later Clear
                // and Allocate calls.
                pool[index] = value;
            }
        }
        
        /// <summary>
        /// Returns an enumerator that iterates the items in the pool.
        /// </summary>
        /// <returns>An enumerator.</returns>
        System.Collections.IEnumerator
        System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        
        /// <summary>
        /// Returns an enumerator that iterates the items in the pool.
        /// </summary>
        /// <returns>An enumerator.</returns>
        /// <remarks>
        /// This enumerator yields only those items that are currently
        /// allocated within the range specified by
        /// <see cref="ObjectPool&lt;T&gt;.Count"/>.
        /// </remarks>
        public IEnumerator<T> GetEnumerator() {
            // Count is read on every step, so changing it during enumeration changes what is
            // yielded.
            for (int i = 0; i < Count; i++) {
                yield return pool[i];
            }
        }
        
        /// <summary>
        /// Clears the <see cref="ObjectPool&lt;T&gt;.Count"/> property of all
        /// items in the pool.
        /// </summary>
        public void Clear() {
            // Instances are kept with their state unchanged. The next Allocate hands them out
            // again without calling the activator.
            Count = 0;
        }        
        
        /// <summary>
        /// Removes all item references and resets the object pool.
        /// </summary>
        public void ClearCache() {
            Clear();
            // References are dropped so the instances can be collected. Later allocations call the
            // activator again.
            pool.Clear();
        }
        
        /// <summary>
        /// Allocates space for the specified number of elements.
        /// </summary>
        /// <param name="size">The size to which to expand the pool.</param>
        /// <param name="newInstance">
        /// The method that instantiates new items.
        /// </param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="size"/> is less than <c>0</c>.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="newInstance"/> is a null reference.
        /// </exception>
        public void Allocate(int size, ObjectPool<T>.Activator newInstance) {
            if (size < 0) {
                throw new ArgumentOutOfRangeException("size");
            }
            if (newInstance == null) {
                throw new ArgumentNullException("newInstance");
            }
            
            // Instantiate new items in the pool if additional space is needed.
            int diff = size - pool.Count;
            if (diff > 0) {
                while (diff > 0) {
                    // If the activator throws, the items already added stay cached but Count is
                    // left unchanged. A null result is stored as null.
                    pool.Add(newInstance());
                    diff--;
                }
            }

            // Count may be lowered here as well as raised.
            Count = size;
        }
        
        /// <summary>
        /// Gets the next available item in the pool for use.
        /// </summary>
        /// <param name="newInstance">
        /// The method that instantiates new items.
        /// </param>
        /// <returns>The next available item.</returns>
        public T GetNextItem(ObjectPool<T>.Activator newInstance) {
            // Reuses the cached instance at index Count when one exists, and calls the activator
            // only otherwise.
            Allocate(Count + 1, newInstance);
            return LastItem;
        }
        
        /// <summary>
        /// Performs an action on each item in the pool.
        /// </summary>
        /// <param name="action">The action to evaluate on all items.</param>
        public void ForEach(Action<T> action) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            
            for (int i = 0; i < Count; i++) {
                action(pool[i]);
            }
        }
        
        private void AssertIndexIsInRange(int index) {
            if ((index < 0) || (index >= Count)) {
                throw new ArgumentOutOfRangeException("index");
            }
        }
    }
}
