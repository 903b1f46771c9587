/*
 * Plain data record pairing a provider type's numeric id with its name and public URL.
 */
namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

public record DataProviderTypeLookup
{
    public short Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string PublicUrl { get; set; } = string.Empty;
}
