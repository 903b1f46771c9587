/*
 * Sends a single location to the map as a "map_location_data" message. It uses the same two-slot
 * coordinate list as the location-update handler, but the second slot is left empty.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Domain.ValueObjects;
using MediatR;

namespace Application.Core.PridaraBus
{
	/// <summary>
	/// Requests the map to focus on the current location
	/// </summary>
	/// <param name="Location">  Location to focus on </param>
	public record SendLocationForMapCommand(LocationInfo Location) : IRequest;

	internal class SendLocationForMapCommandHandler : IRequestHandler<SendLocationForMapCommand>
	{
		private readonly IPridaraConnection _pipe;

		public SendLocationForMapCommandHandler(IPridaraConnection pipe)
		{
			_pipe = pipe;
		}

		public async Task Handle(SendLocationForMapCommand request, CancellationToken cancellationToken)
		{
            // A null location falls back to (0, 0), so the message still carries a coordinate
            // instead of throwing on the Coordinate access.
            Coordinate coordinate = request.Location == null ? new Coordinate(0, 0) : request.Location.Coordinate;
            IpcMessage ipcMessage = new IpcMessage
            {
                Kind = "map_location_data",
                Data = new List<Coordinate> { coordinate, null }
            };

            await _pipe.Write(ipcMessage, cancellationToken);
		}
	}
}
