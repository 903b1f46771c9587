using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Roles;

namespace Dratavo.DorriRo.Framework.MobiControl;

/// <summary>
/// Gets the roles of the current user. Without arguments it uses the default connection.
/// </summary>
public interface IMcRolesService
{
    /// <summary>
    /// Gets all of the mobicontrol roles of the currently logged in user in the default mobicontrol.
    /// </summary>
    Task<IEnumerable<McRole>> GetMobicontrolRoles();

    /// <summary>
    /// Gets all of the mobicontrol roles of the currently logged in user in the specified mobicontrol.
    /// </summary>
    /// <param name="referenceId">The id of the assume role token</param>
    /// <param name="connectionId">The connection id of the mobicontrol to retrieve the roles from</param>
    Task<IEnumerable<McRole>> GetMobicontrolRoles(Guid referenceId, int connectionId);
}
