using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

/// <summary>
/// Defines extension methods for logging signaling connection events.
/// </summary>
[ExcludeFromCodeCoverage]
internal static partial class SignalingConnectionLog
{
    /// <summary>
    /// Logs the trace level message.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="logLevel">The log level.</param>
    /// <param name="message">The message.</param>
    [LoggerMessage(
       Message = "Received following message: {message}"
    )]
    public static partial void LogReceiveFollowingMessage(this ILogger logger, LogLevel logLevel, string message);

    /// <summary>
    /// Logs when an unauthorized message is send through websocket.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="logLevel">Log level.</param>
    /// <param name="userId">User id.</param>
    [LoggerMessage(
        Message = "Sending unauthorized message to user {userId}"
    )]
    public static partial void LogUnauthorizedMessage(this ILogger logger, LogLevel logLevel, Guid userId);

    /// <summary>
    /// Logs when a forbidden message is send through websocket.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="logLevel">Log level.</param>
    /// <param name="userId">User id.</param>
    [LoggerMessage(
        Message = "Sending Forbidden message to user {userId}"
    )]
    public static partial void LogForbiddenMessage(this ILogger logger, LogLevel logLevel, Guid userId);

    /// <summary>
    /// Logs when Internal Server error message is being sent through websocket.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="userId">User id.</param>
    /// <param name="sourceMessage">The original message.</param>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Preparing to send Internal Server error message to user {userId} to {sourceMessage}"
    )]
    public static partial void LogInternalServerError(this ILogger logger, Guid userId, string sourceMessage);

    /// <summary>
    /// Logs when a bad request message is preparing to be send through websocket.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="userId">User id.</param>
    /// <param name="sourceMessage">Original Message.</param>
    /// <param name="errorDetails">Error.</param>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Preparing to send bad request message to user {userId} to {sourceMessage}: {errorDetails}"
    )]
    public static partial void LogBadRequestMessage(this ILogger logger, Guid userId, string sourceMessage, string errorDetails);

    /// <summary>
    /// Logs when an error message is preparing to be send through websocket.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="userId">User id.</param>
    /// <param name="statusId">Status code.</param>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Preparing to send error message to user {userId} with status: {statusId}"
    )]
    public static partial void LogErrorMessage(this ILogger logger, Guid userId, int statusId);

    /// <summary>
    /// Logs when an exception has been ocurred when trying to check if the connection is alive.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="exception">The exception.</param>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Exception while trying to check if connection is alive."
    )]
    public static partial void LogExceptionCheckingConnection(this ILogger logger, Exception exception);

    /// <summary>
    /// Logs when the socket connection is being closed.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="logLevel">The log level.</param>
    /// <param name="userId">User id.</param>
    [LoggerMessage(
        Message = "Closing socket connection for user {userId}"
    )]
    public static partial void LogClosingSocketConnection(this ILogger logger, LogLevel logLevel, Guid userId);

    /// <summary>
    /// Logs a message is about to be send through websocket.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="logLevel">Log level.</param>
    /// <param name="userId">User id.</param>
    /// <param name="connectionId">Connection id.</param>
    /// <param name="message">Message to be send.</param>
    [LoggerMessage(
        Message = "Sending message to connection(pid: {UserId}, cid: {ConnectionId}): {message}"
    )]
    public static partial void LogSendingMessage(this ILogger logger, LogLevel logLevel, Guid? userId, Guid connectionId, string message);
}
