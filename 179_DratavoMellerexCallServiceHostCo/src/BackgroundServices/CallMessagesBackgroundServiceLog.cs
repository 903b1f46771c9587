/*
 * Declares logging extension methods for the call-message listener, generated from the
 * LoggerMessage attributes. The start and stop messages take their level from the caller, while
 * the handler-error and call-creation messages are always logged as errors with the exception
 * attached.
 */
namespace Dratavo.Mellerex.CallService.Host.Common.BackgroundServices;

using Microsoft.Extensions.Logging;

internal static partial class CallMessagesBackgroundServiceLog
{
    [LoggerMessage(Message = "Start listening for call messages")]
    public static partial void LogStartListeningForCallMessages(this ILogger logger, LogLevel logLevel);

    [LoggerMessage(Message = "Stop listening for call messages")]
    public static partial void LogStopListeningForCallMessages(this ILogger logger, LogLevel logLevel);

    /// <summary>
    /// The {handlerName} placeholder is filled from the handlerName argument, so each failing
    /// handler is named in the log.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Error on {handlerName}")]
    public static partial void LogErrorOnHandler(
        this ILogger logger,
        string handlerName,
        Exception exception);

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to create call")]
    public static partial void LogFailedToCreateCall(
        this ILogger logger,
        Exception exception);
}
