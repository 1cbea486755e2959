using System;
using System.Runtime.Serialization;

namespace CysaTor.Applications.Moem.Core
{
    /// <summary>
    /// Represents an error during the operation of a repository document.
    /// </summary>
    [Serializable()]
    public class RepositoryDocumentException : Exception
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryDocumentException" /> class.
        /// </summary>
        public RepositoryDocumentException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryDocumentException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public RepositoryDocumentException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryDocumentException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
        public RepositoryDocumentException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryDocumentException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"></see> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// The <paramref name="info" /> parameter is a null reference (<see langword="Nothing" /> in
        /// Visual Basic).
        /// </para>
        /// </exception>
        protected RepositoryDocumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
