/*
 * Undoable operation that changes an id-valued reference property of an entity. Execute stores
 * NewValueEntity's id through Setter, and undo restores the saved OldValue id. The entity is
 * looked up by id on each run, and nothing happens when that lookup yields null or Setter is
 * unset.
 */
using System;

using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
    public class ChangeEntityReferencePropertyOperation<TEntity> : UndoableOperationBase
        where TEntity : class, IRepositoryEntity
    {
        public ChangeEntityReferencePropertyOperation(Repository repository, TEntity entity)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            Repository = repository;
            Entity = entity;
        }

        public Repository Repository
        {
            get;
            private set;
        }

        public TEntity Entity
        {
            get;
            private set;
        }

        /// <summary>
        /// The old value is kept as a raw id supplied by the caller, while the new value is held as
        /// an entity and turned into its id only when execute runs.
        /// </summary>
        public long OldValue
        {
            get;
            set;
        }

        public IEntity NewValueEntity
        {
            get;
            set;
        }

        public PropertyValueSetter<TEntity, long> Setter
        {
            get;
            set;
        }

        protected override void ExecuteImpl(IDocumentContext context)
        {
            TEntity entity = Repository.FindEntity<TEntity>(Entity.Id);
            PropertyValueSetter<TEntity, long> setter = Setter;
            IEntity newValueEntity = NewValueEntity;
            if (entity != null && setter != null)
            {
                // A null NewValueEntity stores 0 in place of an id.
                setter(entity, (newValueEntity != null) ? newValueEntity.Id : 0);
            }
        }

        protected override void UndoImpl(IDocumentContext context)
        {
            TEntity entity = Repository.FindEntity<TEntity>(Entity.Id);
            PropertyValueSetter<TEntity, long> setter = Setter;
            if (entity != null && setter != null)
            {
                setter(entity, OldValue);
            }
        }
    }
}
