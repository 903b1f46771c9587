/*
 * Role types; Any takes the implicit value 0, then SystemAdministrator 1 and DeviceOwner 2.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
    public enum RoleType
    {
        Any,
        SystemAdministrator = 1,
        DeviceOwner = 2
    }
}
