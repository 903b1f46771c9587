using System.Linq;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Types of supported location image sources.
/// </summary>
public enum LocationImageSourceType : short
{
    /// <summary>
    /// Obtained from the appropriate data provider.
    /// </summary>
    DataProvider = 1,

    /// <summary>
    /// Local upload.
    /// </summary>
    Local,

    /// <summary>
    /// Design Studio upload.
    /// </summary>
    DesignStudio,

    // Name the callers use for a local upload.
    UserProvided = Local
}
