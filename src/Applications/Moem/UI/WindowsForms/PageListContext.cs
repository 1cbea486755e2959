/*
 * Keeps two ordered lists of page ids for a repository: every page sorted by PageComparison, and
 * the subset whose title matches the filter text, with pinned pages always included. Setting the
 * repository, the comparison or the filter text, or any repository page-list, page-update or
 * current-page event, reruns UpdatePageList through a LockableAction. SuspendUpdate and
 * ResumeUpdate forward to its Suspend and Resume. Both lists are refilled in place and exposed
 * read-only, then PageListChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CysaTor.Applications.Moem.Core;
using CysaTor.Collections;
using CysaTor.Text;
using CysaTor.UI;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
	internal class PageListContext
	{
		public PageListContext()
		{
			pageListUpdater = new LockableAction(UpdatePageList);
			pageFilter      = new SearchTextFilter{CaseSensitive = false};

			// The read-only wrappers view these same lists, so clearing and refilling them changes
			// what callers see without replacing the wrapper objects.
			pageIdList = new List<long>();
			PageIdList = new ReadOnlyCollection<long>(pageIdList);

			filteredPageIdList = new List<long>();
			FilteredPageIdList = new ReadOnlyCollection<long>(filteredPageIdList);
		}

		public event EventHandler PageListChanged;

		public Repository Repository
		{
			get { return repository; }
			set
			{
				if(value != repository)
				{
					// Unsubscribe from the old repository first so its events no longer trigger
					// updates once it is replaced.
					if(repository != null)
					{
						repository.PageListChanged                 -= Repository_PageListChanged;
						repository.PageUpdated                     -= Repository_PageUpdated;
						repository.View.CurrentPageChanged -= RepositoryView_CurrentPageChanged;
					}

					repository = value;

					if(repository != null)
					{
						repository.PageListChanged                 += Repository_PageListChanged;
						repository.PageUpdated                     += Repository_PageUpdated;
						repository.View.CurrentPageChanged += RepositoryView_CurrentPageChanged;
					}

					pageListUpdater.Execute();
				}
			}
		}

		public System.Comparison<Page> PageComparison
		{
			get { return pageComparison; }
			set
			{
				if(value != pageComparison)
				{
					pageComparison = value;
					pageListUpdater.Execute();
				}
			}
		}

		public string PageFilterText
		{
			get { return pageFilter.SearchText; }
			set
			{
				// The comparison is ordinal, so a change in case alone still triggers a rebuild
				// even though matching ignores case.
				if(String.Equals(value, pageFilter.SearchText, StringComparison.Ordinal) == false)
				{
					pageFilter.SearchText = value;
					pageListUpdater.Execute();
				}
			}
		}

		public ReadOnlyCollection<long> PageIdList { get; private set; }
		public ReadOnlyCollection<long> FilteredPageIdList { get; private set; }


		private IList<Page> CurrentPageList
		{
			get
			{
				if(repository != null)
				{
					// Pages come from CacheAll, and the capacity is presized from PageCount.
					// Without a comparison they stay in CacheAll order.
					List<Page> pageList = new List<Page>((int) repository.PageCount);
					pageList.AddRange(repository.CacheAll<Page>());
					if(pageComparison != null)
						pageList.Sort(pageComparison);

					return pageList;
				}
				// With no repository, UpdatePageList leaves both lists empty.
				return null;
			}
		}

		public void SuspendUpdate()
		{
			pageListUpdater.Suspend();
		}

		public void ResumeUpdate()
		{
			pageListUpdater.Resume();
		}

		protected virtual void OnPageListChanged(EventArgs e) { if(PageListChanged != null) PageListChanged(this, e); }

		private void UpdatePageList()
		{
			pageIdList.Clear();
			filteredPageIdList.Clear();

			IList<Page> pageList = CurrentPageList;
			if(pageList != null && pageList.Count > 0)
			{
				pageIdList.AddRange(pageList.Convert(delegate(Page page) { return page.Id; }));

				// When the filter is not ready, the filtered list is simply a copy of the full
				// list.
				if(pageFilter.IsReady)
				{
					// FindAll keeps the sorted order. A pinned page passes whatever its title.
					filteredPageIdList.AddRange(
						pageList.FindAll(page => page.Pinned || pageFilter.Matches(page.Title)).Convert(page => page.Id));
				}
				else
				{
					filteredPageIdList.AddRange(pageIdList);
				}
			}

			// Raised even when the lists ended up empty, so listeners also see a cleared
			// repository.
			OnPageListChanged(EventArgs.Empty);
		}

		private void Repository_PageListChanged(object sender, EventArgs e) { pageListUpdater.Execute(); }
		private void Repository_PageUpdated(object sender, EntityEventArgs e) { pageListUpdater.Execute(); }
		private void RepositoryView_CurrentPageChanged(object sender, EventArgs e) { pageListUpdater.Execute(); }


		private LockableAction pageListUpdater;
		private SearchTextFilter pageFilter;
		private List<long> pageIdList;
		private List<long> filteredPageIdList;
		private Repository repository;
		private System.Comparison<Page> pageComparison;
	}
}
