/*
 * Undoable operation that adds an entity to the repository on execute, or updates it if the id is
 * already present, and removes it again on undo.
 */
using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
    public class InsertEntityOperation : EntityRepositoryOperation
    {
        public InsertEntityOperation(Repository repository, IRepositoryEntity entity)
            : base(repository, entity)
        {
        }

        protected override void ExecuteImpl(IDocumentContext context)
        {
            Insert();
        }

        protected override void UndoImpl(IDocumentContext context)
        {
            Delete();
        }
    }
}
