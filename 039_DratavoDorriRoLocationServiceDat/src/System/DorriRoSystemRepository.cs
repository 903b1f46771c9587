namespace Dratavo.DorriRo.LocationService.Database.Access.System;

/// <summary>
/// Gives typed access to named system settings.
/// </summary>
internal class DorriRoSystemRepository : IXSightSystemRepository
{
    internal const string GlobalProxySettingName = "global-proxy";

    private readonly IXSightSystemDataProvider _dataProvider;

    public DorriRoSystemRepository(IXSightSystemDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    /// <summary>
    ///    Get System Global Proxy setting from System DB
    /// </summary>
    /// <returns>DorriRo System Global Proxy setting</returns>
    public string GetGlobalProxySetting()
    {
        // Passes true for the Encrypt parameter, so the stored value is requested decrypted, as
        // GetSystemSetting names it. The result is null when the setting is absent.
        return _dataProvider.GetSystemSetting(GlobalProxySettingName, true);
    }
}
