/*
 * Exception for profile errors. XmlProfile.Read throws it when the document has no profile root
 * and wraps XML parse failures in it.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CysaTor.IO.Profile {
	[Serializable]
	public class ProfileException : Exception {
		public ProfileException() {
		}
		
		public ProfileException(string message) : base(message) {
		}
		
		public ProfileException(string message, Exception inner) : base(message, inner) {
		}
		
		/// <summary>
		/// Lets a serialized instance be reconstructed.
		/// </summary>
		protected ProfileException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
