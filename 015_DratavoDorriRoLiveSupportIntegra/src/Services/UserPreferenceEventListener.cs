/*
 * MediatR notification handler that writes a user's preferences into the local preference cache
 * when a preference-change event arrives. EventDispatcher publishes this event type to remote
 * servers.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;


namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    public class UserPreferenceEventListener : INotificationHandler<UserPreferenceChangedEvent>
    {
        private readonly IParticipantPreferenceService _userPreferenceService;

        public UserPreferenceEventListener(IParticipantPreferenceService userPreferenceService)
        {
            _userPreferenceService = userPreferenceService;
        }

        public async Task Handle(UserPreferenceChangedEvent notification, CancellationToken cancellationToken) {
            // The cache is keyed by the event's external user Guid, not by a participant id. With
            // XdsParticipantPreferenceService as the implementation, this writes the
            // UserPreference_{id} entry for 50 minutes. Only the three preference fields copied
            // here reach the cache.
            await _userPreferenceService.SetCachedUserPreference(notification.UserId, new ParticipantPreference
            {
                RemoveRcSessionOnBrowserClosure = notification.RemoveRcSessionOnBrowserClosure,
                MuteSupportRequestNotifications = notification.MuteSupportRequestNotifications,
                SupportRequestDynamicUpdate = notification.SupportRequestDynamicUpdate
            });
        }
    }
}
