/*
 * Routes each published find message by its runtime type to the find controller or to a command
 * sent through ISender. Some cases first update the shared session cache so that later commands
 * see the new count or session list. Handle wraps all routing, so any exception is logged and not
 * passed back to the publisher. Message types with no matching case are ignored.
 */
using Application.Features.FMD.Controllers;
using Application.Features.FMD.FindMessages;
using Application.Features.FMD.FindMessages.MessageHandlers.ResponseHandlers;
using MediatR;
using Microsoft.Extensions.Logging;
using Application.Features.FMD.Cache;
using Application.Core.PridaraBus;
using Application.Core.XWinTrayBus;

namespace Application.Features.FMD.Contracts.Incoming;

public record FindMessageReceived(FindMessage Message) : INotification;

internal sealed class FindMessageReceivedHandler : INotificationHandler<FindMessageReceived>
{
	private readonly ILogger<FindMessageReceivedHandler> _logger;
	private readonly FindController _controller;
	private readonly FindSessionCache _findCache;
	private readonly ISender _sender;

	public FindMessageReceivedHandler(ILogger<FindMessageReceivedHandler> logger, FindController controller,
		FindSessionCache findCache, ISender sender)
	{
		_logger = logger;
		_findCache = findCache;
		_controller = controller;
		_sender = sender;
	}
	public async Task Handle(FindMessageReceived notification, CancellationToken token)
	{
		//wrap
		try
		{
			await SafeHandle(notification, token);
		}
		catch (Exception ex)
		{
			_logger.LogError("Handling FMD messge failed: {Message}", ex.Message);
		}
	}


	private async Task SafeHandle(FindMessageReceived notification, CancellationToken token)
	{
		_logger.LogInformation("Handling Fmd message : {Type}", notification.Message.GetType().Name);

		switch (notification.Message)
		{
			case FindStart message:
				// The server's count covers only server sessions, so manually added devices are
				// added on top. For example, 3 reported plus 2 added gives 5.
				_findCache.LostDevicesCount = message.LostDeviceCount + _findCache.AddedLostDevices.Count;
				await _controller.HandleFindStart(message);
				// Sent after the controller finishes, so the status reflects the updated
				// lost-device count.
				await _sender.Send(new SendAgentStatusCommand(), token);
				break;
			case TrkStartLocationReq message:
				await _sender.Send(new FindDeviceLocationRefreshResponse(message), token);
				break;
			case TrkStartReq message:
				await _controller.HandleTrackStartRequest(message, token);
				break;
			case TrkStartLocationResp message:
				await _sender.Send(new FindTrackStartResponse(message), token);
				break;
			case TrkStartDeviceInfoResp message:
				await _sender.Send(new FindTrackStartResponse(message), token);
				break;
			case DeviceAction message:
				_controller.HandleDeviceActions(message);
				break;
			case FindHuntStart message:
				await _sender.Send(new SendHuntStartCommand(message), token);
				await _sender.Send(new SendAgentStatusCommand(), token);
				break;
			case FindHuntMsg message:
				// Only these two Type strings are acted on. A FindHuntMsg with any other Type does
				// nothing.
				switch (message.Type)
				{
					case "FindHuntInfo":
						await _sender.Send(new SendFindHuntInfoCommand(message), token);
						break;
					case "FindHuntStop":
						await _sender.Send(new SendFindHuntStopCommand(message), token);
						break;
				}
				break;
			case FindHuntGetSessLst message:
				// This replaces the server sessions and recounts lost devices before the device
				// list command runs, so that command sees the fresh list.
				_findCache.UpdateHuntingDevices(message.Sessions);
				await _sender.Send(new SendFindDeviceListCommand(), token);
				await _sender.Send(new PingPridaraUiCommand(), token);
				break;

			case FindHuntGetSessInfo message:
				await _sender.Send(new SendSessionLogCommand(message), token);
				break;
			case DeviceSearchResp message:
				await _sender.Send(new SendDeviceListBySearchCommand(message.Devices), token);
				break;
			case FindHuntGetNearDevInfoResp message:
				// Only the first device is used. An empty list throws here, and Handle catches and
				// logs it.
				await _sender.Send(new ManuallyAddDeviceCommand(message.DeviceList[0]), token);
				break;
			case GetFloorResp message:
				await _sender.Send(new SendIndoorMapCommand(message.FloorImage), token);
				break;
			case FindFeedReq message:
				await _controller.HandleFindFeedRequest(message);
				break;
		}
	}
}
