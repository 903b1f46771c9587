/*
 * Forwards a user's preference change to that user's own connections and to other servers.
 * SendUserPreferenceChangeEvent maps the external user Guid to a participant id, wraps the
 * preference in a "USER_PREF_CHANGE" event addressed to that participant, and sends it through the
 * connection manager. It then publishes a pub/sub copy keyed by the original external Guid. That
 * copy is the event type UserPreferenceEventListener handles. If no participant matches the Guid,
 * the method returns before either send.
 */
using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using ShareApi = Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    internal class EventDispatcher : IEventDispatcher
    {
        private readonly IConnectionManager _connectionManager;
        private readonly IParticipantService _participantService;
        private readonly IMessagingService _messagingService;

        public EventDispatcher(IConnectionManager connectionManager, IParticipantService participantService, IMessagingService messagingService)
        {
            _connectionManager = connectionManager;
            _participantService = participantService;
            _messagingService = messagingService;
        }

        public async Task SendUserPreferenceChangeEvent(Guid userId, UserPreferenceChangedEvent userPreference)
        {
            // The lookup key is the Guid's default string form, so participants must be stored
            // with their external id in that same format to be found.
            var participantId = await _participantService.GetParticipantIdByExternalId(userId.ToString());
            // An unknown user ends the call here. The remote publish below is skipped as well, so
            // other servers' caches are not refreshed for such users.
            if (!participantId.HasValue)
            {
                return;
            }
          
            var msg = MellerexMessageHelper.GetEventMessage<UserPreferenceChangedEvent>(
                "USER_PREF_CHANGE",
                null,
                new ShareApi.MessageEndPoint()
                {
                    UserId = participantId.Value,
                },
                userPreference);
            
            // The local peer is addressed by participant id, while the remote event below carries
            // the external Guid. Receivers on other servers key their preference cache by that
            // Guid.
            await _connectionManager
                .SendEventToPeerAsyncByUserId<UserPreferenceChangedEvent>(msg, participantId.Value);
            
            // The remote event is built field by field from the incoming preference. A preference
            // field added later must also be copied here, or other servers will not see it.
            await _messagingService.PublishToRemoteServersAsync(new Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.UserPreferenceChangedEvent()
            {
                UserId = userId,
                MuteSupportRequestNotifications = userPreference.MuteSupportRequestNotifications,
                RemoveRcSessionOnBrowserClosure = userPreference.RemoveRcSessionOnBrowserClosure,
                SupportRequestDynamicUpdate = userPreference.SupportRequestDynamicUpdate,
            });
        }
    }
}
