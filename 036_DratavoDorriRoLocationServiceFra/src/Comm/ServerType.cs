using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

/// <summary>
/// Possible types of known ZDC-based servers.
/// </summary>
public enum ServerType : byte
{
    /// <summary>
    /// Type of the server is not defined yet.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// XDS server instance.
    /// </summary>
    Xds = 1,

    /// <summary>
    /// LANDANIX server instance.
    /// </summary>
    Landanix = 2,

    /// <summary>
    /// Location Service instance.
    /// </summary>
    Ls = 3,

    /// <summary>
    /// MobiControl Management Service.
    /// </summary>
    McMs = 4,

    /// <summary>
    /// MobiControl Device Service.
    /// </summary>
    McDs = 5,

    /// <summary>
    /// MobiControl Signalling Service.
    /// </summary>
    McSignal = 6,

    /// <summary>
    /// WRA server instance.
    /// </summary>
    Wra = 7,

    /// <summary>
    /// Cisco Spaces position host.
    /// </summary>
    CiscoSpaces = 8,

    // Names the callers use for the members above.
    XDS = Xds,
    XTS = Landanix,
    Primary = Ls,
    LocationService = Ls,
    LocationServer = Ls,
}
