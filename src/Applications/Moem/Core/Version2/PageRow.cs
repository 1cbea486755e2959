/*
 * Plain data holder for a page: times as raw strings, flags, name and title, and the list of its
 * node ids.
 */
using System.Collections.Generic;

namespace CysaTor.Applications.Moem.Core.Version2
{
	public class PageRow
	{
		public long Id;
		public string CreationTime;
		public string ModificationTime;
		public bool ReadOnly;
		public string Name;
		public string Title;
		public bool Pinned;
		public List<long> NodeIds;

		/// <summary>
		/// NodeIds starts empty rather than null.
		/// </summary>
		public PageRow()
		{
			NodeIds = new List<long>();
		}
	}
}
