/*
 * Base class for undoable operations that put an entity into the repository or take it out.
 * Subclasses call the shared Insert and Delete helpers from execute and undo. Delete keeps the
 * instance the repository held, so a later Insert restores that same object.
 */
using System;

using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
    public abstract class EntityRepositoryOperation : UndoableOperationBase
    {
        protected EntityRepositoryOperation(Repository repository, IRepositoryEntity entity)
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

        public IRepositoryEntity Entity
        {
            get;
            private set;
        }

        public long EntityId
        {
            get
            {
                return (Entity != null) ? Entity.Id : 0;
            }
        }

        protected void Insert()
        {
            // Prefers the repository's current instance for this id and falls back to the stored
            // Entity when none is found. If the id already exists, the entity is updated rather
            // than inserted a second time.
            IRepositoryEntity entity = Repository.FindEntity<IRepositoryEntity>(EntityId) ?? Entity;
            if (entity != null)
            {
                if (Repository.ContainsEntity(entity.Id))
                {
                    Repository.UpdateEntity(entity);
                }
                else
                {
                    Repository.InsertEntity(entity);
                }
            }
        }

        protected void Delete()
        {
            // Does nothing when the id is no longer present.
            IRepositoryEntity entity = Repository.FindEntity<IRepositoryEntity>(EntityId);
            if (entity != null)
            {
                Repository.DeleteEntity(entity);
                // Replaces Entity with the removed instance, so the next Insert reinserts the
                // object that was actually deleted.
                Entity = entity;
            }
        }
    }
}
