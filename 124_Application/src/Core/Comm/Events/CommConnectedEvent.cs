/*
 * Reacts to comm connection changes through three MediatR notification handlers that receive the
 * same event. On connect, the reconnection count and heartbeat are reset and a device connect is
 * sent. On disconnect, reconnection is retried after a delay that grows by one second per attempt,
 * unless the count is -1. Another handler pings the Pridara UI on each event, and a third restocks
 * server infos on connect.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using Application.Core.PridaraBus;

namespace Application.Core.Comm.Events;

public record CommConnectedEvent(bool Connected) : INotification
{
	public sealed class CommConnectedNotificationHandler(ILogger<CommConnectedNotificationHandler> logger, ICommManagerService commManagerService, HeartBeatService heartBeatService) : INotificationHandler<CommConnectedEvent>
	{
		private readonly ILogger<CommConnectedNotificationHandler> _logger = logger;
		private readonly ICommManagerService _commManagerService = commManagerService;
		private readonly HeartBeatService _heartBeatService = heartBeatService;

		public async Task Handle(CommConnectedEvent commEvent, CancellationToken token)
		{
			_logger.LogDebug("Dratavo.Comm.Protocol has {Status}", commEvent.Connected ? "connected" : "disconnected");

			if (commEvent.Connected)
			{
				// Resetting to zero restarts the backoff, so the next drop waits only 1 second.
				_commManagerService.ReconnectionCount = 0;
				_heartBeatService.Reset();
				await _commManagerService.SendDeviceConnect().ConfigureAwait(false);
				return;
			}

			// -1 marks a permanent disconnection, so no attempt is scheduled.
			if (_commManagerService.ReconnectionCount == -1)
			{
				// No need to reconnect after permanent disconnection
				// because the service is about to be terminated by the OS.
				return;
			}

			_commManagerService.ReconnectionCount += 1;
			// The delay equals the attempt count, e.g. the third consecutive attempt waits 3
			// seconds.
			var retryDelay = TimeSpan.FromSeconds(_commManagerService.ReconnectionCount);
			_logger.LogWarning("Reconnection attempt #{Count}, in {X} second(s)", _commManagerService.ReconnectionCount, retryDelay.TotalSeconds);

			// If the token is cancelled, the delay throws and ConnectAsync is not called.
			await Task.Delay(retryDelay, token).ConfigureAwait(false);
			await _commManagerService.ConnectAsync().ConfigureAwait(false);
		}
	}
}

// This handler alerts PRIDARA of a change in COMM connection state
internal sealed class AlertPridaraCommStatusNotificationHandler(ISender sender) : INotificationHandler<CommConnectedEvent>
{
	private readonly ISender _sender = sender;

	public async Task Handle(CommConnectedEvent notification, CancellationToken cancellationToken)
	{
		// Sent for both connect and disconnect events, since Connected is not checked.
		await _sender.Send(new PingPridaraUiCommand(), cancellationToken);
	}
}

// This handler resets the server infos when the connection is established
internal sealed class ResetMultiLandanixServerInfosNotificationHandler(ICommManagerService comm) : INotificationHandler<CommConnectedEvent>
{
	private readonly ICommManagerService _comm = comm;

	public async Task Handle(CommConnectedEvent notification, CancellationToken cancellationToken)
	{
		if (notification.Connected)
		{
			await _comm.StockServerInfos().ConfigureAwait(false);
		}
	}
}
