/*
 * Handles each CommConnectedEvent published through MediatR by passing its Connected flag to
 * MonitorController.CommConnected. The call is made synchronously, and the returned task is
 * already complete.
 */
using Application.Core.Comm.Events;
using Application.Features.FMD.Controllers;
using MediatR;

namespace Application.Features.FMD.Services;
internal sealed class CommDisconnectedTimerHandler : INotificationHandler<CommConnectedEvent>
{
    private readonly MonitorController _monitorController;

    public CommDisconnectedTimerHandler(MonitorController monitorController)
    {
        _monitorController = monitorController;
    }

    public Task Handle(CommConnectedEvent commEvent, CancellationToken cancellationToken)
    {
        _monitorController.CommConnected(commEvent.Connected);
        return Task.CompletedTask;
    }
}
