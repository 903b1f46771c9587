/*
 * Carries one optional flag, where null means the setting was not given.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

public record PositionPreloadSettings
{
    public bool? IsEnabled { get; init; }
}
