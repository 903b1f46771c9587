/*
 * Receives inter-service events through MediatR and forwards each one to the presence service.
 * Online-status and call-status events are logged at debug level and reduced to a user ID plus a
 * flag. Presence-change events pass their state collection through with no logging. Each handler
 * awaits the presence call before returning.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

namespace Dratavo.DorriRo.LiveSupport.PresenceService.Host.Common.BackgroundServices;

public class InterServiceEventListener :
 INotificationHandler<UserOnlineStatusEvent>, INotificationHandler<UserCallStatusEvent>, INotificationHandler<UserPresenceChangedEvent>
{
    private readonly ILogger<InterServiceEventListener> _logger;
    private readonly IPresenceService presence;
    public InterServiceEventListener(ILogger<InterServiceEventListener> logger, IPresenceService presenceService)
    {
        _logger = logger;
        presence = presenceService;
    }

    public async Task Handle(UserOnlineStatusEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogOnlineStateEvent(LogLevel.Debug, notification.UserId, notification.IsOnline);

        await presence.SetOnlineState(notification.UserId, notification.IsOnline);
    }

    public async Task Handle(UserCallStatusEvent notification, CancellationToken cancellationToken)
    {
        // Only OnCall maps to true; every other call status value counts as off a call.
        bool isOnCall = notification.CallStatus == UserCallStatus.OnCall;

        _logger.LogCallStatusEvent(LogLevel.Debug, notification.UserId, isOnCall);

        await presence.SetCallState(notification.UserId, isOnCall);
    }

    public async Task Handle(UserPresenceChangedEvent notification, CancellationToken cancellationToken)
    {
        var states = notification.States;

        // The states collection is handed on as received, with no filtering or logging here.
        await presence.HandleStatesChanged(states);
    }
}

internal static partial class InterServiceEventListenerLog
{
    /// <summary>
    /// The level is left out of the attribute and passed on each call, so callers choose it; both
    /// handlers here pass Debug.
    /// </summary>
    [LoggerMessage
    (
        Message = "Presence service: UserOnlineStateEventHandler(), user ID {UserId}, isOnline = {IsOnline}"
    )]
    public static partial void LogOnlineStateEvent(this ILogger logger, LogLevel logLevel, Guid userId, bool isOnline);

    [LoggerMessage
    (
        Message = "Presence service: CallOnCallStateEventHandler(), user ID {UserId}, isOnCall = {IsOnCall}"
    )]
    public static partial void LogCallStatusEvent(this ILogger logger, LogLevel logLevel, Guid userId, bool isOnCall);
}
