/*
 * Provides delegates that read, write and create untyped row objects for SQLite storage. It also
 * defines the column value kinds, from Boolean to Blob, with Unknown at zero.
 */
namespace CysaTor.Data.SQLite.Storage
{
	public delegate TValue ColumnValueGetter<TValue> (object row);
	
	public delegate void ColumnValueSetter<TValue> (object row, TValue value);
	
	public enum ColumnValueType
	{
		Unknown = 0,
		Boolean = 1,
		Integer = 2,
		Real = 3,
		Text = 4,
		Blob = 5,
	}
	
	public delegate object RowActivator ();
}
