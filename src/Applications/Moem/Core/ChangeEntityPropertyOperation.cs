/*
 * Undoable operation that sets one property of a repository entity through a setter delegate
 * supplied by the caller. Execute applies NewValue and undo applies OldValue. The caller must fill
 * OldValue, NewValue and Setter before running it, because the operation never reads the current
 * value itself. Each run looks the entity up again by id, so it acts on whatever object the
 * repository holds for that id at that moment.
 */
using System;

using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
    public class ChangeEntityPropertyOperation<TEntity, TValue> : UndoableOperationBase
        where TEntity : class, IRepositoryEntity
    {
        public ChangeEntityPropertyOperation(Repository repository, TEntity entity)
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

        public TValue OldValue
        {
            get;
            set;
        }

        public TValue NewValue
        {
            get;
            set;
        }

        public PropertyValueSetter<TEntity, TValue> Setter
        {
            get;
            set;
        }

        protected override void ExecuteImpl(IDocumentContext context)
        {
            // If the lookup yields null or Setter is unset, execute silently does nothing.
            TEntity entity = Repository.FindEntity<TEntity>(Entity.Id);
            PropertyValueSetter<TEntity, TValue> setter = Setter;
            if (entity != null && setter != null)
            {
                setter(entity, NewValue);
            }
        }

        protected override void UndoImpl(IDocumentContext context)
        {
            TEntity entity = Repository.FindEntity<TEntity>(Entity.Id);
            PropertyValueSetter<TEntity, TValue> setter = Setter;
            if (entity != null && setter != null)
            {
                setter(entity, OldValue);
            }
        }
    }
}
