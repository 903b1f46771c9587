/*
 * Hands out location clients for a MobiControl instance id, either as a system client or acting
 * for a given caller identity.
 */
using System.Security.Principal;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

public interface IMobiControlLocationClientFactory
{
    Task<IMobiControlLocationClient> CreateSystemClient(int mcInstanceId);
    Task<IMobiControlLocationClient> CreateClient(int mcInstanceId, IIdentity identity);
}
