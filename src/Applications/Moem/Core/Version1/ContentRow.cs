namespace CysaTor.Applications.Moem.Core.Version1
{
	/// <summary>
	/// A row of content from the version 1 database. The creation time is kept as a string, exactly
	/// as stored.
	/// </summary>
	public class ContentRow
	{
		/// <summary>The identification number.</summary>
		public long Id;
		
		/// <summary>The creation time, in coordinated universal time (UTC).</summary>
		public string CreationTime;
		
		/// <summary>The version number.</summary>
		public long Version;
		
		/// <summary>The body text.</summary>
		public string Body;
	}
}
