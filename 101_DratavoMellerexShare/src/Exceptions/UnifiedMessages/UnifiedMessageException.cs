/*
 * Exception that carries an ExceptionMessage payload, by default built from its own message with
 * the Generic code.
 */
using System;

namespace Dratavo.Mellerex.Share.Exceptions.UnifiedMessages
{
    public class UnifiedMessageException : Exception
    {
        /// <summary>
        /// Settable, so a more specific payload subtype can replace the default one.
        /// </summary>
        public ExceptionMessage InternalMessage { get; set; }

        public UnifiedMessageException(string message)
            : base(message)
        {
            InternalMessage = new ExceptionMessage(message);
        }
    }
}
