/*
 * Handles a payload-free MediatR request by awaiting the injected comm manager's ConnectAsync; the
 * cancellation token is not passed on.
 */
using Application.Core.Comm;
using MediatR;

namespace Application.Core.PridaraBus;

public record CommConnectCommand : IRequest;

internal class CommConnectCommandHandler(ICommManagerService comm) : IRequestHandler<CommConnectCommand>
{
    private readonly ICommManagerService _comm = comm;

    public async Task Handle(CommConnectCommand request, CancellationToken cancellationToken)
    {
        await _comm.ConnectAsync();
    }
}
