/*
 * Declares source-generated ILogger extension methods for logging when support request messages
 * start being listened for and when a handler fails.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common.BackgroundServices
{
    internal static partial class SupportRequestMessagesBackgroundServiceLog
    {
        /// <summary>
        /// No Level is fixed here, so each caller picks the severity through the logLevel argument.
        /// </summary>
        [LoggerMessage(Message = "Start listening for support request messages")]
        internal static partial void LogStartListeningForSupportRequestMessages(this ILogger logger, LogLevel logLevel);

        /// <summary>
        /// The exception is not in the template; it is attached to the entry, while handlerName
        /// fills the placeholder.
        /// </summary>
        [LoggerMessage(Message = "Error on {handlerName}", Level = LogLevel.Error)]
        internal static partial void LogErrorOnHandler(this ILogger logger, string handlerName, Exception exception);
    }
}
