/*
 * Names the three Juniper hierarchy levels: organization, site and map.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

internal enum JuniperTreeLevel
{
    Organization,
    Site,
    Map
}
