/*
 * Names the kind of change an observable collection reports, with None at zero.
 */
namespace CysaTor.Collections
{
	public enum ObservableCollectionChangeAction
	{
		None = 0,
		Clear = 1,
		Insert = 2,
		Replace = 3,
		Remove = 4,
	}
}
