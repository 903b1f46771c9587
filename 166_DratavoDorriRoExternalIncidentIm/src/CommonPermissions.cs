namespace Dratavo.DorriRo.ExternalIncident.Implementation;

/// <summary>
/// The permissions the external incident workbench checks, under the names the checks use.
/// </summary>
internal static class CommonPermissions
{
    public const string AccessEI = "AccessEI";

    public const string EiViewWorkbench = "EiViewWorkbench";

    public const string EiCreateEditNote = "EiCreateEditNote";

    public const string EiCreateEditActivity = "EiCreateEditActivity";
}
