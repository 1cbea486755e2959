/*
 * Field-by-field equality for Content, comparing id, creation time (through DateTimeHelper),
 * version, body text (ordinal) and containing entry id. The hash uses only the id. That stays
 * consistent with Equals, because two instances that compare equal always share an id.
 */
using System;
using System.Collections.Generic;

namespace CysaTor.Applications.Moem.Core
{
    public class ContentEqualityComparer : IEqualityComparer<Content>
    {
        public static ContentEqualityComparer Instance
        {
            get
            {
                return instance;
            }
        }

        public bool Equals(Content x, Content y)
        {
            int code;
            // The reference and null cases are settled first; when the helper decides, a code of 0
            // means equal.
            if (ComparisonHelper.CompareObjectReference(x, y, out code))
            {
                return (code == 0);
            }

            if (x.Id != y.Id)
            {
                return false;
            }

            if (!DateTimeHelper.EqualsByYmdHms(x.CreationTime, y.CreationTime))
            {
                return false;
            }

            if (x.Version != y.Version)
            {
                return false;
            }

            // Compares through Body, not the field, so a null body equals an empty one.
            if (!String.Equals(x.Body, y.Body, StringComparison.Ordinal))
            {
                return false;
            }

            if (x.ContainingEntryId != y.ContainingEntryId)
            {
                return false;
            }

            return true;
        }

        public int GetHashCode(Content obj)
        {
            return (obj != null) ? obj.Id.GetHashCode() : 0;
        }

        private static readonly ContentEqualityComparer instance = new ContentEqualityComparer();
    }
}
