/*
 * Keeps the participant service's cache in step with MediatR participant notifications: a removal
 * event clears the cached entries and a rename event updates them. Each handler passes the event's
 * Participants collection straight to the service and ignores the cancellation token.
 */
using MediatR;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.ParticipantService.Implementation.Services
{
    /// <summary>
    /// Participant Event Consumer
    /// </summary>
    public class ParticipantEventListener : INotificationHandler<ParticipantsRemovedEvent>,
                                            INotificationHandler<ParticipantsRenamedEvent>
    {
        private readonly IParticipantService _participantService;

        /// <summary>
        /// Participant event listener
        /// </summary>
        /// <param name="participantService">participants service</param>
        public ParticipantEventListener(IParticipantService participantService)
        {
            _participantService = participantService;
        }

        /// <inheritdoc/>
        public Task Handle(ParticipantsRemovedEvent notification, CancellationToken cancellationToken)
        {
            // ClearParticipantCache is synchronous, so the work is finished before the completed
            // task is returned.
            _participantService.ClearParticipantCache(notification.Participants);
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public async Task Handle(ParticipantsRenamedEvent notification, CancellationToken cancellationToken)
        {
            // Awaiting means an exception from the cache update faults this handler's task instead
            // of being lost.
            await _participantService.UpdateParticipantCache(notification.Participants);
        }
    }
}
