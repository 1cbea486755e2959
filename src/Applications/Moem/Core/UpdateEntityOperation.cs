/*
 * Undoable operation that passes an entity's current repository instance through the operation
 * context's UpdateEntity. Execute and undo do exactly the same thing: both fetch the entity again
 * by id and update it. The operation stores no before or after values, so whatever state the
 * repository object holds at that moment is what gets written. If the id is no longer found,
 * nothing happens.
 */
using System;

using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
    public class UpdateEntityOperation : UndoableOperationBase
    {
        public UpdateEntityOperation(RepositoryOperationContext operationContext, IRepositoryEntity entity)
        {
            if (operationContext == null)
            {
                throw new ArgumentNullException("operationContext");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            OperationContext = operationContext;
            Entity = entity;
        }

        public RepositoryOperationContext OperationContext
        {
            get;
            private set;
        }

        public IRepositoryEntity Entity
        {
            get;
            private set;
        }

        protected override void ExecuteImpl(IDocumentContext context)
        {
            UpdateCurrentEntity();
        }

        protected override void UndoImpl(IDocumentContext context)
        {
            UpdateCurrentEntity();
        }

        private void UpdateCurrentEntity()
        {
            IRepositoryEntity current = OperationContext.Repository.FindEntity<IRepositoryEntity>(Entity.Id);
            if (current != null)
            {
                OperationContext.UpdateEntity(current);
            }
        }
    }
}
