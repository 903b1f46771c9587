/*
 * Pushes a user's changed preferences to that user's live connections on this server and to other
 * servers. SendUserPreferenceChangeEvent first resolves the external user GUID to a participant
 * id. It then sends a USER_PREF_CHANGE event to that participant's peers and publishes a pub/sub
 * event carrying the original GUID, which is the key that UserPreferenceEventListener uses for its
 * cache.
 */
using Dratavo.Mellerex.Integration.Common;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages.User;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    internal class EventDispatcher : IEventDispatcher
    {
        private readonly IConnectionManager _connectionManager;
        private readonly IParticipantService _participantService;
        private readonly IMessagingService _messagingService;
        public EventDispatcher(
            IConnectionManager connectionManager, 
            IParticipantService participantService,
            IMessagingService messagingService)
        {
            _connectionManager = connectionManager;
            _participantService = participantService;
            _messagingService = messagingService;
        }
        public async Task SendUserPreferenceChangeEvent(Guid userId, UserPreferenceChangedEvent userPreference)
        {
            // The lookup takes the GUID in string form; a null result means there is no
            // participant, and the method returns without sending anything locally or remotely.
            var participantId = await _participantService.GetParticipantIdByExternalId(userId.ToString());
            if(participantId == null){return;}
            
            // The incoming event object becomes the message body unchanged, and it is addressed by
            // participant id rather than by the external GUID.
            var eventMessage = MellerexMessageHelper.GetEventMessage("USER_PREF_CHANGE", targetEndpoint: new MessageEndPoint
            {
                UserId = participantId
            }, messageBody: userPreference);
            
            // This send is awaited before the publish below, so if it throws, the remote servers
            // never hear of the change.
            await _connectionManager.SendEventToPeerAsyncByUserId(eventMessage, participantId.Value, null);
            
            // Send to other servers
            await _messagingService.PublishToRemoteServersAsync(new Dratavo.Mellerex.Share.PubSub.Contract.Events.UserPreferenceChangedEvent
            {
                UserId = userId,
                MuteSupportRequestNotifications = userPreference.MuteSupportRequestNotifications,
                RemoveRcSessionOnBrowserClosure = userPreference.RemoveRcSessionOnBrowserClosure,
                SupportRequestDynamicUpdate = userPreference.SupportRequestDynamicUpdate
            });
        }
    }
}
