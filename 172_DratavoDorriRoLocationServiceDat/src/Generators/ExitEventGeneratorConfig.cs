/*
 * Holds exit-event generator settings: disabled by default, a 120-second timer interval and a
 * 300-second position invalidation timeout. Both integer settings are init-only and are passed to
 * ConfigSettingsValidator.Validate with a minimum of 1 before being stored.
 */
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

public record ExitEventGeneratorConfig
{
    private const int GeneratorTimerIntervalSecondsMinValue = 1;
    private const int PositionInvalidationTimeoutSecondsMinValue = 1;

    private readonly int _generatorTimerIntervalSeconds = 120;
    private readonly int _positionInvalidationTimeoutSeconds = 300;

    /// <summary>
    /// Unlike the two intervals, this flag has a public setter and goes through no validation.
    /// </summary>
    public bool IsGeneratorEnabled { get; set; } = false;

    public int GeneratorTimerIntervalSeconds
    {
        get => _generatorTimerIntervalSeconds;
        init
        {
            ConfigSettingsValidator.Validate(value, GeneratorTimerIntervalSecondsMinValue);
            _generatorTimerIntervalSeconds = value;
        }
    }

    public int PositionInvalidationTimeoutSeconds
    {
        get => _positionInvalidationTimeoutSeconds;
        init
        {
            ConfigSettingsValidator.Validate(value, PositionInvalidationTimeoutSecondsMinValue);
            _positionInvalidationTimeoutSeconds = value;
        }
    }
}
