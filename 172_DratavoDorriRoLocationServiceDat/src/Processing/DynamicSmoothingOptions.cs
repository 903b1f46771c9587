using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

/// <summary>
/// Contains options related to the DynamicSmoothingStep.
/// </summary>
public sealed class DynamicSmoothingOptions
{
    /// <summary>
    /// Returns the default minimum value for the radius.
    /// </summary>
    private const float RadiusMinValue = 0;

    /// <summary>
    /// Default radius of 1 applies when configuration gives no value.
    /// </summary>
    private readonly float _radius = 1;

    /// <summary>
    /// If true then smoothing is switched on, otherwise - off.
    /// </summary>
    public bool IsEnabled { get; init; } = true;

    /// <summary>
    /// The area around a point. If a new point lies in the area, the old point will be kept else
    /// the old one will be ignored.
    /// </summary>
    public float Radius
    {
        get => _radius;
        // Needed for properly reading of settings from the configuration file
        init
        {
            // Rejects radii below zero when options are bound from configuration; a radius of zero
            // is accepted.
            ConfigSettingsValidator.Validate(value, minValue: RadiusMinValue);
            _radius = value;
        }
    }
}
