using System;
using System.Collections.ObjectModel;

namespace CysaTor.Collections
{
    /// <summary>
    /// Represents a dynamic data collection that provides notifications when items get added,
    /// removed, or when the whole list is refreshed.
    /// </summary>
    /// <typeparam name="T">Specifies the type of elements in the collection.</typeparam>
    public class ObservableCollection<T> : Collection<T>
    {
        /// <summary>
        /// Occurs before the collection is changed.
        /// </summary>
        public event EventHandler<ObservableCollectionChangeEventArgs<T>> CollectionChanging;

        /// <summary>
        /// Occurs when the collection is changed.
        /// </summary>
        public event EventHandler<ObservableCollectionChangeEventArgs<T>> CollectionChanged;

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            ObservableCollectionChangeEventArgs<T> args = null;
            // The arguments are built only when someone listens. OnCollectionChanging and
            // OnCollectionChanged can then receive null, which overrides must handle.
            if ((CollectionChanging != null) || (CollectionChanged != null))
            {
                args = new ObservableCollectionChangeEventArgs<T>(ObservableCollectionChangeAction.Clear);
            }

            // Changing handlers run before the clear and can still read the old items, or throw to
            // cancel it.
            OnCollectionChanging(args);
            base.ClearItems();
            OnCollectionChanged(args);
        }

        /// <summary>
        /// Inserts an element into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index to insert the new element at.</param>
        /// <param name="item">The new element to insert.</param>
        protected override void InsertItem(int index, T item)
        {
            ObservableCollectionChangeEventArgs<T> args = null;
            if ((CollectionChanging != null) || (CollectionChanged != null))
            {
                // OldItem is the default value because nothing is replaced on insert.
                args = new ObservableCollectionChangeEventArgs<T>(ObservableCollectionChangeAction.Insert, index, default(T), item);
            }

            OnCollectionChanging(args);
            base.InsertItem(index, item);
            OnCollectionChanged(args);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="item">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, T item)
        {
            ObservableCollectionChangeEventArgs<T> args = null;
            if ((CollectionChanging != null) || (CollectionChanged != null))
            {
                // The current item is captured before replacement so that handlers see both the
                // old and the new value.
                args = new ObservableCollectionChangeEventArgs<T>(ObservableCollectionChangeAction.Replace, index, base[index], item);
            }

            OnCollectionChanging(args);
            base.SetItem(index, item);
            OnCollectionChanged(args);
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            // An index out of range is ignored silently: no exception and no events.
            if ((0 <= index) && (index < Count))
            {
                ObservableCollectionChangeEventArgs<T> args = null;
                if ((CollectionChanging != null) || (CollectionChanged != null))
                {
                    args = new ObservableCollectionChangeEventArgs<T>(ObservableCollectionChangeAction.Remove, index, base[index], default(T));
                }

                OnCollectionChanging(args);

                base.RemoveItem(index);

                OnCollectionChanged(args);
            }
        }

        /// <summary>
        /// Raises the <c>CollectionChanging</c> event with the provided arguments.
        /// </summary>
        /// <param name="e">Specifies the event arguments to use.</param>
        protected virtual void OnCollectionChanging(ObservableCollectionChangeEventArgs<T> e)
        {
            if (CollectionChanging != null)
            {
                CollectionChanging(this, e);
            }
        }

        /// <summary>
        /// Raises the <c>CollectionChanged</c> event with the provided arguments.
        /// </summary>
        /// <param name="e">Specifies the event arguments to use.</param>
        protected virtual void OnCollectionChanged(ObservableCollectionChangeEventArgs<T> e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
    }

    /// <summary>
    /// Provides data for <c>System.Collections.ObjectModel.ObservableCollection&lt;T&gt;.CollectionChanging</c> event.
    /// </summary>
    /// <typeparam name="T">Specifies the type of elements in the collection.</typeparam>
    public class ObservableCollectionChangeEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <c>ObservableCollectionChangeEventArgs</c> class with
        /// the specified action to <c>System.Collections.ObjectModel.ObservableCollection&lt;T&gt;</c> event.
        /// </summary>
        /// <param name="action">The value that indicates how the collection will be changed.</param>
        public ObservableCollectionChangeEventArgs(ObservableCollectionChangeAction action)
        {
            Action = action;
        }

        /// <summary>
        /// Initializes a new instance of the <c>ObservableCollectionChangeEventArgs</c> class with
        /// the specified arguments to <c>System.Collections.ObjectModel.ObservableCollection&lt;T&gt;</c> event.
        /// </summary>
        /// <param name="action">The value that indicates how the collection will be changed.</param>
        /// <param name="index">As a binding target, holds the index to the changed element on <c>System.Collections.ObjectModel.ObservableCollection&lt;T&gt;</c>.</param>
        /// <param name="oldItem">As a binding target, holds the changed item of <c>System.Collections.ObjectModel.ObservableCollection&lt;T&gt;</c>.</param>
        public ObservableCollectionChangeEventArgs(ObservableCollectionChangeAction action, int index, T oldItem, T newItem)
        {
            Action = action;
            Index = index;
            OldItem = oldItem;
            NewItem = newItem;
        }

        /// <summary>
        /// Gets the value that indicates how the collection is changed.
        /// </summary>
        public ObservableCollectionChangeAction Action { get; private set; }

        /// <summary>
        /// Gets the index to the changed element on the collection that raises the event.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Gets the changed item of <c>System.Collections.ObjectModel.ObservableCollection&lt;T&gt;</c>.
        /// </summary>
        public T OldItem { get; private set; }

        /// <summary>
        /// Gets the added item of <c>System.Collections.ObjectModel.ObservableCollection&lt;T&gt;</c>.
        /// </summary>
        public T NewItem { get; private set; }
    }
}
