using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

/// <summary>
/// This class is used to log the message from <see cref="ConnectionManager"></see>
/// </summary>
[ExcludeFromCodeCoverage]
internal static partial class ConnectionManagerLog
{
    /// <summary>
    /// Logs Replacing connection.
    /// </summary>
    /// <param name="logger">
    /// The logger to write to.
    /// </param>
    /// <param name="logLevel">
    /// Log level to be used in log entry. It may be a runtime value.
    /// </param>
    /// <param name="connectionId">
    /// <para>
    /// The value of &lt;connectionId&gt; in the log message template.
    /// </para>
    /// <para>
    /// Connection being replaced.
    /// </para>
    /// </param>
    /// <param name="userId">
    /// <para>
    /// The value of &lt;userId&gt; in the log message template.
    /// </para>
    /// <para>
    /// The correlated user.
    /// </para>
    /// </param>
    [LoggerMessage(Message = "Replacing connection {connectionId} for user {userId}")]
    public static partial void LogReplaceConnection(this ILogger logger, LogLevel logLevel, Guid connectionId, Guid userId);

    /// <summary>
    /// Log Connection not found.
    /// </summary>
    /// <param name="logger">
    /// The logger to write to.
    /// </param>
    /// <param name="logLevel">
    /// Log level to be used in log entry. It may be a runtime value.
    /// </param>
    /// <param name="dst">
    /// <para>
    /// The value of &lt;dst&gt; in the log message template.
    /// </para>
    /// <para>
    /// Target user for the message.
    /// </para>
    /// </param>
    [LoggerMessage(Message = "User destination {dst} to connection cannot be found, drop the message")]
    public static partial void LogConnectionNotFound(this ILogger logger, LogLevel logLevel, Guid? dst);

    /// <summary>
    /// Log user not found.
    /// </summary>
    /// <param name="logger">
    /// The logger to write to.
    /// </param>
    /// <param name="logLevel">
    /// Log level to be used in log entry. It may be a runtime value.
    /// </param>
    /// <param name="dst">
    /// <para>
    /// The value of &lt;dst&gt; in the log message template.
    /// </para>
    /// <para>
    /// Target user for the message.
    /// </para>
    /// </param>
    [LoggerMessage(Message = "User {dst} cannot be found in connection id map, drop the message")]
    public static partial void LogUserNotFoundInMap(this ILogger logger, LogLevel logLevel, Guid? dst);

    /// <summary>
    /// Log Error Emitting Message.
    /// </summary>
    /// <param name="logger">
    /// The logger to write to.
    /// </param>
    /// <param name="exception">
    /// Exception.
    /// </param>
    [LoggerMessage(Level = LogLevel.Error, Message = "Error while emitting message.")]
    public static partial void LogErrorEmittingMessage(this ILogger logger, Exception? exception);

    /// <summary>
    /// Log timer for removal is Cancelled.
    /// </summary>
    /// <param name="logger">
    /// The logger to write to.
    /// </param>
    /// <param name="logLevel">
    /// Log level to be used in log entry. It may be a runtime value.
    /// </param>
    [LoggerMessage(Message = "Timer for disconnection was cancelled")]
    public static partial void LogTimerForDisconnectionCancelled(this ILogger logger, LogLevel logLevel);

    /// <summary>
    /// Log Error in Delaying the Connection Checks.
    /// </summary>
    /// <param name="logger">
    /// The logger to write to.
    /// </param>
    /// <param name="exception">
    /// Exception.
    /// </param>
    [LoggerMessage(Level = LogLevel.Error, Message = "Error happened while delaying disconnection checks.")]
    public static partial void LogErrorDelayingConnectionChecks(this ILogger logger, Exception? exception);

    /// <summary>
    /// Logs Error Failed To Remove Old Connection.
    /// </summary>
    /// <param name="logger">
    /// The logger to write to.
    /// </param>
    /// <param name="userId">
    /// <para>
    /// The value of &lt;userId&gt; in the log message template.
    /// </para>
    /// <para>
    /// The correlated user.
    /// </para>
    /// </param>
    /// <param name="connectionId">
    /// <para>
    /// The value of &lt;connectionId&gt; in the log message template.
    /// </para>
    /// <para>
    /// Connection being replaced.
    /// </para>
    /// </param>
    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to remove old connection when replacing for user {userId} with connectionId of {connectionId}")]
    public static partial void LogFailedToRemoveOldConnection(this ILogger logger, Guid? userId, Guid connectionId);
}
