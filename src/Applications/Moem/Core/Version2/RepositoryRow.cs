/*
 * Plain data holder with a long Id, a creation time string and a Name, with no behavior.
 */
namespace CysaTor.Applications.Moem.Core.Version2
{
	public class RepositoryRow
	{
		public long Id;
		public string CreationTime;
		public string Name;
	}
}
