/*
 * Forwards a floor map image string unchanged in an "indoor_map" message over the connection.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using MediatR;

namespace Application.Core.PridaraBus
{
	/// <summary>
	/// Send the indoor floor map image to the FMD.
	/// </summary>
	/// <param name="FloorEncodedImage">Supplied base64 encoded image.</param>
	public record SendIndoorMapCommand(string FloorEncodedImage) : IRequest;

	internal class SendIndoorMapCommandHandler : IRequestHandler<SendIndoorMapCommand>
	{
		private readonly IPridaraConnection _pipe;

		public SendIndoorMapCommandHandler(IPridaraConnection pipe)
		{
			_pipe = pipe;
		}

		public async Task Handle(SendIndoorMapCommand request, CancellationToken cancellationToken)
		{
			// The string is passed as is, with no base64 check made here, so whatever the caller
			// supplies is sent, including an empty string.
			var ipchMessage = new IpcMessage
			{
				Kind = "indoor_map",
				Data = request.FloorEncodedImage
			};

            await _pipe.Write(ipchMessage, cancellationToken);
		}
	}
}
