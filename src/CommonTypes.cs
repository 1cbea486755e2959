/*
 * Holds a byte order enum, a generic copy contract and a parameterless lock callback.
 */
namespace CysaTor
{
	public enum ByteOrder
	{
		Unknown = 0,
		BigEndian = 1,
		LittleEndian = 2,
	}
	
	public interface ICloneable<T> where T : class
	{
		T CreateCopy ();
	}
	
	public delegate void LockMethodInvoker ();
}
