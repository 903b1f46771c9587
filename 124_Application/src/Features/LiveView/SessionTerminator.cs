/*
 * On a comm disconnection event, unregisters everything in the live view data store. Connection
 * events leave the store unchanged.
 */
using Application.Core.Comm.Events;
using Application.Features.LiveView.Abstractions;
using MediatR;

namespace Application.Features.LiveView;

internal sealed class SessionTerminator(ILiveViewDataStore dataStore) :
    INotificationHandler<CommConnectedEvent>
{
    public async Task Handle(CommConnectedEvent notification, CancellationToken cancellationToken)
    {
        if (!notification.Connected)
        {
            dataStore.UnRegisterAll();
        }

        // The work above is synchronous. The awaited completed task only satisfies the async
        // method.
        await Task.CompletedTask;
    }
}
