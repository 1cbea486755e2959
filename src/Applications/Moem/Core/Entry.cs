/*
 * Repository entity for an entry. It holds an id, creation and modification times, a read-only
 * flag, the last content version number, and two id lists: content ids and referenced node ids.
 * Both lists are created in the constructor and cannot be replaced, only edited in place.
 * CreateCopy copies the scalar fields and fills the copy's own new list instances through
 * CollectionHelper.CopyTo, so two entries never share a list object. Insert, Update and Delete
 * check for null and then pass the entry to the matching Repository method.
 */
using System;
using System.Collections.Generic;

using CysaTor.Collections;

namespace CysaTor.Applications.Moem.Core
{
    public class Entry : ICloneable<Entry>, IRepositoryEntity
    {
        public Entry()
        {
            ContentIds = new List<long>();
            ReferencedNodeIds = new List<long>();
        }

        public long Id
        {
            get;
            set;
        }

        public DateTime? CreationTime
        {
            get;
            set;
        }

        public DateTime? ModificationTime
        {
            get;
            set;
        }

        public bool ReadOnly
        {
            get;
            set;
        }

        public int LastContentVersion
        {
            get;
            set;
        }

        /// <summary>
        /// The private setter fixes the list object for the entry's lifetime; callers change only
        /// its contents.
        /// </summary>
        public IList<long> ContentIds
        {
            get;
            private set;
        }

        public IList<long> ReferencedNodeIds
        {
            get;
            private set;
        }

        public Entry CreateCopy()
        {
            Entry copy = new Entry
                {
                    Id = Id,
                    CreationTime = CreationTime,
                    ModificationTime = ModificationTime,
                    ReadOnly = ReadOnly,
                    LastContentVersion = LastContentVersion
                };
            // The copy's lists come from its own constructor, so they are separate objects from
            // this entry's lists.
            CollectionHelper.CopyTo(copy.ContentIds, ContentIds);
            CollectionHelper.CopyTo(copy.ReferencedNodeIds, ReferencedNodeIds);
            return copy;
        }

        public void Insert(Repository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            repository.InsertEntry(this);
        }

        public void Update(Repository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            repository.UpdateEntry(this);
        }

        public void Delete(Repository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            repository.DeleteEntry(this);
        }
    }
}
