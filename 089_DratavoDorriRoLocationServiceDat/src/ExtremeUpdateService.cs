/*
 * Turns raw Extreme JSON payloads into typed events. ParseData reads the eventType string and
 * matches it against the Description attributes of ExtremeEvents. It then deserializes the payload
 * into the matching model through the event factory. Asset events are rewritten to look like
 * device events with TrId as ClientMac, and exit events are also given the device position cache
 * through Adjust. A missing or unrecognized event type yields null.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

internal class ExtremeUpdateService : IExtremeUpdateService {
    private readonly IExtremeEventFactory _extremeEventFactory;
    private readonly ILogger<ExtremeUpdateService> _logger;
    private readonly IDevicePositionCache _devicePositionCache;
    
    public ExtremeUpdateService(IExtremeEventFactory extremeEventFactory, IDevicePositionCache devicePositionCache, ILogger<ExtremeUpdateService> logger) {
        _extremeEventFactory = extremeEventFactory;
        _logger = logger;
        _devicePositionCache = devicePositionCache;
    }

    /// <inheritdoc/>
    public BaseExtremeEvent? ParseData(JsonObject data) {
        // Retrieve event type
        ExtremeEvents? eventType = GetEvent(data);

        // Null here covers both a missing eventType property and a string that matches no
        // Description, because the parser swallows the failed lookup.
        if (eventType == null) {
            return null;
        }

        // Create event
        dynamic? evt = eventType switch {
            ExtremeEvents.BssLocationEvent => _extremeEventFactory.CreateEvent<BssLocationEvent>(data),
            ExtremeEvents.CategoryExit => _extremeEventFactory.CreateEvent<CategoryExitEvent>(data),
            ExtremeEvents.LocationEvent => _extremeEventFactory.CreateEvent<LocationEvent>(data),
            ExtremeEvents.CategoryEntered => _extremeEventFactory.CreateEvent<CategoryEnteredEvent>(data),
            ExtremeEvents.DeviceEntered => _extremeEventFactory.CreateEvent<DeviceEnteredEvent>(data),
            ExtremeEvents.DeviceExit => _extremeEventFactory.CreateEvent<DeviceExitEvent>(data)?.Adjust(_devicePositionCache),
            ExtremeEvents.AssetEntered => _extremeEventFactory.CreateEvent<AssetEnteredEvent>(data)?.Adjust(),
            ExtremeEvents.AssetLocationEvent => _extremeEventFactory.CreateEvent<AssetLocationEvent>(data)?.Adjust(),
            ExtremeEvents.AssetDeviceExit => _extremeEventFactory.CreateEvent<AssetExitEvent>(data)?.Adjust(_devicePositionCache),
            _ => null
        };

        return evt;
    }


    private ExtremeEvents? GetEvent(JsonObject data) {
        // Retrieve event type
        if (!data.TryGetPropertyValue("eventType", out JsonNode? node)) {
            return null;
        }

        ExtremeEvents? eventType = ToEnum(node);
        _logger.LogDebug("Event Retrieved from data {@evt}", eventType);
        return eventType;
    }

    private static ExtremeEvents? ToEnum(JsonNode? node) {
        if (node == null) {
            return null;
        }
        // The node is expected to hold a JSON string, and the match against the Description text
        // is exact and case-sensitive.
        string? value = node.GetValue<string>();
        return EnumUtils.ParseEnumByDescriptionAttribute<ExtremeEvents>(value);
    }
}
