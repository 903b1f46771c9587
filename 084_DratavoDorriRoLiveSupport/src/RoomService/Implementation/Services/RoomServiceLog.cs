/*
 * Declares source-generated log methods for the room service; the LoggerMessage attribute has the
 * generator emit each partial method body.
 */
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.Services;

internal static partial class RoomServiceLog
{
    /// <summary>
    /// Debug level, so the message is only formatted when debug logging is enabled.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Waiting for participant with userId: {UserId} to join Room {RoomId}")]
    public static partial void LogWaitingParticipantToJoin(this ILogger logger, Guid userId, Guid roomId);
}
