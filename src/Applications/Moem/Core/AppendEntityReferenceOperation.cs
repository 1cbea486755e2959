/*
 * Undoable operation that adds ItemEntity's id to the entity's reference list on execute and
 * removes it again on undo.
 */
using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
    public class AppendEntityReferenceOperation<TEntity> : EntityReferenceListOperation<TEntity>
        where TEntity : class, IRepositoryEntity
    {
        protected override void ExecuteImpl(IDocumentContext context)
        {
            Insert();
        }

        protected override void UndoImpl(IDocumentContext context)
        {
            Remove();
        }
    }
}
