/*
 * Settings record with an optional flag for enabling signing keys.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
public record SigningKeySettings
{
    public bool? IsEnabled { get; init; }
}
