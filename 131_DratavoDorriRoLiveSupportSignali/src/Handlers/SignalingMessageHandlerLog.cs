/*
 * Declares extension methods on ILogger whose bodies the logging source generator writes from each
 * LoggerMessage attribute. This lets the signaling message handler log connection, authentication,
 * session, presence and message events through typed calls instead of building strings itself.
 * Entries whose attribute names a Level always log at that level. The others take a LogLevel
 * argument, so each call site picks the severity. Each placeholder in a template becomes a
 * structured property filled from the parameter of the same name.
 */
namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

/// <summary>
/// Source-generated log messages for <see cref="SignalingMessageHandler" />.
/// </summary>
[ExcludeFromCodeCoverage]
internal static partial class SignalingMessageHandlerLog
{
    /// <summary>
    /// Error-level methods take the exception as a parameter, and the generator attaches it to the
    /// entry as its exception rather than putting it into the message text.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to deserialized message")]
    public static partial void LogErrorDeserializingMessage(this ILogger logger, Exception exception);

    /// <summary>
    /// The nullable Guid lets this be called when no user id is available.
    /// </summary>
    [LoggerMessage(Message = "Publishing Offline status for user {UserId}")]
    public static partial void LogPublishingOfflineStatus(this ILogger logger, LogLevel logLevel, Guid? userId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Authentication failed")]
    public static partial void LogAuthenticationFailed(this ILogger logger, Exception exception);

    [LoggerMessage(Message = "Device reconnected back, update connection id to : {userId}")]
    public static partial void LogDeviceReconnected(this ILogger logger, LogLevel logLevel, Guid? userId);

    [LoggerMessage(Message = "User not found in repository, adding: {ParticipantId}")]
    public static partial void LogUserNotFoundAddingClaim(this ILogger logger, LogLevel logLevel, Guid ParticipantId);

    [LoggerMessage(Message = "User is already found in repository: {ParticipantId}")]
    public static partial void LogUserAlreadyFound(this ILogger logger, LogLevel logLevel, Guid participantId);

    /// <summary>
    /// Unlike the other Error entries, this one takes no exception, so only the participant id is
    /// recorded.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Error processing connection for {ParticipantId}")]
    public static partial void LogErrorProcessingConnection(this ILogger logger, Guid participantId);

    [LoggerMessage(Message = "Updating status for {participantId} to be online")]
    public static partial void LogUpdatingOnlineStatus(this ILogger logger, LogLevel logLevel, Guid participantId);

    [LoggerMessage(Message = "Connection {connectionId} broke while handling authentication")]
    public static partial void LogConnectionBrokeWhileAuth(this ILogger logger, LogLevel logLevel, Guid connectionId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Not valid session")]
    public static partial void LogErrorNotValidSession(this ILogger logger, Exception exception);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unauthorized request")]
    public static partial void LogErrorUnAuthorizedRequest(this ILogger logger, Exception exception);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unable to handle message because of an error")]
    public static partial void LogErrorUnableHandleMessage(this ILogger logger, Exception exception);

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to cast principal for connection {userId} to claim principal")]
    public static partial void LogErrorPrincipalIsNotClaimPrincipal(this ILogger logger, Guid? userId);
}
