/*
 * Base class for undoable operations. Execute and Undo follow one template: check the context and
 * the state, raise the before-event, run the subclass's ExecuteImpl or UndoImpl, flip IsExecuted,
 * adjust the context's operation count, pass the call down the Next chain, then raise the
 * after-event. Event handlers live in an EventHandlerManager that is created on the first
 * subscription and keyed by static objects. Raising events is muted while SuspendEvents holds the
 * lock counter.
 */
using System;

namespace CysaTor. Entities. Operations
{
    public abstract class UndoableOperationBase: IUndoableOperation
    {
        protected UndoableOperationBase ()
        {
            // New operations start visible; the history lets invisible operations ride along with
            // the nearest visible one.
            Visible = true;
        }

        public event EventHandler Executing {
            add {
                // Subscribing goes through EventHandlers, which creates the manager the first time
                // it is used.
                EventHandlers. AttachHandler (ExecutingEventKey, value);
            }

            remove {
                EventHandlers. DetachHandler (ExecutingEventKey, value);
            }
        }

        public event EventHandler Executed {
            add {
                EventHandlers. AttachHandler (ExecutedEventKey, value);
            }

            remove {
                EventHandlers. DetachHandler (ExecutedEventKey, value);
            }
        }

        public event EventHandler Undoing {
            add {
                EventHandlers. AttachHandler (UndoingEventKey, value);
            }

            remove {
                EventHandlers. DetachHandler (UndoingEventKey, value);
            }
        }

        public event EventHandler Undid {
            add {
                EventHandlers. AttachHandler (UndidEventKey, value);
            }

            remove {
                EventHandlers. DetachHandler (UndidEventKey, value);
            }
        }

        /// <summary>
        /// Next is executed right after this operation and also undone right after it, so a chain
        /// is undone in the same order it ran, not in reverse.
        /// </summary>
        public IUndoableOperation Next
        {
            get;
            set;
        }

        public string Name
        {
            get {
                return name ?? string. Empty;
            }

            set {
                name = value;
            }
        }

        public bool Visible
        {
            get;
            set;
        }

        public virtual bool IsExecuted
        {
            get;
            private set;
        }

        protected EventHandlerManager EventHandlers
        {
            get {
                if (eventHandlers == null) {
                    eventHandlers = new EventHandlerManager ();
                }

                return eventHandlers;
            }
        }

        protected bool HasEventHandlers
        {
            get {
                // Reads the field rather than EventHandlers, so raising an event with no
                // subscribers allocates nothing.
                return (eventHandlers != null);
            }
        }

        protected bool CanInvokeEvents
        {
            get {
                return (eventsLockCounter == null) || (! eventsLockCounter. IsLocked);
            }
        }

        public virtual void Execute (IDocumentContext context)
        {
            if (context == null)
                throw new ArgumentNullException ("context");

            AssertNotExecuted ();

            // If ExecuteImpl throws, Executing has already been raised, but IsExecuted and the
            // context count stay unchanged.
            OnExecuting (EventArgs. Empty);
            ExecuteImpl (context);
            IsExecuted = true;
            context. IncrementOperationCount ();

            if (Next != null) {
                Next. Execute (context);
            }

            // Executed fires only after the whole Next chain has run.
            OnExecuted (EventArgs. Empty);
        }

        public virtual void Undo (IDocumentContext context)
        {
            if (context == null)
                throw new ArgumentNullException ("context");

            AssertExecuted ();

            OnUndoing (EventArgs. Empty);
            UndoImpl (context);
            IsExecuted = false;
            // Decrements the count that the earlier Execute incremented.
            context. DecrementOperationCount ();

            if (Next != null) {
                Next. Undo (context);
            }

            OnUndid (EventArgs. Empty);
        }

        public virtual void SuspendEvents ()
        {
            // The counter is created on the first suspend; calling ResumeEvents before any suspend
            // does nothing.
            if (eventsLockCounter == null) {
                eventsLockCounter = new LockCounter();
            }

            eventsLockCounter. Lock ();
        }

        public virtual void ResumeEvents ()
        {
            if (eventsLockCounter != null) {
                eventsLockCounter. Unlock ();
            }
        }

        /// <summary>
        /// Default no-op steps. Subclasses override these instead of Execute and Undo, so the state
        /// checks, counting and events stay in one place.
        /// </summary>
        protected virtual void ExecuteImpl (IDocumentContext context)
        {
        }

        protected virtual void UndoImpl (IDocumentContext context)
        {
        }

        protected virtual void OnExecuting (EventArgs e)
        {
            if (HasEventHandlers && CanInvokeEvents) {
                EventHandlers. Invoke (ExecutingEventKey, this, e);
            }
        }

        protected virtual void OnExecuted (EventArgs e)
        {
            if (HasEventHandlers && CanInvokeEvents) {
                EventHandlers. Invoke (ExecutedEventKey, this, e);
            }
        }

        protected virtual void OnUndoing (EventArgs e)
        {
            if (HasEventHandlers && CanInvokeEvents) {
                EventHandlers. Invoke (UndoingEventKey, this, e);
            }
        }

        protected virtual void OnUndid (EventArgs e)
        {
            if (HasEventHandlers && CanInvokeEvents) {
                EventHandlers. Invoke (UndidEventKey, this, e);
            }
        }

        protected void AssertExecuted ()
        {
            if (! IsExecuted)
                throw new InvalidOperationException ("The operation has not been executed.");
        }

        protected void AssertNotExecuted ()
        {
            if (IsExecuted)
                throw new InvalidOperationException ("The operation has been already executed.");
        }

        LockCounter eventsLockCounter = null;
        string name;
        EventHandlerManager eventHandlers;

        /// <summary>
        /// A distinct object instance serves as the key for each event, shared by all operations.
        /// </summary>
        static readonly object ExecutingEventKey = new object ();
        static readonly object ExecutedEventKey = new object ();
        static readonly object UndoingEventKey = new object ();
        static readonly object UndidEventKey = new object ();
    }
}
