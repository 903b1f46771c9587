/*
 * Receives batches of MobiControl position reports over HTTP and publishes a DeviceProcessedEvent
 * for each usable one. HandlePositionUpdate rejects a null body or any non-array body, except that
 * a lone JSON object is acknowledged without processing. It then maps the authenticated identity
 * name, an installation GUID, to a connection ID. ProcessRequests walks the array, handling each
 * report in turn: it is deserialized and range-checked by IsValidRequest, then resolved to a MAC
 * through the device details cache. A report is skipped if the position cache already holds a
 * visible position for that MAC; otherwise CreateEvent builds an event, which is published. The
 * accepted, rejected and skipped counts decide the response.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position.Connections;
using Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position.Models;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position.Controllers;

/// <summary>
/// Controller for DRATAVO MobiControl position updates.
/// </summary>
[ApiController]
[Route("")]
public class MobiControlPositionController : ControllerBase
{
    /// <summary>
    /// Every BadRequest from this controller carries this one text; the specific reason appears
    /// only in the debug logs.
    /// </summary>
    private const string BadRequestMessage = "Invalid data";

    /// <summary>
    /// Case-insensitive matching lets "deviceId" or "DEVICEID" bind to the model properties; one
    /// shared instance serves every report.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    private readonly IEventPublisher<DeviceProcessedEvent> _eventPublisher;
    private readonly IMobiControlConnectionService _connectionService;
    private readonly IDeviceDetailsCache _deviceDetailsCache;
    private readonly ILogger<MobiControlPositionController> _logger;
    private readonly IDevicePositionCache _devicePositionCache;
    private readonly IMobiControlTelemetry _telemetry;

    /// <summary>
    /// Initializes a new instance of the <see cref="MobiControlPositionController"/> class.
    /// </summary>
    /// <param name="eventPublisher">The event publisher.</param>
    /// <param name="connectionService">The connection service.</param>
    /// <param name="deviceDetailsCache">The device details cache.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="devicePositionCache">The device core cache.</param>
    /// <param name="telemetry">The telemetry.</param>
    public MobiControlPositionController(IEventPublisher<DeviceProcessedEvent> eventPublisher,
        IMobiControlConnectionService connectionService, IDeviceDetailsCache deviceDetailsCache,
        ILogger<MobiControlPositionController> logger, IDevicePositionCache devicePositionCache,
        IMobiControlTelemetry telemetry)
    {
        _connectionService = connectionService;
        _eventPublisher = eventPublisher;
        _deviceDetailsCache = deviceDetailsCache;
        _logger = logger;
        _devicePositionCache = devicePositionCache;
        _telemetry = telemetry;
    }

    /// <summary>
    /// Gets the version of the adapter.
    /// </summary>
    /// <returns>The version.</returns>
    [HttpGet]
    public IActionResult GetVersion()
    {
        // Reports the version of the assembly holding this controller, serialized by Ok.
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version;

        return Ok(version);
    }

    /// <summary>
    /// Endpoint for handling device position update requests.
    /// </summary>
    /// <param name="data">The request data.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The <see cref="IActionResult"/> result.</returns>
    [HttpPost]
    [DataProviderAuthorize(DataProviderType.MobiControl)]
    public async Task<IActionResult> HandlePositionUpdate(JsonNode? data, CancellationToken token)
    {
        // allowing null parameter / data - it will help us differentiate between valid requests (bad data in it) and
        // invalid requests sent without any data so that we stop them here

        if (data is null)
        {
            _logger.LogDebug("Position Update is rejected (no data sent)");
            _telemetry.IncrementInvalidEventCounter();
            return BadRequest(BadRequestMessage);
        }

        // A single JSON object gets 200 with no processing, publishing or telemetry.
        if (data is JsonObject)
        {
            return Ok();
        }

        // Strings, numbers and booleans end up here and are rejected.
        if (data is not JsonArray requests)
        {
            _logger.LogDebug("Position Update is rejected (invalid data structure)");
            _telemetry.IncrementInvalidEventCounter();
            return BadRequest(BadRequestMessage);
        }

        // The installation ID comes from the authenticated user's name, not the body; a missing
        // identity gives null, which TryParse rejects.
        var rawMcInstallationId = HttpContext.User.Identity?.Name;

        if (!Guid.TryParse(rawMcInstallationId, out var mcInstallationId))
        {
            _logger.LogDebug("Position Update is rejected (invalid mcInstallationId)");
            _telemetry.IncrementInvalidEventCounter();
            return BadRequest(BadRequestMessage);
        }

        var mcConnectionId = await _connectionService.GetMcConnectionId(mcInstallationId, token);

        if (mcConnectionId is null)
        {
            _logger.LogDebug("Position Update is rejected (mcInstallationId could not be found)");
            _telemetry.IncrementInvalidEventCounter();
            return BadRequest(BadRequestMessage);
        }

        var (successCount, failCount, skipCount) = await ProcessRequests(requests, mcConnectionId.Value, token);

        _logger.LogDebug(
            "Position Update processed with {SuccessCount} accepted update(s), {FailCount} rejected device position update(s) and {SkipCount} skipped device position update(s)",
            successCount, failCount, skipCount);

        // A 200 needs at least one published or skipped report. For example, 0 accepted, 2
        // rejected and 1 skipped gives 0 + 1 = 1, so the response is Ok. An empty array, or one
        // where every report failed, gives 0 and a BadRequest.
        return successCount + skipCount <= 0 ? BadRequest(BadRequestMessage) : Ok();
    }

    /// <summary>
    /// Reports are handled one after another, each publish awaited before the next element. Each
    /// element adds to exactly one of the three counts.
    /// </summary>
    private async Task<(int successCount, int failCount, int skipCount)> ProcessRequests(JsonArray requests,
        int mcConnectionId, CancellationToken token)
    {
        var successCount = 0;
        var failCount = 0;
        var skipCount = 0;

        foreach (var rawRequest in requests)
        {
            if (rawRequest is null)
            {
                _logger.LogDebug("Device event is rejected (request is null)");
                _telemetry.IncrementInvalidEventCounter();
                failCount++;
                continue;
            }

            // IsValidRequest bumps its own telemetry counters, so this branch only logs and
            // counts.
            if (!IsValidRequest(rawRequest, out var request))
            {
                _logger.LogDebug("Device event is rejected (invalid data)");
                failCount++;
                continue;
            }

            var mcDeviceInfo =
                await _deviceDetailsCache.GetMcDeviceInfoByDeviceId(request.DeviceId, mcConnectionId, token);

            // An empty or whitespace MAC means the device ID is unknown for this connection.
            if (string.IsNullOrWhiteSpace(mcDeviceInfo.Mac))
            {
                _logger.LogDebug("Device event is rejected (valid device not found)");
                failCount++;
                _telemetry.IncrementInvalidDeviceCounter();
                continue;
            }

            // A device already visible in the position cache counts as skipped rather than failed,
            // so it still allows a 200 response.
            var deviceInCache = _devicePositionCache.GetLastKnownVisiblePosition(mcDeviceInfo.Mac);
            if (deviceInCache is not null)
            {
                _logger.LogDebug("Device event is rejected (device is present in the device position cache)");
                skipCount++;
                _telemetry.IncrementConflictingDeviceCounter();
                continue;
            }

            var deviceProcessedEvent = CreateEvent(request, mcConnectionId, mcDeviceInfo);
            await _eventPublisher.Publish(deviceProcessedEvent);
            successCount++;
            // The whole event is logged as structured data only at Trace level; otherwise a short
            // Debug line is written.
            if (_logger.IsEnabled(LogLevel.Trace))
            {
                _logger.LogTrace("MobiControl Device Processed Event Data: {@DeviceProcessedEvent}", deviceProcessedEvent);
            }
            else
            {
                _logger.LogDebug("MobiControl Device Processed Event raised");
            }
            _telemetry.IncrementSuccessfulEventsCounter();
        }

        return (successCount, failCount, skipCount);
    }

    /// <summary>
    /// Latitude goes first and longitude second in both the Point2DF and the GpsCoordinate. The
    /// collection timestamp serves as both the position time and the event time. The device is
    /// keyed by its MAC, and the last two event arguments are left null.
    /// </summary>
    internal static DeviceProcessedEvent CreateEvent(MobiControlPositionUpdate request, int mcConnectionId,
        McDeviceInfo mcDeviceInfo)
    {
        var positionReport = new TimedPoint2DF(new Point2DF(request.Latitude, request.Longitude),
            request.CollectionTimestamp);

        var device = new Device(mcDeviceInfo.Mac, positionReport,
            new GpsCoordinate(request.Latitude, request.Longitude))
        {
            DeviceId = request.DeviceId,
            McConnectionId = mcConnectionId,
            OsId = mcDeviceInfo.OsId,
            McDeviceId = mcDeviceInfo.McDeviceId,
            DataProviderType = DataProviderType.MobiControl
        };

        return new DeviceProcessedEvent(device, request.CollectionTimestamp,
            DeviceTransitionType.PositionUpdate, null, null);
    }

    /// <summary>
    /// On deserialization failure the out parameter is set to an empty record, so callers always
    /// receive a non-null value.
    /// </summary>
    private bool IsValidRequest(
        JsonNode rawRequest, out MobiControlPositionUpdate request)
    {
        // Fields missing from the JSON keep the model defaults (-1, NaN, MinValue), which fail the
        // checks below. Deserialization errors reject only this report.
        MobiControlPositionUpdate? deserializedRequest;
        try
        {
            deserializedRequest = JsonSerializer.Deserialize<MobiControlPositionUpdate>(rawRequest,
                JsonSerializerOptions);
        }
        catch (JsonException)
        {
            deserializedRequest = null;
        }

        if (deserializedRequest is null)
        {
            request = new();
            _telemetry.IncrementInvalidEventCounter();
            return false;
        }

        request = deserializedRequest;

        // Timestamps up to one second ahead of UTC now are tolerated. For example, 0.5 s ahead
        // passes, while 2 s ahead gives 2 s > 1 s and is rejected. Any past time passes except
        // MinValue.
        var maxUpdateDelay = TimeSpan.FromSeconds(1);

        var currentRequest = request;
        // DeviceId must be positive, so the default -1 fails. A NaN coordinate fails its range
        // pattern because every comparison with NaN is false. The bounds ±90 and ±180 are
        // inclusive, so 90 passes and 91 fails.
        var isValid =
            currentRequest?.DeviceId is > 0 and var deviceId
            && currentRequest.Latitude is >= -90f and <= 90f and var latitude
            && currentRequest.Longitude is >= -180f and <= 180f and var longitude;

        if (!isValid)
        {
            _telemetry.IncrementInvalidEventCounter();
            return false;
        }

        // The subtraction ignores DateTime.Kind, so the timestamp is compared as if it were UTC.
        // Time failures go to their own counter rather than the invalid-event one.
        if (request.CollectionTimestamp == DateTime.MinValue
            || request.CollectionTimestamp - DateTime.UtcNow > maxUpdateDelay)
        {
            _telemetry.IncrementInvalidArrivedTimeCounter();
            return false;
        }

        return true;
    }
}
