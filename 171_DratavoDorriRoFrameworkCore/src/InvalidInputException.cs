namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Custom exception used if invalid input is found when reading in from a file.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class InvalidInputException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidInputException"/> class.
        /// </summary>
        public InvalidInputException() : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidInputException"/> class.
        /// </summary>
        /// <param name="message">Message related to the exception</param>
        public InvalidInputException(string message) : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidInputException"/> class.
        /// </summary>
        /// <param name="message">Message related to the exception</param>
        /// <param name="innerException">Someone else's exception</param>
        public InvalidInputException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
