/*
 * Undoable operation that moves a repository view's current node to NewCurrentNode and keeps the
 * previous node id so that undo can restore it.
 */
using System;
using CysaTor.Applications.Moem.Core;
using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
  public class ChangeRepositoryViewCurrentNodeOperation: UndoableOperationBase
  {
    private long oldCurrentNodeId;

    public ChangeRepositoryViewCurrentNodeOperation(RepositoryView view)
    {
      if (view == null) throw new ArgumentNullException("view");

      View = view;
    }

    public RepositoryView View { get; private set; }

    public INode NewCurrentNode { get; set; }

    protected override void ExecuteImpl(IDocumentContext context)
    {
      // The old id is read when the operation runs, not when it is built, so it is the id the view
      // held just before the change.
      oldCurrentNodeId = View.CurrentNodeId;
      View.CurrentNode = NewCurrentNode;
    }

    protected override void UndoImpl(IDocumentContext context)
    {
      View.CurrentNodeId = oldCurrentNodeId;
    }
  }
}
