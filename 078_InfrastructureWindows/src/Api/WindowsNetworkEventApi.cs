/*
 * Tracks connected network profiles by polling. Subscribe takes a first snapshot into _networks
 * and reports each entry as active. Listen then calls UpdateNetworks every three seconds, which
 * compares a fresh snapshot against _networks and raises connect, strength-change and disconnect
 * events through EmitEvent. _networks is the shared state, keyed by profile name, and UnSubscribe
 * empties it so a later Subscribe reports every network again.
 */
using System.Net.NetworkInformation;
using Application.Abstractions;
using Application.Common;
using Domain.Enums;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Windows.Networking.Connectivity;

namespace Infrastructure.Windows.Api;

internal sealed class WindowsNetworkEventApi : IEventApi<NetworkInfo>
{
	private const int DELAY_MS = 3_000;

	private readonly ILogger<WindowsNetworkEventApi> _logger;
	/// <summary>
	/// Last known snapshot keyed by profile name; it is changed only by Subscribe, UpdateNetworks
	/// and UnSubscribe.
	/// </summary>
	private readonly Dictionary<string, Network> _networks = [];

	public event EventHandler<EventDataArgs<NetworkInfo>>? EmitEvent;

	public WindowsNetworkEventApi(ILogger<WindowsNetworkEventApi> logger)
	{
		_logger = logger;
	}

	public async Task Subscribe(CancellationToken token)
	{
		var networks = await FetchCurrentNetworks();
		foreach (var network in networks)
		{
			_networks[network.Identifier] = network;
			PushEvent(null, new NetworkInfo
			{
				Name = network.Identifier,
				Connected = true,
				Strength = network.Bars,
				EventType = NetworkChangeEventType.Active,
				Type = network.Type
			});
		}
	}

	private async Task UpdateNetworks()
	{
		var queue = new List<NetworkInfo>();
		// The copy lets each match be removed to mark that network as still present, so whatever
		// is left after the loop has disappeared. For example, old {A: 3 bars, B: 2} and latest
		// {A: 4, C: 1} give a strength change for A, a connect for C, then a disconnect for B.
		var existing = _networks.ToDictionary();
		var latest = await FetchCurrentNetworks();

		foreach (var network in latest)
		{
			// First, check if it exists
			if (existing.Remove(network.Identifier, out var old))
			{
				// check if any changed settings
				if (old.Bars != network.Bars)
				{
					_logger.LogDebug("Changed from {PreviousBars} => {CurrentBars}", old.Bars, network.Bars);
					_networks[network.Identifier] = network;
					queue.Add(new NetworkInfo
					{
						Name = network.Identifier,
						Connected = true,
						Strength = network.Bars,
						EventType = NetworkChangeEventType.STRENGTH_CHANGED,
						Type = network.Type
					});
				}
			}
			else // no entry, new network
			{
				_networks[network.Identifier] = network;
				queue.Add(new NetworkInfo
				{
					Name = network.Identifier,
					Connected = true,
					Strength = network.Bars,
					EventType = NetworkChangeEventType.CONNECT,
					Type = network.Type
				});
			}
		}

		// explicitly handle the remaining entries
		foreach (var remaining in existing.Values)
		{
			_networks.Remove(remaining.Identifier);
			queue.Add(new NetworkInfo
			{
				Name = remaining.Identifier,
				Connected = false,
				Strength = 0,
				EventType = NetworkChangeEventType.DISCONNECT,
				Type = remaining.Type
			});
		}

		// Events are raised only after the whole comparison, with connects and strength changes in
		// fetch order ahead of disconnects.
		foreach (var entry in queue)
		{
			PushEvent(null, entry);
		}
	}

	private void PushEvent(object? sender, NetworkInfo args)
	{
		EmitEvent?.Invoke(null, new EventDataArgs<NetworkInfo>(args));
	}

	private async Task<List<Network>> FetchCurrentNetworks()
	{
		try
		{
			var networks = await NetworkInformation.FindConnectionProfilesAsync(new ConnectionProfileFilter
			{
				IsConnected = true
			});
			// DistinctBy keeps the first profile for each name so the dictionary keys stay unique,
			// and a null bar count becomes 0.
			return networks
				.DistinctBy(x => x.ProfileName)
				.Select(x => new Network(x.ProfileName, (int)(x.GetSignalBars() ?? 0),
					GetNetworkType(x)))
				.ToList();
		}
		catch (Exception e)
		{
			_logger.LogError("Could not fetch networks: {Error}", e.Message);
			// A failed fetch returns the last known snapshot, so the next update reports no
			// changes.
			return _networks.Values.ToList();
		}
	}

	public async Task Listen(CancellationToken token)
	{
		while (!token.IsCancellationRequested)
		{
			await UpdateNetworks();
			// Cancellation during the delay ends the loop through an OperationCanceledException
			// from Task.Delay rather than through the while condition.
			await Task.Delay(DELAY_MS, token);
		}
	}

	public Task UnSubscribe(CancellationToken token)
	{
		_networks.Clear();
		return Task.CompletedTask;
	}

	private record Network(string Identifier, int Bars, NetworkType Type);

	/// <summary>
	/// Wireless LAN maps to Wifi, wireless WAN to MOBILE, and anything else falls back to ETHERNET.
	/// </summary>
	private static NetworkType GetNetworkType(ConnectionProfile profile)
	{
		if (profile.IsWlanConnectionProfile)
		{
			return NetworkType.Wifi;
		}

		if (profile.IsWwanConnectionProfile)
		{
			return NetworkType.MOBILE;
		}

		return NetworkType.ETHERNET;
	}
}
