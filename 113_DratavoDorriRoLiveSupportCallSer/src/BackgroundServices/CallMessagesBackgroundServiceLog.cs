/*
 * Declares ILogger extension methods for listening for call messages, whose bodies the logging
 * source generator supplies from each LoggerMessage attribute.
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.CallService.Host.Common.BackgroundServices;

internal static partial class CallMessagesBackgroundServiceLog
{
    /// <summary>
    /// With no Level in the attribute, the caller picks the level through the logLevel argument.
    /// </summary>
    [LoggerMessage(
        Message = "Start listening for call messages")]
    [ExcludeFromCodeCoverage]
    public static partial void LogStartListeningForCallMessages(
        this ILogger logger,
        LogLevel logLevel);

    [LoggerMessage(
        Message = "Stop listening for call messages")]
    [ExcludeFromCodeCoverage]
    public static partial void LogStopListeningForCallMessages(
        this ILogger logger,
        LogLevel logLevel);

    /// <summary>
    /// Level is fixed at Error; handlerName fills the message placeholder and the exception is
    /// attached to the entry.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Error on {handlerName}")]
    [ExcludeFromCodeCoverage]
    public static partial void LogErrorOnHandler(
        this ILogger logger,
        string handlerName,
        Exception exception);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Failed to create call")]
    [ExcludeFromCodeCoverage]
    public static partial void LogFailedToCreateCall(
        this ILogger logger,
        Exception exception);
}
