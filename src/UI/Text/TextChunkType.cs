/*
 * Sorts a run of text into tab, whitespace or word, with Unknown at zero.
 */
namespace CysaTor.UI.Text
{
	public enum TextChunkType
	{
		Unknown = 0,
		Tab = 1,
		Whitespace = 2,
		Word = 3,
	}
}
