using System;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    /// <summary>
    /// Turns an error into the text a response may carry: its message only, without type, stack trace or inner errors.
    /// </summary>
    public static class ErrorSanitizer
    {
        /// <summary>
        /// Gets the message of the error.
        /// </summary>
        /// <param name="exception">The error.</param>
        /// <returns>The message to return to the caller.</returns>
        public static string Sanitize(Exception exception)
        {
            return exception?.Message;
        }
    }
}
