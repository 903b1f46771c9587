/*
 * Supplies Juniper credentials by reusing the basic credential generator, handing the Juniper data
 * provider type to its base constructor.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Credentials;

internal class JuniperCredentialGenerator : BasicCredentialGenerator
{
    public JuniperCredentialGenerator() : base(DataProviderType.Juniper)
    {
    }
}
