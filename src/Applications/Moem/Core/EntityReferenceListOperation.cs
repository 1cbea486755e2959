/*
 * Base class for undoable operations that add or remove one id in a list of ids held by an entity.
 * Subclasses call Insert or Remove. Both fetch the entity again from Repository by Entity's id,
 * get its list through ListSelector, and edit that list in place, so edits reach the entity only
 * if the selector returns the entity's own list. The caller sets all four properties after
 * construction. A missing Repository, Entity or ListSelector, a vanished entity, or a null list
 * raises InvalidOperationException. A null ItemEntity makes both helpers do nothing.
 */
using System;
using System.Collections.Generic;

using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
    public abstract class EntityReferenceListOperation<TEntity> : UndoableOperationBase
        where TEntity : class, IRepositoryEntity
    {
        public Repository Repository
        {
            get;
            set;
        }

        public TEntity Entity
        {
            get;
            set;
        }

        public ReferenceListSelector<TEntity> ListSelector
        {
            get;
            set;
        }

        public IRepositoryEntity ItemEntity
        {
            get;
            set;
        }

        protected TEntity CurrentEntity
        {
            get
            {
                if (Repository == null)
                {
                    throw new InvalidOperationException("Repository property value must be a non-null object.");
                }

                if (Entity == null)
                {
                    throw new InvalidOperationException("Entity property value must be a non-null object.");
                }

                TEntity result = Repository.FindEntity<TEntity>(Entity.Id);
                if (result == null)
                {
                    throw new InvalidOperationException("The entity is missing.");
                }

                return result;
            }
        }

        protected IList<long> CurrentIdList
        {
            get
            {
                if (ListSelector == null)
                {
                    throw new InvalidOperationException("IdListSelector property value must be a non-null object.");
                }

                IList<long> result = ListSelector(CurrentEntity);
                if (result == null)
                {
                    throw new InvalidOperationException("The id list is missing.");
                }

                return result;
            }
        }

        protected void Insert()
        {
            if (ItemEntity == null)
            {
                return;
            }

            IList<long> idList = CurrentIdList;
            // Skips duplicates, so running Insert when the id is already present still leaves a
            // single copy.
            if (!idList.Contains(ItemEntity.Id))
            {
                idList.Add(ItemEntity.Id);
            }
        }

        protected void Remove()
        {
            if (ItemEntity == null)
            {
                return;
            }

            IList<long> idList = CurrentIdList;
            // Removes only the first occurrence; an absent id leaves the list unchanged.
            idList.Remove(ItemEntity.Id);
        }
    }
}
