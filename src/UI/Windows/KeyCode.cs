namespace CysaTor.UI.Windows
{
	/// <summary>
	/// Values are the Win32 virtual-key codes of the same keys.
	/// </summary>
	public enum KeyCode
	{
		Unknown = 0,
		Tab = 9,
		Enter = 13,
		Shift = 16,
		Control = 17,
		Alt = 18,
		Space = 32,
		PageUp = 33,
		PageDown = 34,
		End = 35,
		Home = 36,
		ArrowLeft = 37,
		ArrowUp = 38,
		ArrowRight = 39,
		ArrowDown = 40,
		Insert = 45,
		B = 66,
		E = 69,
		H = 72,
		J = 74,
		K = 75,
		L = 76,
		N = 78,
	}
}
