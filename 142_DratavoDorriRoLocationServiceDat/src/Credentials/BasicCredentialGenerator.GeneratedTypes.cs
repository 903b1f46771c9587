using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;

public partial class BasicCredentialGenerator
{
    /// <summary>
    /// The ingress credential each provider type checks: MobiControl and Juniper have their own,
    /// Cisco its client secret, the rest basic authentication.
    /// </summary>
    public virtual IEnumerable<CredentialType> GeneratedTypes => Type switch
    {
        DataProviderType.MobiControl => [CredentialType.Mobicontrol],
        DataProviderType.Juniper => [CredentialType.Juniper],
        DataProviderType.Cisco => [CredentialType.ClientSecret],
        _ => [CredentialType.Basic_Auth]
    };
}
