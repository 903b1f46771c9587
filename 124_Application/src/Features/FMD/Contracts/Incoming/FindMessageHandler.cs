/*
 * Turns a raw device-mux payload into a typed find message and publishes it as a
 * FindMessageReceived notification. The JSON is parsed and checked for "mode" and "typ"
 * properties, then mapped by "typ" to a message class. A "resp" mode selects response types, and
 * any other mode selects request types. A parse failure, a missing property, an unknown type or a
 * deserialization error is logged, and the message is dropped without publishing.
 */
using Application.Core.Comm.Abstractions;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Features.FMD.FindMessages;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Application.Features.FMD.Contracts.Incoming;

internal class FindMessageHandler : IFmdMessageHandler
{
	private readonly ILogger<FindMessageHandler> _logger;
	private readonly IPublisher _publisher;

	public FindMessageHandler(ILogger<FindMessageHandler> logger, IPublisher publisher)
	{
		_logger = logger;
		_publisher = publisher;
	}
	public async Task HandleMessage(DeviceMuxPayload mux)
	{
		JsonDocument d;
		FindMessage message = null;
		try
		{
			d = JsonDocument.Parse(mux.Value);

		}
		catch (Exception e)
		{
			_logger.LogError("Invalid fmd message received from server: {Message}", e.Message);
			return;
		}
		// Disposes the parsed document when the method returns, after the deserializers have read
		// from its root element.
		using var doc = d;

		if (!d.RootElement.TryGetProperty("mode", out var mode))
		{
			_logger.LogError("Fmd message does not have a mode property specified!");
			return;

		}
		if (!d.RootElement.TryGetProperty("typ", out var typeProp))
		{
			_logger.LogError("Fmd message does not have a type property specified!");
			return;
		}

		_logger.LogDebug("Inferred fmd message type: {Type}", typeProp);
		try
		{
			// Any mode value other than "resp", not only a request marker, falls through to the
			// request mapping.
			if (mode.ToString() == "resp")
			{
				// TrkStart needs a numeric, int-sized "cmd". A value of 3 selects the location
				// variant, and any other integer selects the device-info variant. A missing or
				// non-numeric cmd yields null, which the check below logs and drops.
				message = typeProp.ToString() switch
				{
					"TrkStart" => d.RootElement.TryGetProperty("cmd", out var cmdProp) && cmdProp.ValueKind == JsonValueKind.Number && cmdProp.TryGetInt32(out var cmdVal)
								? (cmdVal == 3
									? JsonSerializer.Deserialize<TrkStartLocationResp>(d.RootElement)
									: JsonSerializer.Deserialize<TrkStartDeviceInfoResp>(d.RootElement))
								: null,
					"FindHuntGetSessLst" => JsonSerializer.Deserialize<FindHuntGetSessLst>(d.RootElement),
					"FindHuntGetSessInfo" => JsonSerializer.Deserialize<FindHuntGetSessInfo>(d.RootElement),
					"FindHuntGetNearDevInfo" => JsonSerializer.Deserialize<FindHuntGetNearDevInfoResp>(d.RootElement),
					"GetFloor" => JsonSerializer.Deserialize<GetFloorResp>(d.RootElement),
					"DeviceSearch" => JsonSerializer.Deserialize<DeviceSearchResp>(d.RootElement),
					_ => null,
				};
			}
			else
			{
				// FindHuntStop and FindHuntInfo share FindHuntMsg, and the receiving handler tells
				// them apart by the message's Type.
				message = typeProp.ToString() switch
				{
					"TrkStart" => d.RootElement.TryGetProperty("cmd", out var cmdProp) && cmdProp.ValueKind == JsonValueKind.Number && cmdProp.TryGetInt32(out var cmdVal)
								? (cmdVal == 3
									? JsonSerializer.Deserialize<TrkStartLocationReq>(d.RootElement)
									: JsonSerializer.Deserialize<TrkStartReq>(d.RootElement))
								: null,
					"DeviceAction" => JsonSerializer.Deserialize<DeviceAction>(d.RootElement),
					"FindStart" => JsonSerializer.Deserialize<FindStart>(d.RootElement),
					"FindHuntStart" => JsonSerializer.Deserialize<FindHuntStart>(d.RootElement),
					"FindHuntStop" or "FindHuntInfo" => JsonSerializer.Deserialize<FindHuntMsg>(d.RootElement),
					"FindFeed" => JsonSerializer.Deserialize<FindFeedReq>(d.RootElement),
					_ => null,
				};
			}
		}
		catch (Exception e)
		{
			// Message stays null here, so the null check below logs it again and returns without
			// publishing.
			_logger.LogError("Deserialization failed cause: {Message}", e.Message);
		}

		if (message is null)
		{
			_logger.LogError("Unable to deserialize fmd message");
			return;
		}
		await _publisher.Publish(new FindMessageReceived(message));
	}
}
