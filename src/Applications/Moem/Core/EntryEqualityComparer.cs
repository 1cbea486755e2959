/*
 * Equality for Entry that looks only at id and creation time, the latter compared through
 * DateTimeHelper. Modification time, the read-only flag, the version and both id lists are
 * ignored, so entries with different contents can still compare equal. The hash uses the id alone,
 * which stays consistent with Equals.
 */
using System.Collections.Generic;

namespace CysaTor.Applications.Moem.Core
{
    public class EntryEqualityComparer : IEqualityComparer<Entry>
    {
        public static EntryEqualityComparer Instance
        {
            get
            {
                return instance;
            }
        }

        public bool Equals(Entry x, Entry y)
        {
            int code;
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

            return true;
        }

        public int GetHashCode(Entry obj)
        {
            return (obj != null) ? obj.Id.GetHashCode() : 0;
        }

        private static readonly EntryEqualityComparer instance = new EntryEqualityComparer();
    }
}
