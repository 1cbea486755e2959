/*
 * Base for list edits that holds the target list and one item. Subclasses call its range-checked
 * Insert and Remove helpers from their execute and undo steps.
 */
using System;
using System. Collections. Generic;

namespace CysaTor. Entities. Operations
{
    public abstract class ListOperation<T>: UndoableOperationBase
    {
        protected ListOperation ()
        {
        }

        public IList<T> List
        {
            get;
            set;
        }

        public T Item
        {
            get;
            set;
        }

        protected void AssertListIsNotNull ()
        {
            if (List == null)
                throw new InvalidOperationException ("List property value must be a non-null object.");
        }

        protected void Insert (int newIndex)
        {
            AssertListIsNotNull ();

            // An index equal to Count is valid here and means append.
            if ((newIndex < 0) || (newIndex > List. Count))
                throw new InvalidOperationException ("Index must be in range.");

            List. Insert (newIndex, Item);
        }

        protected void Remove (int newIndex)
        {
            AssertListIsNotNull ();

            // Removes whatever sits at the index rather than Item, so the list must still be as
            // Insert left it.
            if ((newIndex < 0) || (newIndex >= List. Count))
                throw new InvalidOperationException ("Index must be in range.");

            List. RemoveAt (newIndex);
        }
    }
}
