/*
 * Groups operations so they execute and undo as a single step. Operations are appended before
 * execution. Executing runs them in order, and undoing walks them through
 * LightweightListHelper.Reverse so that later edits are undone first. Suspending or resuming
 * events is passed on to every inner operation.
 */
using System;
using System. Collections. Generic;
using System. Collections. ObjectModel;

using CysaTor. Collections;

namespace CysaTor. Entities. Operations
{
    public class MacroOperation: UndoableOperationBase
    {
        List<IUndoableOperation> innerOperations;

        public MacroOperation ()
        {
            innerOperations = new List<IUndoableOperation>();
            // The read-only view wraps the same list, so operations appended later also show up in
            // it.
            InnerOperations = new ReadOnlyCollection
                <IUndoableOperation>(innerOperations);
        }

        public bool HasOperations
        {
            get {
                return innerOperations. Count > 0;
            }
        }

        public ReadOnlyCollection<IUndoableOperation> InnerOperations
        {
            get;
            private set;
        }

        public override void SuspendEvents ()
        {
            base.SuspendEvents ();

            foreach (IUndoableOperation i in innerOperations) {
                i. SuspendEvents ();
            }
        }

        public override void ResumeEvents ()
        {
            // Inner operations resume before the macro itself, the reverse of the order in
            // SuspendEvents.
            foreach (IUndoableOperation i in innerOperations) {
                i. ResumeEvents ();
            }

            base. ResumeEvents ();
        }

        public void Append (IUndoableOperation operation)
        {
            AssertNotExecuted ();

            // Null operations are dropped without an error.
            if (operation != null) {
                innerOperations.Add (operation);
            }
        }

        public void Append (IEnumerable<IUndoableOperation> operations)
        {
            // The executed check runs first, so an already executed macro throws
            // InvalidOperationException even when the sequence is null.
            AssertNotExecuted ();

            if (operations == null)
                throw new ArgumentNullException ("operations");

            foreach (IUndoableOperation i in operations) {
                if (i != null) {
                    innerOperations.Add (i);
                }
            }
        }

        protected override void ExecuteImpl (IDocumentContext context)
        {
            foreach (IUndoableOperation i in innerOperations) {
                i. Execute (context);
            }
        }

        protected override void UndoImpl (IDocumentContext context)
        {
            foreach (IUndoableOperation i in LightweightListHelper. Reverse (innerOperations)) {
                i. Undo (context);
            }
        }
    }
}
