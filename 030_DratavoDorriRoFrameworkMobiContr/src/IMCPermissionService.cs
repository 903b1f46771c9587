using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.DorriRo.Framework.MobiControl;

/// <summary>
/// Checks user permissions on MobiControl servers, and on a single device.
/// </summary>
public interface IMCPermissionService
{
    /// <summary>
    /// Checks whether a user has been granted a specific permission on a device in the specified mobicontrol.
    /// </summary>
    Task<bool> HasPermissionToDevice(string permission, int connectionId, string deviceId, string? assumeRoleTokenId = null);

    /// <summary>
    /// Gets the correct permission name to use based on the mobicontrol backend version.
    /// </summary>
    string GetPermissionName(string permission, Version mobicontrolBackendVersion);

    /// <summary>
    /// Checks whether a user has been granted a specific permission across all available mobicontrols.
    /// </summary>
    /// <param name="permission"></param>
    /// <param name="connectionId">Accepts null for all connections</param>
    /// <param name="assumeRoleTokenId"> Get permissions based on the UPS from this token given. </param>
    Task<bool> HasPermission(string permission, int? connectionId = null, string? assumeRoleTokenId = null);

    /// <summary>
    /// Checks whether a user has chat bot access across mobicontrols.
    /// </summary>
    Task<McChatBotAccessResult> GetChatBotAccess();
}
