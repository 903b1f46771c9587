/*
 * Stops the running finder. When a hunt was in progress, it then sends a FindTrackStartRequest
 * with false and the hunted device's id.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Application.Features.FMD;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

namespace Application.Core.PridaraBus;

public record StopPridaraFinder : IRequest;

internal class StopPridaraFinderHandler(FindSessionCache findCache, ISender sender, PridaraFinder finder) : IRequestHandler<StopPridaraFinder>
{
	private readonly FindSessionCache _findCache = findCache;
	private readonly ISender _sender = sender;
	private readonly PridaraFinder _finder = finder;

	public async Task Handle(StopPridaraFinder request, CancellationToken cancellationToken)
	{
		// CurrentHunt is captured before StopFinder runs, so the later null check uses the state
		// from before the stop.
		var hunt = _findCache.CurrentHunt;
		_finder.StopFinder(cancellationToken);
		//only when we send findTrackStart if user previously requested to track
		if (hunt is not null)
		{
			Device dev = new()
			{
				Id = hunt.MissingDevice.DeviceId
			};

			await _sender.Send(new FindTrackStartRequest(false, dev), cancellationToken);
		}
	}
}
