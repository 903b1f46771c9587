namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

/// <summary>
/// Represents the device state over a finite period.
/// </summary>
public record DeviceStateSummary
{
    /// <summary>
    /// Represents an empty device state summary.
    /// </summary>
    public static readonly DeviceStateSummary Empty = new();

    /// <summary>
    /// Gets the number of lost devices.
    /// </summary>
    public int LostDeviceCount { get; init; }

    /// <summary>
    /// Gets the number of at risk devices.
    /// </summary>
    public int AtRiskDeviceCount { get; init; }

    /// <summary>
    /// Gets the number of normal devices.
    /// </summary>
    public int NormalDeviceCount { get; init; }

    /// <summary>
    /// Gets the number of devices that transitioned from 'Normal' to 'AtRisk'.
    /// </summary>
    public int NormalToAtRisk { get; init; }

    /// <summary>
    /// Gets the number of devices that transitioned from 'AtRisk' to 'Normal'.
    /// </summary>
    public int AtRiskToNormal { get; init; }

    /// <summary>
    /// Gets the number of devices that transitioned from 'AtRisk' to 'Lost'.
    /// </summary>
    public int AtRiskToLost { get; init; }

    /// <summary>
    /// Gets the number of devices that transitioned from 'Lost' to 'AtRisk'.
    /// </summary>
    public int LostToAtRisk { get; init; }

    /// <summary>
    /// Gets the number of devices that transitioned from 'Normal' to 'Lost'.
    /// </summary>
    public int NormalToLost { get; init; }

    /// <summary>
    /// Gets the number of devices that transitioned from 'Lost' to 'Normal'.
    /// </summary>
    public int LostToNormal { get; init; }
}
