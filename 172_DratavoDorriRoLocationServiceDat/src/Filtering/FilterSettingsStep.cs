/*
 * Decides whether one device event passes the filter settings read from the settings repository's
 * cache, and counts each outcome in telemetry. Events marked Outside pass straight away. Otherwise
 * the checks run in a fixed order and the first failure rejects the event, so each event bumps
 * exactly one counter.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;
using Dratavo.DorriRo.LocationService.Database.Access.Settings;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

/// <summary>
/// Processes the Device Filter Settings pipeline step.
/// </summary>
internal class FilterSettingsStep : IPipelineStep<DeviceFilteringContext>
{
    private readonly IFilterSettingsRepository _filterSettingsRepository;
    private readonly IFilterTelemetry _telemetry;
    private readonly ILogger<FilterSettingsStep> _logger;

    public FilterSettingsStep(
        IFilterSettingsRepository filterSettingsRepository,
        IFilterTelemetry telemetry,
        ILogger<FilterSettingsStep> logger)
    {
        _filterSettingsRepository = filterSettingsRepository;
        _telemetry = telemetry;
        _logger = logger;
    }
    /// <summary>
    /// Processes the Device Filter Settings step.
    /// </summary>
    /// <param name="context">Encapsulates information needed for Device Filtering pipeline.</param>
    /// <param name="cancellationToken">Cancellation token for the device filtering task.</param>
    /// <returns>Awaitable task.</returns>
    public async Task<bool> Process(DeviceFilteringContext context, CancellationToken cancellationToken)
    {
        if (context.TransitionType == DeviceTransitionType.Outside)
        {
            _telemetry.IncrementSuccessfulEventsCounter();
            return true;
        }

        var deviceFilterSettings = await _filterSettingsRepository.GetFilterSettingsFromCache(cancellationToken);
        var allowedOsList = await _filterSettingsRepository.GetAllowedOsIdsFromCache(cancellationToken);

        // Unmanaged devices are rejected only when the settings hide them; when allowed, they go
        // on to the confidence and RSSI checks but skip the OS check.
        if (!deviceFilterSettings.ViewUnmanagedDevices && !context.Device.IsManaged)
        {
            LogReason("is unmanaged and filtered out", context);
            _telemetry.IncrementUnmanagedCounter();
            return false;
        }

        // Only a value strictly below the threshold fails, so with ConfidenceFactor 50 a device at
        // 49 is dropped and one at 50 passes.
        if (context.Device.ConfidenceFactor < deviceFilterSettings.ConfidenceFactor)
        {
            LogReason("filtered out due to Confidence Factor", context);
            _telemetry.IncrementInvalidConfidenceCounter();
            return false;
        }

        // Same rule for signal level: a threshold of -80 drops a device at -81 and keeps one at
        // -80.
        if (context.Device.Rssi < deviceFilterSettings.Rssi)
        {
            LogReason("filtered out due to RSSI level", context);
            _telemetry.IncrementInvalidRssiCounter();
            return false;
        }

        // The OS allow-list applies to managed devices only.
        if (context.Device.IsManaged && !allowedOsList.Contains(context.Device.OsId))
        {
            LogReason("filtered out due unsupported OS", context);
            _telemetry.IncrementInvalidOperationSystemCounter();
            return false;
        }

        _telemetry.IncrementSuccessfulEventsCounter();
        return true;
    }

    private void LogReason(string reason, DeviceFilteringContext context)
    {
        // The guard skips the call when trace logging is off; the null fallback keeps the log line
        // readable for devices without an MC device id.
        if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace("Event for McDevice {McDeviceId} device {Reason}.", context.Device.McDeviceId ?? "[NULL]", reason);
        }
    }
}
