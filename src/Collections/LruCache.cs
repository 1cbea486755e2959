using System;
using System.Collections.Generic;

namespace CysaTor.Collections
{
    /// <summary>
    /// Represents a type which provides a LRU (least recently used) cache.
    /// </summary>
    /// <typeparam name="TKey">The type of key.</typeparam>
    /// <typeparam name="TValue">The type of value</typeparam>
    public class LruCache<TKey, TValue>
    {
        /// <summary>
        /// Represents a cache entry.
        /// </summary>
        sealed class Entry
        {
            /// <summary>
            /// Gets or sets the key of this entry.
            /// </summary>
            public TKey Key { get; set; }

            /// <summary>
            /// Gets or sets the value of this entry.
            /// </summary>
            public TValue Value { get; set; }

            /// <summary>
            /// Gets or sets the size of data held in this entry.
            /// </summary>
            public int DataSize { get; set; }
        }

        /// <summary>
        /// The front of the list is the least recently updated entry and the back is the most
        /// recent; eviction always takes from the front.
        /// </summary>
        LinkedList<Entry> list;
        /// <summary>
        /// Maps each key to its list node, so lookup and unlinking avoid scanning the list.
        /// </summary>
        Dictionary<TKey, LinkedListNode<Entry>> nodes;
        int capacity;
        /// <summary>
        /// A limit on the sum of DataSizeCalculator results, not on real memory; with no calculator
        /// every size is 0 and this limit never evicts.
        /// </summary>
        int dataSizeCapacity;

        /// <summary>
        /// Initializes a new instance of the <c>LruCache</c> class.
        /// </summary>
        public LruCache()
        {
            capacity = 1024;
            dataSizeCapacity = 1024 * 1024; //1MB
            list = new LinkedList<Entry>();
            nodes = new Dictionary<TKey, LinkedListNode<Entry>>();
        }

        /// <summary>
        /// Gets or sets the capacity of this cache.
        /// </summary>
        public int Capacity
        {
            get
            {
                return capacity;
            }
            set
            {
                if (value <= 0) throw new ArgumentOutOfRangeException("value");

                if (value != capacity)
                {
                    capacity = value;
                    // Lowering the limit evicts the oldest entries right away.
                    PurgeItemsForCount();
                }
            }
        }

        /// <summary>
        /// Gets or sets the data size of this cache.
        /// </summary>
        public int DataSizeCapacity
        {
            get
            {
                return dataSizeCapacity;
            }
            set
            {
                if (value <= 0) throw new ArgumentOutOfRangeException("value");

                if (value != dataSizeCapacity)
                {
                    dataSizeCapacity = value;
                    PurgeItemsForDataSize();
                }
            }
        }

        /// <summary>
        /// Gets or sets the calculator which calculates the data size held in a cache entry.
        /// </summary>
        public Converter<TValue, int> DataSizeCalculator { get; set; }

        /// <summary>
        /// Gets the number of elements in this cache.
        /// </summary>
        public int Count { get { return list.Count; } }

        /// <summary>
        /// Gets the size of data held in this cache.
        /// </summary>
        public int DataSize { get; private set; }

        /// <summary>
        /// Gets the value of the item with the specified key in this cache.
        /// </summary>
        /// <param name="key">The key of the item to get.</param>
        /// <returns>The value of the item with the specified key in this cache.</returns>
        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                // A missing key yields the default value instead of throwing.
                TryGetValue(key, out value);
                return value;
            }
        }

        /// <summary>
        /// Removes all items in this cache.
        /// </summary>
        public void Clear()
        {
            list.Clear();
            nodes.Clear();
            DataSize = 0;
        }

        /// <summary>
        /// Gets a value indicating whether a cache entry with the specified key exists in this cache.
        /// </summary>
        /// <param name="key">The key to search.</param>
        /// <returns><c>true</c> if this cache contains an entry with the specified key; otherwise, <c>false</c>.</returns>
        public bool Contains(TKey key)
        {
            return nodes.ContainsKey(key);
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key to search.</param>
        /// <param name="value">
        /// When this method returns, contains the value associated with the specified key, if the
        /// cache contains an entry with the specified key; otherwise, the default value for the
        /// type of the <c>value</c> parameter.
        /// </param>
        /// <returns><c>true</c> if the cache contains an entry with the specified key; otherwise, <c>false</c>.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            LinkedListNode<Entry> node;
            // Reads do not change the order; only Update moves an entry to the back.
            if (nodes.TryGetValue(key, out node))
            {
                value = node.Value.Value;
                return true;
            }
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Updates the value associated with the specified key with the specified value.
        /// </summary>
        /// <param name="key">The key to search.</param>
        /// <param name="value">The value of the item to set</param>
        public void Update(TKey key, TValue value)
        {
            LinkedListNode<Entry> node;
            if (nodes.TryGetValue(key, out node))
            {
                // Removes the old size before the new one is added, so DataSize stays the sum of
                // the entries.
                DataSize -= node.Value.DataSize;
                node.Value.Value = value;
                node.Value.DataSize = GetDataSize(value);
                DataSize += node.Value.DataSize;
                // Moves the existing node to the back so that it is evicted last.
                list.Remove(node);
                list.AddLast(node);
            }
            else
            {
                Entry entry = new Entry
                {
                    Key = key,
                    Value = value,
                    DataSize = GetDataSize(value)
                };
                node = list.AddLast(entry);
                nodes.Add(key, node);
                DataSize += entry.DataSize;
            }
            // Runs after insertion, so the entry just added can itself be evicted if its size
            // alone is over DataSizeCapacity.
            PurgeItemsForCount();
            PurgeItemsForDataSize();
        }

        /// <summary>
        /// Removes the item with the specified key from this cache.
        /// </summary>
        /// <param name="key">The key to remove.</param>
        public void Remove(TKey key)
        {
            LinkedListNode<Entry> node;
            if (nodes.TryGetValue(key, out node))
            {
                list.Remove(node);
                nodes.Remove(key);
                DataSize -= node.Value.DataSize;
            }
        }

        int GetDataSize(TValue value)
        {
            int size = DataSizeCalculator != null ? DataSizeCalculator(value) : 0;
            // Zero is accepted, despite the message; only negative sizes throw, and then the cache
            // is left unchanged.
            if (size < 0)
            {
                throw new InvalidOperationException("Data size must be greater than zero.");
            }
            return size;
        }

        void PurgeItemsForCount()
        {
            // Removes from the front, the least recently updated entry, until the count fits.
            while ((list.Count > 0) && (list.Count > Capacity))
            {
                Entry entry = list.First.Value;
                Remove(entry.Key);
            }
        }


        void PurgeItemsForDataSize()
        {
            // The Count test stops the loop once the cache is empty, even if DataSize is still
            // above the limit.
            while ((list.Count > 0) && (DataSize > DataSizeCapacity))
            {
                Entry entry = list.First.Value;
                Remove(entry.Key);
            }
        }
    }
}
