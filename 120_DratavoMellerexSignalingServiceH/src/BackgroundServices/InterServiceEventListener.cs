/*
 * Drops every socket connection of each participant named in a participants-removed notification,
 * and runs the removals for all participants at once.
 */
using MediatR;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;

namespace Dratavo.Mellerex.SignalingService.Host.Common.BackgroundServices;

public class InterServiceEventListener : INotificationHandler<ParticipantsRemovedEvent>
{
    private readonly IConnectionManager _connectionManager;

    public InterServiceEventListener(IConnectionManager connectionManager) => _connectionManager = connectionManager;

    public async Task Handle(ParticipantsRemovedEvent participantsRemovedEvent, CancellationToken cancellationToken)
    {
        // Each participant is cast to UserEntity to read its UserId; a participant of any other
        // type throws and fails the whole notification.
        await Task.WhenAll(participantsRemovedEvent.Participants.Select(participant => _connectionManager.RemoveUserConnections(((UserEntity)participant).UserId)));
    }
}
