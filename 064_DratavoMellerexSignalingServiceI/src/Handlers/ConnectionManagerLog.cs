/*
 * Source-generated logging methods for the connection handling code: replacing a user's
 * connection, dropping messages whose destination has no connection, failures while emitting or
 * delaying disconnection checks, and removal of an old connection during replacement.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers;

[ExcludeFromCodeCoverage]
internal static partial class ConnectionManagerLog
{
	/// <summary>
	/// Methods declared with only a message template take the level as a parameter, so each caller
	/// picks the severity per call.
	/// </summary>
	[LoggerMessage(Message = "Replacing connection {connectionId} for user {userId}")]
	public static partial void LogReplaceConnection(
		this ILogger logger,
		LogLevel logLevel,
		Guid connectionId,
		Guid userId);

	[LoggerMessage(Message = "User destination {dst} to connection cannot be found, drop the message")]
	public static partial void LogConnectionNotFound(
		this ILogger logger,
		LogLevel logLevel,
		Guid? dst);

	[LoggerMessage(Message = "User {dst} cannot be found in connection id map, drop the message")]
	public static partial void LogUserNotFoundInMap(
		this ILogger logger,
		LogLevel logLevel,
		Guid? dst);

	/// <summary>
	/// The level is fixed at Error, and SkipEnabledCheck means the generated method logs without
	/// first asking whether Error is enabled.
	/// </summary>
	[LoggerMessage(LogLevel.Error, "Error while emitting message.", SkipEnabledCheck = true)]
	public static partial void LogErrorEmittingMessage(
		this ILogger logger,
		Exception exception);

	[LoggerMessage(Message = "Timer for disconnection was cancelled")]
	public static partial void LogTimerForDisconnectionCancelled(
		this ILogger logger,
		LogLevel logLevel);

	[LoggerMessage(LogLevel.Error, "Error happened while delaying disconnection checks.", SkipEnabledCheck = true)]
	public static partial void LogErrorDelayingConnectionChecks(
		this ILogger logger,
		Exception exception);

	/// <summary>
	/// The user id is nullable here, so a missing user still produces a log line.
	/// </summary>
	[LoggerMessage(LogLevel.Error, "Failed to remove old connection when replacing for user {userId} with connectionId of {connectionId}", SkipEnabledCheck = true)]
	public static partial void LogFailedToRemoveOldConnection(
		this ILogger logger,
		Guid? userId,
		Guid connectionId);
}
