/*
 * Handles a payload-free request by sending MapListenerRequest(false) and then StopPridaraFinder
 * through MediatR. The first is awaited before the second is sent, and both receive the
 * cancellation token.
 */
using MediatR;
using Application.Features.FMD.Services;
using OneOf;

namespace Application.Core.PridaraBus;

public record ManageFinderOnPridaraDisconnect : IRequest;

internal class ManageFinderOnPridaraDisconnectHandler(ISender sender) : IRequestHandler<ManageFinderOnPridaraDisconnect>
{
    private readonly ISender _sender = sender;

    public async Task Handle(ManageFinderOnPridaraDisconnect request, CancellationToken cancellationToken)
    {
        await _sender.Send(new MapListenerRequest(false), cancellationToken);

        await _sender.Send(new StopPridaraFinder(), cancellationToken);
    }
}
