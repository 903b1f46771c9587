/*
 * Handles a check-in by asking the mediator for the config sync payload and then sending that
 * payload over the mux connection. The send waits for the payload request to finish.
 */
using System;
using System.Threading.Tasks;
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Features.XMsg.Commands.SendXmsg;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Core.PridaraBus;
public record CheckInCommand : IRequest;

internal class CheckInCommandHandler : IRequestHandler<CheckInCommand>
{

    private readonly ISender _sender;
    private readonly ICommManagerService _comm;
    public CheckInCommandHandler(ISender sender, ICommManagerService comm)
    {
        _sender = sender;
        _comm = comm;
    }

    public async Task Handle(CheckInCommand request, CancellationToken cancellationToken)
    {
        // The payload comes from whichever handler serves GetConfigSyncMessagePayload.
        var configSync = await _sender.Send(new GetConfigSyncMessagePayload(), cancellationToken);
        await _comm.SendMuxMessage(configSync);
    }
}
