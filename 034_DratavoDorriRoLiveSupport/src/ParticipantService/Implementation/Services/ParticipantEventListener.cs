/*
 * MediatR notification handler for participant removal and rename events. The assembly scan in
 * DependencyInjectionExtension registers it, and it forwards each event's participants to the
 * participant service cache.
 */
using MediatR;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.Services
{
    public class ParticipantEventListener :
        INotificationHandler<ParticipantsRemovedEvent>,
        INotificationHandler<ParticipantsRenamedEvent>
    {
        private IParticipantService _participantService;

        public ParticipantEventListener(IParticipantService participantService)
        {
            _participantService = participantService;
        }
        
        /// <summary>
        /// Clearing the cache is a synchronous call, so this returns a task that has already
        /// finished. The cancellation token is not used.
        /// </summary>
        public Task Handle(ParticipantsRemovedEvent notification, CancellationToken cancellationToken)
        {
            _participantService.ClearParticipantCache(notification.Participants);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The cache update is awaited, so any exception it throws reaches the MediatR publisher.
        /// </summary>
        public async Task Handle(ParticipantsRenamedEvent notification, CancellationToken cancellationToken)
        {
            await _participantService.UpdateParticipantCache(notification.Participants);
        }
    }
}
