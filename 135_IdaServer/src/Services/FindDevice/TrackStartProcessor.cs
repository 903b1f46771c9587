/*
 * Handles TrkStart messages in the FindDevice flow, routing requests toward the hunted device and
 * responses back toward the requester. For a location-ping request, the processor first tries to
 * answer from indoor positions known to the inspector. Other requests are dispatched directly, and
 * a SendInfoApp request that cannot be delivered becomes a response built from stored device data.
 * SendInfoApp responses get map credentials and inspector enrichment before forwarding, while
 * location-ping responses are forwarded unchanged. TrackMode maps a tracked flag to one of its two
 * mode strings.
 */
using Ida.Server.InsightDB.Interfaces;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Core.Security;
using Landanix.Contracts.Messages.FindDeviceMessages;
using Landanix.Contracts;

using Microsoft.Extensions.Configuration;

using Landanix.Contracts.Messages;
using Dratavo.DorriRo.Framework.MobiControl.Client;

using Ida.Server.Services;

namespace Ida.Server.Services.FindDevice;

internal static class TrackMode
{
	public const string DeviceTrack = "DevTrack";
	public const string LocationServiceTrack = "LSTrack";

	public static string FromIsTracked(bool isTracked) => isTracked ? LocationServiceTrack : DeviceTrack;
}

internal class TrackStartProcessor : RoutingMessageProcessorBase
{
	private readonly IFindDeviceData _findDeviceData;
	private readonly IFindDeviceInspector _findDeviceInspector;
	private readonly IFindDeviceXdsService _findDeviceXdsService;

	public TrackStartProcessor(IFindDeviceData findDeviceData, IFindDeviceInspector findDeviceInspector, IFindDeviceXdsService findDeviceXdsService, IDeviceContextManager deviceContextManager, ILogger<TrackStartProcessor> logger) : base(findDeviceXdsService, deviceContextManager, logger)
	{
		_findDeviceData = findDeviceData;
		_findDeviceInspector = findDeviceInspector;
		_findDeviceXdsService = findDeviceXdsService;
	}

	public override string MessageType => "TrkStart";

	public override async Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection)
	{
		Logger.LogInformation("{Connection}: ProcessMessage()", connection);
		// Only responses in mode "resp" and requests in mode "req" are handled; other messages,
		// and responses with commands other than the two below, are dropped without a reply.
		switch (message)
		{
			case TrackStartResponse response when response.Mode == "resp":
				switch (response.Mode)
				{
					case "resp" when response.Command == FindDeviceTrackCommand.SendInfoApp:
						Logger.LogDebug("{Connection}: Enriching and forwarding SendInfo response", connection);
						await EnrichAndForwardSendInfoResponse(response);
						break;
					case "resp" when response.Command == FindDeviceTrackCommand.DevTrackGetLocationPing:
						var trackResponse = response;
						Logger.LogDebug("{Connection}: Forwarding GetLocation response", connection);
						ForwardResponse(trackResponse, trackResponse.ToJson());
						break;
				}
				break;
			case TrackStartRequest trackRequest when trackRequest.Mode == "req":
				Logger.LogDebug("{Connection}: Handling TrackStartRequest", connection);
				await HandleRequestMessage(trackRequest);
				break;
			default:
				break;
		}
	}

	private async Task HandleRequestMessage(TrackStartRequest request)
	{
		// For a location ping, true means the indoor-position path already sent something, so the
		// plain dispatch below is skipped; false falls through to it.
		if (request.Command == FindDeviceTrackCommand.DevTrackGetLocationPing && await IsInTrackingMode(request))
		{
			return;
		}

		var deviceId = GetTargetDeviceId(request);
		var payload = request.ToJson();

		// Only SendInfoApp gets a fallback when delivery fails; other commands that cannot be
		// delivered are dropped silently.
		if (!TryDispatchMessage(payload, deviceId) && request.Command == FindDeviceTrackCommand.SendInfoApp)
		{
			await ForwardGetLocationRequest(request);
		}
	}


	private async Task EnrichAndForwardSendInfoResponse(TrackStartResponse response)
	{
		// Credentials are set on the object before it is serialised, so the JSON handed to the
		// inspector already contains them.
		response.MapCredentials = await _findDeviceXdsService.GetMapCredentials();

		// Enrich the response message with specifics of the FindDevice configuration
		var enrichedResponseJson = await _findDeviceInspector.EnrichTrackStartResponse(response.ToJson());

		// Send the response to the client of the initial FindDevice request
		ForwardResponse(response, enrichedResponseJson);
	}

	private async Task ForwardGetLocationRequest(TrackStartRequest request)
	{
		// Device data is looked up for the hunted device, and a null or empty record ends the
		// attempt with only an error log.
		var hostDeviceId = request.HuntDeviceId;

		var deviceDataJson = await _findDeviceData.GetDeviceData(hostDeviceId);
		if (string.IsNullOrEmpty(deviceDataJson))
		{
			Logger.LogError("DeviceInfo not found for deviceId: {DeviceId}", hostDeviceId);
			return;
		}

		var deviceInfo = FindDeviceInfo.FromJson(deviceDataJson);

		// Enrich the response message with specifics of the FindDevice configuration
		var startGetLocationRequest = new TrackStartResponse();
		startGetLocationRequest.BuildTrackStartResponseMessage(request, deviceInfo);

		await EnrichAndForwardSendInfoResponse(startGetLocationRequest);
	}

	private async Task<bool> IsInTrackingMode(TrackStartRequest request)
	{
		IReadOnlyList<IndoorData?> indoorData = await _findDeviceInspector.GetIndoorPositions(new[] { request.DeviceId, request.HuntDeviceId });
		// Expects one entry per id, in the order passed: requester first, then hunted device; any
		// other count is treated as no tracking.
		if (indoorData.Count != 2)
		{
			Logger.LogError("Invalid location data found for device: {DeviceId}", request.DeviceId);
			return false;
		}

		// If indoor location data is found for the device and the device to hunt, the device can track itself
		var sourceDevice = indoorData[0];
		var targetDevice = indoorData[1];
		// Outcomes: if neither position is known, returns false; if only the requester's is known,
		// an enriched request goes to the hunted device and the dispatch result is returned; if
		// the hunted device's is known, a location response goes back and true is returned.
		if (targetDevice is null)
		{
			if (sourceDevice is null)
			{
				// No location data found for either device
				Logger.LogDebug(
					"Location data not found for devices: {DeviceId} & {HuntDeviceId}",
					request.DeviceId,
					request.HuntDeviceId);
				return false;
			}
			// Device to hunt's location is not known. Enrich the request with this device location information and send it to the hunted device
			Logger.LogDebug("Location data not found for hunted device: {HuntDeviceId}. Sending device-location enriched request.", request.HuntDeviceId);

			var enrichedRequest = new TrackStartRequest();
			enrichedRequest.BuildTrackStartLocationRequestMessage(request, sourceDevice);

			string targetDeviceId = GetTargetDeviceId(request);
			string enrichedRequestJson = enrichedRequest.ToJson();
			// If this dispatch fails, the caller sees false and then also tries ordinary dispatch
			// of the original request.
			return TryDispatchMessage(enrichedRequestJson, targetDeviceId);
		}
		else
		{
			// Device to hunt's location is known. Enrich the request with its location information and send it to the original requesting device
			Logger.LogDebug(
				"Location data found for hunted device: {HuntDeviceId}. Returning request to original device {DeviceId}",
				request.HuntDeviceId,
				request.DeviceId);

			// sourceDevice may still be null here, so the response builder receives the
			// requester's position only when it is known.
			ReturnLocationResponse(request, sourceDevice, targetDevice);

			return true;
		}
	}

	private void ForwardResponse(TrackStartRequest request, string payload)
	{
		var targetDeviceId = GetTargetDeviceId(request);
		// A failed delivery is only logged; callers are not told about it.
		if (!TryDispatchMessage(payload, targetDeviceId))
		{
			Logger.LogError("Unable to send response to device {DeviceId}", targetDeviceId);
		}
	}

	private void ReturnLocationResponse(TrackStartRequest request, IndoorData? sourceDevice, IndoorData? targetDevice)
	{
		var response = new TrackStartResponse();
		response.BuildTrackStartLocationResponseMessage(request, sourceDevice, targetDevice);

		ForwardResponse(response, response.ToJson());
	}
}
