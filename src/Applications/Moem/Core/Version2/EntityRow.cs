/*
 * Plain data holder with two public long fields, Id and TypeId, and no behavior.
 */
namespace CysaTor.Applications.Moem.Core.Version2
{
	public class EntityRow
	{
		public long Id;
		public long TypeId;
	}
}
