/*
 * Forwards the supplied finder data object as the payload of a "finder_data" message on the
 * connection, passing the handler's cancellation token to the write.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.AbstractionLayer.Models;
using MediatR;

namespace Application.Core.PridaraBus
{
	/// <summary>
	/// Send tracking data of key FMD parameters to the FMD.
	/// </summary>
	/// <param name="Data">Supplied <see cref="FinderData"/>.</param>
	public record SendTrackingDataCommand(FinderData Data) : IRequest;

	internal class SendTrackingDataCommandHandler : IRequestHandler<SendTrackingDataCommand>
	{
		private readonly IPridaraConnection _pipe;

		public SendTrackingDataCommandHandler(IPridaraConnection pipe)
		{
			_pipe = pipe;
		}

		public async Task Handle(SendTrackingDataCommand request, CancellationToken token)
		{
			// The record is attached as is and this handler adds no validation, so a null Data is
			// placed in the message as null.
			IpcMessage ipcMessage = new IpcMessage
			{
				Kind = "finder_data",
				Data = request.Data
			};

            await _pipe.Write(ipcMessage, token);
		}
	}
}
