/*
 * Defines text enums for line endings and serializer formats, plus a string-matching filter
 * contract with a readiness flag.
 */
namespace CysaTor.Text
{
	public enum EndOfLine
	{
		Unknown = 0,
		LineFeed = 1,
		CarriageReturn = 2,
		/// <summary>
		/// This member names the two-character pair, a carriage return followed by a line feed.
		/// </summary>
		CarriageReturnAndLineFeed = 3,
	}
	
	public interface ITextFilter
	{
		bool IsReady { get; }
		
		bool Matches (string source);
	}
	
	public enum SerializerBooleanFormat
	{
		Unknown = 0,
		Normal = 1,
		Xml = 2,
	}
	
	public enum SerializerByteArrayFormat
	{
		Unknown = 0,
		Hexadecimal = 1,
		HexadecimalSpacing = 2,
		HexadecimalSmall = 3,
		HexadecimalSmallSpacing = 4,
	}
	
	public enum SerializerByteFormat
	{
		Unknown = 0,
		Normal = 1,
		Hexadecimal = 2,
		HexadecimalSmall = 3,
	}
}
