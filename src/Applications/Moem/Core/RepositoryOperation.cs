/*
 * Macro operation bound to one repository that, after its steps execute or undo, writes the entity
 * updates queued in its RepositoryOperationContext.
 */
using System;
using CysaTor.Applications.Moem.Core;
using CysaTor.Collections;
using CysaTor.Entities;
using CysaTor.Entities.Operations;
using CysaTor.Text;

namespace CysaTor.Applications.Moem.Core
{
  public class RepositoryOperation: MacroOperation
  {
    public RepositoryOperation(Repository repository)
    {
      if (repository == null) throw new ArgumentNullException("repository");

      Repository = repository;
      OperationContext = new RepositoryOperationContext(repository);
    }

    public Repository Repository { get; private set; }

    public RepositoryOperationContext OperationContext { get; private set; }

    public RepositoryView OldView { get; set; }

    public RepositoryView NewView { get; set; }

    public override void Execute(IDocumentContext context)
    {
      // The queue is flushed after the steps run, so an entity queued several times under one id
      // is written only once.
      base.Execute(context);
      OperationContext.ExecuteEntityUpdates();
    }

    public override void Undo(IDocumentContext context)
    {
      // The queue is flushed again after undo, so that undo's queued updates reach the repository
      // as well.
      base.Undo(context);
      OperationContext.ExecuteEntityUpdates();
    }
  }
}
