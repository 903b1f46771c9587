/*
 * Stands in for the live view inspector when the location service is not configured. It passes
 * device ids and messages through unchanged, suppresses position updates and only logs what it
 * ignored.
 */
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

internal class LiveViewInspectorStub : ILiveViewInspector
{
    private readonly ILogger<LiveViewInspector> _logger;

    public LiveViewInspectorStub(ILogger<LiveViewInspector> logger)
    {
        _logger = logger;
    }

    public Task<IReadOnlyCollection<string>> StartSession(ILiveViewSession liveViewSession, object filter, IReadOnlyCollection<string> deviceIds)
    {
        // Warns only when the filter actually names a floor, because that request cannot be
        // honoured, and logs at debug level otherwise.
        var floorId = Framework.Core.LiveView.LiveViewPayload.GetFloorId(filter);
        if (floorId != Guid.Empty)
        {
            _logger.LogWarning("Location Service is not configured, floor filter {FloorId} will be ignored for session {SessionId}", floorId, liveViewSession.SessionId);
        }
        else
        {
            _logger.LogDebug("Location Service is not configured.");
        }

        return Task.FromResult(deviceIds);
    }

    public Task<IReadOnlyCollection<string>> ResumeSession(IReadOnlyCollection<string> allDeviceIds)
    {
        _logger.LogDebug("Location service is not configured. Will keep devices unfiltered.");
        return Task.FromResult(allDeviceIds);
    }

    public Task<InspectionResult> Inspect(string messageType, string style, object deviceList)
    {
        _logger.LogDebug("Location Service is not configured. Will keep all messages unchanged.");
        return Task.FromResult(new InspectionResult(InspectionAction.KeepUnchanged, null));
    }

    public UpdateResult ProcessUpdate(Framework.Contracts.LiveView.LiveViewIndoorPosition position)
    {
        _logger.LogDebug("Location Service is not configured. Will suppress position update.");
        // Both payloads null means there is nothing to send for this update; IsActive keeps its
        // default of true.
        return new UpdateResult(null, null);
    }

    /// <summary>
    /// Pausing is handled exactly like stopping, since no session state is held.
    /// </summary>
    public Task PauseSession()
    {
        return StopSession();
    }

    public Task StopSession()
    {
        _logger.LogDebug("Location Service is not configured.");
        return Task.CompletedTask;
    }

    public Task StopSession(string deviceId)
    {
        _logger.LogDebug("Location Service is not configured.");
        return Task.CompletedTask;
    }
}
