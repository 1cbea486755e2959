/*
 * Undoable operation that takes ItemEntity's id out of the entity's reference list on execute and
 * adds it back on undo.
 */
using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
    public class RemoveEntityReferenceOperation<TEntity> : EntityReferenceListOperation<TEntity>
        where TEntity : class, IRepositoryEntity
    {
        protected override void ExecuteImpl(IDocumentContext context)
        {
            Remove();
        }

        protected override void UndoImpl(IDocumentContext context)
        {
            Insert();
        }
    }
}
