/*
 * Undoable operation that removes an entity from the repository on execute and puts it back on
 * undo, using the base class helpers that keep the removed instance for restoring.
 */
using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
    public class DeleteEntityOperation : EntityRepositoryOperation
    {
        public DeleteEntityOperation(Repository repository, IRepositoryEntity entity)
            : base(repository, entity)
        {
        }

        protected override void ExecuteImpl(IDocumentContext context)
        {
            Delete();
        }

        protected override void UndoImpl(IDocumentContext context)
        {
            Insert();
        }
    }
}
