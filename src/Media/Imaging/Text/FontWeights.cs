namespace CysaTor.Media.Imaging.Text
{
	/// <summary>
	/// Weights on the usual 100 to 900 scale, as IFont.Weight takes them.
	/// </summary>
	public static class FontWeights
	{
		public const int Normal = 400;
		
		public const int Bold = 700;
	}
}
