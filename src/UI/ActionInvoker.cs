/*
 * A parameterless, void-returning delegate for passing actions.
 */
namespace CysaTor.UI
{
	public delegate void ActionInvoker ();
}
