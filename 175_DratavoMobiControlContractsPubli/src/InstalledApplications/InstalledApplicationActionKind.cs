/*
 * Actions on an installed application, numbered by position from RemoveProgram as 0.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.InstalledApplications
{
    public enum InstalledApplicationActionKind
    {
        RemoveProgram,
        WipeProgramData,
        SetAsManagedApplication,
        UpdateProgram,
    }
}
