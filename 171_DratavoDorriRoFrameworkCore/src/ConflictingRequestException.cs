namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Thrown when a request conflicts with the current state, such as a participant already in another session.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ConflictingRequestException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConflictingRequestException"/> class.
        /// </summary>
        public ConflictingRequestException() : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConflictingRequestException"/> class.
        /// </summary>
        /// <param name="message">Message related to the exception</param>
        public ConflictingRequestException(string message) : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConflictingRequestException"/> class.
        /// </summary>
        /// <param name="message">Message related to the exception</param>
        /// <param name="innerException">Someone else's exception</param>
        public ConflictingRequestException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
