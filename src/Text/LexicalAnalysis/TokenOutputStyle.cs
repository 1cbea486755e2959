/*
 * Names token output styles, with None at zero.
 */
namespace CysaTor.Text.LexicalAnalysis
{
	public enum TokenOutputStyle
	{
		None = 0,
		Term = 1,
		Symbols = 2,
	}
}
