/*
 * Handles the MediatR notification of the pub/sub UserPreferenceChangedEvent type, the same type
 * that EventDispatcher publishes. It copies the three preference flags into the preference cache
 * under the event's user GUID. Nothing is persisted, and only the cached copy on this server is
 * written.
 */
using MediatR;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    public class UserPreferenceEventListener: INotificationHandler<UserPreferenceChangedEvent>
    {
        private readonly IParticipantPreferenceService _userPreferenceService;
        public UserPreferenceEventListener(IParticipantPreferenceService userPreferenceService)
        {
            _userPreferenceService = userPreferenceService;
        }
        public async Task Handle(UserPreferenceChangedEvent notification, CancellationToken cancellationToken)
        {
            await _userPreferenceService.SetCachedUserPreference(notification.UserId, new ParticipantPreference
            {
                RemoveRcSessionOnBrowserClosure = notification.RemoveRcSessionOnBrowserClosure,
                MuteSupportRequestNotifications = notification.MuteSupportRequestNotifications,
                SupportRequestDynamicUpdate = notification.SupportRequestDynamicUpdate
            });
        }
    }
}
