/*
 * Declares extension methods on ILogger whose bodies the LoggerMessage source generator writes,
 * each logging one fixed template with named placeholders. Debug entries trace creating a call,
 * optionally by room id, and creating or fetching a room. Error entries report an exception thrown
 * by a named method, with or without a call id. Arguments fill the placeholders by name.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Services;

internal static partial class CallContextServiceLog
{
    /// <summary>
    /// The generated code checks that Debug is enabled before formatting, so these calls cost
    /// little when Debug is off.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Creating new call of callType={CallType} for userId={UserId}.")]
    public static partial void LogCreateCallContext(this ILogger logger, CallType callType, Guid userId);

    /// <summary>
    /// roomId is nullable, so the entry can record that no room id was given.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Creating call by roomId: {RoomId} called with callType={CallType} for userId={UserId}.")]
    public static partial void LogCreateCallContextByRoomId(this ILogger logger, Guid? roomId, CallType callType, Guid userId);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Creating room")]
    public static partial void LogCreatingRoom(this ILogger logger);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Room {RoomId} created")]
    public static partial void LogRoomCreated(this ILogger logger, Guid roomId);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Creating call context for room {RoomId}")]
    public static partial void LogCreatingCallByRoomId(this ILogger logger, Guid? roomId);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Getting an existing room")]
    public static partial void LogGettingExistingRoom(this ILogger logger);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Room {RoomId} retrieved")]
    public static partial void LogRetrievedExistingRoom(this ILogger logger, Guid roomId);

    /// <summary>
    /// Both overloads log at Error level, so these exceptions are reported under usual log
    /// settings for this category.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "{MethodName}({CallId}) thrown exception")]
    public static partial void LogErrorOnMethod(this ILogger logger, string methodName, Guid callId, Exception ex);

    /// <summary>
    /// Overload for methods that have no call id to report.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "{MethodName}() thrown exception")]
    public static partial void LogErrorOnMethod(this ILogger logger, string methodName, Exception ex);
}
