/*
 * Contract for loading an IProfile and saving it back.
 */
namespace CysaTor.IO.Profile
{
	public interface IProfileSerializer
	{
		void Load (IProfile profile);
		
		void Save (IProfile profile);
	}
}
