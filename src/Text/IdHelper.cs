namespace CysaTor.Text {
	/// <summary>
	/// Identifiers are written as invariant decimal numbers; text that is not a number reads as
	/// zero, which means no identifier.
	/// </summary>
	public static class IdHelper {
		public static long DecodeId(string text) {
			return Serializer.DecodeInt64(text);
		}

		public static string EncodeId(long value) {
			return Serializer.EncodeInt64(value);
		}
	}
}
