using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.Core
{
    using Core.Properties;
    using System;

    /// <summary>
    /// The not found exception for framework errors.  This is used to alert the end program
    /// that an entity could not be found
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class NotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotFoundException"/> class.
        /// </summary>
        public NotFoundException()
            : base(Resources.NotFoundException_DefaultMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotFoundException"/> class.
        /// </summary>
        /// <param name="message">Custom Message</param>
        public NotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotFoundException"/> class.
        /// </summary>
        /// <param name="message">Custom Message</param>
        /// <param name="innerException">Someone else's exception</param>
        public NotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
