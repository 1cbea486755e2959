/*
 * Describes a stored page: its times, name, title, pinned and read-only flags, and the ids of the
 * nodes on it. The static comparers sort pages by creation time, by modification time, by display
 * name or by pinned state. CreateCopy duplicates a page with a separate node id list. Insert,
 * Update and Delete check for a null repository and then pass the page to the matching repository
 * method.
 */
using System;
using System.Collections.Generic;

using CysaTor.Collections;
using CysaTor.Entities;

namespace CysaTor.Applications.Moem.Core
{
	public class Page : ICloneable<Page>, IRepositoryEntity
	{
		public Page()
		{
			this.NodeIds = new List<long>();
		}

		#region IRepositoryEntity Members

		public long Id { get; set; }

		public DateTime? CreationTime { get; set; }
		public DateTime? ModificationTime { get; set; }
		public bool ReadOnly { get; set; }

		string name;
		public string Name
		{
			// Name and Title read back as empty, never null, even after being set to null.
			get { return this.name ?? string.Empty; }
			set { this.name = value; }
		}

		string title;
		public string Title
		{
			get { return this.title ?? string.Empty; }
			set { this.title = value; }
		}

		public bool Pinned { get; set; }
		/// <summary>
		/// The list is created in the constructor and can be edited but not replaced.
		/// </summary>
		public IList<long> NodeIds { get; private set; }

		#endregion

		#region Page Members

		public static int CompareByCreationTime(Page item1, Page item2)
		{
			int result;

			if (ComparisonHelper.CompareObjectReference(item1, item2, out result))
			{
				return result;
			}

			// A missing creation time compares as DateTime.MinValue, so such pages sort before
			// pages that have a time.
			return DateTime.Compare(item1.CreationTime.GetValueOrDefault(), item2.CreationTime.GetValueOrDefault());
		}

		public static int CompareByModificationTime(Page item1, Page item2)
		{
			int result;

			if (ComparisonHelper.CompareObjectReference(item1, item2, out result))
			{
				return result;
			}

			// A page that has never been modified falls back to its creation time.
			DateTime? time1 = item1.ModificationTime ?? item1.CreationTime;
			DateTime? time2 = item2.ModificationTime ?? item2.CreationTime;

			return DateTime.Compare(time1.GetValueOrDefault(), time2.GetValueOrDefault());
		}

		public static int CompareByTitle(Page item1, Page item2)
		{
			int result;

			if (ComparisonHelper.CompareObjectReference(item1, item2, out result))
			{
				return result;
			}

			// Name is used when it is non-empty, Title otherwise. The comparison is ordinal, so
			// "Zeta" sorts before "alpha".
			string title1 = (!string.IsNullOrEmpty(item1.Name) ? item1.Name : item1.Title);
			string title2 = (!string.IsNullOrEmpty(item2.Name) ? item2.Name : item2.Title);

			return string.CompareOrdinal(title1, title2);
		}

		public static int CompareByPinned(Page item1, Page item2)
		{
			int result;

			if (ComparisonHelper.CompareObjectReference(item1, item2, out result))
			{
				return result;
			}

			bool pinned1 = item1.Pinned;
			bool pinned2 = item2.Pinned;

			// Pinned pages sort first; two pinned or two unpinned pages compare equal, leaving
			// their order within each group to the sort.
			if (pinned1 && !pinned2)
			{
				return -1;
			}
			else if (!pinned1 && pinned2)
			{
				return +1;
			}

			return 0;
		}

		#endregion

		#region ICloneable<Page> Members

		public Page CreateCopy()
		{
			Page page = new Page
			{
				Id = this.Id,
				CreationTime = this.CreationTime,
				ModificationTime = this.ModificationTime,
				ReadOnly = this.ReadOnly,
				name = this.name,
				title = this.title,
				Pinned = this.Pinned
			};

			// The copy's NodeIds is the new list made by its constructor, filled from this page's
			// ids, so the two lists are separate.
			CollectionHelper.CopyTo(page.NodeIds, this.NodeIds);

			return page;
		}

		#endregion

		#region IRepositoryEntity Members

		public void Insert(Repository repository)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			repository.InsertPage(this);
		}

		public void Update(Repository repository)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			repository.UpdatePage(this);
		}

		public void Delete(Repository repository)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			repository.DeletePage(this);
		}

		#endregion
	} // Page
} // CysaTor.Applications.Moem.Core
