/*
 * Plain data holder pairing a long Id with a string Name, with no behavior.
 */
namespace CysaTor.Applications.Moem.Core.Version2
{
	public class EntityTypeRow
	{
		public long Id;
		public string Name;
	}
}
