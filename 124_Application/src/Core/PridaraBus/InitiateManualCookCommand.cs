/*
 * Handles a payload-free MediatR request by awaiting CookerService.InitiateCook with true; the
 * cancellation token is not passed on.
 */
using Application.Features.OI.Cook.Services;
using MediatR;

namespace Application.Core.PridaraBus;

public record InitiateManualCookCommand : IRequest;

internal sealed class InitiateManualCookCommandHandler(CookerService cookerService) : IRequestHandler<InitiateManualCookCommand>
{
    private readonly CookerService _cookerService = cookerService;

    public async Task Handle(InitiateManualCookCommand request, CancellationToken cancellationToken)
    {
        await _cookerService.InitiateCook(true);
    }
}
