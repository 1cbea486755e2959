/*
 * Undoable operation that moves a repository view's current page to NewCurrentPage and keeps the
 * previous page id so that undo can restore it.
 */
using System;
using CysaTor.Applications.Moem.Core;
using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
  public class ChangeRepositoryViewCurrentPageOperation: UndoableOperationBase
  {
    private long oldCurrentPageId;

    public ChangeRepositoryViewCurrentPageOperation(RepositoryView view)
    {
      if (view == null) throw new ArgumentNullException("view");

      View = view;
    }

    public RepositoryView View { get; private set; }

    public Page NewCurrentPage { get; set; }

    protected override void ExecuteImpl(IDocumentContext context)
    {
      // The old id is read when the operation runs, not when it is built, so it is the id the view
      // held just before the change.
      oldCurrentPageId = View.CurrentPageId;
      View.CurrentPage = NewCurrentPage;
    }

    protected override void UndoImpl(IDocumentContext context)
    {
      View.CurrentPageId = oldCurrentPageId;
    }
  }
}
