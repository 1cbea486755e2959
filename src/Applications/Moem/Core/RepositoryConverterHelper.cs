/*
 * Compares repository converters by NewVersion, in ascending order.
 */
namespace CysaTor.Applications.Moem.Core
{
  /// <summary>
  /// Provides helper methods for working with <see cref="IRepositoryConverter"/>
  /// instances.
  /// </summary>
  public static class RepositoryConverterHelper
  {
    public static int CompareByNewVersion(IRepositoryConverter item1,
      IRepositoryConverter item2)
    {
      int comparison;
      // When the reference check settles the result, it is returned without reading NewVersion.
      if (ComparisonHelper.CompareObjectReference(item1, item2,
        out comparison))
      {
        return comparison;
      }

      var left = item1.NewVersion;
      var right = item2.NewVersion;
      if (left < right) return -1;
      if (left > right) return 1;
      return 0;
    }
  }
}
