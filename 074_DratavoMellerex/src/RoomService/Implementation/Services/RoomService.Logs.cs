/*
 * Defines a source-generated debug log entry for a user being awaited to join a room.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Dratavo.Mellerex.RoomService.Implementation.Services;

internal static partial class RoomServiceLog
{
    /// <summary>
    /// The generator fills UserId and RoomId from the matching parameters, ignoring case.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Debug, Message = "Waiting for participant with userId: {UserId} to join Room {RoomId}")]
    public static partial void LogWaitingParticipantToJoin(this ILogger logger, Guid userId, Guid roomId);
}
