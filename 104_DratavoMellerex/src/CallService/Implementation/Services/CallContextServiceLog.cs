/*
 * Declares ILogger extension methods for call creation, room handling and method errors, with
 * bodies that Microsoft.Extensions.Logging generates from each LoggerMessage attribute, so a
 * message is formatted only when its level is enabled. Each placeholder in a template binds to the
 * method parameter of the same name.
 */
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.Share.Model.Entities;
using System;
using System.Text.Json;

namespace Dratavo.Mellerex.CallService.Implementation.Services;

#pragma warning disable SA1633 // File should have header
internal static partial class CallContextServiceLog
#pragma warning restore SA1633 // File should have header
{
    [LoggerMessage(Level = LogLevel.Debug, Message = "Creating new call of callType={CallType} for userId={UserId}.")]
    public static partial void LogCreateCallContext(
        this ILogger logger,
        CallType callType,
        Guid userId);

    /// <summary>
    /// roomId is nullable here and in LogCreatingCallByRoomId, while LogRoomCreated and
    /// LogRetrievedExistingRoom take a non-null id.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Debug, Message = "Creating call by roomId: {RoomId} called with callType={CallType} for userId={UserId}.")]
    public static partial void LogCreateCallContextByRoomId(
        this ILogger logger,
        Guid? roomId,
        CallType callType,
        Guid userId);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Creating room")]
    public static partial void LogCreatingRoom(
        this ILogger logger);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Room {RoomId} created")]
    public static partial void LogRoomCreated(
        this ILogger logger,
        Guid roomId);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Creating call context for room {RoomId}")]
    public static partial void LogCreatingCallByRoomId(
        this ILogger logger,
        Guid? roomId);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Getting an existing room")]
    public static partial void LogGettingExistingRoom(
        this ILogger logger);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Room {RoomId} retrieved")]
    public static partial void LogRetrievedExistingRoom(
        this ILogger logger,
        Guid roomId);

    /// <summary>
    /// Error-level overload that also records the call id; the exception may be null and is
    /// attached to the log entry rather than written into the message text.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "{MethodName}({CallId}) thrown exception")]
    public static partial void LogErrorOnMethod(
        this ILogger logger,
        string methodName,
        Guid callId,
        Exception? ex);

    /// <summary>
    /// Overload without a call id; both overloads share the MethodName placeholder and the same
    /// event level.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "{MethodName}() thrown exception")]
    public static partial void LogErrorOnMethod(
        this ILogger logger,
        string methodName,
        Exception? ex);
}
