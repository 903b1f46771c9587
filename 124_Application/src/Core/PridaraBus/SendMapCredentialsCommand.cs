/*
 * Wraps the supplied map credentials in a "map_credentials" message and writes it to the
 * connection. The credentials object is handed over as the payload without inspection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.FindMessages;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Core.PridaraBus;

/// <summary>
/// Send the map credentials to the FMD.
/// </summary>
/// <param name="MapCred">Supplied map credentials.</param>
public record SendMapCredentialsCommand(MapCredData MapCred) : IRequest;

internal sealed class SendMapCredentialsCommandHandler : IRequestHandler<SendMapCredentialsCommand>
{
	private readonly IPridaraConnection _ipc;

	public SendMapCredentialsCommandHandler(IPridaraConnection ipc)
	{
		_ipc = ipc;
	}

	public async Task Handle(SendMapCredentialsCommand request, CancellationToken cancellationToken)
	{
		// No null check is made here, so a null MapCred is placed in the message as null data.
		IpcMessage ipcMessage = new IpcMessage
		{
			Kind = "map_credentials",
			Data = request.MapCred
		};

		await _ipc.Write(ipcMessage, cancellationToken);
	}
}
