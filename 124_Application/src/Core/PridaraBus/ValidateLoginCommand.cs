/*
 * Answers a login check. It gets the stored session expiry through the mediator and writes an IPC
 * message of kind fmd_session_expires_in whose data is true only while that expiry lies in the
 * future.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;

namespace Application.Core.PridaraBus;

internal record ValidateLoginCommand : IRequest;

internal class ValidateLoginCommandHandler(IPridaraConnection pipe, ISender sender) : IRequestHandler<ValidateLoginCommand>
{
	private readonly IPridaraConnection _pipe = pipe;
	private readonly ISender _sender = sender;

	public async Task Handle(ValidateLoginCommand request, CancellationToken cancellationToken)
	{
		// CancellationToken.None is passed, so this lookup is not cancelled along with the
		// request.
		var expires = await _sender.Send(new GetSessionTimeOutCommand(), CancellationToken.None);
		//workaround to show that a user is insessio if PRIDARA.UI restarts while PRIDARA.Application is running
		var message = new IpcMessage
		{
			Kind = "fmd_session_expires_in",
			Data = expires - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() > 0
		};

		await _pipe.Write(message, cancellationToken);
	}
}
