/*
 * Undoable operation that replaces a repository view's selected node ids with the ids of
 * NewSelectedNodes and puts the previous ids back on undo.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CysaTor.Collections;
using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
  public class ChangeRepositoryViewSelectedNodesOperation:
    UndoableOperationBase
  {
    private List<long> oldSelectedNodeIds;

    public ChangeRepositoryViewSelectedNodesOperation(RepositoryView view)
    {
      if (view == null) throw new ArgumentNullException("view");

      View = view;
      oldSelectedNodeIds = new List<long>();
    }

    public RepositoryView View { get; private set; }

    public IList<INode> NewSelectedNodes { get; set; }

    protected override void ExecuteImpl(IDocumentContext context)
    {
      // The list is edited directly rather than through ResetSelectedNodeIds, so no
      // SelectedNodesChanged event is raised here.
      oldSelectedNodeIds.Reset(View.SelectedNodeIds);
      View.SelectedNodeIds.Clear();

      // A null NewSelectedNodes leaves the selection empty, and null items in it are skipped
      // before their ids are taken.
      if (NewSelectedNodes != null)
      {
        View.SelectedNodeIds.CopyTo(
          NewSelectedNodes.FindAll(node => node != null).Convert(node =>
            node.Id));
      }
    }

    protected override void UndoImpl(IDocumentContext context)
    {
      View.SelectedNodeIds.Reset(oldSelectedNodeIds);
    }
  }
}
