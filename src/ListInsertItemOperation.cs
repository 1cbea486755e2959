/*
 * Inserts one item into a list at a fixed index and removes it again on undo. CreateOperations
 * yields one operation per item, with consecutive indices starting at the list's count. Executing
 * them in order therefore appends the items, and undoing them has to go in reverse order.
 */
using System;
using System. Collections. Generic;

namespace CysaTor. Entities. Operations
{
    public class ListInsertItemOperation<T>: ListOperation<T>
    {
        public int ItemInsertionIndex
        {
            get;
            set;
        }

        public static IEnumerable<IUndoableOperation> CreateOperations
            (IList<T> list, IEnumerable<T> items)
        {
            if (list == null)
                throw new ArgumentNullException ("list");
            if (items == null)
                throw new ArgumentNullException ("items");

            // Because this method is an iterator, the argument checks and this count run only when
            // enumeration starts.
            int index = list. Count;

            foreach (T i in items) {
                yield return new ListInsertItemOperation<T>() {
                    List = list,
                    Item = i,
                    ItemInsertionIndex = index
                };

                index++;
            }
        }

        protected override void ExecuteImpl (IDocumentContext context)
        {
            Insert (ItemInsertionIndex);
        }

        protected override void UndoImpl (IDocumentContext context)
        {
            Remove (ItemInsertionIndex);
        }
    }
}
