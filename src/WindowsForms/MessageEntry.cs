using System;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// One message of the message log: when it was made, its icon and its text.
	/// </summary>
	public class MessageEntry
	{
		public DateTime CreationTime
		{
			get;
			set;
		}

		public MessageEntryIcon Icon
		{
			get;
			set;
		}

		public string Body
		{
			get
			{
				return body ?? String.Empty;
			}
			set
			{
				body = value;
			}
		}

		private string body;
	}
}
