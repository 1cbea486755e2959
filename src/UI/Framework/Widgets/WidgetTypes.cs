/*
 * Defines widget enums for list view header behaviour, scroll and stack orientation and stack
 * sizing. It also declares delegates that act on a list view item or create a text block box.
 */
namespace CysaTor.UI.Framework.Widgets
{
	public enum ListViewColumnHeaderStyle
	{
		None = 0,
		Clickable = 1,
		Nonclickable = 2,
	}
	
	public delegate void ListViewItemSelector (ListViewItem item);
	
	public enum ScrollOrientation
	{
		Unknown = 0,
		Horizontal = 1,
		Vertical = 2,
	}
	
	public enum StackOrientation
	{
		Unknwon = 0,
		Horizontal = 1,
		Vertical = 2,
	}
	
	public enum StackStyle
	{
		Unknown = 0,
		Fixed = 1,
		Flexible = 2,
	}
	
	public delegate TextBlockBoxBase TextBlockActivator ();
}
