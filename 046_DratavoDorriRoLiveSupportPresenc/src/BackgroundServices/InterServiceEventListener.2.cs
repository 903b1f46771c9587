/*
 * Receives presence-related notifications dispatched through MediatR and forwards each one to the
 * shared presence service. Online and call events are logged at Debug level and reduced to a user
 * ID plus a boolean. Presence-changed events pass their state collection through unchanged. The
 * handler keeps no state of its own beyond the injected logger and service.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

namespace Dratavo.DorriRo.LiveSupport.PresenceService.Host.Common.BackgroundServices
{
    public class InterServiceEventListener : INotificationHandler<UserOnlineStatusEvent>, INotificationHandler<UserCallStatusEvent>, INotificationHandler<UserPresenceChangedEvent>
    {
        private readonly ILogger<InterServiceEventListener> _logger;
        private readonly IPresenceService _presenceService;

        public InterServiceEventListener(ILogger<InterServiceEventListener> logger, IPresenceService presenceService)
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
            _logger.LogCallStatusEvent(LogLevel.Debug, notification.UserId, notification.CallStatus == UserCallStatus.OnCall);

            // Only the OnCall value counts as being on a call, so any other CallStatus value is
            // sent to the presence service as false; the log line above uses the same comparison,
            // so the logged flag matches.
            bool onCall = notification.CallStatus == UserCallStatus.OnCall;

            await _presenceService.SetCallState(notification.UserId, onCall);
        }

        public async Task Handle(UserPresenceChangedEvent notification, CancellationToken cancellationToken)
        {
            var presenceDatas = notification.States;
            // States is handed to the service unchanged, and this path writes no log entry.
            await _presenceService.HandleStatesChanged(presenceDatas);
        }
    }

    internal static partial class InterServiceEventListenerLog
    {
        /// <summary>
        /// These are source-generated logging methods, and the level is passed on each call rather
        /// than fixed in the attribute, so callers choose it.
        /// </summary>
        [LoggerMessage(Message = "Presence service: UserOnlineStateEventHandler(), user ID {UserId}, isOnline = {IsOnline}")]
        public static partial void LogOnlineStateEvent(this ILogger logger, LogLevel logLevel, Guid userId, bool isOnline);

        [LoggerMessage(Message = "Presence service: CallOnCallStateEventHandler(), user ID {UserId}, isOnCall = {IsOnCall}")]
        public static partial void LogCallStatusEvent(this ILogger logger, LogLevel logLevel, Guid userId, bool isOnCall);
    }
}
