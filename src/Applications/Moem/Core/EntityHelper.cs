/*
 * Comparison function that orders entities by ascending id, shaped for use as a sort delegate.
 */
namespace CysaTor.Applications.Moem.Core
{
    public static class EntityHelper
    {
        public static int CompareById(IEntity item1, IEntity item2)
        {
            int result;
            // Reference and null cases are settled here, before Id is read.
            if (ComparisonHelper.CompareObjectReference(item1, item2, out result))
            {
                return result;
            }

            long id1 = item1.Id;
            long id2 = item2.Id;
            // Comparing instead of subtracting keeps the result correct for any long values; ids 2
            // and 9 give -1.
            return (id1 < id2) ? -1 : ((id1 > id2) ? 1 : 0);
        }
    }
}
