/*
 * Tracks which list column is sorted and in which direction, raising OrderChanged whenever either
 * changes. Setting ColumnIndex to the column already chosen flips the direction, while a new
 * column starts ascending.
 */
using System;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
	internal class ListViewSorter
	{
		public event EventHandler OrderChanged;


		public int ColumnIndex
		{
			get { return columnIndex; }
			set
			{
				// Re-selecting the same column toggles: Descending becomes Ascending, anything
				// else becomes Descending, and the Sorting setter raises the event.
				if(value == columnIndex)
				{
					ListViewSortOrder order = Sorting;
					switch(order)
					{
						case ListViewSortOrder.Descending:
							Sorting = ListViewSortOrder.Ascending;
							break;

						default:
							Sorting = ListViewSortOrder.Descending;
							break;
					}
				}
				else
				{
					columnIndex = value;
					sorting     = ListViewSortOrder.Ascending;
					OnOrderChanged(EventArgs.Empty);
				}
			}
		}

		public ListViewSortOrder Sorting
		{
			get { return sorting; }
			set
			{
				if(value != sorting)
				{
					sorting = value;
					OnOrderChanged(EventArgs.Empty);
				}
			}
		}

		protected virtual void OnOrderChanged(EventArgs e) { if(OrderChanged != null) OrderChanged(this, e); }


		private int columnIndex;
		private ListViewSortOrder sorting;
	}
}
