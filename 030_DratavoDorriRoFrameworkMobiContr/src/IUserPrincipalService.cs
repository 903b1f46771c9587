using System.Security.Principal;

using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users;

namespace Dratavo.DorriRo.Framework.MobiControl;

/// <summary>
/// Reads the user's details and delegations from connected MobiControl servers.
/// </summary>
public interface IUserPrincipalService
{
    /// <summary>
    /// This service provides an enumerable of users and their delegations from different Mobicontrol's.
    /// </summary>
    Task<IEnumerable<MobiControlPrincipal>> GetUserPrincipalsInfoAsync(IIdentity identity);

    /// <summary>
    /// Provides the user's details and delegations from the default MobiControl
    /// </summary>
    Task<MobiControlPrincipal?> GetDefaultMobiControlUserPrincipalInfoAsync(IIdentity identity);

    /// <summary>
    /// This service provides the user's details and delegations from the default MobiControl.
    /// This method does not check the identity's resource has an identifier and does not need an identity.
    /// </summary>
    Task<MobiControlPrincipal?> GetDefaultMobiControlUserPrincipalInfoAsync(string accessToken);
}
