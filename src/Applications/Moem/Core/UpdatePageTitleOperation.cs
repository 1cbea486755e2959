/*
 * An undoable operation that recomputes a page's title with the UI's MakePageTitle. Execute and
 * undo run the same recomputation against the page as the repository currently holds it.
 */
using System;

using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
	public class UpdatePageTitleOperation : UndoableOperationBase
	{
		public UpdatePageTitleOperation(Repository repository, Page page)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			if (page == null)
			{
				throw new ArgumentNullException("page");
			}

			this.Repository = repository;
			this.Page = page;
		}

		public Repository Repository { get; private set; }
		public Page Page { get; private set; }

		protected override void ExecuteImpl(IDocumentContext context)
		{
			UpdatePageTitle();
		}

		protected override void UndoImpl(IDocumentContext context)
		{
			UpdatePageTitle();
		}

		void UpdatePageTitle()
		{
			// The page is fetched again by id, and the page found is the one retitled. If no page
			// with that id is found, nothing happens.
			Page page = Repository.FindEntity<Page>(Page.Id);

			if (page != null)
			{
				page.Title = Repository.UI.MakePageTitle(page);
			}
		}
	} // UpdatePageTitleOperation
} // CysaTor.Applications.Moem.Core
