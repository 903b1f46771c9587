namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

/// <summary>
///     Represents the transition type of a device during an indoor and outdoor transition process.
/// </summary>
public enum DeviceTransitionType
{
    /// <summary>
    ///     Device is not involved in a transition.
    /// </summary>
    Unchanged = 0,

    /// <summary>
    ///     Device has exited an indoor location and entered an outdoor location.
    /// </summary>
    Outside,

    /// <summary>
    ///     Device has exited an outdoor location and entered an indoor location.
    /// </summary>
    Inside,

    /// <summary>
    ///     Device has left its floor.
    /// </summary>
    FloorExit,

    /// <summary>
    ///     Device is off premise (no indoor position).
    /// </summary>
    OffPremise,

    /// <summary>
    ///     No transition: same as <see cref="Unchanged"/>.
    /// </summary>
    None = Unchanged
}
