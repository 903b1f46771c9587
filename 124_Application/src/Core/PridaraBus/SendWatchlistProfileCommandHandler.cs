/*
 * Builds one summary per configured watchlist profile and writes them all as a single IPC message
 * of kind watchlist_msg to the connection. Each summary carries the profile's name and id, plus
 * the number of its topic conditions and composite conditions.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Options;
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Core.PridaraBus.Models;

namespace Application.Core.PridaraBus;

internal class SendWatchlistProfileCommandHandler(IPridaraConnection pipe, IOptionsMonitor<WatchlistConfig> watchlsitCfg)
: IRequestHandler<SendWatchlistProfileCommand>
{
	private readonly IPridaraConnection _pipe = pipe;
	private readonly IOptionsMonitor<WatchlistConfig> _watchlistCfg = watchlsitCfg;

	public async Task Handle(SendWatchlistProfileCommand request, CancellationToken cancellationToken)
	{
		List<WatchlistProfileMessage> profiles = [];
		// CurrentValue is read on every call, so a reloaded configuration is picked up by the next
		// send.
		foreach (var profile in _watchlistCfg.CurrentValue.Profiles)
		{
			profiles.Add(new WatchlistProfileMessage
			{
				Name = profile.Name,
				Id = profile.WatchListId,
				SingleConditions = profile.Topics.Length,
				CompositeConditions = profile.Composites.Length,
			});
		}

		var message = new IpcMessage
		{
			Kind = "watchlist_msg",
			Data = profiles
		};

		await _pipe.Write(message, cancellationToken);
	}
}

internal class WatchlistProfileMessage
{
	public required string Name { get; set; }
	public required int Id { get; set; }
	public required int SingleConditions { get; set; }
	public required int CompositeConditions { get; set; }
}
