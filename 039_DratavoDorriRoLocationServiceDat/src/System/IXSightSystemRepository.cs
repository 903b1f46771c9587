namespace Dratavo.DorriRo.LocationService.Database.Access.System;

/// <summary>
/// Represents a repository for accessing DorriRo system settings.
/// </summary>
public interface IXSightSystemRepository
{
    /// <summary>
    /// Gets the global proxy setting.
    /// </summary>
    /// <returns>The global proxy setting.</returns>
    string GetGlobalProxySetting();
}
