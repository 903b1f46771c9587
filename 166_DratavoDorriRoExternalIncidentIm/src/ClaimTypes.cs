namespace Dratavo.DorriRo.ExternalIncident.Implementation;

/// <summary>
/// The DorriRo claims the workbench reads from the caller's identity.
/// </summary>
internal static class ClaimTypes
{
    public const string UserId = "UserId";

    public const string DorriRoSessionId = "DorriRoSessionId";
}
