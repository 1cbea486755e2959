/*
 * Plain data holder for an entry: times kept as raw strings, a read-only flag, a content version
 * number and two lists of long ids.
 */
using System.Collections.Generic;

namespace CysaTor.Applications.Moem.Core.Version2
{
	public class EntryRow
	{
		public long Id;
		public string CreationTime;
		public string ModificationTime;
		public bool ReadOnly;
		public long LastContentVersion;
		public List<long> ContentIds;
		public List<long> ReferencedNodeIds;

		/// <summary>
		/// Both lists start empty rather than null, so a reader can add ids right away.
		/// </summary>
		public EntryRow()
		{
			ContentIds = new List<long>();
			ReferencedNodeIds = new List<long>();
		}
	}
}
