/*
 * Turns inter-service pub/sub events, delivered as MediatR notifications, into calls on the
 * presence service. One class handles three event types. The online and call events are logged at
 * Debug level and then forwarded as a user ID plus a flag. The presence-changed event passes its
 * state collection straight through without logging. The cancellation token each handler receives
 * is not forwarded to the presence service.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using Dratavo.Mellerex.PresenceService.Implementation.Interfaces;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;

namespace Dratavo.Mellerex.PresenceService.Host.Common.BackgroundServices;

/// <summary>
/// MediatR invokes the matching Handle overload for each published notification of these three
/// event types.
/// </summary>
public class InterServiceEventListener : INotificationHandler<UserOnlineStatusEvent>,
    INotificationHandler<UserCallStatusEvent>,
    INotificationHandler<UserPresenceChangedEvent>
{
    private ILogger<InterServiceEventListener> _logger;
    private IPresenceService _presenceService;

    public InterServiceEventListener(ILogger<InterServiceEventListener> logger,
        IPresenceService presenceService)
    {
        _logger = logger;
        _presenceService = presenceService;
    }
    
    public async Task Handle(UserOnlineStatusEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogOnlineStateEvent(LogLevel.Debug, notification.UserId, notification.IsOnline);
        await _presenceService.SetOnlineState(notification.UserId, notification.IsOnline);
    }

    public async Task Handle(UserCallStatusEvent notification, CancellationToken cancellationToken)
    {
        // The bool is true only when the status is InCall and false for any other status value,
        // both in the log entry and in the value passed on.
        _logger.LogCallStatusEvent(LogLevel.Debug, notification.UserId, notification.CallStatus == Share.PubSub.Contract.Events.UserCallStatus.InCall);
        bool isCallActive = notification.CallStatus == Share.PubSub.Contract.Events.UserCallStatus.InCall;
        await _presenceService.SetCallState(notification.UserId, isCallActive);
    }

    /// <summary>
    /// The event's States collection is handed over as is, so any filtering or validation of it
    /// happens inside HandleStatesChanged.
    /// </summary>
    public async Task Handle(UserPresenceChangedEvent notification, CancellationToken cancellationToken)
    {
        var changeData = notification.States;
        await _presenceService.HandleStatesChanged(changeData);
    }
}

// Logger
internal static partial class InterServiceEventListenerLog
{
    /// <summary>
    /// The LoggerMessage source generator supplies these partial method bodies. The attribute sets
    /// no Level, so each caller passes the level as an argument.
    /// </summary>
    [LoggerMessage(Message = "Presence service: UserOnlineStateEventHandler(), user ID {UserId}, isOnline = {IsOnline}")]
    public static partial void LogOnlineStateEvent(this ILogger logger, LogLevel logLevel, Guid userId, bool isOnline);
    
    [LoggerMessage(Message = "Presence service: CallOnCallStateEventHandler(), user ID {UserId}, isOnCall = {IsOnCall}")]
    public static partial void LogCallStatusEvent(this ILogger logger, LogLevel logLevel, Guid userId, bool isOnCall);
}
