/*
 * Names a message entry icon: none, information or error.
 */
namespace CysaTor.WindowsForms
{
	public enum MessageEntryIcon
	{
		None = 0,
		Information = 1,
		Error = 2,
	}
}
