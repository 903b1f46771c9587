/*
 * Defines a MediatR command carrying a cooked data message, and a handler that only logs the
 * message status at error level and completes at once.
 */
using MediatR;

using Microsoft.Extensions.Logging;

namespace Application.Core.Comm.Contracts.DeviceMux;

public record CookDataMessageReceivedCommand(CookedDataMessage Message) : IRequest;

internal sealed class CookDataMessageReceivedCommandHandler(ILogger<CookDataMessageReceivedCommandHandler> logger) : IRequestHandler<CookDataMessageReceivedCommand>
{
	private readonly ILogger<CookDataMessageReceivedCommandHandler> _logger = logger;

	public Task Handle(CookDataMessageReceivedCommand request, CancellationToken cancellationToken)
	{
		_logger.LogError("Cook status: {Status}, if this line appears then COMM's broken", request.Message.Status);
		return Task.CompletedTask;
	}
}
