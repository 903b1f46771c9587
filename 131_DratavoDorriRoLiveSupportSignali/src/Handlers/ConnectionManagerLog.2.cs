/*
 * Declares source-generated logging extension methods for connection handling: those without a
 * fixed level take the level from the caller, while the error variants always log at Error.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

#pragma warning disable

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers
{
    [ExcludeFromCodeCoverage]
    internal static partial class ConnectionManagerLog
    {
        /// <summary>
        /// The attribute sets no Level, so each call supplies it through logLevel; the generator
        /// fills the message placeholders by parameter name.
        /// </summary>
        [LoggerMessage(Message = "Replacing connection {connectionId} for user {userId}")]
        public static partial void LogReplaceConnection(this ILogger logger, LogLevel logLevel, Guid connectionId, Guid userId);

        /// <summary>
        /// dst is nullable, so a message with no destination can still be logged here.
        /// </summary>
        [LoggerMessage(Message = "User destination {dst} to connection cannot be found, drop the message")]
        public static partial void LogConnectionNotFound(this ILogger logger, LogLevel logLevel, Guid? dst);

        [LoggerMessage(Message = "User {dst} cannot be found in connection id map, drop the message")]
        public static partial void LogUserNotFoundInMap(this ILogger logger, LogLevel logLevel, Guid? dst);

        /// <summary>
        /// With Level fixed at Error, no logLevel parameter exists; the exception is attached to
        /// the log entry, not placed in the message text.
        /// </summary>
        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Error while emitting message.")]
        public static partial void LogErrorEmittingMessage(this ILogger logger, Exception exception);

        [LoggerMessage(Message = "Timer for disconnection was cancelled")]
        public static partial void LogTimerForDisconnectionCancelled(this ILogger logger, LogLevel logLevel);

        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Error happened while delaying disconnection checks.")]
        public static partial void LogErrorDelayingConnectionChecks(this ILogger logger, Exception exception);

        /// <summary>
        /// The placeholders are bound by name, so the parameter order here need not match their
        /// order in the message.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Error, Message = "Failed to remove old connection when replacing for user {userId} with connectionId of {connectionId}")]
        public static partial void LogFailedToRemoveOldConnection(this ILogger logger, Guid? userId, Guid connectionId);
    }
}
