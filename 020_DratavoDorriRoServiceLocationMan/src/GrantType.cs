namespace Dratavo.DorriRo.Service.LocationManager.Api;

/// <summary>
/// General-access permission names the location manager controllers check; each value is the permission's name.
/// </summary>
public static class GrantType
{
    public const string LsDataProvidersAccess = nameof(LsDataProvidersAccess);
}
