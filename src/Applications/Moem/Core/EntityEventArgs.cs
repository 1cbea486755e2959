/*
 * Event data carrying only the id of the entity an event concerns.
 */
using System;

namespace CysaTor.Applications.Moem.Core
{
    public class EntityEventArgs : EventArgs
    {
        public EntityEventArgs(long id)
        {
            Id = id;
        }

        public long Id
        {
            get;
            private set;
        }
    }
}
