/*
 * Provides source-generated ILogger extension methods for socket message handling: a Debug entry
 * for each received message with its user and connection ids, and Error entries for
 * deserialization failures and handling exceptions.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

[ExcludeFromCodeCoverage]
[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<skip>")]
internal static partial class SocketMessageHandlerLog
{
    /// <summary>
    /// Writes the raw message text only when Debug is enabled.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Debug, Message = "Connection (pid: {UserId}, cid: {ConnectionId}) received message: {Message}")]
    public static partial void LogReceivedMessage(
        this ILogger logger,
        Guid? userId,
        Guid connectionId,
        string message);

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to deserialized message: {Message}")]
    public static partial void LogFailedToDeserialize(
        this ILogger logger,
        string message);

    /// <summary>
    /// The exception is attached to the log entry rather than formatted into the text.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Error handling signaling messages")]
    public static partial void LogErrorOnHandlingMessage(
        this ILogger logger,
        Exception exception);
}
