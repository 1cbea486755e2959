/*
 * Plain data holder of long ids and X/Y coordinates plus a Style string, with no behavior.
 */
namespace CysaTor.Applications.Moem.Core.Version2
{
	public class EntryNodeRow
	{
		public long Id;
		public long X;
		public long Y;
		public long ContainingPageId;
		public long EntryId;
		public long ContentId;
		public string Style;
	}
}
