/*
 * Defines source-generated logging methods for a room-message listener: start and stop messages
 * logged at a level the caller picks, and handler failures logged at Error level with the
 * handler's name and the exception.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Dratavo.Mellerex.RoomService.Host.Common.BackgroundServices;

[ExcludeFromCodeCoverage]
[SuppressMessage("Logging",
    "CA1848:Use the LoggerMessage delegates",
    Justification = "Source generator logs are not auto covered")]
internal static partial class RoomMessagesBackgroundServiceLog
{
    [LoggerMessage(Message = "Start listening for room messages")]
    public static partial void LogStartListeningForRoomMessages(this ILogger logger, LogLevel logLevel);

    [LoggerMessage(Message = "Stop listening for room messages")]
    public static partial void LogStopListeningForRoomMessages(this ILogger logger, LogLevel logLevel);

    /// <summary>
    /// Level is fixed here, so unlike the two methods above, callers pass no LogLevel.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Error on {handlerName}")]
    public static partial void LogErrorOnHandler(this ILogger logger, string handlerName, Exception exception);
}
