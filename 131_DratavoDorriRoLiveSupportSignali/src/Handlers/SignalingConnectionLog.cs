/*
 * Defines logging methods for the signalling connection handler as ILogger extension methods whose
 * bodies come from the LoggerMessage source generator, which builds each message template once
 * instead of formatting it on every call. Methods with no fixed Level take a LogLevel argument, so
 * the calling code picks the severity per call, while the error-reply and liveness-check methods
 * always log at Error.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

[ExcludeFromCodeCoverage]
internal static partial class SignalingConnectionLog
{
    /// <summary>
    /// The LogLevel parameter sets the entry's severity because the attribute gives no Level; the
    /// message text is written into the entry as given.
    /// </summary>
    [LoggerMessage(Message = "Received following message: {message}")]
    public static partial void LogReceiveFollowingMessage(this ILogger logger, LogLevel logLevel, string message);

    [LoggerMessage(Message = "Sending unauthorized message to user {userId}")]
    public static partial void LogUnauthorizedMessage(this ILogger logger, LogLevel logLevel, Guid userId);

    [LoggerMessage(Message = "Sending Forbidden message to user {userId}")]
    public static partial void LogForbiddenMessage(this ILogger logger, LogLevel logLevel, Guid userId);

    /// <summary>
    /// The Level is fixed in the attribute, so this method takes no LogLevel argument.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Preparing to send Internal Server error message to user {userId} to {sourceMessage}")]
    public static partial void LogInternalServerError(this ILogger logger, Guid userId, string sourceMessage);

    [LoggerMessage(Level = LogLevel.Error, Message = "Preparing to send bad request message to user {userId} to {sourceMessage}: {errorDetails}")]
    public static partial void LogBadRequestMessage(this ILogger logger, Guid userId, string sourceMessage, string errorDetails);

    [LoggerMessage(Level = LogLevel.Error, Message = "Preparing to send error message to user {userId} with status: {statusId}")]
    public static partial void LogErrorMessage(this ILogger logger, Guid userId, int statusId);

    /// <summary>
    /// The template has no placeholder for the exception, so the generator attaches it to the entry
    /// as its exception rather than into the message text.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Exception while trying to check if connection is alive.")]
    public static partial void LogExceptionCheckingConnection(this ILogger logger, Exception exception);

    [LoggerMessage(Message = "Closing socket connection for user {userId}")]
    public static partial void LogClosingSocketConnection(this ILogger logger, LogLevel logLevel, Guid userId);

    /// <summary>
    /// Template placeholders bind to parameters by name regardless of case, so {UserId} takes
    /// userId; a null userId is accepted.
    /// </summary>
    [LoggerMessage(Message = "Sending message to connection(pid: {UserId}, cid: {ConnectionId}): {message}")]
    public static partial void LogSendingMessage(this ILogger logger, LogLevel logLevel, Guid? userId, Guid connectionId, string message);
}
