/*
 * Declares logging extension methods on ILogger for the signaling message handlers, with each
 * partial method's body generated by the LoggerMessage source generator. The generated code caches
 * the message template and checks whether the level is enabled before formatting. Methods whose
 * attribute sets Level always log at that level. Methods without it take a LogLevel argument, so
 * the caller picks the severity on each call. Placeholders in the message are filled from the
 * parameters with the same name, matched without regard to case. An Exception parameter is
 * attached to the entry as its exception instead of being written into the text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

[ExcludeFromCodeCoverage]
internal static partial class SignalingMessageHandlerLog
{
    /// <summary>
    /// Each EventId in this class is distinct, and the generator flags an id reused within a class,
    /// so a new method needs an id of its own.
    /// </summary>
    [LoggerMessage(EventId = 471148734, Level = LogLevel.Error, Message = "Failed to deserialized message")]
    public static partial void LogErrorDeserializingMessage(this ILogger logger, Exception exception);
    
    /// <summary>
    /// The caller passes the level as the LogLevel argument, so the same event can be logged at
    /// different severities from different call sites.
    /// </summary>
    [LoggerMessage(EventId = 1156734195, Message = "Publishing Offline status for user {UserId}")]
    public static partial void LogPublishingOfflineStatus(this ILogger logger, LogLevel logLevel, Guid? userId);
    
    [LoggerMessage(EventId = 1816030140, Level = LogLevel.Error, Message = "Authentication failed")]
    public static partial void LogAuthenticationFailed(this ILogger logger, Exception exception);
    
    [LoggerMessage(EventId = 63664501, Message = "Device reconnected back, update connection id to : {userId}")]
    public static partial void LogDeviceReconnected(this ILogger logger, LogLevel logLevel, Guid? userId);
    
    [LoggerMessage(EventId = 110906384, Message = "User not found in repository, adding: {ParticipantId}")]
    public static partial void LogUserNotFoundAddingClaim(this ILogger logger, LogLevel logLevel, Guid ParticipantId);
    
    [LoggerMessage(EventId = 324052310, Message = "User is already found in repository: {ParticipantId}")]
    public static partial void LogUserAlreadyFound(this ILogger logger, LogLevel logLevel, Guid participantId);
    
    /// <summary>
    /// Logged at Error, but with no Exception parameter, so the entry holds only the participant id
    /// and no stack trace.
    /// </summary>
    [LoggerMessage(EventId = 413544334, Level = LogLevel.Error, Message = "Error processing connection for {ParticipantId}")]
    public static partial void LogErrorProcessingConnection(this ILogger logger, Guid participantId);
    
    [LoggerMessage(EventId = 1820386378, Message = "Updating status for {participantId} to be online")]
    public static partial void LogUpdatingOnlineStatus(this ILogger logger, LogLevel logLevel, Guid participantId);
    
    [LoggerMessage(EventId = 68120533, Message = "Connection {connectionId} broke while handling authentication")]
    public static partial void LogConnectionBrokeWhileAuth(this ILogger logger, LogLevel logLevel, Guid connectionId);
    
    /// <summary>
    /// The exception's message and stack trace go into the entry's exception field, while the text
    /// itself stays fixed.
    /// </summary>
    [LoggerMessage(EventId = 1423448152, Level = LogLevel.Error, Message = "Not valid session")]
    public static partial void LogErrorNotValidSession(this ILogger logger, Exception exception);

    [LoggerMessage(EventId = 765779812, Level = LogLevel.Error, Message = "Unauthorized request")]
    public static partial void LogErrorUnAuthorizedRequest(this ILogger logger, Exception exception);
    
    [LoggerMessage(EventId = 2135957871, Level = LogLevel.Error, Message = "Unable to handle message because of an error")]
    public static partial void LogErrorUnableHandleMessage(this ILogger logger, Exception exception);
    
    [LoggerMessage(EventId = 2034582164, Level = LogLevel.Error, Message = "Failed to cast principal for connection {userId} to claim principal")]
    public static partial void LogErrorPrincipalIsNotClaimPrincipal(this ILogger logger, Guid? userId);
}
