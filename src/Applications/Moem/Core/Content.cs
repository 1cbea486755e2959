/*
 * Repository entity holding one versioned text body, together with its id, creation time, version
 * number and the id of the entry that contains it. Insert, Update and Delete check for null and
 * then pass the object to the matching Repository method. CreateCopy builds a field-by-field
 * duplicate.
 */
using System;

namespace CysaTor.Applications.Moem.Core
{
    public class Content : ICloneable<Content>, IRepositoryEntity
    {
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

        public int Version
        {
            get;
            set;
        }

        /// <summary>
        /// Reads as an empty string when nothing or null was assigned, although the backing field
        /// keeps the null.
        /// </summary>
        public string Body
        {
            get
            {
                return body ?? String.Empty;
            }
            set
            {
                body = value;
            }
        }

        public long ContainingEntryId
        {
            get;
            set;
        }

        /// <summary>
        /// Copies the backing field rather than Body, so a null body stays null in the copy instead
        /// of becoming an empty string.
        /// </summary>
        public Content CreateCopy()
        {
            Content copy = new Content
                {
                    Id = Id,
                    CreationTime = CreationTime,
                    Version = Version,
                    body = body,
                    ContainingEntryId = ContainingEntryId
                };
            return copy;
        }

        public void Insert(Repository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            repository.InsertContent(this);
        }

        public void Update(Repository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            repository.UpdateContent(this);
        }

        public void Delete(Repository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            repository.DeleteContent(this);
        }

        private string body;
    }
}
