/*
 * Source-generated logging extension methods for starting and stopping room-message listening and
 * for handler errors. The first two take the log level per call; the error method always logs at
 * Error level.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.BackgroundServices;

[ExcludeFromCodeCoverage]
internal static partial class RoomMessagesBackgroundServiceLog
{
    [LoggerMessage(
        Message = "Start listening for room messages")]
    public static partial void LogStartListeningForRoomMessages(this ILogger logger, LogLevel logLevel);

    [LoggerMessage(
        Message = "Stop listening for room messages")]
    public static partial void LogStopListeningForRoomMessages(this ILogger logger, LogLevel logLevel);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Error on {handlerName}")]
    public static partial void LogErrorOnHandler(this ILogger logger, string handlerName, Exception exception);
}
