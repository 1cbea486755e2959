/*
 * Names a list view sort direction, with Unknown at zero.
 */
namespace CysaTor.Applications.Moem.UI.WindowsForms
{
	internal enum ListViewSortOrder
	{
		Unknown = 0,
		Ascending = 1,
		Descending = 2,
	}
}
