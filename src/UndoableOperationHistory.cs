/*
 * Keeps an undo stack and a redo stack of operations. Append pushes onto the undo stack and
 * discards the redo stack. Undo pops and undoes operations until it has undone a visible one,
 * moving each one to the redo stack; Redo moves them back, stopping before the next visible one.
 * HistoryChanged is raised only for steps that involve a visible operation.
 */
using System;
using System. Collections. Generic;

using CysaTor. Collections;

namespace CysaTor. Entities. Operations
{
    public class UndoableOperationHistory
    {
        public UndoableOperationHistory ()
        {
            undoStack = new Stack<IUndoableOperation>();
            redoStack = new Stack<IUndoableOperation>();
        }

        public event EventHandler HistoryChanged;

        public bool CanUndo
        {
            get {
                return undoStack. Count > 0;
            }
        }

        public bool CanRedo
        {
            get {
                return redoStack. Count > 0;
            }
        }

        public IUndoableOperation NextUndoOperation
        {
            get {
                return GetNextOperation (undoStack);
            }
        }

        public IUndoableOperation NextRedoOperation
        {
            get {
                return GetNextOperation (redoStack);
            }
        }

        public IUndoableOperation NextVisibleUndoOperation
        {
            get {
                return GetNextVisibleOperation (undoStack);
            }
        }

        public IUndoableOperation NextVisibleRedoOperation
        {
            get {
                return GetNextVisibleOperation (redoStack);
            }
        }

        public void Clear ()
        {
            // An already empty history is left alone, so no event is raised.
            if (undoStack. IsNullOrEmpty () &&
                redoStack. IsNullOrEmpty ())
                return;

            undoStack. Clear ();
            redoStack. Clear ();

            OnHistoryChanged (EventArgs. Empty);
        }

        public void Append (IUndoableOperation operation)
        {
            if (operation == null)
                throw new ArgumentNullException ("operation");

            // Any new operation, visible or not, ends the redo branch.
            redoStack. Clear ();
            undoStack. Push (operation);

            if (operation. Visible) {
                OnHistoryChanged (EventArgs. Empty);
            }
        }

        public IUndoableOperation Undo (IDocumentContext context)
        {
            if (context == null)
                throw new ArgumentNullException ("context");

            IUndoableOperation operation = null;

            // Hidden operations on top are undone along the way: with H1, H2, V1 on top, one call
            // undoes all three and returns V1. When only hidden operations remain, all of them are
            // undone, no event fires, and the last one is returned, or null when the stack was
            // empty.
            while (undoStack. Count > 0) {
                operation = undoStack. Pop ();
                operation. Undo (context);
                redoStack. Push (operation);

                if (operation. Visible) {
                    OnHistoryChanged (EventArgs. Empty);
                    break;
                }
            }

            return operation;
        }

        public IUndoableOperation Redo (IDocumentContext context)
        {
            if (context == null)
                throw new ArgumentNullException ("context");

            IUndoableOperation operation = null;
            IUndoableOperation visible = null;

            // Mirrors Undo: the next visible operation is redone together with the hidden operations
            // that follow it, stopping before the next visible one.
            while (redoStack. Count > 0 && (visible == null || !redoStack. Peek (). Visible)) {
                operation = redoStack. Pop ();
                operation. Execute (context);
                undoStack. Push (operation);

                if (operation. Visible)
                    visible = operation;
            }

            // After that Undo, the redo stack holds V1, H2, H1 from the top. This loop pops V1,
            // then the hidden H2 and H1, and stops when the stack is empty, which restores the
            // undo stack and returns V1. Without a visible operation, the last one redone is
            // returned, or null.
            if (visible != null) {
                OnHistoryChanged (EventArgs. Empty);
                return visible;
            }

            return operation;
        }

        protected virtual void OnHistoryChanged (EventArgs e)
        {
            if (HistoryChanged != null) {
                HistoryChanged (this, e);
            }
        }

        static IUndoableOperation GetNextOperation (Stack<IUndoableOperation> stack)
        {
            if (stack. Count <= 0)
                return null;

            return stack. Peek ();
        }

        static IUndoableOperation GetNextVisibleOperation (Stack<IUndoableOperation> stack)
        {
            if (stack. Count <= 0)
                return null;

            // Stack.ToArray lists items in pop order, so the search starts at the top of the
            // stack.
            return stack. ToArray (). Find (operation => operation. Visible);
        }

        Stack<IUndoableOperation> undoStack;
        Stack<IUndoableOperation> redoStack;
    }
}
