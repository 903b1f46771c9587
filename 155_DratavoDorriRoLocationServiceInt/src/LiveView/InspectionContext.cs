using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

/// <summary>
/// Holds data required for analyzing LiveView response before sending it to LiveView controller.
/// </summary>
/// <param name="SessionId">Gets the ID of the active LiveView console session the message is associated with.</param>
/// <param name="FloorId">Gets ID of the floor the device messages are reported for.</param>
/// <param name="MessageType">Gets the type of LiveView message.</param>
/// <param name="Style">Gets the presentation style of the LiveView response.</param>
/// <param name="Device">Gets the details of the device related to this LiveView response.</param>
internal record InspectionContext(int SessionId, Guid FloorId, string MessageType,
                                  LiveViewMessageStyle Style, LiveViewDevice Device)
{
    /// <summary>
    /// Flag indicating whether the message can be suppressed based on the difference between it and the previous one.
    /// </summary>
    public bool CanSuppress = Style.IsCurrent || MessageType == "SaveSessFeed";

    /// <summary>
    /// Gets or sets the time provider service to be used with local date/time related offsets.
    /// </summary>
    /// <remarks>
    /// For production environments, the System time provider should be used by default.
    /// A custom time provider implementation can be utilized in a unit test to simulate specific date/time scenarios.
    /// </remarks>
    public TimeProvider TimeProvider { get; set; } = TimeProvider.System;

    /// <summary>
    /// Gets the current UTC date/time using the configured <see cref="TimeProvider"/>.
    /// </summary>
    public DateTime GetUtcNow() => TimeProvider.GetUtcNow().UtcDateTime;

    /// <summary>
    /// Gets or sets the current position of the tracked device (if any).
    /// </summary>
    public LiveViewIndoorPosition? Position { get; set; }

    /// <summary>
    /// Gets or sets the ID of the managed device on the backend.
    /// </summary>
    public int McInstanceId { get; set; }

    /// <summary>
    /// Gets or sets the ID of the tracked device on the backend.
    /// </summary>
    public int DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the collection of historical positions for a device (if any).
    /// </summary>
    public ICollection<RawManagedDeviceData>? HistoricalPositions { get; set; }

    /// <summary>
    /// Gets the value indicating whether the LiveView message being analyzed contains information related to
    /// a real-time or redirected device.
    /// </summary>
    public bool IsTracked => Position is { IsTracked: true }
                          || HistoricalPositions != null && HistoricalPositions.Any(p => !p.IsExitEvent);
}

/// <summary>
/// An extension class with utility methods that create an "Exit" device data/position event.
/// </summary>
internal static class InspectionContextExtensions
{
    /// <summary>
    /// Creates a device "exit" event using the managed device's location information and the supplied timestamp.
    /// </summary>
    /// <param name="context">The context with managed device details to be added to the message.</param>
    /// <param name="time">The timestamp to be set on the response.</param>
    /// <returns>The initialized exit event object.</returns>
    public static RawManagedDeviceData CreateExitEvent(this InspectionContext context, DateTime time)
    {
        // No other property is set here, so IsExitEvent keeps whatever default
        // RawManagedDeviceData gives it; IsTracked counts only entries where IsExitEvent is false,
        // so that default decides whether this event makes the device look tracked.
        return new RawManagedDeviceData
        {
            DeviceId = context.DeviceId,
            FloorId = context.FloorId,
            McInstanceId = context.McInstanceId,
            TimeStamp = time
        };
    }

    /// <summary>
    /// Creates a device "exit" position using the managed device's location information and the supplied timestamp.
    /// </summary>
    /// <param name="context">The context with managed device details to be added to the message.</param>
    /// <param name="time">The timestamp to be set on the response.</param>
    public static LiveViewIndoorPosition CreateExitPosition(this InspectionContext context, DateTime time)
    {
        // The position is keyed by the LiveView device's Id, while the backend DeviceId and
        // McInstanceId travel as extra fields. Both coordinates are zero and the fifth argument is
        // false, so no real location is reported. IsActive is still set to true, which keeps the
        // exit position in play rather than dropping it as inactive. Callers should pass the exit
        // time from GetUtcNow(), so that a custom TimeProvider in tests also controls this
        // timestamp.
        return new LiveViewIndoorPosition(context.Device.Id, time, 0d, 0d, false, context.DeviceId, context.McInstanceId, context.FloorId, Framework.Contracts.DataProviders.DataProviderType.None)
        {
            IsActive = true
        };
    }
}
